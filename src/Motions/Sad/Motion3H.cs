/*
 * Shows one lyric line as up to three parts from SplitElement(3), each laid out and tweened in its
 * own way, with shape effects filling the gaps between parts. The coroutine creates the second
 * part at its start time, then waits only half the gap to the third part. The other half is passed
 * on as a base delay for the third part's atoms. No mesh is kept in a field. Remove slides the
 * whole motion object up by one screen height and destroys it once that tween ends.
 */
using System.Collections;
using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    class Motion3H : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // Exit time is 20% of the given duration, capped at 0.8 s: duration 2 gives 0.4 s,
            // duration 5 gives 0.8 s.
            var time = Mathf.Min(duration * 0.2f, 0.8f);
            LeanTween.moveLocalY(
                gameObject,
                Screen.height,
                time
            ).setEase(Param.EaseBasic);

            yield return new WaitForSeconds(time);

            GameObject.Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var lines = line.SplitElement(3);
            // A single part uses the centered, larger second layout.
            if (1 == lines.Length)
            {
                AddSecondLine(lines[0], atlas);
            }
            else
            {
                AddFirstLine(lines[0], atlas);
            }

            if (lines.Length > 1)
            {
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                AddSecondLine(lines[1], atlas);

                // With exactly two parts the effect runs until the line after the second part.
                // With three parts it instead spans the gap before the third.
                if (lines.Length == 2)
                {
                    AddEffect(lines[1].DurationUntilNextLine());
                }
            }

            if (lines.Length > 2)
            {
                // Example: parts at 11.0 s and 13.0 s give a 2 s effect, the third part is created
                // after 1 s, and its atoms get a 1 s base delay.
                var duration = lines[2].Start - lines[1].Start;
                AddEffect(duration);

                yield return new WaitForSeconds(duration * 0.5f);
                AddThirdLine(lines[2], atlas, duration * 0.5f);
            }
        }

        LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var isJapanese = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 30 : 0);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

            var t = mesh.transform;

            t.localScale *= GetAspect(mesh, 0.65f, 0.2f);
            t.localPosition += new Vector3(
                Screen.width * -0.45f,
                Screen.height * -0.05f
            );


            // The text length is the divisor for the staggered fade below.
            var numAtoms = line.Data.Length;
            var atomId = 0;
            foreach (LyricTextMeshElement element in mesh)
            {
                foreach (LyricTextMeshElement atom in element)
                {
                    // Every atom starts 100 units left at once, with no delay, and slides back
                    // over the whole time until the next line.
                    var parantDuration = line.DurationUntilNext();
                    var x = atom.transform.localPosition.x;
                    atom.transform.Translate(-100, 0, 0);
                    LeanTween.moveLocalX(
                        atom.gameObject,
                        x,
                        parantDuration
                    ).setEase(Param.EaseBasic);

                    if (isJapanese)
                    {
                        // Japanese atoms are also tilted 20 degrees and tweened back to no
                        // rotation over the same span.
                        atom.transform.Rotate(0, 0, 20);
                        LeanTween.rotate(
                            atom.gameObject,
                            Vector3.zero,
                            parantDuration
                        ).setEase(Param.EaseBasic);
                    }

                    // Earlier atoms wait longer, so characters appear from last to first. With 4
                    // atoms and duration 1, the starts are 0.5, 0.375, 0.25 and 0.125 s. Each fade
                    // lasts 0.5 s or whatever time remains, if less.
                    var start = (1 - (float)atomId / numAtoms) * Mathf.Min(line.Duration, 0.5f);
                    Motion.FadeIn(atom, start, Mathf.Min(0.5f, parantDuration - start));

                    // Once the slide ends, each atom moves another 50 units left over 0.5 s, the
                    // same window as the fade-out below.
                    LeanTween.moveLocalX(
                        atom.gameObject,
                        x - 50,
                        0.5f
                    ).setDelay(parantDuration).setEase(Param.EaseBasic);

                    atomId++;
                }
            }

            Motion.FadeOut(mesh, line.DurationUntilNext(), 0.5f, LeanTweenType.notUsed, LyricElementType.Line);

            return mesh;
        }

        LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var isJapanese = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 30 : 0);
            Layout.Align(
                mesh,
                HorizontalAlign.Center,
                VerticalAlign.Baseline
            );

            var t = mesh.transform;

            t.localScale *= GetAspect(mesh, 0.6f, 0.4f);
            t.localPosition += new Vector3(
                0,
                Screen.height * -0.05f
            );

            foreach (LyricTextMeshElement element in mesh)
            {
                foreach (LyricTextMeshElement atom in element)
                {
                    // Timestamps are halved, so atoms appear twice as fast as sung: an atom 1.0 s
                    // into the line starts after 0.5 s.
                    var delay = (atom.Element.Start - line.Start) * 0.5f;
                    var duration = element.Element.DurationUntilNextLine();
                    var x = atom.transform.localPosition.x;
                    atom.transform.Translate(50, 0, 0);
                    Motion.FadeIn(atom, delay, 0.5f);
                    LeanTween.moveLocalX(atom.gameObject, x, duration)
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                }
            }

            return mesh;
        }

        LyricTextMesh AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas, float baseDelay)
        {
            var isJapanese = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 30 : 0);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Top);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh, 0.6f, 0.15f);
            t.Translate(Screen.width * -0.4f, Screen.height * -0.2f, 0);

            // The text material is set to draw only where the stencil value is not 1. The black
            // Mask-shader shape below is given stencil value 1.
            var renderer = mesh.GetComponent<MeshRenderer>();
            renderer.material.SetFloat("_Stencil", 1);
            renderer.material.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.NotEqual);

            var r = Shape.Create<Shape>(transform, Color.black, Shader.Find("Lyric Speaker/Mask"));
            r.material.SetFloat("_Stencil", 1);

            // The glyph bounds are scaled by the mesh scale. The rectangle is centered half a size
            // up and right of the point the mesh was moved to, so it spans upward from there.
            var size = Vector3.Scale(mesh.VisibleGlyphBounds.size, t.localScale);
            r.transform.localPosition = new Vector3(
                Screen.width * -0.4f + size.x * 0.5f,
                Screen.height * -0.2f + size.y * 0.5f
            );
            r.DrawRect(size.x, size.y);

            if (isJapanese)
            {
                foreach (LyricTextMeshElement element in mesh)
                {
                    foreach (LyricTextMeshElement atom in element)
                    {
                        var delay = atom.Element.Start - line.Start + baseDelay;
                        var duration = atom.Element.DurationUntilNextLine();
                        // Despite its name, elementWidth holds the atom's local y. Atoms start 50
                        // units higher and drop back to it after their delay plus the half-gap
                        // base delay.
                        var elementWidth = atom.transform.localPosition.y;
                        atom.transform.Translate(0, 50, 0);
                        atom.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));
                        Motion.FadeIn(atom, delay, duration);
                        LeanTween.moveLocalY(atom.gameObject, elementWidth, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                        LeanTween.rotateLocal(atom.gameObject, Vector3.zero, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement atom in mesh)
                {
                    var delay = atom.Element.Start - line.Start + baseDelay;
                    var duration = atom.Element.DurationUntilNextLine();
                    var elementWidth = atom.transform.localPosition.y;
                    atom.transform.Translate(0, 50, 0);
                    Motion.FadeIn(atom, delay, duration);

                    LeanTween.moveLocalY(atom.gameObject, elementWidth, duration)
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                }
            }

            // The underline lasts from part creation through the line's remaining time and ends at
            // the part's scaled width.
            AddLineEffect(baseDelay + line.DurationUntilNextLine(), mesh.VisibleWidth * t.localScale.x);

            return mesh;
        }

        void AddLineEffect(float duration, float width)
        {
            // The line starts left of the third part at the same height and ends at its left x
            // plus the given width.
            var start = new Vector2(
                Screen.width * -0.6f,
                Screen.height * -0.2f
            );
            var goal = new Vector2(
                Screen.width * -0.4f,
                Screen.height * -0.2f
            ) + Vector2.right * width;

            var line = Shape.Create<Shape>(
                transform,
                ForegroundColor
            );

            // In the first half the head grows from start to goal. In the second half the tail
            // runs from start to goal, since value 1 to 0 gives start then goal, so the line
            // shrinks away at the goal end.
            LeanTween.value(line.gameObject, 0, 1, duration/2)
                .setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
            {
                line.DrawLine(
                    start,
                    start + (goal - start) * value,
                    4
                );
            });
            LeanTween.value(line.gameObject, 1, 0, duration/2)
                .setDelay(duration/2)
                .setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
            {
                line.DrawLine(
                    goal + (start - goal) * value,
                    goal,
                    4
                );
            });
        }

        void AddEffect(float duration)
        {
            // Two shapes of size 250 are placed on opposite sides, lower right and upper left, and
            // both animate in over the same duration. The second also gets BackgroundColor.
            var circle = Shape.Create<ConcentricRectangles>(
                transform,
                EffectColor
            );
            circle.size = 250;
            circle.transform.Translate(
                Screen.width * 0.3f,
                Screen.height * -0.15f, 0
            );
            circle.AnimateIn(duration);


            var circle2 = Shape.Create<ConcentricCircles>(
                transform,
                EffectColor
            );
            circle2.size = 250;
            circle2.transform.Translate(
                Screen.width * -0.3f,
                Screen.height * 0.15f, 0
            );
            circle2.AnimateIn(duration, BackgroundColor);
        }
    }
}
