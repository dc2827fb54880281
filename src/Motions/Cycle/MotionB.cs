/*
 * Shows one lyric line as one or two paragraphs of words. Each paragraph appears behind a slash
 * effect and slides sideways, and the object removes itself when the line's time is up. Init
 * builds the curves, lays the line out as a text mesh and splits its words into two halves,
 * merging them back when either half is too short. It then creates one SlashMotion per paragraph
 * and starts the animation. StartAnimation drives the first paragraph at once from a random
 * anchor, and places the second below it, delayed until most of the first paragraph's Duration has
 * passed. CalculateParagraphMoveValue turns a paragraph's position and width into a signed
 * sideways travel distance.
 */
using DarkTonic.MasterAudio;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Parsers;
using LyricSpeaker.Text;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Cycle
{
    public class MotionB : BaseMotion
    {
        /// <summary>
        /// Laid-out mesh of the whole line, whose child words, indexed 0 to ChildCount - 1, are
        /// handed to the paragraphs.
        /// </summary>
        LyricTextMesh _text;

        /// <summary>
        /// Holds one or two paragraphs after Init, and index 0 is the one animated first.
        /// </summary>
        List<LyricTextExpantedParagraph> _paragraphs = new List<LyricTextExpantedParagraph>();

        /// <summary>
        /// One SlashMotion per paragraph, matched by index, so it must stay the same length as
        /// _paragraphs.
        /// </summary>
        List<SlashMotion> _slashMotions = new List<SlashMotion>();

        /// <summary>
        /// These public curves are overwritten by InitAnimationCurves on every Init, so values set
        /// in the Inspector do not survive.
        /// </summary>
        public AnimationCurve ParagraphMoveAnimationCurve;
        public AnimationCurve SlashMoveAnimationCurve;
        public AnimationCurve SlashOpenAnimationCurve;
        public AnimationCurve SlashFadeOutAnimationCurve;
        public AnimationCurve MaskFadeoutAnimationCurve;

        public override void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true)
        {
            // Curves are built first because StartAnimation, called at the end of Init, reads
            // them.
            InitAnimationCurves();


            _text = LyricTextMesh.Create(line, font, 200, LyricTextMeshOrigin.Center);
            _text.gameObject.layer = gameObject.layer;
            _text.Color = UnityEngine.Color.white;
            _text.transform.SetParent(transform);
            _text.transform.localPosition = new UnityEngine.Vector3(0, 0, 0);

            // The motion lasts until the next line begins, so any gap after this line is included,
            // and only a line with no successor falls back to its own Duration.
            Duration = line.Next != null ? line.Next.Start - line.Start : line.Duration;
            // Every timing below uses ClampedDuration, which caps the motion at 10 s and floors it
            // at 0, so a 14 s gap still animates for only 10 s.
            ClampedDuration = UnityEngine.Mathf.Clamp(Duration, 0, 10);

            _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
            _paragraphs.Last().Init(1000, 200, IsLangJa ? 0 : 60);
            _paragraphs.Last().IsMask = false;
            // Words split at the rounded-up midpoint: with 5 words divWordIndex is 3, so words 0
            // to 2 go to the first paragraph and words 3 to 4 to the second.
            var divWordIndex = Mathf.CeilToInt(_text.ChildCount / 2f);
            for (int i = 0; i < _text.ChildCount; i++)
            {
                _paragraphs.Last().AddWord(_text[i]);
                // No new paragraph is opened after the last word, so a single-word line
                // (divWordIndex 1) keeps just one paragraph.
                if (i + 1 < _text.ChildCount)
                {
                    if (i + 1 == divWordIndex)
                    {
                        _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
                        _paragraphs.Last().Init(1000, 200, IsLangJa ? 0 : 60);
                        _paragraphs.Last().IsMask = false;
                    }
                }
            }

            if (_paragraphs.Count >= 2)
            {
                // If either half is shorter than 1.3 s, both halves are merged into one enlarged
                // paragraph, so the two-paragraph layout appears only when both halves are long
                // enough.
                if ((_paragraphs.First()).Duration < 1.3f || (_paragraphs.Last()).Duration < 1.3f)
                {
                    _paragraphs.First().DrawAreaWidth = 1200f;
                    _paragraphs.First().DrawAreaHeight = 350;
                    foreach (var w in _paragraphs.Last().Words)
                    {
                        _paragraphs.First().AddWord(w);
                    }
                    // Index 1 is the only other entry, since the split makes at most two
                    // paragraphs.
                    _paragraphs.RemoveAt(1);
                }
            }

            for (int i = 0; i < _paragraphs.Count; i++)
            {
                // Slashes are created after the merge, so their count matches the final paragraph
                // count.
                _slashMotions.Add(Constants.CreateGameObject(transform, "slashs").AddComponent<SlashMotion>().Init(200));
            }

            StartAnimation();

            // The GameObject is destroyed once ClampedDuration elapses, whatever tweens are still
            // running.
            LeanTween.delayedCall(gameObject, ClampedDuration, () => Destroy(gameObject));
        }

        void InitAnimationCurves()
        {
            // Each inner list is one row of numbers passed to
            // MotionCycleGraphics.CreateAnimationCurve, which builds the curve from the rows.
            var slashMove = new List<List<float>>
            {
                new List<float>() {
                    0, 0, 0, 1, 1
                },
                new List<float>() {
                    0, 0.1130776f, 0.8042841f, 3.103721f, 3.103721f
                },
                new List<float>() {
                    1f, 0.1572101f, 0.9041773f, 1.037497f, 1.176419f
                },
                new List<float>() {
                    1f, 0.3015817f, 0.9857584f, -0.01788139f, -0.01788139f
                },
                new List<float>() {
                    0f, 0.4444934f, 1f, 0.1538724f, 0.1538724f
                }
            };

            var slashOpen = new List<List<float>>
            {
                new List<float>() {
                    0, 0, 0, 10.58777f, 10.58777f
                },
                new List<float>() {
                    0, 0.1085791f, 0.7492161f, 3.457367f, 3.457367f
                },
                new List<float>() {
                    0, 0.367233f, 1f, 0.4705748f, 0.4705748f
                }
            };

            var maskFadeOut = new List<List<float>>
            {
                new List<float>() {
                    0, 0.1f, 0, 0.9927693f, 0.9927693f
                },
                new List<float>() {
                    0f, 0.43233f, 1f, 5.144364f, 5.144364f
                }
            };

            var paragraphMove = new List<List<float>>
            {
                new List<float>() {
                    0, 0, 0, 7.984025f, 7.984025f
                },
                new List<float>() {
                    0, 0.1057695f, 0.5190779f, 3.734848f, 3.734848f
                },
                new List<float>() {
                    1f, 0.1795709f, 0.7201864f, 2.015149f, 1.741183f
                },
                new List<float>() {
                    1f, 0.2837943f, 0.8242134f, 0.2330016f, 0.241594f
                },
                new List<float>() {
                    0f, 1f, 1f, 0.3240176f, 0.3240176f
                }
            };

            var slashFadeOut = new List<List<float>>
            {
                new List<float>() {
                    0, 0, 0, 2.715536f, 2.715536f
                },
                new List<float>() {
                    0, 1f, 1f, 0.3219802f, 0.3219802f
                }
            };

            ParagraphMoveAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(paragraphMove);
            SlashMoveAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(slashMove);
            SlashOpenAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(slashOpen);
            SlashFadeOutAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(slashFadeOut);
            MaskFadeoutAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(maskFadeOut);
        }

        void StartAnimation()
        {
            var count = 0;
            // With two paragraphs the anchor stays left of centre (x in -100..0) and between -50
            // and 300 vertically, leaving room below for the second paragraph; a single paragraph
            // may sit within ±100 in x and ±200 in y.
            var anchor = new Vector3((_paragraphs.Count == 2) ? UnityEngine.Random.Range(-100f, 0f) : UnityEngine.Random.Range(-100f, 100f), _paragraphs.Count == 2 ? UnityEngine.Random.Range(300f, -50f) : UnityEngine.Random.Range(200f, -200f), 0);
            _text.Alpha = 1;
            foreach (var p in _paragraphs)
            {
                // Paragraphs start invisible and appear only through their
                // FadeInRandom_CenterStart calls.
                p.Alpha = 0;
                if (count == 0)
                {
                    var pos = anchor;
                    p.LocalPosition = pos;
                    float dist = 0;
                    if (_paragraphs.Count == 2)
                    {
                        // With two paragraphs the first one always travels left, because isLeft
                        // true yields a negative distance.
                        dist = CalculateParagraphMoveValue(p, true);
                    }
                    else
                    {
                        // A single paragraph right of centre heads left, and one at or left of
                        // centre heads right, shortened to 80% of the computed distance.
                        var isLeft = pos.x > 0;
                        dist = CalculateParagraphMoveValue(p, isLeft);
                        dist *= 0.8f;
                    }
                    // Slash opening time is 20% of the motion capped at 1.2 s: a ClampedDuration
                    // of 4 gives 0.8 s, and one of 10 gives 1.2 s.
                    var slDelay = UnityEngine.Mathf.Min(ClampedDuration * 0.2f, 1.2f);
                    // Only 55% of the distance is travelled; for a single paragraph pos.x is added
                    // as well, so its target x becomes 2 * pos.x + dist * 0.55.
                    var add = new Vector3(_paragraphs.Count == 2 ? dist * 0.55f : (dist * 0.55f) + pos.x, 0f, 0f);
                    _slashMotions[count].Fadein(0f);
                    // The slash fades in at once and opens to 55% of the paragraph's visible
                    // width, the text fades in over 80% of slDelay, and then the slash fades out.
                    _slashMotions[count].Open(p.VisibleWidth * 0.55f, slDelay, SlashOpenAnimationCurve);
                    p.FadeInRandom_CenterStart(slDelay * 0.8f, 0);
                    _slashMotions[count].FadeOut(slDelay * 0.8f, slDelay * 0.9f, SlashFadeOutAnimationCurve);
                    p.Move(pos + add, ClampedDuration, 0, moveCurve: ParagraphMoveAnimationCurve);
                    // The slash uses the same offset, curve and time as the paragraph, so the two
                    // stay aligned while moving.
                    _slashMotions[count].Move(p.LocalPosition, p.LocalPosition + add, ClampedDuration, ParagraphMoveAnimationCurve);
                    // Fade-out timing comes from ClampedDuration, using 20% of it capped at 2 s
                    // together with 80% of it.
                    p.FadeOutRandom(UnityEngine.Mathf.Min(ClampedDuration * 0.2f, 2f), ClampedDuration * 0.8f);
                }
                else
                {
                    // The second paragraph's centre sits below the first by half of each
                    // paragraph's height plus 80 units, measured from the anchor.
                    var paragraphY = _paragraphs.First().VisibleHeight / 2f + p.VisibleHeight / 2f;
                    var endX = _paragraphs.First().VisibleWidth;
                    var endPoint = new Vector3(endX / 4f, -paragraphY - 80, 0) + anchor;
                    // The second paragraph waits for 80% of the first paragraph's Duration and
                    // then animates over whatever remains of ClampedDuration.
                    var showDuration = _paragraphs.First().Duration * 0.8f;
                    var duration = ClampedDuration - showDuration;
                    var openDuration = Mathf.Min(duration * 0.2f, 1.2f);
                    // Its x is random in 0..150 rather than taken from the anchor, while
                    // endPoint.y already includes the anchor's y.
                    p.LocalPosition = new Vector3(UnityEngine.Random.Range(0f, 150f), endPoint.y, 0);
                    // isLeft false makes the second paragraph travel right, opposite to the first.
                    var dist = CalculateParagraphMoveValue(p, false);
                    var moveDistance = new Vector3(dist * 0.55f, 0);
                    var slash = _slashMotions[count];
                    // The slash is positioned now, so it is already in place when the delayed call
                    // fires.
                    slash.gameObject.transform.localPosition = p.LocalPosition;
                    // The delayed call is tied to the paragraph's GameObject and reads
                    // p.LocalPosition when it fires, not when it is scheduled.
                    LeanTween.delayedCall(p.gameObject, showDuration, () =>
                    {
                        slash.Fadein(0f);
                        slash.Move(p.LocalPosition, endPoint + moveDistance, duration, ParagraphMoveAnimationCurve);
                        slash.Open(p.VisibleWidth * 0.55f, openDuration, SlashOpenAnimationCurve);
                        p.FadeInRandom_CenterStart(openDuration * 0.8f, 0);
                        slash.FadeOut(openDuration * 0.8f, openDuration * 0.9f, SlashFadeOutAnimationCurve);
                        p.Move(endPoint + moveDistance, duration, 0, moveCurve: ParagraphMoveAnimationCurve);
                        p.FadeOutRandom(Mathf.Min(duration * 0.2f, 2f), duration * 0.8f);
                    });
                }

                count++;
            }
        }

        /// <summary>
        /// Returns a signed sideways distance based on the gap between the paragraph and half the
        /// screen width: leftward results are scaled by -0.8 and rightward ones by 0.75. With
        /// Screen.width 1920, pos.x -50, visible width 400 and isLeft true: 960 - (200 + 50) = 710,
        /// and 710 × -0.8 = -568.
        /// </summary>
        float CalculateParagraphMoveValue(LyricTextExpantedParagraph p, bool isLeft)
        {
            float dist = 0;
            var pos = p.LocalPosition;
            var visWidth = p.VisibleWidth;
            if (isLeft)
            {
                if (pos.x > 0)
                {
                    dist = Screen.width / 2f + pos.x;
                }
                else
                {
                    dist = Screen.width / 2f - (visWidth / 2f - pos.x);
                }
            }
            else
            {
                // Heading right, a paragraph right of centre subtracts its x and half its width:
                // with x 100 and width 400, 960 - (100 + 200) = 660, which scales to 495.
                if (pos.x > 0)
                {
                    dist = Screen.width / 2f - (pos.x + visWidth / 2f);
                }
                else
                {
                    dist = Screen.width / 2f - pos.x;
                }
            }
            dist *= isLeft ? -0.8f : 0.75f;
            return dist;
        }
        /// <summary>
        /// Debug keys: D logs every curve built in InitAnimationCurves, and S runs StartAnimation
        /// again with a new random anchor on the same paragraphs and slashes.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown("d"))
            {
                MotionCycleGraphics.DebugLogAnimationCurve(ParagraphMoveAnimationCurve, "paragraphmove");
                MotionCycleGraphics.DebugLogAnimationCurve(SlashMoveAnimationCurve, "slashmove");
                MotionCycleGraphics.DebugLogAnimationCurve(SlashOpenAnimationCurve, "open");
                MotionCycleGraphics.DebugLogAnimationCurve(SlashFadeOutAnimationCurve, "fadeout");
                MotionCycleGraphics.DebugLogAnimationCurve(MaskFadeoutAnimationCurve, "mask");
            }

            if (Input.GetKeyDown("s"))
            {
                StartAnimation();
            }
        }

        public void OnExWordStart(LyricElement el)
        {
        }
    }
}
