/*
 * Shows a lyric line as a justified block fitted to the screen. For multi-row text, the view first
 * zooms onto row 0, then pulls back to the whole block, with a wedge of lines and a slanted cursor
 * as accents. OnLineStart handles layout, scaling and scheduling, and OnCharacterStart fades
 * characters in as they are sung. The container fades out and is destroyed 0.2 s after the line
 * ends.
 */
using System;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Depressed
{
    internal class Motion3B : SubMotion
    {
        private int[][] _groupInfo;
        private GameObject _container;

        /// <summary>
        /// Only the text mesh tweens are cancelled here, and only when the mesh exists.
        /// </summary>
        public override void Dispose(Vector2 direction)
        {
            if (_mesh != null)
                LeanTween.cancel(_mesh.gameObject);

            base.Dispose(direction);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            base.OnLineStart(line, atlas);

            var text = _mesh;
            _groupInfo = text.PackIntoRect(2f, HorizontalAlign.Left, float.NaN);

            Vector3 size;
            if (_groupInfo == null)
            {
                text.Align(HorizontalAlign.Center, VerticalAlign.Middle);
                size = text.VisibleGlyphBounds.size;
            }
            else
            {
                size = text.JustifyAndResize(_groupInfo, float.NaN);
                var x = -size.x * 0.5f;
                var y = +size.y * 0.5f;
                foreach (var el in text)
                {
                    var tr = el.transform;
                    var p = tr.localPosition;
                    p.x += x;
                    p.y += y;

                    tr.localPosition = p;
                }

                text.UpdateBounds();
            }

            _container = new GameObject(text.name);
            _container.layer = _parent.ID;
            var container = _container.transform;
            container.SetParent(_parent.transform, true);
            text.transform.SetParent(_container.transform, false);

            container.position = _parent.Camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5F, CameraZ));
            container.rotation = _parent.CameraTransform.rotation;
            container.localScale *= Mathf.Min(Depressed.SCREEN_WIDTH / size.x, Depressed.SCREEN_HEIGHT / size.y) * 0.62f;

            SwayIn(_container, line.Duration);

            // The fade starts when the line ends, and the container and all its children are
            // destroyed after it.
            LeanTween
                .value(_container, 1f, 0f, 0.2f)
                .setDelay((float)line.Duration)
                .setOnUpdate(value => text.Alpha = value)
                .setDestroyOnComplete(true);

            // Everything below runs only for text with at least two rows. All characters are
            // hidden so that OnCharacterStart can fade each one in.
            if (_groupInfo == null || _groupInfo.Length == 1) return;
            foreach (var word in text)
            {
                foreach (var c in word)
                    c.Alpha = 0;
            }

            var start1 = (float)line.Children[_groupInfo[0].Last()].End - (float)line.Start;
            var dur1 = 0.2F;
            var bound = GetLineBounds(text, _groupInfo, 0, 0F);
            // Finds the scale at which row 0 alone fills 62 percent of the screen, divided by the
            // scale the container already has. Example: if row 0 needs 3 and the container is at
            // 1.5, the text is scaled by 2. It is then shifted by row 0's center y times 2, so the
            // row sits on the container's center.
            var scale = Mathf.Min(Depressed.SCREEN_WIDTH / bound.size.x, Depressed.SCREEN_HEIGHT / bound.size.y) * 0.62f /
                container.localScale.x;
            text.transform.localScale *= scale;
            text.transform.Translate(0, -bound.center.y * scale, 0F);
            // When row 0's last word ends, the text eases back to y 0 and unit scale over 0.2 s,
            // revealing the whole block.
            LeanTween
                .moveLocalY(text.gameObject, 0f, dur1)
                .setDelay(start1)
                .setEase(LeanTweenType.easeOutSine);
            LeanTween.scale(text.gameObject, Vector3.one, dur1)
                .setDelay(start1)
                .setEase(LeanTweenType.easeOutSine);

            // Bounds are read again after the zoom for the cursor. The wedge is timed to finish as
            // the pull-back begins, with its start clamped to 0. The cursor is drawn only when the
            // zoom factor is below 1.5.
            bound = GetLineBounds(text, _groupInfo, 0, 0F);
            DrawLineEffect(Mathf.Max(start1 - dur1, 0), dur1);

            if (scale < 1.5) DrawCursorEffect(start1, bound);
        }

        public override void OnCharacterStart(LyricElement character)
        {
            base.OnCharacterStart(character);
            if (_mesh == null) return;
            var mesh = CharMesh(character);
            // Each character fades in over 0.2 s, or over its own duration if that is shorter.
            LeanTween
                .value(mesh.gameObject, 0F, 1F, Mathf.Min(0.2f, (float)character.Duration))
                .setEase(LeanTweenType.easeOutSine)
                .setOnUpdate(value => mesh.Alpha = value);
        }

        /// <summary>
        /// The cursor copies the text's current position and scale, then sweeps a 50 unit wide
        /// slanted band across bounds over duration.
        /// </summary>
        private void DrawCursorEffect(float duration, Bounds bounds)
        {
            var go = new GameObject("cursor");
            go.transform.SetParent(_container.transform, false);
            go.transform.localPosition = _mesh.transform.localPosition;
            go.transform.localScale = _mesh.transform.localScale;
            var shape = MakeShape(go, Color.black, ShaderType.Color);
            shape.Filled = true;
            var min = bounds.min;
            var max = bounds.max;
            // The band's step is the text height, or less when duration is long. A zero duration
            // makes the division infinite, so the height is used.
            var lineInterval = Mathf.Min(bounds.size.y, bounds.size.x / duration);
            LeanTween.value(go, 0, 1f, duration).setOnUpdate(value =>
            {
                var pos = bounds.size.x * value;
                var x = bounds.min.x + pos;
                x = x - pos % lineInterval;
                var xx = x + lineInterval;
                shape.Clear();
                // Example: width 600, height 100, duration 2 give an interval of 100. At value
                // 0.25, pos is 150 and x snaps to min.x + 100. Since 150 % 200 is more than 100,
                // the band slants from bottom to top.
                if (pos % (lineInterval * 2) > lineInterval)
                {
                    shape.MoveTo(x, min.y);
                    shape.LineTo(xx, max.y);
                    shape.LineTo(xx + 50f, max.y);
                    shape.LineTo(x + 50f, min.y);
                }
                else
                {
                    shape.MoveTo(x, max.y);
                    shape.LineTo(xx, min.y);
                    shape.LineTo(xx + 50f, min.y);
                    shape.LineTo(x + 50f, max.y);
                }

                shape.Close();
                shape.Update();
            }).setDestroyOnComplete(true);
        }

        /// <summary>
        /// Draws a wedge from the top center to both bottom corners of the Screen frame, after
        /// delay. The object sits at CameraZ and its scale is divided by the container's, so Screen
        /// units map back unscaled.
        /// </summary>
        private void DrawLineEffect(float delay, float duration)
        {
            var go = new GameObject("line");
            go.transform.SetParent(_container.transform, false);
            go.transform.Translate(0, 0, CameraZ);
            go.transform.localScale /= _container.transform.localScale.x;
            var shape = MakeShape(go, Color.black, ShaderType.Color);
            shape.LineWidth = 8;
            shape.Filled = false;
            shape.LineCap = ShapeMeshBuilder.LineCaps.Square;
            var p0 = new Vector3(0, LyricSpeaker.Graphics.Screen.height * 0.5f, 0);
            var p1 = new Vector3(LyricSpeaker.Graphics.Screen.width * -0.5f, LyricSpeaker.Graphics.Screen.height * -0.5f);
            var p2 = new Vector3(LyricSpeaker.Graphics.Screen.width * 0.5f, LyricSpeaker.Graphics.Screen.height * -0.5f);

            // As the value falls from 1 to 0, each leg grows from its bottom corner up to the
            // apex.
            Action<float> update1 = value =>
            {
                shape.Clear();
                shape.MoveTo((Vector2)(p0 + (p1 - p0) * value));
                shape.LineTo((Vector2)p1);
                shape.MoveTo((Vector2)(p0 + (p2 - p0) * value));
                shape.LineTo((Vector2)p2);
                shape.Update();
            };
            // In the second phase, both legs shrink back into the apex, also over duration.
            Action<float> update2 = value =>
            {
                shape.Clear();
                shape.MoveTo((Vector2)p0);
                shape.LineTo((Vector2)(p0 + (p1 - p0) * value));
                shape.MoveTo((Vector2)p0);
                shape.LineTo((Vector2)(p0 + (p2 - p0) * value));
                shape.Update();
            };
            LeanTween.value(go, 1f, 0f, duration).setDelay(delay).setEase(LeanTweenType.easeOutSine).setOnUpdate(update1)
                .setOnComplete(() => { LeanTween.value(go, 1f, 0f, duration).setEase(LeanTweenType.easeOutSine).setOnUpdate(update2); });
        }
    }
}
