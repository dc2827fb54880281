/*
 * Turns one lyric line into timed paragraphs and animates each paragraph in turn. Init groups the
 * line's words into paragraphs of at least 1.5 seconds, builds the animation curves and then calls
 * StartAnimation. StartAnimation starts each paragraph's fade-in after the combined durations of
 * the paragraphs before it. StartFadeIn grows the characters in and then calls MoveInner, which
 * pushes the paragraph back along z, fades it out and spawns two rain primitives on a half-circle
 * path. The curve fields are shared by MoveInner and by every primitive from createRainPrimitive,
 * and the object destroys itself after ClampedDuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Motions.Cycle;
using LyricSpeaker.Text;
using LyricSpeaker.Utils;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class MotionF : BaseMotion
    {
        /// <summary>
        /// Ordered paragraphs; index order is playback order, and Init always creates the first
        /// entry before any words are added.
        /// </summary>
        private List<LyricTextExpantedParagraph> _paragraphs = new List<LyricTextExpantedParagraph>();
        private LyricTextMesh _text = null!;


        public AnimationCurve MoveInnerACurve = null!;
        public AnimationCurve LineInAnimationCurve = null!;
        public AnimationCurve LineOutAnimationCurve = null!;
        public AnimationCurve CircleAnimationCurve = null!;
        public AnimationCurve CircleFadeOutAnimationCurve = null!;
        public AnimationCurve LineFadeOutAnimationCurve = null!;


        public override void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true)
        {
            // The text is kept invisible and serves as the source of words enumerated into the
            // paragraphs.
            _text = LyricTextMesh.Create(line, font, size: 300, origin: LyricTextMeshOrigin.Center);
            _text.gameObject.layer = gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);
            _text.transform.localPosition = new Vector3(0, 0, 0);
            _text.Alpha = 0;

            // Duration runs until the next line starts, so the gap counts: a line at 10.0 s
            // followed by one at 13.5 s gets 3.5 even if its own Duration is 2. ClampedDuration
            // caps this at 8.
            Duration = line.Next != null ? line.Next.Start - line.Start : line.Duration;
            ClampedDuration = Mathf.Min(Duration, 8f);

            _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
            // The IsLangJa property, not the isLangJa parameter, picks the padding: 0 for
            // Japanese, 60 otherwise.
            _paragraphs.Last().Init(width: 1900, height: 450, sizePadding: IsLangJa ? 0f : 60f);
            _paragraphs.Last().LocalPosition = new Vector3(0, 300, 0);
            _paragraphs.Last().IsMask = false;

            // 歌詞が1.5秒未満行の場合
            float minParagraphDur = 1.5f;
            // 歌詞が1.5秒未満行の場合
            if (line.Duration < minParagraphDur)
            {
                // 動きの時間が1.5秒未満のときは分割しない
                if (ClampedDuration < minParagraphDur) return;

                // For a line under 1.5 s with at least 1.5 s of motion time, all words go into a
                // second paragraph and the first one stays empty.
                _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
                _paragraphs.Last().Init(width: 1900, height: 450, sizePadding: IsLangJa ? 0f : 60f);
                _paragraphs.Last().LocalPosition = new Vector3(0, 300, 0);
                _paragraphs.Last().IsMask = false;
                foreach (var elem in _text) _paragraphs.Last().AddWord(elem);
            }
            else
            {
                // Greedy grouping: words join the last paragraph until its Duration reaches 1.5,
                // then a new paragraph starts. With words of 0.8, 0.9 and 0.5 s, the first two
                // make 1.7 and the third opens a new paragraph.
                foreach (var item in _text)
                {
                    if (_paragraphs.Last().Duration >= minParagraphDur)
                    {
                        _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
                        _paragraphs.Last().Init(width: 1900, height: 450, sizePadding: IsLangJa ? 0f : 60f);
                        _paragraphs.Last().LocalPosition = new Vector3(0, 300, 0);
                        _paragraphs.Last().IsMask = false;
                    }
                    _paragraphs.Last().AddWord(item);
                }
            }

            // A short trailing paragraph is merged into the previous one. A lone paragraph instead
            // gets Duration min(ClampedDuration, 3), so a ClampedDuration of 2.2 gives 2.2 and one
            // of 5 gives 3.
            if (_paragraphs.Last().Duration < minParagraphDur)
            {
                if (_paragraphs.Count == 1)
                {
                    _paragraphs.Last().Duration = Mathf.Min(ClampedDuration, 3);
                }
                else
                {
                    foreach (var last in _paragraphs.Last().Words) _paragraphs[_paragraphs.Count - 2].AddWord(last);
                    _paragraphs.RemoveAt(_paragraphs.Count - 1);
                    if (_paragraphs.Count == 1)
                    {
                        _paragraphs.Last().Duration = Mathf.Min(ClampedDuration, 3);
                    }
                }
            }


            // If any paragraph has more than 30 characters, Init returns before building curves,
            // starting animation or scheduling Destroy.
            foreach (var temp in _paragraphs) if (temp.CharacterNum > 30) return;


            // Stacks paragraphs 200 apart from the bottom (-300, -100, 100, and so on). MoveInner
            // later replaces y with a random value.
            float yPos = -300;
            foreach (var temp in _paragraphs)
            {
                temp.LocalPosition = new Vector3(0, yPos, 0);
                yPos += 200;
            }

            // Each inner list describes one key for MotionCycleGraphics.CreateAnimationCurve.
            // These assignments replace whatever the public fields held before.
            MoveInnerACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() {
                new List<float> {0, 0.000338316f, 0.003189087f, 0.4628483f, 0.4628483f},
                new List<float> {0, 0.3621549f, 0.2034646f, 0.5748187f, 0.5748187f},
                new List<float> {0, 0.5868584f, 0.7463524f, 2.278829f, 2.278829f},
                new List<float> {0, 1f, 1.003189f, 0.1918791f, 0.1918791f}
            });
            
            LineInAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>> {
                new List<float> {0, 0, 0, 1, 1},
                new List<float> {0, 0.1419078f, 0.7676264f, 4.376979f, 4.376979f},
                new List<float> {0, 0.2673455f, 0.9735515f, 0.1296401f, 0.1296401f},
                new List<float> {0, 0.6266194f, 0.9928598f, 0.01341105f, 0.01341105f},
                new List<float> {0, 1.001f, 0.9999403f, -0.04681109f, -0.04681109f}
            });

            LineOutAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>> {
                new List<float> {0, 0, 0, 0.07470491f, 0.07470491f},
                new List<float> {0, 0.1755982f, 0.0709065f, 0.6238674f, 0.6238674f},
                new List<float> {0, 0.334755f, 0.747743f, 2.122819f, 2.122819f},
                new List<float> {0, 0.4819235f, 0.9348953f, 0.6850038f, 0.6850038f},
                new List<float> {0, 0.5682581f, 0.9791005f, 0.2180378f, 0.2180378f},
                new List<float> {0, 0.7058105f, 1.002497f, 0.04697929f, 0.04697929f}
            });

            CircleAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>> {
                new List<float>{0, 0.2123377f, 0, 1.802283f, 1.802283f},
                new List<float>{0, 1, 1, -0.1626826f, -0.1626826f}
            });

            CircleFadeOutAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>{
                new List<float>{0, 0.3049999f, 0, -0.09912746f, -0.09912746f},
                new List<float>{0, 0.9541016f, 1, 3.794992f, 3.794992f}
            });

            LineFadeOutAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>> {
                new List<float>{0, 0, 0, 0.1144016f, 0.1144016f},
                new List<float>{0, 0.2717585f, 0.07287326f, 1.050085f, 1.050085f},
                new List<float>{0, 0.549149f, 0.8166526f, 1.566708f, 1.566708f},
                new List<float>{0, 1, 1, 0.2860055f, 0.2860055f}
            });

            StartAnimation();
            // Destruction is tied to ClampedDuration, not to the sum of paragraph durations, so
            // later paragraphs can be cut off when that sum is larger.
            LeanTween.delayedCall(gameObject, ClampedDuration, () =>
            {
                Destroy(gameObject);
            });
        }

        public void StartFadeIn(LyricTextExpantedParagraph paragraph, float delay)
        {
            // Middle character index, e.g. 7 characters gives 3. Only this character starts
            // without delay; count walks every character of every word in order.
            int startFadeinChar = Mathf.FloorToInt(paragraph.CharacterNum / 2f);
            // A 2 s paragraph fades in over 0.6 s, and the other characters wait 0.12 to 0.24 s.
            // Each tween is shortened by its own delay, so every character finishes at 0.6 s.
            float fadeInDuration = paragraph.Duration * 0.3f;
            int count = 0;

            LeanTween.delayedCall(paragraph.gameObject, delay, () =>
            {
                foreach (var elem in paragraph.Words)
                {
                    foreach (var temp in elem)
                    {
                        float charDelay = 0;
                        // レンガ状に積まれている見栄えが悪いという理由で一文字だけdelayを設定する
                        if (count != startFadeinChar) charDelay = UnityEngine.Random.Range(fadeInDuration * 0.2f, fadeInDuration * 0.4f);

                        // The scale is saved before being zeroed so the tween grows the character
                        // back to its original size.
                        var curScale = temp.transform.localScale;

                        temp.transform.localScale = Vector3.zero;
                        temp.Alpha = 0f;

                        // テキストの大きさ、色をアニメーションする
                        LeanTween.value(temp.gameObject, 0, 1f, fadeInDuration - charDelay)
                                .setOnUpdate((float v) =>
                                {
                                    temp.transform.localScale = Vector3.Lerp(Vector3.zero, curScale, v);
                                    temp.Alpha = v;
                                })
                                .setDelay(charDelay)
                                .setEase(LeanTweenType.easeInOutSine);
                        count++;
                    }
                }
                // Runs as soon as the tweens are queued, so movement, fade-out and rain start
                // together with the fade-in.
                MoveInner(paragraph, startFadeinChar);
            });
        }

        public void MoveInner(LyricTextExpantedParagraph p, int fadeinStartNum)
        {
            // 文字をランダムに上下に移動
            p.LocalPosition = new Vector3(0, UnityEngine.Random.Range(-200, 200), 0);

            // 円のサイズを計算
            float length = 500f - Mathf.Abs(p.LocalPosition.y);
            // The half-circle radius shrinks as the paragraph moves off center: y = 150 gives
            // length 350 and size 315.
            float size = length * 0.9f;

            // 文字の動きを、始点と終点を指定しAnimationCurveを適用した線形補間で決定
            Vector3 start = p.LocalPosition;
            // Only z changes; MoveInnerACurve shapes the progress between start and end.
            Vector3 end = new Vector3(start.x, start.y, 3000);

            float dur = p.Duration;

            // 文字を奥に移動するアニメーション
            LeanTween.value(p.gameObject, 0, 1, dur)
                            .setOnUpdate((float v) =>
                            {
                                Vector3 pos = Vector3.Lerp(start, end, MoveInnerACurve.Evaluate(v));
                                p.LocalPosition = pos;
                            });

            // 歌詞が1.5秒以上の場合は消えるタイミングを固定
            float threshdur = 1.5f;

            // The fade ends exactly at Duration and lasts at most 1.5 s. A 4 s paragraph waits 2.5
            // s and then fades for 1.5 s; a 1 s paragraph fades over its full 1 s. v falls from 1
            // to 0 before it goes through the curve.
            LeanTween.value(p.gameObject, 1f, 0f, Mathf.Min(p.Duration, threshdur))
                        .setOnUpdate((float v) =>
                        {
                            p.Alpha = LineFadeOutAnimationCurve.Evaluate(v);
                        })
                        .setDelay(p.Duration > threshdur ? p.Duration - threshdur : 0);


            // Finds the same middle character as StartFadeIn by counting in the same order. If no
            // character matches, for example in an empty paragraph, dropPos stays at the world
            // origin.
            int startnum = 0;
            Vector3 dropPos = Vector3.zero;
            // 半円移動の起点となる場所
            foreach (var o in p.Words)
            {
                foreach (var temp in o)
                {
                    if (fadeinStartNum == startnum)
                    {
                        // This is the world position right after the random y is set, before the
                        // inward tween has moved the paragraph.
                        dropPos = temp.transform.position;
                    }
                    startnum++;
                }
            }

            // 半円移動が始点
            Vector3 fall = dropPos + new Vector3(1, 1, 0).normalized * 500;

            // 半円移動を作るアニメーション
            createRainPrimitive(p.Duration * 0.5f, fall, dropPos, size);
            LeanTween.delayedCall(gameObject, p.Duration * 0.5f, () =>
            {
                createRainPrimitive(p.Duration * 0.5f, fall, dropPos, size);
            });
        }

        private void StartAnimation()
        {
            _text.Alpha = 0;  // 文字の透明度を0にして、文字が見えないように

            // Running delay offset: durations of 1.6 and 2.0 s start the paragraphs at 0 and 1.6
            // s.
            float dur = 0.0f;
            foreach (var temp in _paragraphs)
            {
                StartFadeIn(temp, dur); //　フェードイン
                dur += temp.Duration;
            }
        }

        private void createRainPrimitive(float duration, Vector3 start, Vector3 end, float radius)
        {
            // Each primitive is parented to this motion, shares its curve instances and plays
            // once.
            RainPrimitive primitive = MotionCycleGraphics.CreateRainPrimitive(transform);
            primitive.LineInAnimationCurve = LineInAnimationCurve;
            primitive.LineOutAnimationCurve = LineOutAnimationCurve;
            primitive.CircleAnimationCurve = CircleAnimationCurve;
            primitive.CircleFadeOutAnimationCurve = CircleFadeOutAnimationCurve;
            primitive.IsLoop = false;

            // 雨のアニメーションを開始
            primitive.StartAnimation(Mathf.Min(duration, 0.9f), start, end, radius);
        }


        private void Update()
        {
            // Pressing s calls StartAnimation again, which adds a new set of tweens on top of any
            // still running.
            if (Input.GetKeyDown("s"))
            {
                StartAnimation();
            }
            if (Input.GetKeyDown("d"))
            {
                // Pressing d logs every curve through MotionCycleGraphics.
                MotionCycleGraphics.DebugLogAnimationCurve(MoveInnerACurve, "move inner");
                MotionCycleGraphics.DebugLogAnimationCurve(LineInAnimationCurve, "rainIn");
                MotionCycleGraphics.DebugLogAnimationCurve(LineOutAnimationCurve, "rainOut");
                MotionCycleGraphics.DebugLogAnimationCurve(CircleAnimationCurve, "circleIn");
                MotionCycleGraphics.DebugLogAnimationCurve(CircleFadeOutAnimationCurve, "circleOut");
                MotionCycleGraphics.DebugLogAnimationCurve(LineFadeOutAnimationCurve, "text line fadeout");
            }
        }

        /// <summary>
        /// Takes no action on word start events.
        /// </summary>
        public void OnExWordStart(LyricElement el)
        {
        }
    }
}
