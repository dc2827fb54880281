/*
 * Shows a lyric line as up to two parts. The first part drifts outward, then sinks and fades. The
 * second part slides down from above into place. A morphing shape spreads its parts behind them.
 * OnLineStart runs a coroutine that adds the first part and the shape at once, then waits for the
 * first part to end before adding the second. The text tweens run on the text meshes, while the
 * shape tweens run on this object; Remove relies on that when it cancels them before destroying
 * the shape and fading out.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Util;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Sad
{
    internal class Motion2A : Motion
    {
        /// <summary>
        /// Tears the motion down within at most a quarter second: tweens stop, the shape goes at
        /// once, and the rest fades and is then destroyed.
        /// </summary>
        public override IEnumerator Remove(float duration)
        {
            // The AddShape tweens are attached to this object and write to the shape every frame,
            // so they are cancelled before the shape is destroyed.
            LeanTween.cancel(gameObject);

            MorphElement shape = gameObject.GetComponentInChildren<MorphElement>();
            if (shape)
            {
                Destroy(shape.gameObject);
            }

            // The fade takes a quarter of the given time but never more than 0.25 s: duration 2
            // gives 0.25, duration 0.4 gives 0.1.
            float delay = Mathf.Min(duration * 0.25f, 0.25f);
            FadeOutAll(gameObject, 0.0f, delay);
            yield return new WaitForSeconds(delay);

            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // Set before the base call so the value is already off while that call runs.
            BackgroundFill = false;
            base.OnLineStart(line, atlas);
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricElement[] lines = line.SplitElement(2);
            AddFirstLine(lines[0], atlas);
            // With two parts the shape starts morphing when the first part ends; with a single
            // part it starts halfway through it, e.g. a 3 s part gives 1.5 s.
            float first_line_duration = (lines.Length > 1) ? lines[0].Duration : lines[0].Duration * 0.5f;
            // The shape's drift runs until the next lyric, so it spans both parts.
            AddShape(first_line_duration, line.DurationUntilNext());
            if (lines.Length > 1)
            {
                yield return new WaitForSeconds(first_line_duration);
                AddSecondLine(lines[1], atlas);
            }
        }

        private void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, 0.0f);
            bool is_jp = IsJapanese(line.Data);
            Text.Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            mesh.transform.localScale *= GetAspect(mesh) * 0.6f;
            
            if (is_jp)
            {
                ResizeKana(mesh, 0.7f, VerticalAlign.Middle);
            }

            float line_duration = line.DurationUntilNext();
            // Japanese text spreads letter by letter in world space; other text spreads per
            // element in local space.
            foreach (LyricTextMeshElement element in mesh)
            {
                if (is_jp)
                {
                    foreach (LyricTextMeshElement letter in element)
                    {
                        Component comp = letter;
                        Vector3 pos = comp.transform.position;
                        // Letters jump to 1.15 times their world x at once, then ease to 1.3 times
                        // the x read before that jump, e.g. x 100 starts at 115 and ends at 130;
                        // multiplying world x spreads them away from world x 0.
                        comp.transform.position = new Vector3(pos.x * 1.15f, pos.y, pos.z);

                        LeanTween.moveX(comp.gameObject, pos.x * 1.3f, line_duration).setEase(Param.EaseBasic);
                        // Integer Random.Range excludes the upper bound, so the target tilt is a
                        // whole angle from -5 to 4 degrees, reached by the next lyric.
                        LeanTween.rotateZ(comp.gameObject, Random.Range(-5, 5), line_duration).setEase(Param.EaseBasic);
                    }
                }
                else
                {
                    Vector3 pos = element.transform.localPosition;
                    LeanTween.moveLocalX(element.gameObject, pos.x * 1.05f, line_duration).setEase(Param.EaseBasic);
                }
            }
            // Once the line time is over, the whole mesh sinks 10 units and fades from 1 to 0,
            // both over 1 s.
            LeanTween
                .moveLocalY(mesh.gameObject, mesh.gameObject.transform.localPosition.y - 10.0f, 1.0f)
                .setEase(Param.EaseBasic)
                .setDelay(line_duration);
            LeanTween
                .value(mesh.gameObject, 1.0f, 0.0f, 1.0f)
                .setEase(Param.EaseBasic)
                .setDelay(line_duration)
                .setOnUpdate((v) => mesh.Alpha = v);
        }
        private void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            LyricTextMesh mesh = CreateMesh(line, atlas, 100, 0.0f);
            bool is_jp = IsJapanese(line.Data);
            Text.Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            if (is_jp)
            {
                ResizeKana(mesh, 0.7f, VerticalAlign.Middle);
            }

            Transform transform = mesh.transform;
            transform.localScale *= (GetAspect(mesh) * 0.6f);
            // Starts 10 units above its layout place and eases back to local y 0 until the next
            // line.
            transform.Translate(0, 10.0f, 0);

            LeanTween
                .moveLocalY(mesh.gameObject, 0.0f, line.DurationUntilNextLine())
                .setEase(Param.EaseBasic);

            foreach (LyricTextMeshElement element in mesh)
            {
                // The layout y is read before the 10 unit lift below, so the element tween returns
                // each element to its laid-out height.
                float pos_y = element.transform.localPosition.y;
                // Short elements still get at least 1 s to rise, untilt and fade in.
                float duration = Mathf.Max(element.Element.Duration, 1.0f);
                element.transform.localPosition += new Vector3(0, 10.0f, 0);
                element.Alpha = 0.0f;
                if (is_jp)
                {
                    foreach (LyricTextMeshElement letter in element)
                    {
                        Component comp = letter;
                        Vector3 pos = comp.transform.transform.position;
                        // These are the same 1.3 and 1.05 factors the first part ends on, so both
                        // parts share one spread; here they are set at once rather than eased.
                        pos.x *= 1.3f;
                        comp.transform.position = pos;
                        // The integer range gives a start tilt from -10 to 9 degrees, which eases
                        // back to 0.
                        comp.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-10, 10));

                        LeanTween.rotateZ(comp.gameObject, 0, duration).setEase(Param.EaseBasic);
                    }
                }
                else
                {
                    Vector3 pos = element.transform.localPosition;
                    pos.x *= 1.05f;
                    element.transform.localPosition = pos;
                }

                LeanTween
                    .moveLocalY(element.gameObject, pos_y, element.Element.DurationUntilNextLine())
                    .setEase(Param.EaseBasic);
                // All elements start fading in at once; only their durations differ.
                FadeIn(element, 0.0f, duration);
            }
        }

        private void AddShape(float delay, float duration)
        {
            MorphElement shape = Shape.Create<MorphElement>(transform, EffectColor);

            shape.transform.localPosition = Vector3.forward;
            shape.size = 300.0f;
            // The morph lasts at most 0.5 s and less if the shape's remaining time is shorter:
            // delay 3 and duration 3.2 give 0.2 s.
            float morph_duration = Mathf.Min(0.5f, (duration - delay));
            LeanTween
                .value(gameObject, 0.0f, 1.0f, morph_duration)
                .setEase(LeanTweenType.easeInOutCirc)
                .setDelay(delay)
                .setOnUpdate(value => { shape.morph = value; });

            // Four random offsets with growing radii from 30 to 150; the update below needs
            // shape.shapes to have at least four entries.
            Vector3[] goal = new Vector3[4]
            {
                Random.insideUnitCircle * 30,
                Random.insideUnitCircle * 70,
                Random.insideUnitCircle * 100,
                Random.insideUnitCircle * 150,
            };
            // Unlike the morph, this drift starts at once with no delay and scales every offset by
            // the same eased value, so all parts move out in step and reach their goals when the
            // duration ends.
            LeanTween
                .value(gameObject, 0.0f, 1.0f, duration)
                .setEase(Param.EaseBasic)
                .setOnUpdate(value =>
                {
                    for (int i = 0; i < goal.Length; ++i)
                    {
                        shape.shapes[i].transform.localPosition = goal[i] * value;
                    }
                });

        }
    }
}
