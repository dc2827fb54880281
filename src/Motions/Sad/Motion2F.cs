/*
 * Shows the first part centred in its own container: it grows from 90% to full fit scale while its
 * glyphs fade in, among ten vertical lines. The container later shrinks, hides the text and turns
 * 90 degrees. When the second part starts, a RectAndCircle effect plays. The second part then
 * arrives in a new container that scales up from zero and moves in z, while its text slides in
 * from the right. lastContainer keeps that second container so Remove can shrink it along with a
 * collapsing circle and a text fade.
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
    internal class Motion2F : Motion
    {
        /// <summary>
        /// Stays null when the line has only one part. Remove checks for that.
        /// </summary>
        private GameObject lastContainer;

        public override IEnumerator Remove(float duration)
        {
            // Half the duration, capped at 0.35 s: a duration of 1 gives 0.35, and 0.4 gives 0.2.
            var totalExitTime = Mathf.Min(0.35f, duration * 0.5f);

            {
                // The radius is 30% of the screen diagonal: for 1920 × 1080, about 2202.9 × 0.3 ≈
                // 660.9. The circle shrinks to zero with an ease-in.
                var radius = Vector2.Distance(Vector2.zero,
                    new Vector2(Screen.width, Screen.height)) * 0.3f;

                var circle = Shape.Create<Shape>(transform, EffectColor);
                circle.transform.Translate(0, 0, 30);
                LeanTween.value(circle.gameObject, 1, 0, totalExitTime)
                    .setEase(LeanTweenType.easeInCubic)
                    .setOnUpdate(value =>
                    {
                        circle.DrawCircle(radius * value, 0, filled: false);
                    });
            }
            // GetComponentInChildren returns a single mesh, so only that mesh's elements are faded
            // here.
            var t = gameObject.GetComponentInChildren<LyricTextMesh>();
            if (t != null)
            {
                foreach (LyricTextMeshElement c in t)
                {
                    FadeOut(c, 0, totalExitTime, LeanTweenType.easeInCubic, LyricElementType.Line);
                }
            }

            if (lastContainer != null)
            {
                LeanTween.scale(lastContainer, Vector3.zero, totalExitTime).setEase(LeanTweenType.easeInCubic);
            }

            // Waits one frame before the timed wait, so Destroy comes one frame after the tweens
            // end.
            yield return null;

            yield return new WaitForSeconds(totalExitTime);
            Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            lastContainer = null;
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = false;
            var lines = line.SplitElement(2);
            AddFirstLine(lines, atlas);

            if (lines.Length > 1)
            {
                // Waits until the second part's start, measured from the start of the line.
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                AddEffectLine1Complete(lines[1].Duration * 0.3f);
                AddSecondLine(lines[1], atlas);
            }
        }

        private GameObject AddFirstLine(LyricElement[] lines, SDFFontSubsetAtlas atlas)
        {
            var line = lines[0];
            var container = Shape.Create(transform);
            var isJapanese = IsJapanese(line.Data);
            var t = CreateMesh(line, atlas, relativeScale: 100.0f, spread: isJapanese ? 400 : 0);
            // worldPositionStays false keeps the mesh's local placement, now relative to the
            // container.
            t.transform.SetParent(container.transform, false);
            t.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            if (isJapanese)
            {
                Motion.ResizeKana(t, 0.9f, VerticalAlign.Middle);
            }
            var tTrans = t.transform;
            var aspect = GetAspect(t, desiredRate: 0.8f, desiredHeight: 0.11f);
            // Starts at 90% of the fit scale and grows to the full fit scale by the time the next
            // element starts.
            tTrans.localScale *= aspect * 0.9f;
            LeanTween.scale(t.gameObject, Vector3.one * aspect,
                    LyricElementExtension.DurationUntilNext(lines[0]))
                .setEase(Param.EaseBasic);

            var durationInEffect = line.Duration * 0.8f;

            foreach (LyricTextMeshElement c in t)
            {
                foreach (LyricTextMeshElement e in c)
                {
                    // Each glyph fades in after a random delay of up to 0.2 s, over 80% of the
                    // line's duration.
                    FadeIn(e, Random.value * 0.2f, durationInEffect,
                        easing: LeanTweenType.easeOutQuad);
                }
            }


            // The shrink starts at 64% of the line's duration and lasts 20% of it. For a 2 s line
            // it runs from 1.28 s to 1.68 s, after which the text alpha is set to 0.
            LeanTween.scale(container, Vector3.one * 0.4f, line.Duration * 0.2f)
                .setEase(Param.EaseBasic)
                .setDelay(durationInEffect * 0.8f)
                .setOnComplete(() =>
                {
                    t.Alpha = 0;
                });
            // After the line's full duration, the container turns 90 degrees over half a second.
            LeanTween.rotateZ(container, 90, 0.5f)
                .setEase(Param.EaseBasic)
                .setOnUpdate(n =>
                {
                    t.Alpha = (90 - n) / 90.0f;
                })
                .setDelay(line.Duration);

            // The ten lines are children of the container, so they shrink and turn with it. About
            // 40% of them are dashed.
            for (var i = 0; i < 10; ++i)
            {
                var shape = Shape.Create<Shape>(container.transform, ForegroundColor);
                if (Random.value < 0.4f)
                {
                    shape.builder.LineDash = Param.LineDash;
                }

                // Each line reaches length units both above and below its centre, for a total of 2
                // × length. It grows over the line's duration, then shrinks over 0.5 s.
                var length = Random.Range(Screen.height * 0.2f, Screen.height * 0.5f);
                shape.transform.Translate(
                    Random.Range(-Screen.width, Screen.width),
                    Random.Range(-Screen.height / 3, Screen.height / 3),
                    Random.Range(0, -_cameraZ));
                LeanTween.value(gameObject, 0, 1, line.Duration)
                    .setEase(Param.EaseBasic)
                    .setOnUpdate(value =>
                    {
                        shape.DrawLine(Vector2.up * length * value,
                            Vector2.down * length * value, 2f);
                    });
                LeanTween.value(gameObject, 1, 0, 0.5f)
                    .setEase(Param.EaseBasic)
                    .setDelay(line.Duration)
                    .setOnUpdate(value =>
                    {
                        shape.DrawLine(Vector2.up * length * value,
                            Vector2.down * length * value, 2f);
                    });
            }
            return container;
        }

        private void AddEffectLine1Complete(float duration)
        {
            // The shape is doubled in size, turned 90 degrees and moved to z −100. After its out
            // animation, its colour fades from EffectColor to clear over 0.5 s.
            var shape = Shape.Create<RectAndCircle>(transform, EffectColor);
            var scl = shape.transform;
            scl.localScale = Vector3.one * 2;
            scl.Rotate(0, 0, 90);
            scl.Translate(0, 0, -100);
            shape.Distance = 800;
            shape.AnimateOut(duration, 0.5f);
            var color1 = EffectColor;
            var color2 = Color.clear;
            LeanTween.value(gameObject, 0, 1, 0.5f)
                .setEase(Param.EaseBasic)
                .setDelay(duration)
                .setOnUpdate(value =>
                {
                    shape.color = Color.Lerp(color1, color2, value);
                });
        }

        private LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var container = Shape.Create(transform);
            var isJapanese = IsJapanese(line.Data);
            var t = CreateMesh(line, atlas, relativeScale: 100.0f, spread: isJapanese ? 500 : 0);
            t.transform.SetParent(container.transform);
            t.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            if (isJapanese)
            {
                Motion.ResizeKana(t, 0.7f, VerticalAlign.Middle);
            }
            var tTrans = t.transform;
            // The second part is fitted to a taller target (0.3) than the first part (0.11).
            tTrans.localScale *= GetAspect(t, desiredRate: 0.8f, desiredHeight: 0.3f);
            foreach (LyricTextMeshElement c in t)
            {
                if (isJapanese)
                {
                    foreach (LyricTextMeshElement e in c)
                    {
                        // Each glyph fades in over 1 s, starting when its own time arrives
                        // relative to the start of the line.
                        FadeIn(e, e.Element.Start - line.Start, 1, LeanTweenType.easeOutCirc);
                    }
                }
                else
                {
                    FadeIn(c, c.Element.Start - line.Start, 1, LeanTweenType.easeOutCirc);
                }
            }

            // The container scales from zero while moving to z −800 over 0.5 s. It returns to z 0
            // between 1 s and 1.5 s.
            container.transform.localScale = Vector3.zero;
            LeanTween.scale(container, Vector3.one, 0.5f).setEase(Param.EaseBasic);
            LeanTween.moveLocalZ(container, -800, 0.5f).setEase(Param.EaseBasic);
            // The text is pushed right by its visible width, then slides to local x 0 over 0.5 s,
            // starting once the container has finished growing.
            tTrans.transform.Translate(t.VisibleWidth, 0, 0);
            LeanTween.moveLocalX(t.gameObject, 0, 0.5f).setEase(Param.EaseBasic).setDelay(0.5f);

            LeanTween.moveLocalZ(container, 0, 0.5f).setDelay(1).setEase(Param.EaseBasic);
            lastContainer = container;

            return t;
        }

        /// <summary>
        /// Places four shapes at the quarter points of the screen, each at a random depth from −600
        /// to −51. Concentric rectangles go upper right and lower left, and circles of radius 100
        /// go upper left and lower right.
        /// </summary>
        private void AddScondEffect(Transform parent)
        {
            var shapeLT = Shape.Create<ConcentricRectangles>(parent, EffectColor);
            shapeLT.transform.Translate(
                Screen.width * 0.25f,
                Screen.height * 0.25f,
                Random.Range(-600, -50));
            shapeLT.size = 100;
            shapeLT.SetDefaultProp();
            var shapeRB = Shape.Create<ConcentricRectangles>(parent, EffectColor);
            shapeRB.transform.Translate(
                Screen.width * -0.25f,
                Screen.height * -0.25f,
                Random.Range(-600, -50));
            shapeRB.size = 100;
            shapeRB.SetDefaultProp();
            var shape1 = Shape.Create<Shape>(parent, EffectColor);
            shape1.transform.Translate(
                Screen.width * -0.25f,
                Screen.height * 0.25f,
                Random.Range(-600, -50));
            shape1.DrawCircle(100, 1);
            var shape2 = Shape.Create<Shape>(parent, EffectColor);
            shape2.transform.Translate(
                Screen.width * 0.25f,
                Screen.height * -0.25f,
                Random.Range(-600, -50));
            shape2.DrawCircle(100, 1);
        }
    }
}
