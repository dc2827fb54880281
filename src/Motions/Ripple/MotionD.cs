/*
 * Shows one lyric line word by word. Init makes the text transparent, starts a row of fading
 * background vibration circles, and schedules AddMotion for each word at the running sum of the
 * earlier word durations. AddMotion places the word, drops a dot and expanding rings there through
 * CreateRipples, pops each character in after the one before, and fades each line out near the
 * word's end. The motion object, with all its tweened children, is destroyed 1.2 × Duration after
 * Init.
 */
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Text;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// 単語ごとに、水滴が落ちたようにその場所から波紋 (同心円) が広がり、
    /// 文字が波紋の中心から一文字ずつ浮かび上がる
    /// 単語の終わりに文字は少し膨らみながら消える
    /// </summary>
    public class MotionD : BaseMotion
    {
        public int RippleNum = 3;

        private LyricTextMesh _text;
        private List<ExtendWord> _words;
        private List<CircleFillDotMesh> _vibrationCircles = new List<CircleFillDotMesh>();
        /// <summary>
        /// Running angle shared by the AddMotion calls; each word advances it about a quarter turn,
        /// so successive words circle the centre.
        /// </summary>
        private float _angle;

        public override void Init(LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs)
        {
            _words = extendTextMeshs.Words;
            _text = text;
            _text.gameObject.layer = this.gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);
            _text.Color = new Color(1, 1, 1, 0);
            // When a next line exists, the span runs to that line's start, so the gap after this
            // line belongs to this motion; the last line uses its own duration.
            this.Duration = text.Element.Next != null ? text.Element.Next.Start - text.Element.Start : text.Element.Duration;

            LeanTween.delayedCall(this.gameObject, this.Duration * 1.2f, () =>
            {
                Destroy(this.gameObject);
            });

            _angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);

            //背景で振動する円の列
            float startX = UnityEngine.Random.Range(-400f, 0f);
            // Y lies 300–350 units above or below the centre, chosen by a coin flip.
            float startY = UnityEngine.Random.Range(300f, 350f) * (UnityEngine.Random.Range(0, 2) == 0 ? 1f : -1f);
            _vibrationCircles = CircleMesh.CreateVibrationCircles(transform, Duration, startX, startY, new Vector3(-0.3f, 0, 0));
            foreach (CircleFillDotMesh circle in _vibrationCircles)
            {
                circle.FadeOut(Duration * 0.2f, Duration * 0.8f);
            }

            float delay = 0;

            foreach (ExtendWord word in _words)
            {
                // The last word fills what remains of the line, capped at 8 s; for example
                // Duration 10 and delay 4 give 6. The 0.3 floor also catches a remainder that is
                // zero or negative.
                float wordMotionDuration = word.Index == _words.Count - 1 ? Mathf.Min(Duration - delay, 8f) : word.Duration;
                wordMotionDuration = Mathf.Max(wordMotionDuration, 0.3f);

                LeanTween.delayedCall(this.gameObject, delay, () =>
                {
                    AddMotion(word, wordMotionDuration);
                });

                // The delay adds the lyric durations, not the clamped motion durations, so each
                // word still starts on its lyric timing.
                delay += word.Duration;
            }
        }

        public void AddMotion(ExtendWord word, float duration)
        {
            Vector3 pos = Vector3.zero;
            Vector2 area = new Vector2(UnityEngine.Random.Range(650f, 750f), 400f);

            // A single word stays at the centre in a wider area. With several words, each sits on
            // an ellipse whose radius is 150–300 across and 60–150 up and down.
            if (_words.Count > 1)
            {
                // A quarter turn plus up to ±18 degrees.
                _angle += Mathf.PI * 0.5f + UnityEngine.Random.Range(-Mathf.PI * 0.1f, Mathf.PI * 0.1f);
                float distance = UnityEngine.Random.Range(150f, 300f);
                float height = UnityEngine.Random.Range(60f, 150f);
                pos = new Vector3(Mathf.Cos(_angle) * distance, Mathf.Sin(_angle) * height, 0);
                area = new Vector2(UnityEngine.Random.Range(500f, 600f), 300f);
            }

            word.UpdatePosition(pos, area.x, area.y, 60f, MultipleLineStyle.LeftCenterRight);

            CreateRipples(pos, duration);

            // Fade-in takes 30% of the duration, up to 0.8 s; fade-out takes the last 20%, up to 1
            // s. For example, duration 2 gives 0.6 s in, and 0.4 s out starting at 1.6 s.
            float fadeInDuration = Mathf.Min(duration * 0.3f, 0.8f);
            float fadeOutDuration = Mathf.Min(duration * 0.2f, 1f);
            float fadeOutDelay = duration - fadeOutDuration;

            int charCount = 0;
            foreach (LyricTextMeshElement line in word.Child)
            {
                // A line with no character children is animated as one unit, so it counts as one.
                charCount += Mathf.Max(line.ChildCount, 1);
            }
            // Character starts are spread over 30% of the duration but are never more than 0.08 s
            // apart; duration 2 with 10 characters gives min(0.06, 0.08) = 0.06.
            float charDelay = Mathf.Min(duration * 0.3f / charCount, 0.08f);

            int index = 0;
            foreach (LyricTextMeshElement line in word.Child)
            {
                // The scale is read at layout size, so the 15% fade-out growth is relative to it.
                Vector3 lineScale = line.transform.localScale;
                if (line.ChildCount == 0)
                {
                    SetCharacterMotion(line, fadeInDuration, index * charDelay);
                    // index is not reset per line, so the stagger carries on from one line into
                    // the next.
                    index++;
                }
                else
                {
                    foreach (LyricTextMeshElement ch in line)
                    {
                        SetCharacterMotion(ch, fadeInDuration, index * charDelay);
                        index++;
                    }
                }
                SetFadeOutMotion(line, lineScale * 1.15f, fadeOutDuration, fadeOutDelay);
            }
        }

        /// <summary>
        /// 単語の位置から広がる同心円
        /// </summary>
        private void CreateRipples(Vector3 pos, float duration)
        {
            // Rings start up to 0.4 s apart (15% of the duration) and each one expands over 90% of
            // the duration, up to 3 s.
            float rippleInterval = Mathf.Min(duration * 0.15f, 0.4f);
            float rippleDuration = Mathf.Min(duration * 0.9f, 3f);
            float radius = _words.Count == 1 ? UnityEngine.Random.Range(450f, 550f) : UnityEngine.Random.Range(300f, 400f);
            int num = _words.Count == 1 ? RippleNum + 1 : RippleNum;

            //水滴
            CircleFillMesh drop = CircleMesh.CreateFillCircle(this.transform, Constants.CENTER_DOT_RADIUS, 1f);
            drop.transform.localPosition = new Vector3(pos.x, pos.y, 0);
            // The drop shrinks and fades together over two ring intervals, at least 0.1 s, and is
            // then destroyed.
            LeanTween.value(drop.gameObject, 1f, 0f, Mathf.Max(rippleInterval * 2f, 0.1f)).setOnUpdate((float s) =>
            {
                drop.Scale = s;
                drop.Alpha = s;
            }).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
            {
                Destroy(drop.gameObject);
            });

            for (int i = 0; i < num; i++)
            {
                // Each later ring is 15% larger: four rings of radius r are r, 1.15r, 1.3r and
                // 1.45r.
                CircleLineMsh circle = CircleMesh.CreateLineCircleMsh(this.transform, radius * (1f + i * 0.15f), 1f);
                circle.transform.localPosition = new Vector3(pos.x, pos.y, 0);
                circle.Scale = 0f;
                circle.Alpha = 0f;
                circle.UpdateVertex();
                circle.UpdateStyle();

                float circleDelay = i * rippleInterval;
                // Each later ring starts 0.2 fainter, so four rings start at 1, 0.8, 0.6 and 0.4.
                float startAlpha = 1f - i * 0.2f;

                LeanTween.value(circle.gameObject, 0f, 1f, rippleDuration).setOnUpdate((float s) =>
                {
                    circle.Scale = s;
                }).setDelay(circleDelay).setEase(LeanTweenType.easeOutCirc);

                // Both tweens share the same delay and length, so destroying the ring when this
                // one completes ends both.
                LeanTween.value(circle.gameObject, startAlpha, 0f, rippleDuration).setOnUpdate((float a) =>
                {
                    circle.Alpha = a;
                }).setDelay(circleDelay).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
                {
                    Destroy(circle.gameObject);
                });
            }
        }

        private void SetCharacterMotion(LyricTextMeshElement ch, float duration, float delay)
        {
            // The laid-out scale is captured before zeroing so the overshooting pop-in returns to
            // it.
            Vector3 scale = ch.transform.localScale;
            ch.transform.localScale = Vector3.zero;
            ch.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-30f, 30f));
            ch.Color = new Color(1, 1, 1, 0);

            LeanTween.scale(ch.gameObject, scale, duration).setDelay(delay).setEase(LeanTweenType.easeOutBack);
            LeanTween.rotateLocal(ch.gameObject, Vector3.zero, duration).setDelay(delay).setEase(LeanTweenType.easeOutCubic);
            LeanTween.value(ch.gameObject, 0f, 1f, duration).setOnUpdate((float a) =>
            {
                ch.Color = new Color(1, 1, 1, a);
            }).setDelay(delay).setEase(LeanTweenType.easeOutSine);
        }

        private void SetFadeOutMotion(LyricTextMeshElement line, Vector3 scale, float duration, float delay)
        {
            LeanTween.scale(line.gameObject, scale, duration).setDelay(delay).setEase(LeanTweenType.easeOutCubic);
            LeanTween.value(line.gameObject, 1f, 0f, duration).setOnUpdate((float a) =>
            {
                line.Color = new Color(1, 1, 1, a);
            }).setDelay(delay).setEase(LeanTweenType.easeInQuart);
        }
    }
}
