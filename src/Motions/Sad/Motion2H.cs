/*
 * Shows a lyric line in at most two parts. The first part sits upper left: it rotates from 90
 * degrees to upright, and its elements rise into place and fade in at their own timed starts. The
 * second part sits lower left: it drifts right while its elements slide in from the left, together
 * with two drawn lines and a morph shape. A line with only one part skips the first layout and
 * uses the second. Remove pushes the whole object back to z -800 over at most 0.4 s and then
 * destroys it.
 */
using UnityEngine;

using System.Collections;

using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.UI;
using LyricSpeaker.Util;

using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
    class Motion2H : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // The exit is capped at 0.4 s; a 1 s duration gives 0.4 s, and a 0.2 s duration gives
            // 0.2 s.
            var time = Mathf.Min(0.4f, duration);
            LeanTween.moveLocalZ(gameObject, -800, time)
                .setEase(LeanTweenType.easeInCubic);
            yield return new WaitForSeconds(time);
            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var lines = line.SplitElement(2);
            // A single part uses the lower-left second-part layout, and nothing further is
            // scheduled for it.
            if (lines.Length == 1)
            {
                AddSecondLine(lines[0], atlas);
            }
            else
            {
                AddFirstLine(lines[0], atlas);
            }

            if (lines.Length > 1)
            {
                // The wait is the second part's start offset within the whole line; for example, a
                // second part starting 1.5 s after the line is added 1.5 s later.
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                AddSecondLine(lines[1], atlas);
            }
        }

        LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas, 100, 0);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);

            if (isJapanese)
            {
                ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            }

            // This local variable hides the component's own transform inside this method, so the
            // changes below apply to the mesh only.
            var transform = mesh.transform;
            transform.localScale *= GetAspect(mesh, 0.6f, 0.1f);
            transform.localPosition += new Vector3(Screen.width * -0.2f, Screen.height * 0.3f, 0);
            // The mesh starts turned 90 degrees about Z and eases upright within 30% of the part's
            // duration, capped at 0.3 s.
            transform.localEulerAngles = new Vector3(0, 0, 90);
            LeanTween.rotateLocal(
                mesh.gameObject,
                new Vector3(0, 0, 0),
                Mathf.Min(0.3f, line.Duration * 0.3f))
                .setEase(LeanTweenType.easeInCubic);

            if (isJapanese)
            {
                foreach (LyricTextMeshElement lineMesh in mesh)
                {
                    foreach (LyricTextMeshElement moraMesh in lineMesh)
                    {
                        // Each start is measured from the part's own start and used as the tween
                        // delay, so each mora appears at its sung time.
                        var start = moraMesh.Element.Start - line.Start;
                        // The animation length is the whole containing element's duration, not the
                        // mora's own.
                        var duration = lineMesh.Element.Duration;
                        // Morae with indices 0 to 3 in the first element fade in almost at once
                        // over 0.1 s; all other morae drop in from 50 units above.
                        if (lineMesh.Element.Index > 0 || moraMesh.Element.Index > 3)
                        {
                            var posY = moraMesh.transform.localPosition.y;
                            moraMesh.transform.localPosition += new Vector3(0, 50, 0);
                            LeanTween.moveLocalY(moraMesh.gameObject, posY, duration)
                                .setEase(Param.EaseBasic)
                                .setDelay(start);

                            Motion.FadeIn(moraMesh, start, duration, LeanTweenType.notUsed);
                        }
                        else
                        {
                            Motion.FadeIn(moraMesh, 0, 0.1f, LeanTweenType.notUsed);
                        }
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement lineMesh in mesh)
                {
                    var start = lineMesh.Element.Start - line.Start;
                    var duration = lineMesh.Element.Duration;
                    // For non-Japanese text, only the first element appears immediately; later
                    // ones drop in at their start offsets.
                    if (lineMesh.Element.Index > 0)
                    {
                        var posY = lineMesh.transform.localPosition.y;
                        lineMesh.transform.localPosition += new Vector3(0, 50, 0);
                        LeanTween.moveLocalY(lineMesh.gameObject, posY, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(start);

                        Motion.FadeIn(lineMesh, start, duration, LeanTweenType.notUsed);
                    }
                    else
                    {
                        Motion.FadeIn(lineMesh, 0, 0.1f, LeanTweenType.notUsed);
                    }
                }
            }

            return mesh;
        }

        LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas, 100, 0);
            var isJapanese = IsJapanese(line.Data);
            // Unlike AddFirstLine, kana are resized before alignment, and the text is aligned to
            // the baseline.
            if (isJapanese)
            {
                ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            }

            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);
            var transform = mesh.transform;
            transform.localScale *= GetAspect(mesh, 0.7f, 0.3f);
            // The mesh is offset to -55% of the width, then tweened to an absolute local x of -40%
            // of the width over the time until the next line.
            transform.localPosition += new Vector3(Screen.width * -0.55f, Screen.height * -0.3f, 0);
            LeanTween.moveLocalX(mesh.gameObject, Screen.width * -0.4f, line.DurationUntilNext())
                .setEase(Param.EaseBasic);

            if (isJapanese)
            {
                foreach (LyricTextMeshElement lineMesh in mesh)
                {
                    foreach (LyricTextMeshElement moraMesh in lineMesh)
                    {
                        var start = moraMesh.Element.Start - line.Start;
                        var duration = lineMesh.Element.Duration;
                        // The local x is recorded before the shift, so the tween returns each mora
                        // exactly to its laid-out position.
                        var posX = moraMesh.transform.localPosition.x;
                        // The mora is moved 100 units left along its own axes, then given a random
                        // integer tilt from -20 to 19 degrees; both ease back to rest from its
                        // start time.
                        moraMesh.transform.Translate(-100, 0, 0);
                        moraMesh.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));
                        Motion.FadeIn(moraMesh, start, duration, LeanTweenType.notUsed);
                        LeanTween.moveLocalX(moraMesh.gameObject, posX, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(start);
                        LeanTween.rotateLocal(moraMesh.gameObject, Vector3.zero, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(start);
                    }
                }
            }
            else
            {
                foreach (LyricTextMeshElement lineMesh in mesh)
                {
                    var start = lineMesh.Element.Start - line.Start;
                    var duration = lineMesh.Element.Duration;
                    var posX = lineMesh.transform.localPosition.x;
                    // For non-Japanese text, the same slide-in is applied per element, without
                    // rotation.
                    lineMesh.transform.Translate(-100, 0, 0);
                    Motion.FadeIn(lineMesh, start, duration, LeanTweenType.notUsed);
                    LeanTween.moveLocalX(lineMesh.gameObject, posX, duration)
                        .setEase(Param.EaseBasic)
                        .setDelay(start);
                }
            }

            AddSecondEffect(line.DurationUntilNext());
            return mesh;
        }

        void AddSecondEffect(float duration)
        {
            var line1 = Shape.Create<Shape>(transform, color: ForegroundColor);
            var line2 = Shape.Create<Shape>(transform, color: ForegroundColor);
            // Only the second of the two lines is dashed.
            line2.builder.LineDash = Param.LineDash;
            var pos1 = new Vector2(Screen.width * -0.5f, Screen.height * 0.08f);
            var pos2 = new Vector2(Screen.width * -0.6f, Screen.height * 0.05f);
            // The lines are drawn in two halves. In the first half they grow 500 units to the
            // right; in the second they shrink from the left until they vanish. For a 2 s
            // duration, at 1.5 s the second tween is at 0.5, so each line spans from pos+250 to
            // pos+500.
            LeanTween.value(gameObject, 0, 1, duration / 2)
                .setEase(Param.EaseBasic)
                .setOnUpdate(value =>
                {
                    line1.DrawLine(pos1, pos1 + Vector2.right * 500 * value, 2);
                    line2.DrawLine(pos2, pos2 + Vector2.right * 500 * value, 2);
                });
            LeanTween.value(gameObject, 0, 1, duration / 2)
                .setEase(Param.EaseBasic)
                .setDelay(duration / 2)
                .setOnUpdate(value =>
                {
                    line1.DrawLine(pos1 + Vector2.right * 500 * value, pos1 + Vector2.right * 500, 2);
                    line2.DrawLine(pos2 + Vector2.right * 500 * value, pos2 + Vector2.right * 500, 2);
                });

            // The morph shape takes its position from the third speaker unit and is sized to 60%
            // of that unit.
            var unit = Param.SpeakerUnits[2];
            var shape = Shape.Create<MorphElement>(transform, color: EffectColor);
            shape.transform.localPosition = new Vector3(unit.position.x, unit.position.y);
            shape.size = unit.size * 0.6f;
            // The random offsets have radii of 30, 70, 100 and 150. The loop starts at 1, so
            // shapes[0] keeps its position while shapes 1 to 3 spread out to their goals. It
            // expects the morph element to have at least four sub-shapes.
            Vector3[] goal =
                {
                    Random.insideUnitCircle * 30,
                    Random.insideUnitCircle * 70,
                    Random.insideUnitCircle * 100,
                    Random.insideUnitCircle * 150
                };
            LeanTween.value(gameObject, 0, 1, duration)
                .setEase(Param.EaseBasic)
                .setOnUpdate(value =>
                {
                    for (int i = 1; i < goal.Length; ++i)
                    {
                        shape.shapes[i].transform.localPosition = goal[i] * value;
                    }
                });
        }
    }
}
