/*
 * Shows one lyric line as up to three text meshes from SplitElement(3), each with its own
 * position, entrance tweens and background shape. OnLineStart starts a coroutine that builds the
 * first mesh at once and each later one when its part's start time is reached. A single-part line
 * goes straight to the second, larger layout. The three mesh fields are shared with Remove, which
 * rotates and fades whichever meshes exist, waits the same time and then destroys the motion
 * object.
 */
using System.Collections;
using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using System.Linq;
using LyricSpeaker.Util;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{

    class Motion3G : Motion
    {
        LyricTextMesh mesh1;
        LyricTextMesh mesh2;
        LyricTextMesh mesh3;

        public override IEnumerator Remove(float duration)
        {
            var ease = LeanTweenType.easeInCubic;
            var fadeout = LeanTweenType.easeInOutQuad;
            // Exit time is 30% of the given duration, capped at 0.4 s: duration 1.0 gives 0.3 s,
            // duration 2.0 gives 0.4 s.
            var time = Mathf.Min(0.4f, duration * 0.3f);
            // Each mesh may still be null if Remove runs before the coroutine reached that part,
            // or on a single-part line where only mesh2 is set.
            if (mesh1 != null)
            {
                // Each mesh spins toward a different z angle (-180, -90, 90) while fading, so the
                // parts scatter in different directions.
                LeanTween.rotateLocal(
                    mesh1.gameObject,
                    new Vector3(0, 0, -180),
                    time
                ).setEase(ease);

                Motion.FadeOut(
                    mesh1,
                    0,
                    time,
                    fadeout
                );
            }
            if (mesh2 != null)
            {
                LeanTween.rotateLocal(
                    mesh2.gameObject,
                    new Vector3(0, 0, -90),
                    time
                ).setEase(ease);

                Motion.FadeOut(
                    mesh2,
                    0,
                    time,
                    fadeout
                );
            }
            if (mesh3 != null)
            {
                LeanTween.rotateLocal(
                    mesh3.gameObject,
                    new Vector3(0, 0, 90),
                    time
                ).setEase(ease);

                Motion.FadeOut(
                    mesh3,
                    0,
                    time,
                    fadeout
                );
            }
            // The wait equals the tween time, so the object is destroyed only once the exit tweens
            // have run.
            yield return new WaitForSeconds(time);

            GameObject.Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            // Dropping the references lets the null checks in Remove skip meshes that belonged to
            // a destroyed object.
            mesh1 = null;
            mesh2 = null;
            mesh3 = null;
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // A coroutine is needed because later parts are created only after waiting for their
            // start times.
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var lines = line.SplitElement(3);
            // With one part the text uses the second line's layout, not the first.
            if (1 == lines.Length)
            {
                mesh2 = AddSecondLine(lines[0], atlas);
            }
            else
            {
                mesh1 = AddFirstLine(lines[0], atlas);
            }

            if (lines.Length > 1)
            {
                // The wait is measured from the whole line's start: a line at 10.0 s with a second
                // part at 11.2 s waits 1.2 s.
                yield return new WaitForSeconds(lines[1].Start - line.Start);

                mesh2 = AddSecondLine(lines[1], atlas);
            }

            if (lines.Length > 2)
            {
                // The coroutine has already waited until lines[1].Start, so only the gap is added:
                // parts at 11.2 s and 12.0 s wait 0.8 s more.
                yield return new WaitForSeconds(lines[2].Start - lines[1].Start);

                mesh3 = AddThirdLine(lines[2], atlas);
            }
        }

        LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            if (IsJapanese(line.Data))
            {
                // Japanese text has its kana shrunk to 80% before alignment and scaling.
                Motion.ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            }
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

            var t = mesh.transform;

            t.localScale *= GetAspect(mesh, 0.3f, 0.09f);
            t.localPosition += new Vector3(
                Screen.width * -0.35f,
                Screen.height * 0.1f
            );

            // The first part is turned -90 degrees on z, and Remove later turns it on to -180.
            t.localEulerAngles = new Vector3(0, 0, -90);

            // The burst lasts at most 0.3 s, or the line's duration if that is shorter.
            AddFirstEffect(t.localPosition, Mathf.Min(0.3f, line.Duration));

            foreach (LyricTextMeshElement element in mesh)
            {
                foreach (LyricTextMeshElement atom in element)
                {
                    // Each atom waits until its own timestamp relative to the line, starts 50
                    // units right of its laid-out x, and slides back over the element's time until
                    // the next line while fading in for 0.5 s.
                    var delay = atom.Element.Start - line.Start;
                    var x = atom.transform.localPosition.x;
                    atom.transform.Translate(50, 0, 0);
                    LeanTween.moveLocalX(
                        atom.gameObject,
                        x,
                        element.Element.DurationUntilNextLine()
                    ).setDelay(delay).setEase(Param.EaseBasic);

                    Motion.FadeIn(atom, delay, 0.5f);
                }
            }

            return mesh;
        }

        void AddFirstEffect(Vector3 center, float duration)
        {
            // A black shape is placed at the first part's position, and each tween step redraws it
            // through DrawCircle.
            var circle = Shape.Create<ConcentricRectangles>(
                transform,
                Color.black
            );

            circle.transform.localPosition = center;

            var maxValue = Mathf.Max(Screen.width, Screen.height);
            // The tween runs on this motion's object and drives value from 0 to 1: at 0.5 the
            // first argument is half the larger screen dimension and the second is 15.5, shrinking
            // from 30 to 1.
            LeanTween.value(gameObject, 0, 1, duration)
                .setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
            {
                circle.DrawCircle(
                    maxValue * value,
                    Mathf.Lerp(30, 1, value)
                );
            });
        }

        LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(
                mesh,
                HorizontalAlign.Left,
                VerticalAlign.Middle
            );
            // Here kana are resized after alignment, unlike the first and third parts.
            if (isJapanese)
            {
                Motion.ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            }

            var t = mesh.transform;

            t.localScale *= GetAspect(mesh, 0.6f, 0.3f);
            t.localPosition += new Vector3(
                Screen.width * -0.2f,
                Screen.height * 0.3f
            );

            // Japanese text is walked as elements then atoms and each atom gets a tilt. Other text
            // treats each top-level entry of the mesh as an atom.
            if (isJapanese)
            {
                foreach (LyricTextMeshElement element in mesh)
                {
                    foreach (LyricTextMeshElement atom in element)
                    {
                        var delay = atom.Element.Start - line.Start;
                        // The fade lasts the element's own duration, while the fall and untilt
                        // last until the next line.
                        var parentDuration = element.Element.Duration;
                        var duration = element.Element.DurationUntilNextLine();
                        // Atoms start 20 units up and tween to local y 0, not back to a saved y.
                        atom.transform.localPosition += new Vector3(0, 20);
                        // Random.Range with int arguments excludes the maximum, so the tilt is a
                        // whole number from -20 to 19 degrees.
                        atom.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));
                        Motion.FadeIn(atom, delay, parentDuration);
                        LeanTween.moveLocalY(atom.gameObject, 0, duration)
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
                    var delay = atom.Element.Start - line.Start;
                    atom.transform.localPosition += new Vector3(0, 20);
                    Motion.FadeIn(atom, delay, atom.Element.Duration);
                    LeanTween.moveLocalY(atom.gameObject, 0, atom.Element.DurationUntilNextLine())
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                }
            }

            return mesh;
        }

        LyricTextMesh AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            // The whole mesh starts transparent, and the per-atom FadeIn calls below bring the
            // characters in.
            mesh.Alpha = 0.0f;
            var isJapanese = IsJapanese(line.Data);
            if (isJapanese)
            {
                Motion.ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            }

            // Right alignment puts the mesh origin at its right edge, so adding the scaled visible
            // width below moves the left edge onto basePositionX.
            Layout.Align(mesh, HorizontalAlign.Right, VerticalAlign.Baseline);

            var t = mesh.transform;
            var scale = GetAspect(mesh, 0.6f, 0.12f);
            t.localScale *= scale;
            var basePositionX = Screen.width * -0.1f;
            var goalPositionX = Screen.width * -0.2f;
            // Example: width 1000, visible width 200, scale 0.5 gives x = -100 + 100 = 0. The
            // tween goal is -200 + 100 = -100, so the part drifts 100 units left until the next
            // line.
            var x = basePositionX + mesh.VisibleWidth * scale;
            var y = Screen.height * -0.2f;
            t.localPosition += new Vector3(x, y);

            LeanTween.moveLocalX(
                mesh.gameObject,
                goalPositionX + mesh.VisibleWidth * scale,
                line.DurationUntilNext()
            ).setEase(Param.EaseBasic);

            if (isJapanese)
            {
                foreach (LyricTextMeshElement element in mesh)
                {
                    foreach (LyricTextMeshElement atom in element)
                    {
                        var delay = atom.Element.Start - line.Start;
                        var parentDuration = element.Element.Duration;
                        // Despite its name, elementWidth holds the atom's laid-out local x. The
                        // atom starts 100 units right and slides back to it over the element's
                        // duration.
                        var elementWidth = atom.transform.localPosition.x;
                        atom.transform.Translate(100, 0, 0);
                        atom.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));
                        Motion.FadeIn(atom, delay, parentDuration);
                        LeanTween.moveLocalX(atom.gameObject, elementWidth, parentDuration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                        LeanTween.rotateLocal(atom.gameObject, Vector3.zero, parentDuration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement atom in mesh)
                {
                    var delay = atom.Element.Start - line.Start;
                    var duration = atom.Element.Duration;
                    var elementWidth = atom.transform.localPosition.x;

                    atom.transform.Translate(100, 0, 0);
                    Motion.FadeIn(atom, delay, duration);
                    LeanTween.moveLocalX(atom.gameObject, elementWidth, duration)
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                }
            }

            // The dashed circles run in and out over the same span as the third part's drift.
            AddThirdEffect(line.DurationUntilNext());
            return mesh;
        }

        void AddThirdEffect(float duration)
        {
            var circle = Shape.Create<DashedCircles>(
                transform,
                EffectColor
            );
            // They sit right of center and below middle at size 200, in EffectColor.
            circle.transform.localPosition = new Vector3(
                Screen.width * 0.3f,
                Screen.height * -0.1f
            );
            circle.size = 200;
            circle.AnimateInOut(duration);
        }
    }
}
