/*
 * Shows a lyric line as up to two centered rows on a container that follows the camera, animates
 * the rows in as their words are sung, and flips the container away when the line ends.
 * OnLineStart lays out the text, builds the container and schedules the exit. Only when there are
 * two rows does it derive three timings from the line's children and pass them to AddEffect1,
 * AddEffect1_2 and AddEffect2. Every shape those effects create is parented under _container, so
 * the exit tweens move and destroy them along with the text.
 */
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;
using LS = LyricSpeaker.Graphics.ShapeMeshBuilder;

namespace LyricSpeaker.Motions.Depressed
{
    internal class Motion2C : SubMotion
    {
        /// <summary>
        /// Word indices for each row from BreakToLines, or null when the text was not split. The
        /// effects index rows 0 and 1 directly.
        /// </summary>
        private int[][] _groupInfo;
        private GameObject _container;

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            base.OnLineStart(line, atlas);

            var text = _mesh;
            _groupInfo = text.BreakToLines(numLines: 2, lineHeight: text.Size * 1.2f);
            if (_groupInfo != null)
                text.Align(_groupInfo, HorizontalAlign.Center);
            text.Align(HorizontalAlign.Center, VerticalAlign.Middle);

            _container = new GameObject(line.Data);
            var transform = _container.transform;
            // The container is parented to the camera, then given the camera's rotation and a
            // world position at the viewport center, CameraZ in front, so the text faces the
            // camera.
            transform.SetParent(_parent.CameraTransform, false);
            transform.rotation = _parent.CameraTransform.rotation;
            transform.position = _parent.Camera.ViewportToWorldPoint(new Vector3(0.5F, 0.5F, CameraZ));
            text.transform.SetParent(transform, false);
            _container.transform.localScale *= GetAspect(text) * 0.62f;

            SwayIn(transform.gameObject, line.Duration);

            // The flip starts 0.01 s before the line ends, and its start callback adds the
            // full-view inverting rectangle. The rise starts exactly at the end and lasts 0.41 s,
            // so it outlasts the 0.4 s rotation before it destroys the container and every child.
            LeanTween
                .rotateLocal(_container, new Vector3(90f, 0f, 0f), 0.4f)
                .setDelay((float)line.Duration - 0.01F)
                .setOnStart(AddInvertRect)
                .setEase(LeanTweenType.easeInCirc);
            LeanTween
                .moveLocalY(_container, transform.localPosition.y + 700f, 0.41f)
                .setDelay((float)line.Duration)
                .setEase(LeanTweenType.easeInCirc)
                .setDestroyOnComplete(true);

            // Single-row text gets no word effects. Example: line start 10.0, row 0 last word ends
            // at 10.5, row 1 first word starts at 10.6, last word ends at 12.0. That gives d1 =
            // min(0.8, 0.5) = 0.5, d2 = 0.6 and d3 = min(0.2, 2.0) = 0.2.
            if (_groupInfo == null || _groupInfo.Length <= 1) return;
            var d1 = Mathf.Min(0.8F, (float)line.Children[_groupInfo[0].Last()].End - (float)line.Start);
            var d2 = (float)line.Children[_groupInfo[1].First()].Start - (float)line.Start;
            var d3 = Mathf.Min(0.2F, (float)line.Children.Last().End - (float)line.Start);
            AddEffect1(d1);
            AddEffect1_2(start1 : d1 * 0.8F, start2 : d2, duraion2 : d3);
            AddEffect2(duration : d3, delay : d2);
        }

        /// <summary>
        /// Runs as the flip tween's start callback, so it first checks that _parent is still set.
        /// The viewport corners at CameraZ pass through the new child's world-to-local matrix, so
        /// the rectangle covers the whole view whatever rotation and scale the container has at
        /// that moment.
        /// </summary>
        private void AddInvertRect()
        {
            if (_parent == null) return;
            var inverter = new GameObject("Invert rect");
            inverter.transform.SetParent(_container.transform, false);
            var camera = _parent.Camera;
            var matrix = inverter.transform.worldToLocalMatrix;
            var p1 = camera.ViewportToWorldPoint(new Vector3(0F, 0F, CameraZ));
            var p2 = camera.ViewportToWorldPoint(new Vector3(1F, 1F, CameraZ));
            p1 = matrix.MultiplyPoint3x4(p1);
            p2 = matrix.MultiplyPoint3x4(p2);
            var shape = MakeShape(inverter, Color.black, ShaderType.Invert);
            shape.Filled = true;
            shape.Rectangle(p1.x, p1.y, p2.x - p1.x, p2.y - p1.y);
            shape.Update();
        }

