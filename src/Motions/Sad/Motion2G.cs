/*
 * Animates a lyric line split into at most two parts. The first part sits on an empty background
 * shape that travels from z -800 to 0 while the text fades in and out, with four outlined shapes
 * around it. If a second part exists, it appears after the first part's duration: its elements
 * slide up, tilt back and fade in, and two shapes grow beside it. A coroutine started by
 * OnLineStart shows the first part at once and waits before adding the second. Each effect ends
 * with a one-second tween that shifts its shapes from EffectColor to BackgroundColor.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.UI;
using LyricSpeaker.Util;

using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    class Motion2G : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // Removal is not animated and ignores duration; the object is destroyed one frame
            // after the coroutine starts.
            yield return null;
            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // lines[0] is read unconditionally, so the split is expected to return at least one
            // part.
            var lines = line.SplitElement(2);

            AddFirstLine(lines[0], atlas);
            // Wait for the second line to start
            var duration = lines.Length > 1 ? lines[0].Duration : lines[0].Duration * 0.5f;
            // The second part is scheduled relative to this coroutine's start; for example, a
            // first part lasting 2.4 s makes the second part appear 2.4 s later.
            if (lines.Length > 1)
            {
                yield return new WaitForSeconds(duration);
                AddSecondLine(lines[1], atlas);
            }
        }

        void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // The background is an empty container. The text mesh and every shape made in
            // AddFirstEffect are parented to it, so the z travel below moves them together.
            var background = Shape.Create(transform);
            var mesh = CreateMesh(line, atlas, 100, 0);
            var isJapanese = IsJapanese(line.Data);
            // Passing false keeps the mesh's local transform as created, instead of preserving its
            // world pose under the new parent.
            mesh.transform.SetParent(background.transform, false);

            Layout.PackIntoRect(mesh, 1.5f, HorizontalAlign.Center, 120f);
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);

            if (isJapanese)
            {
                ResizeKana(mesh, 0.8f, VerticalAlign.Middle);
            }

            // Scaling comes after packing, alignment and kana resizing, so the layout is measured
            // at the mesh's original size.
            mesh.transform.localScale *= GetAspect(mesh) * 0.5f;
            // Starting 800 units back lets the tween below bring the group forward to z 0 over the
            // time until the next line.
            background.transform.Translate(0, 0, -800);

            var duration = line.DurationUntilNext();
            LeanTween.moveLocalZ(background, 0, duration).setEase(Param.EaseBasic);

            // Both fades last 30% of the duration, capped at 0.5 s. For a 1 s duration, the text
            // fades in over 0.3 s and starts fading out at 0.9 s.
            Motion.FadeIn(mesh, 0, Mathf.Min(0.5f, duration * 0.3f), LeanTweenType.notUsed);
            Motion.FadeOut(mesh, duration * 0.9f, Mathf.Min(0.5f, duration * 0.3f), LeanTweenType.notUsed, LyricElementType.Line);
            AddFirstEffect(background.transform, duration);
        }

        void AddFirstEffect(Transform parent, float delay)
        {
            var shapes = new List<Shape>();
            // The four shapes sit at the quadrant points (±25% width, ±15% height), each at a
            // random integer depth from -600 to -51 under the moving background.
            var shape1 = Shape.Create<ConcentricRectangles>(parent, color: EffectColor);
            shape1.transform.Translate(
                Screen.width * -0.25f,
                Screen.height * 0.15f,
                Random.Range(-600, -50));
            shape1.size = 100;
            shape1.SetDefaultProp();
            shapes.Add(shape1);

            var shape2 = Shape.Create<ConcentricRectangles>(parent, color: EffectColor);
            shape2.transform.Translate(
                Screen.width * 0.25f,
                Screen.height * -0.15f,
                Random.Range(-600, -50));
            shape2.size = 100;
            shape2.SetDefaultProp();
            shapes.Add(shape2);

            var shape3 = Shape.Create<Shape>(parent, color: EffectColor);
            shape3.transform.Translate(
                Screen.width * 0.25f,
                Screen.height * 0.15f,
                Random.Range(-600, -50));
            shape3.DrawCircle(100, 1, false);
            shapes.Add(shape3);

            var shape4 = Shape.Create<Shape>(parent, color: EffectColor);
            shape4.transform.Translate(
                Screen.width * -0.25f,
                Screen.height * -0.15f,
                Random.Range(-600, -50));
            shape4.DrawCircle(100, 1, false);
            shapes.Add(shape4);

            // The colors are captured before the tween. The tween runs for 1 s with a cubic
            // ease-in, and only after delay, which is the background's travel time, has passed.
            var start = EffectColor;
            var end = BackgroundColor;
            LeanTween.value(gameObject, 0, 1, 1)
                .setEase(LeanTweenType.easeInCubic)
                .setDelay(delay)
                .setOnUpdate(value =>
                {
                    // value runs from 0 to 1, so every shape shares one color that moves from
                    // EffectColor to BackgroundColor.
                    var color = Color.Lerp(start, end, value);
                    for (int i = 0; i < shapes.Count; ++i)
                    {
                        shapes[i].color = color;
                    }
                });
        }

        void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas, 100, 0);
            var isJapanese = IsJapanese(line.Data);

            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            // The second part is scaled to 0.6 of the aspect factor, against 0.5 for the first
            // part, and it has no background or packing step.
            mesh.transform.localScale *= GetAspect(mesh) * 0.6f;

            if (isJapanese)
            {
                ResizeKana(mesh, 0.7f, VerticalAlign.Middle);
            }

            var duration = line.DurationUntilNext();

            // Lyric animation
            foreach (LyricTextMeshElement line_mesh in mesh)
            {
                // The original y is recorded before the element drops 10 units, so the tween at
                // the end of the loop can return it to its place.
                var posY = line_mesh.transform.localPosition.y;
                // The fade-in lasts at least 1 s, even for very short elements.
                var lineDuration = Mathf.Max(line_mesh.Element.Duration, 1);
                line_mesh.transform.localPosition += new Vector3(0, -10);
                line_mesh.Alpha = 0;

                if (isJapanese)
                {
                    foreach (LyricTextMeshElement mora_mesh in line_mesh)
                    {
                        // This uses the world x, so multiplying by 1.3 spreads the morae
                        // horizontally away from world x = 0.
                        var pos = mora_mesh.transform.position;
                        pos.x *= 1.3f;
                        mora_mesh.transform.position = pos;
                        // Each mora gets a random integer tilt from -10 to 9 degrees, which eases
                        // back to 0 over the time until the next line.
                        mora_mesh.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-10, 10));
                        LeanTween.rotateZ(mora_mesh.gameObject, 0, duration).setEase(Param.EaseBasic);
                    }
                }
                else
                {
                    // Non-Japanese elements are spread only slightly, by 5% of their local x.
                    var pos1 = line_mesh.transform.localPosition;
                    pos1.x *= 1.05f;
                    line_mesh.transform.localPosition = pos1;
                }


                LeanTween.moveLocalY(line_mesh.gameObject, posY, duration).setEase(Param.EaseBasic);
                Motion.FadeIn(line_mesh, 0, lineDuration, LeanTweenType.notUsed);
            }

            AddSecondEffect(duration);
        }

        void AddSecondEffect(float duration)
        {
            var shapes = new List<Shape>();
            // Created under this motion's transform, not a background, so these shapes stay at z
            // 0. The concentric circles sit lower left and the plain circle upper right.
            var shape1 = Shape.Create<ConcentricCircles>(transform, color: EffectColor);
            shape1.transform.Translate(
                Screen.width * -0.3f,
                Screen.height * -0.15f,
                0);
            shape1.size = 250;
            shape1.AnimateIn(duration, BackgroundColor);
            shapes.Add(shape1);

            var shape2 = Shape.Create<Shape>(transform, color: EffectColor);
            shape2.transform.Translate(
                Screen.width * 0.3f,
                Screen.height * 0.15f,
                0);
            shape2.DrawCircle(250, 1, false);
            shapes.Add(shape2);
            // The circle starts at 20% scale and grows to full size over the same duration as the
            // text animation.
            shape2.transform.localScale = Vector3.one * 0.2f;
            LeanTween.scale(shape2.gameObject, Vector3.one, duration).setEase(Param.EaseBasic);

            var start = EffectColor;
            var end = BackgroundColor;
            // This is the same color fade as in the first effect, delayed until the second part's
            // animation ends.
            LeanTween.value(gameObject, 0, 1, 1)
                .setEase(LeanTweenType.easeInCubic)
                .setDelay(duration)
                .setOnUpdate(value =>
                {
                    var color = Color.Lerp(start, end, value);
                    for (int i = 0; i < shapes.Count; ++i)
                    {
                        shapes[i].color = color;
                    }
                });
        }
    }
}
