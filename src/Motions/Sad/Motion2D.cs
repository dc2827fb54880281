/*
 * Shows one lyric line as up to two parts, with extra shapes drawn behind them. The first part is
 * placed at the lower left, and its glyphs slide back from the right. The second part is added
 * above it once 70% of the first part's time has passed, and each of its glyphs drops into place
 * at its own timing. OnLineStart runs the sequence as a coroutine, so the wait before the second
 * part does not block the caller. Remove grows the whole object slightly while fading it out, then
 * destroys it.
 */
using System.Collections;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    internal class Motion2D : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // The exit is capped at 0.8 s: a duration of 2 gives 0.8, and 0.5 gives 0.5. The
            // scale, the fade and the wait below all use this one length, so everything finishes
            // before Destroy.
            var totalExitTime = Mathf.Min(duration, 0.8f);
            LeanTween.scale(gameObject, Vector3.one * 1.1f, totalExitTime)
                .setEase(Param.EaseBasic);
            FadeOutAll(gameObject, 0.0f, totalExitTime);
            yield return new WaitForSeconds(totalExitTime);
            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = false;
            base.OnLineStart(line, atlas);

            // The effects span the whole line's duration, not just the first part's.
            AddEffect(line.Duration);

            // The line splits into one or two parts. The Length check below covers the case of a
            // single part.
            var lines = line.SplitElement(2);
            AddFirstLine(lines[0], atlas,
                delay: lines[0].DurationUntilNext());

            if (lines.Length > 1)
            {
                var firstEnd = lines[0].Duration;
                // The second part appears at 70% of the first part's duration: a 2 s first part
                // brings it in at 1.4 s.
                yield return new WaitForSeconds(firstEnd * 0.7f);
                AddSecondLine(lines[1], atlas, firstEnd);
            }
        }

        private void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas, float delay)
        {
            var t = CreateMesh(line, atlas, relativeScale: 100.0f);
            var isJapanese = IsJapanese(line.Data);
            t.Align(HorizontalAlign.Left, VerticalAlign.Baseline);
            if (isJapanese)
            {
                // Only Japanese text has its kana shrunk to half size, kept on the baseline.
                Motion.ResizeKana(t, 0.5f, VerticalAlign.Baseline);
            }

            var transform = t.transform;
            // The fit scale from GetAspect is reduced a further 30%. The mesh then moves 45% of
            // the screen width left and 35% of the height down.
            transform.localScale *= GetAspect(t) * 0.7f;
            transform.Translate(
                Screen.width * -0.45f,
                Screen.height * -0.35f, 0);

            // Fades in over the first half of this part's duration.
            FadeIn(t, 0, line.Duration * 0.5f);

            var durationNextLine = line.DurationUntilNextLine();
            if (isJapanese)
            {
                // Each nested glyph is pushed right by 30 + 10 × count and tilted by a random
                // whole-number angle from -30 to 29. For example, the 6th glyph (count 5) starts
                // 80 units right. Later glyphs therefore travel farther in the same time, which
                // spreads them out while they settle.
                var count = 0;
                foreach (LyricTextMeshElement c in t)
                {
                    foreach (LyricTextMeshElement e in c)
                    {
                        var image = e as Component;
                        // The resting x is read before the offset, so the tween returns the glyph
                        // to exactly where Align put it.
                        var x = image.transform.localPosition.x;
                        image.transform.Translate(30 + count * 10, 0, 0);
                        image.transform.Rotate(0, 0, Random.Range(-30, 30));


                        LeanTween.moveLocalX(image.gameObject, x, durationNextLine)
                            .setEase(Param.EaseBasic);

                        LeanTween.rotateLocal(image.gameObject, Vector3.zero, durationNextLine)
                            .setEase(Param.EaseBasic);

                        ++count;
                    }
                }
            }
            else
            {
                // Non-Japanese text moves top-level elements instead, each offset by 50 + 20 ×
                // count, with no tilt.
                var count = 0;
                foreach (LyricTextMeshElement c in t)
                {
                    var image = c as Component;
                    var x = image.transform.localPosition.x;
                    image.transform.Translate(50 + count * 20, 0, 0);

                    LeanTween.moveLocalX(image.gameObject, x, durationNextLine)
                        .setEase(Param.EaseBasic);
                    ++count;
                }
            }
        }

        private void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas, float delay)
        {
            var isJapanese = IsJapanese(line.Data);
            // The mesh starts fully transparent. The per-glyph FadeIn calls below reveal it.
            var t = CreateMesh(line, atlas, relativeScale: 100.0f, spread: isJapanese ? 800 : 0);
            t.Alpha = 0;
            t.Align(HorizontalAlign.Left, VerticalAlign.Baseline);
            var transform = t.transform;
            // When the fit factor is above 0.5, the mesh keeps that scale and only moves up.
            // Otherwise the scale is fixed at 0.5 and the mesh shifts left by (aspect − 0.5) of
            // the width: an aspect of 0.3 moves it 0.2 × width left.
            var aspect = GetAspect(t, desiredRate: 0.4f, desiredHeight: 0.2f);
            if (aspect > 0.5f)
            {
                transform.Translate(0, Screen.height * 0.18f, 0);
                transform.localScale *= aspect;
            }
            else
            {
                transform.Translate(Screen.width * (aspect - 0.5f),
                    Screen.height * 0.18f, 0);
                transform.localScale *= 0.5f;
            }

            const float bouncePower = 20;

            var durationNextLine = line.DurationUntilNextLine();
            if (isJapanese)
            {
                foreach (LyricTextMeshElement c in t)
                {
                    foreach (LyricTextMeshElement e in c)
                    {
                        var image = e as Component;
                        var y = image.transform.localPosition.y;
                        // The delay is the glyph's start time measured from the start of this
                        // part, so each glyph drops 20 units and fades in when its own timing
                        // arrives.
                        var localDelay = e.Element.Start - line.Start;
                        image.transform.Translate(0, bouncePower, 0);
                        image.transform.Rotate(0, 0, Random.Range(-30, 30));

                        LeanTween.moveLocalY(image.gameObject, y, durationNextLine)
                            .setEase(Param.EaseBasic)
                            .setDelay(localDelay);

                        LeanTween.rotateLocal(image.gameObject, Vector3.zero, durationNextLine)
                            .setEase(Param.EaseBasic)
                            .setDelay(localDelay);

                        FadeIn(e, localDelay, durationNextLine);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement c in t)
                {
                    var image = c as Component;
                    var y = image.transform.localPosition.y;
                    var localDelay = c.Element.Start - line.Start;
                    image.transform.Translate(0, bouncePower, 0);

                    LeanTween.moveLocalY(image.gameObject, y, durationNextLine)
                        .setEase(Param.EaseBasic)
                        .setDelay(localDelay);

                    FadeIn(c, localDelay, durationNextLine);
                }
            }
        }

        /// <summary>
        /// Two separate blocks let each effect declare its own local named shape.
        /// </summary>
        private void AddEffect(float duration)
        {
            {
                var shape = Shape.Create<Fireworks>(transform, ForegroundColor);
                shape.Radius = 20;
                shape.lineDir = Vector2.left;
                shape.LineLength = 0;
                shape.transform.Translate(
                    Screen.width * -0.3f,
                    Screen.height * 0.1f, 20);
                // Over 80% of the duration, the line length grows to 0.8 × width while x sweeps
                // from −0.4 to +0.4 of the width. This overrides the x set by Translate above: at
                // value 0.5, x is 0 and the length is 0.4 × width.
                LeanTween.value(gameObject, 0, 1, duration * 0.8f)
                    .setEase(Param.EaseBasic)
                    .setOnUpdate(value =>
                    {
                        shape.LineLength = value * Screen.width * 0.8f;
                        var position = shape.transform.localPosition;
                        position.x = Mathf.Lerp(-Screen.width * 0.4f, Screen.width * 0.4f, value);
                        shape.transform.localPosition = position;
                    })
                    .setOnComplete(() =>
                    {
                        // On completion, the shape pulses toward a transparent foreground colour
                        // for another 30% of the duration. The effect therefore ends at 110% of
                        // the line's duration.
                        var c = ForegroundColor;
                        c.a = 0;
                        shape.Pulse(400, duration * 0.3f, c);
                    });
            }

            {
                // A dashed-circle shape of size 200 sits left of centre and below it, and animates
                // in and out over 80% of the duration.
                var shape = Shape.Create<DashedCircles>(transform, EffectColor);
                shape.transform.Translate(
                    Screen.width * -0.3f,
                    Screen.height * -0.1f,
                    0);
                shape.size = 200;
                shape.AnimateInOut(duration * 0.8f);
            }
        }
    }
}