        /// <summary>
        /// Row 0's words start 50 units up and its inverting block starts 70 up. Both ease
        /// elastically back to rest over duration. After half the duration, the block's height
        /// scales from 1 to 0 over 0.4 of it, keeping its bottom edge at bound.min.y, and then the
        /// block is destroyed.
        /// </summary>
        private void AddEffect1(float duration)
        {
            var bound = GetLineBounds(_mesh, _groupInfo, 0, paddingH: 0.1F);
            var rect1 = new GameObject("rect1");
            rect1.transform.SetParent(_container.transform, false);
            var shape = MakeShape(rect1, Color.black, ShaderType.Invert);
            shape.Filled = true;
            shape.Rectangle(bound.min.x, bound.min.y, bound.size.x, bound.size.y);
            shape.Update();
            rect1.transform.Translate(0f, 70f, 0f);

            LeanTween.moveLocalY(rect1, 0f, duration).setEase(LeanTweenType.easeOutElastic);

            LeanTween.value(rect1, 1f, 0f, duration * 0.4f)
                .setEase(LeanTweenType.easeInOutQuad)
                .setDelay(duration * 0.5f)
                .setOnUpdate(value =>
                {
                    shape.Clear();
                    shape.Rectangle(bound.min.x, bound.min.y, bound.size.x, bound.size.y * value);
                    shape.Update();
                })
                .setDestroyOnComplete(true);

            // Each word's resting y is read before the offset, so the tween returns it exactly
            // there.
            foreach (var index in _groupInfo[0])
            {
                var transform = _mesh[index].transform;
                var y = transform.localPosition.y;
                transform.Translate(0f, 50f, 0f);
                LeanTween.moveLocalY(transform.gameObject, y, duration).setEase(LeanTweenType.easeOutElastic);
            }
        }

        /// <summary>
        /// Draws a three-stage line around row 1 using a line and a dot. Stage one begins at start1
        /// and grows a line left to right along the top edge, with a 60 unit dot at its tip. It
        /// takes at most 0.2 s, or less if row 1 starts sooner. Example: start1 0.4 and start2 0.6
        /// give 0.2 s.
        /// </summary>
        private void AddEffect1_2(float start1, float start2, float duraion2)
        {
            var bound = GetLineBounds(_mesh, _groupInfo, 1, paddingH: 0.1F);
            var line = new GameObject("line");
            line.transform.SetParent(_container.transform, false);
            var lineShape = MakeShape(line, Color.black, ShaderType.Color);
            lineShape.Filled = false;
            lineShape.LineWidth = 4F;

            var circle = new GameObject("circle");
            circle.transform.SetParent(_container.transform, false);
            var circleShape = MakeShape(circle, Color.black, ShaderType.Color);
            circleShape.Filled = true;

            LeanTween
                .value(line, 0F, 1F, Mathf.Min(0.2F, start2 - start1))
                .setDelay(start1)
                .setEase(LeanTweenType.easeOutQuad)
                .setOnUpdate(value =>
                {
                    lineShape.Clear();
                    lineShape.MoveTo(bound.min.x, bound.max.y);
                    lineShape.LineTo(bound.min.x + bound.size.x * value, bound.max.y);
                    lineShape.Update();

                    circleShape.Clear();
                    circleShape.Ellipse(bound.min.x + bound.size.x * value, bound.max.y, 60F, 60F);
                    circleShape.Update();
                })
                .setOnComplete(() =>
                {
                    // Stage two removes the dot and sweeps a full-width line from the top edge
                    // down to the bottom over duraion2, as the value runs from 1 to 0.
                    circleShape.Clear();
                    circleShape.Update();
                    LeanTween
                        .value(line, 1F, 0F, duraion2)
                        .setEase(LeanTweenType.easeOutSine)
                        .setOnUpdate(value =>
                        {
                            lineShape.Clear();
                            lineShape.MoveTo(bound.min.x, bound.min.y + bound.size.y * value);
                            lineShape.LineTo(bound.max.x, bound.min.y + bound.size.y * value);
                            lineShape.Update();
                        })
                        .setOnComplete(() =>
                        {
                            // Stage three shrinks the bottom line from its left end toward
                            // bound.max.x over 0.2 s.
                            LeanTween
                                .value(line, 0F, 1F, 0.2f)
                                .setEase(LeanTweenType.easeOutSine)
                                .setOnUpdate(value =>
                                {
                                    lineShape.Clear();
                                    lineShape.MoveTo(bound.min.x + bound.size.x * value, bound.min.y);
                                    lineShape.LineTo(bound.max.x, bound.min.y);
                                    lineShape.Update();
                                });
                        });
                });
        }

        /// <summary>
        /// Row 1's words start hidden and 50 units low. At delay, each becomes visible and rises to
        /// its resting y over duration. When they land, an inverting rectangle grows upward from
        /// row 1's bottom edge over 0.1 s and stays until the container is destroyed.
        /// </summary>
        private void AddEffect2(float duration, float delay)
        {
            var bound = GetLineBounds(_mesh, _groupInfo, 1, paddingH: 0.1F);
            var rect2 = new GameObject("rect2");
            rect2.transform.SetParent(_container.transform, false);
            var shape = MakeShape(rect2, Color.black, ShaderType.Invert);
            shape.Filled = true;
            LeanTween.value(rect2, 0f, 1f, 0.1f)
                .setEase(LeanTweenType.easeOutSine)
                .setDelay(delay + duration)
                .setOnUpdate(value =>
                {
                    shape.Clear();
                    shape.Rectangle(bound.min.x, bound.min.y, bound.size.x, bound.size.y * value);
                    shape.Update();
                });

            // Alpha is set to 1 in the start callback, so each word appears only when its delayed
            // rise begins.
            foreach (var index in _groupInfo[1])
            {
                var word = _mesh[index];
                word.Alpha = 0F;
                var transform = word.transform;
                var y = transform.localPosition.y;
                transform.Translate(0f, -50f, 0f);
                LeanTween
                    .moveLocalY(transform.gameObject, y, duration)
                    .setDelay(delay)
                    .setOnStart(() => word.Alpha = 1F)
                    .setEase(LeanTweenType.easeOutSine);
            }
        }
    }
}
