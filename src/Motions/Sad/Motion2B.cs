/*
 * Shows a lyric line as up to two parts one after the other. The first part comes forward out of
 * depth while fading in, then recedes, tilts and fades. The second arrives word by word or letter
 * by letter from far behind, together with circle and firework effects. The coroutine started by
 * OnLineStart sets up the base and the first part at once, waits for the first part's time until
 * the next lyric, then adds the effects and the second part. Remove ignores its duration and
 * destroys the object one frame later.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    internal class Motion2B : Motion
    {
        public override IEnumerator Remove(float duradion)
        {
            yield return null;
            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // Unity runs a coroutine up to its first yield inside StartCoroutine, so
            // BackgroundFill and the base call still happen right away.
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = false;
            base.OnLineStart(line, atlas);

            LyricElement[] lines = line.SplitElement(2);
            // The first part's time until the next lyric drives its own forward motion and also
            // sets how long the coroutine waits before the second part.
            float first_line_end_time = lines[0].DurationUntilNext();
            AddFirstLine(lines[0], atlas, first_line_end_time);

            yield return new WaitForSeconds(first_line_end_time);

            // A single-part line ends here after its wait, with no effect shapes.
            if (lines.Length > 1)
            {
                AddEffect(lines[1].DurationUntilNextLine());
                AddSecondLine(lines[1], atlas);
            }
        }

        private void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas, float duration)
        {
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, 0);
            bool is_jp = IsJapanese(line.Data);
            LyricSpeaker.Text.Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            if (is_jp)
            {
                ResizeKana(mesh, 0.8f, VerticalAlign.Middle);
            }
            
            Transform transform = mesh.transform;
            transform.localScale *= (GetAspect(mesh) * 0.6f);

            transform.Translate(0.0f, 0.0f, -100.0f);
            mesh.Alpha = 0.0f;

            // Fades in over half the part's own duration, while the move to z 0 takes the full
            // time until the next lyric.
            LeanTween.value(mesh.gameObject, 0.0f, 1.0f, line.Duration * 0.5f)
                .setEase(Param.EaseBasic)
                .setOnUpdate(v => mesh.Alpha = v);

            LeanTween.moveLocalZ(mesh.gameObject, 0.0f, duration)
                .setEase(Param.EaseBasic);
            float fade_out_duration = 1.5f;
            // The target z is read right after the -100 shift, so it lies 500 past that shifted
            // depth, not past 0; this tween and the next two start once the forward move has
            // ended, and each runs 1.5 s.
            LeanTween.moveLocalZ(mesh.gameObject, transform.localPosition.z + 500.0f, fade_out_duration)
                .setEase(Param.EaseBasic)
                .setDelay(duration);
            LeanTween.value(mesh.gameObject, 1.0f, 0.0f, fade_out_duration)
                .setEase(Param.EaseBasic)
                .setDelay(duration)
                .setOnUpdate(v => mesh.Alpha = v);
            // Float Random.Range, so the final tilt is any angle from -10 to 10 degrees.
            LeanTween.rotateZ(mesh.gameObject, UnityEngine.Random.Range(-10.0f, 10.0f), fade_out_duration)
                .setEase(Param.EaseBasic)
                .setDelay(duration);
        }
        private void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, 0);
            bool is_jp = IsJapanese(line.Data);
            LyricSpeaker.Text.Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            if (is_jp)
            {
                ResizeKana(mesh, 0.7f, VerticalAlign.Middle);
            }

            Transform transform = mesh.transform;
            // Larger than the first part (0.8 against 0.6 of the aspect), it starts only 50 back
            // and moves without easing to z 0 until the next line.
            transform.localScale *= (GetAspect(mesh) * 0.8f);
            transform.Translate(0, 0, -50.0f);
            LeanTween.moveLocalZ(mesh.gameObject, 0.0f, line.DurationUntilNextLine());

            float elapsed = 0.0f;
            foreach (LyricTextMeshElement element in mesh)
            {
                // Each element gets at least 0.7 s to come forward and fade.
                float duration = Mathf.Max(element.Element.Duration, 0.7f);
                if (is_jp)
                {
                    foreach (LyricTextMeshElement letter in element)
                    {
                        // A letter's delay is the time used by earlier elements plus its offset
                        // inside its own element: elapsed 1.2, element start 10.0 and letter start
                        // 10.3 give 1.5.
                        float delay = elapsed + letter.Element.Start - element.Element.Start;
                        letter.transform.localPosition += new Vector3(0, 0, -500.0f);
                        // Each piece is moved 500 back and then eased to local z 100, a fixed
                        // depth rather than its laid-out one.
                        LeanTween.moveLocalZ(letter.gameObject, 100.0f, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                        FadeIn(letter, delay, duration);
                    }
                }
                else
                {
                    element.transform.localPosition += new Vector3(0, 0, -500.0f);
                    LeanTween.moveLocalZ(element.gameObject, 100.0f, duration)
                        .setEase(Param.EaseBasic)
                        .setDelay(elapsed);
                    FadeIn(element, elapsed, duration);
                }
                // Adds the raw element duration, not the 0.7 s minimum, and ignores any gaps
                // between elements' start times.
                elapsed += element.Element.Duration;
            }
        }

        private void AddEffect(float duration)
        {
            // Centres the circles on the first speaker unit and uses its size.
            var param = Param.SpeakerUnits[0];
            ConcentricCircles cc = Shape.Create<ConcentricCircles>(transform, EffectColor);
            cc.transform.localPosition = new Vector3(param.position.x, param.position.y, 0);
            cc.size = param.size;
            cc.AnimateIn(duration, EffectColor);

            Fireworks firework = Shape.Create<Fireworks>(transform, EffectColor);
            // The first firework starts at the left screen edge, trails its line to the left and
            // crosses to 1.1 times half the width over the full duration.
            firework.transform.Translate(Screen.width * -0.5f, -15.0f, 5);
            firework.Radius = 20.0f;
            firework.lineDir = Vector2.left;
            firework.LineLength = 2000.0f;
            LeanTween.moveLocalX(firework.gameObject, Screen.width / 2 * 1.1f, duration);

            Fireworks firework2 = Shape.Create<Fireworks>(transform, EffectColor);
            firework2.transform.Translate(Screen.width * 0.5f, -Screen.height * 0.3f, 10);
            firework2.Radius = 20.0f;
            firework2.lineDir = Vector2.right;
            firework2.LineLength = 2000.0f;
            // The second comes from the right edge, lower down, and eases in to 0.4 of the width
            // left of centre within 80% of the time.
            LeanTween
                .moveLocalX(firework2.gameObject, -Screen.width / 2 * 0.8f, duration * 0.8f)
                .setEase(LeanTweenType.easeOutCirc);
            // An empty value tween on this object acts as a timer: after 70% of the duration the
            // second firework pulses for 20% of it while still moving, e.g. duration 5 pulses at
            // 3.5 s for 1 s.
            LeanTween.value(gameObject, 0.0f, 1.0f, duration * 0.7f)
                .setOnComplete(() => firework2.Pulse(200.0f, duration * 0.2f, Color.clear));
        }

        private void AddCloseEffect(float duration)
        {
            // The first two passes use black at 10% alpha and the third the effect colour, so two
            // faint pairs lead the coloured one.
            Color color = new Color(0, 0, 0, 0.1f);
            for (int i = 0; i < 3; ++i)
            {
                if (i == 2)
                {
                    color = EffectColor;
                }
                Shape upper = Shape.Create<Shape>(transform, color);
                Shape lower = Shape.Create<Shape>(transform, color);
                upper.transform.Translate(0, 0, 10);
                lower.transform.Translate(0, 0, 10);

                var size = new Vector2(Screen.width * 2.2f, Screen.height * 1.2f);
                // Passes start 0, 0.1 and 0.2 s in and each runs the duration minus 0.2 s, so the
                // last one finishes exactly at the duration.
                LeanTween
                    .value(gameObject, 0.0f, 1.0f, duration - 0.2f)
                    .setEase(Param.EaseBasic)
                    .setDelay(i * 0.1f)
                    .setOnUpdate(value =>
                    {
                        // Both rectangles are rebuilt from scratch on each update. One starts at
                        // minus half the height and grows in +y; the other starts at plus half and
                        // grows in -y. Each grows by up to half the height, so at value 1 they
                        // meet at y 0 and cover the 2.2 by 1.2 screen area.
                        upper.builder.Clear();
                        lower.builder.Clear();
                        upper.builder.Rectangle(-size.x / 2.0f, -size.y / 2.0f, size.x, size.y * value * 0.5f);
                        lower.builder.Rectangle(-size.x / 2.0f, size.y / 2.0f, size.x, -size.y * value * 0.5f);
                        upper.builder.Update();
                        lower.builder.Update();
                    });
            }
        }
    }
}
