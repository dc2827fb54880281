/*
 * Shows one lyric line as three paragraphs that slide in one after another, each with a horizontal
 * rule that sweeps across, then tilts the camera and clears the first two paragraphs while the
 * third plays out. Init builds the text mesh, the rules and the easing curves. It starts the
 * sequence only when the text splits into exactly three paragraphs and the last one lasts more
 * than one second. Whether or not the sequence starts, Init schedules the object's destruction
 * after ClampedDuration. StartAnimation lays everything out through InitValues, then schedules
 * every tween up front, each timed from the paragraph durations.
 */
using UnityEngine;
using System.Collections.Generic;
using LyricSpeaker.Text;
using System.Linq;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Cycle
{
    public class MotionE : BaseMotion
    {
        LyricTextMesh _text = null;
        List<LyricTextExpantedParagraph> _paragraphs = new List<LyricTextExpantedParagraph>();
        PrimitiveLine _centerLine = null;
        PrimitiveLine _topLine = null;
        PrimitiveLine _bottomLine = null;
        /// <summary>
        /// Width of the layout band, centred on x = 0. The rules run from -550 to 550, and
        /// paragraphs are aligned against its edges.
        /// </summary>
        float _maxWidth = 1100f;

        public AnimationCurve FadeinFirstLineACurve;
        public AnimationCurve LineStartACurve;
        public AnimationCurve LineEndACurve;
        public AnimationCurve RotateACurve;
        Camera _camera = null;

        public override void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true)
        {
            // Expects a child named "Camera" under this object's parent; the rotate animation
            // tilts that camera.
            _camera = transform.parent.Find("Camera").GetComponent<Camera>();

            _text = LyricTextMesh.Create(line, font, 300f, LyricTextMeshOrigin.Center, 0f);
            _text.gameObject.layer = gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);

            _text.transform.localPosition = new Vector3(0f, 0f, 0f);
            _centerLine = MotionCycleGraphics.CreatePrimitiveLine(transform);
            _topLine = MotionCycleGraphics.CreatePrimitiveLine(transform);
            _bottomLine = MotionCycleGraphics.CreatePrimitiveLine(transform);

            // Time until the next lyric line starts, or this line's own duration when it is the
            // last line. ClampedDuration caps it at 10 s, so the object never lives longer than
            // that.
            Duration = line.Next != null ? line.Next.Start - line.Start : line.Duration;
            ClampedDuration = Mathf.Min(Duration, 10f);

            // For example, 20 glyph children give a value of 6 (floor of 20 / 3).
            int paragraphMaxPos = Mathf.FloorToInt(_text.ChildCount / 3f);
            _paragraphs = Constants.CreateParagrap(transform, _text, 900f, 560f - 450f, 60f, paragraphMaxPos, IsLangJa);
            // When the text splits into three paragraphs, every one is set to the smallest of the
            // three scales, so all three render at the same size.
            if (_paragraphs.Count == 3)
            {
                float scale = Mathf.Min(_paragraphs[0].Scale, _paragraphs[1].Scale);
                scale = Mathf.Min(scale, _paragraphs[2].Scale);
                foreach (var p in _paragraphs)
                {
                    p.UpdateScale(scale);
                }
            }

            // The text starts invisible. If the sequence does not start, it stays hidden until the
            // object is destroyed.
            _text.Alpha = 0f;

            FadeinFirstLineACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>> {
                new List<float>{0f, 0f, 0f, 5.965033f, 5.965033f},
                new List<float>{0f, 0.2740572f, 0.8081776f, 1.425065f, 1.425065f},
                new List<float>{1f, 0.3402796f, 0.8799496f, 0.8066814f, 0.6691667f},
                new List<float>{0f, 0.5081267f, 0.9625344f, 0.1066923f, 0.1066923f},
                new List<float>{0f, 1f, 1f, 0.1010743f, 0.1010743f}
            });

            LineStartACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>> {
                new List<float>{0f, 0f, 0.002563477f, 4.236784f, 4.236784f},
                new List<float>{0f, 0.7057163f, 1f, 0.09245989f, 0.09245989f},
            });

            LineEndACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>> {
                new List<float>{0f, 0.2971077f, 0f, 0.1992092f, 0.1992092f},
                new List<float>{0f, 1f, 1f, 2.597889f, 2.597889f},
            });

            RotateACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>> {
                new List<float>{0f, 0f, 0f, 0f, 0f},
                new List<float>{0f, 1f, 1f, 0f, 0f}
            });



            // The layout and timing in StartAnimation index paragraphs 0 to 2, so the sequence
            // runs only with exactly three.
            if (_paragraphs.Count == 3 && _paragraphs.Last().Duration > 1f)
            {
                StartAnimation();
            }

            LeanTween.delayedCall(gameObject, ClampedDuration, () =>
            {
                Destroy(gameObject);
            });
        }

        void InitValues()
        {
            float y = 300f;
            float pad = 20f;

            // Paragraph 0 is pushed left and paragraph 1 right. The offset is half the unused band
            // width, for example -(1100 - 500) / 2 = -300 for a 500-wide paragraph. Paragraphs 0
            // and 2 sit above the centre rule and paragraph 1 below it, each 20 units clear of it.
            float x = -(_maxWidth - _paragraphs[0].VisibleWidth) / 2f;
            _paragraphs[0].LocalPosition = new Vector3(x, (_paragraphs[0].VisibleHeight / 2f) + pad, 0f);

            x = (_maxWidth - _paragraphs[1].VisibleWidth) / 2f;
            _paragraphs[1].LocalPosition = new Vector3(x, -(_paragraphs[1].VisibleHeight / 2f) - pad, 0f);

            x = (_maxWidth - _paragraphs[2].VisibleWidth) / 2f;
            _paragraphs[2].LocalPosition = new Vector3(x, (_paragraphs[2].VisibleHeight / 2f) + pad, 0f);

            // The top rule sits just above paragraph 0's height. The bottom rule is placed from
            // paragraph 2's height, mirrored below zero.
            y = _paragraphs[0].VisibleHeight + pad;
            _topLine.UpdateVertex(new Vector3(-_maxWidth / 2f, y, 0f), new Vector3(_maxWidth / 2f, y, 0f), 3f);
            _centerLine.UpdateVertex(new Vector3(-_maxWidth / 2f, 0f, 0f), new Vector3(_maxWidth / 2f, 0f, 0f), 3f);
            y = -_paragraphs[2].VisibleHeight - pad;
            _bottomLine.UpdateVertex(new Vector3(-_maxWidth / 2f, y, 0f), new Vector3(_maxWidth / 2f, y, 0f), 3f);
        }

        void StartAnimation()
        {
            InitValues();

            // Example with paragraph durations of 2 s and 3 s: the first slide runs 2 + 1.5 = 3.5
            // s. The values passed next are 3 + 2 - 0.6 = 4.4 and 0.6. The third block starts at 5
            // s, and with ClampedDuration 10 it lasts min(4.98, 2) = 2 s.
            StartFirstLineAnimation(_paragraphs[0].Duration + _paragraphs[1].Duration * 0.5f);
            float fadeoutDuration = _paragraphs[0].Duration * 0.3f;
            float delay = _paragraphs[1].Duration + _paragraphs[0].Duration - fadeoutDuration;
            StartSecondLineAnimation(delay, fadeoutDuration);
            delay = _paragraphs[0].Duration + _paragraphs[1].Duration;
            float duration = ClampedDuration - delay;
            StartThirdLineAnimation(Mathf.Min(duration - 0.02f, 2f), delay);
            fadeoutDuration = _paragraphs[0].Duration * 0.5f;
            delay = _paragraphs[0].Duration + _paragraphs[1].Duration - fadeoutDuration;
            Vector3 lineStart = _centerLine.Start;
            Vector3 lineEnd = _centerLine.End;
            _centerLine.UpdateVertex(lineStart, lineStart, 3f);
            // With the same example, this waits 1 s and then grows the centre rule from its left
            // end over 4 s. The moving end follows LineStartACurve.
            LeanTween.value(_centerLine.gameObject, 0f, 1f, delay)
                .setOnUpdate((v) =>
                {
                    Vector3 np = Vector3.Lerp(lineStart, lineEnd, LineStartACurve.Evaluate(v));
                    _centerLine.UpdateVertex(np, lineStart, 3f);
                })
                .setDelay(fadeoutDuration);
            _centerLine.UpdateVertex(Vector3.zero, Vector3.zero, 0f);
            _bottomLine.UpdateVertex(Vector3.zero, Vector3.zero, 0f);
            _topLine.UpdateVertex(Vector3.zero, Vector3.zero, 0f);
        }

        public void StartFirstLineAnimation(float duration)
        {
            Vector3 to = _paragraphs[0].LocalPosition;
            // Paragraph 0 enters from the band's right edge (x = 550) to its laid-out x at the
            // same height.
            Vector3 start = new Vector3(_maxWidth / 2f, to.y, to.z);
            Vector3 lineStart = _topLine.End;
            Vector3 lineEnd = _topLine.Start;
            LeanTween.value(_paragraphs[0].gameObject, 0f, 1f, duration)
                .setOnUpdate((_v) =>
                {
                    Vector3 np = Vector3.Lerp(start, to, FadeinFirstLineACurve.Evaluate(_v));
                    _paragraphs[0].LocalPosition = np;
                    // Both ends of the top rule move from its right end to its left end. The
                    // leading end follows LineStartACurve and the trailing end follows
                    // LineEndACurve, so a segment sweeps across rather than simply growing.
                    Vector3 np01 = Vector3.Lerp(lineStart, lineEnd, LineStartACurve.Evaluate(_v));
                    Vector3 np02 = Vector3.Lerp(lineStart, lineEnd, LineEndACurve.Evaluate(_v));
                    _topLine.UpdateVertex(np01, np02, 3f);
                });

            // This tween has no delay, so the fade-in finishes within the first tenth of the
            // slide.
            LeanTween.value(_paragraphs[0].gameObject, 0f, 1f, duration * 0.1f)
                .setOnUpdate((_v) =>
                {
                    _paragraphs[0].Alpha = _v;
                });
        }


        public void StartSecondLineAnimation(float duration, float delay)
        {

            Vector3 to = _paragraphs[1].LocalPosition;
            Vector3 start = new Vector3(-_maxWidth / 2f, to.y, to.z);

            Vector3 lineStart = _bottomLine.Start;
            Vector3 lineEnd = _bottomLine.End;

            // The paragraph is moved to its entry point (x = -550) at once, so it does not sit at
            // its final position while the delay runs.
            _paragraphs[1].LocalPosition = start;
            LeanTween.value(_paragraphs[1].gameObject, 0f, 1f, duration)
                .setOnUpdate((_v) =>
                {
                    Vector3 np = Vector3.Lerp(start, to, FadeinFirstLineACurve.Evaluate(_v));
                    _paragraphs[1].LocalPosition = np;
                    Vector3 np01 = Vector3.Lerp(lineStart, lineEnd, LineStartACurve.Evaluate(_v));
                    Vector3 np02 = Vector3.Lerp(lineStart, lineEnd, LineEndACurve.Evaluate(_v));
                    // The bottom rule sweeps from its left end to its right end, opposite to the
                    // top rule.
                    _bottomLine.UpdateVertex(np01, np02, 3f);
                })
                .setDelay(delay);
            
            LeanTween.value(_paragraphs[1].gameObject, 0f, 1f, duration * 0.1f)
                .setOnUpdate((_v) =>
                {
                    _paragraphs[1].Alpha = _v;
                })
                .setDelay(delay);
        }

        public void StartThirdLineAnimation(float duration, float delay)
        {
            Vector3 to = _paragraphs[2].LocalPosition;
            Vector3 start = new Vector3(0f, to.y, to.z);
            // With duration 2: fadeoutDuration = 0.6 and lineDelay = min(0.6, 1) = 0.6. The slide
            // then starts 0.72 s after delay, lasts min(1.6, 0.8) = 0.8 s and eases out from x =
            // 0. Meanwhile the alpha rises over 0.7 s.
            var fadeoutDuration = duration * 0.3f;

            Vector3 lineStart = _topLine.Start;
            Vector3 lineEnd = _topLine.End;
            float lineDelay = Mathf.Min(duration * 0.3f, 1f);


            _paragraphs[2].LocalPosition = start;

            LeanTween.value(_paragraphs[2].gameObject, 0f, 1f, Mathf.Min(duration * 0.8f, 0.8f))
                .setOnUpdate((_v) =>
                {
                    Vector3 np = Vector3.Lerp(start, to, _v);

                    _paragraphs[2].LocalPosition = np;
                })
                .setDelay(delay + fadeoutDuration + lineDelay * 0.2f)
                .setEase(LeanTweenType.easeOutCubic);

            LeanTween.value(_paragraphs[2].gameObject, 0f, 1f, duration * 0.35f)
                .setOnUpdate((_v) =>
                {
                    _paragraphs[2].Alpha = _v;
                })
                .setDelay(delay + fadeoutDuration + lineDelay * 0.2f);

            // The top rule is reused here and sweeps left to right, starting lineDelay after
            // delay.
            LeanTween.value(_topLine.gameObject, 0f, 1f, duration * 0.3f)
                .setOnUpdate((_v) =>
                {
                    Vector3 np01 = Vector3.Lerp(lineStart, lineEnd, LineStartACurve.Evaluate(_v));
                    Vector3 np02 = Vector3.Lerp(lineStart, lineEnd, LineEndACurve.Evaluate(_v));
                    _topLine.UpdateVertex(np01, np02, 3f);
                })
                .setDelay(delay + lineDelay);

            Vector3 centerLineStart = new Vector3(-_maxWidth / 2f, 0f, 0f);
            Vector3 centerLineEnd = new Vector3(_maxWidth / 2f, 0f, 0f);
            // The tween counts 1 to 0, so 1 - _v rises from 0 to 1. That moves one end of the
            // centre rule from the left end toward the right end, which is held fixed, over the
            // last 30 % of duration.
            LeanTween.value(_paragraphs[2].gameObject, 1f, 0f, duration * 0.3f)
                .setOnUpdate((_v) =>
                {
                    Vector3 np01 = Vector3.Lerp(centerLineStart, centerLineEnd, LineStartACurve.Evaluate(1f - _v));
                    _centerLine.UpdateVertex(centerLineEnd, np01, 0f);
                })
                .setDelay(delay + duration * 0.7f);

            // Fades the third paragraph out over the final tenth of duration, so it is invisible
            // when duration ends.
            LeanTween.value(_paragraphs[2].gameObject, 1f, 0f, duration * 0.1f)
                .setOnUpdate((_v) =>
                {
                    _paragraphs[2].Alpha = _v;
                })
                .setDelay(delay + duration * 0.9f);

            // The camera turns during the same lineDelay window in which the top rule starts.
            StartRotateAnimation(lineDelay, delay);

            // Positions are read inside the delayed call, so the slide starts from wherever the
            // earlier tweens left paragraphs 0 and 1. They then drift toward ±220 (_maxWidth / 5)
            // and fade out over the first 30 % of that time.
            LeanTween.delayedCall(gameObject, delay + lineDelay, () =>
            {
                Vector3 ph01start = _paragraphs[0].LocalPosition;
                Vector3 ph01to = new Vector3(_maxWidth / 5f, ph01start.y, ph01start.z);
                Vector3 ph02start = _paragraphs[1].LocalPosition;
                Vector3 ph02to = new Vector3(-_maxWidth / 5f, ph02start.y, ph02start.z);


                LeanTween.value(gameObject, 0f, 1f, fadeoutDuration)
                    .setOnUpdate((v) =>
                    {
                        Vector3 np01 = Vector3.Lerp(ph01start, ph01to, FadeinFirstLineACurve.Evaluate(v));
                        _paragraphs[0].LocalPosition = np01;

                        Vector3 np02 = Vector3.Lerp(ph02start, ph02to, FadeinFirstLineACurve.Evaluate(v));
                        _paragraphs[1].LocalPosition = np02;
                    });
                var ar = fadeoutDuration * 0.3f;
                LeanTween.value(gameObject, 0f, 1f, ar)
                    .setOnUpdate((v) =>
                    {
                        var a = 1f - v;
                        _paragraphs[0].Alpha = a;
                        _paragraphs[1].Alpha = a;
                    });
            });

            // Resets the camera tilt once the third block's duration has passed after its delay.
            LeanTween.delayedCall(gameObject, duration + delay, () =>
            {
                _camera.transform.eulerAngles = Vector3.zero;
            });
        }

        public void StartRotateAnimation(float duration, float delay)
        {
            Vector3 start = new Vector3(0f, 0f, -45f);
            Vector3 to = new Vector3(0f, 0, 45f);

            // The -45° tilt is applied immediately, not after the delay, so the camera stays
            // tilted from the moment the sequence is scheduled until the tween starts.
            _camera.transform.localEulerAngles = start;

            LeanTween.value(_camera.gameObject, 0f, 1f, duration)
                .setOnUpdate((_v) =>
                {
                    Vector3 np = Vector3.Lerp(start, to, RotateACurve.Evaluate(_v));
                    _camera.transform.localEulerAngles = np;
                })
                .setDelay(delay);
        }


        public void OnExWordStart(LyricElement el)
        {

        }


        /// <summary>
        /// "s" replays the whole sequence from the current layout; "d" logs the four curves.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown("s"))
            {
                StartAnimation();
            }

            if (Input.GetKeyDown("d"))
            {
                MotionCycleGraphics.DebugLogAnimationCurve(FadeinFirstLineACurve, "firstLine");
                MotionCycleGraphics.DebugLogAnimationCurve(LineStartACurve, "lineStart");
                MotionCycleGraphics.DebugLogAnimationCurve(LineEndACurve, "lineEnd");
                MotionCycleGraphics.DebugLogAnimationCurve(RotateACurve, "rotate");
            }
        }

    }
}
