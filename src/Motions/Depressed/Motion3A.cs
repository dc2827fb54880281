/*
 * Lays out a lyric line as a justified block, fits it to the screen, and reveals it with a camera
 * drift, a slide of the text between rows, and circle pops on characters. OnLineStart builds the
 * layout and schedules the line-level tweens. OnWordStart and OnCharacterStart then reveal pieces
 * as their timing arrives. Dispose sends the container away and clears the fields that OnLineStart
 * set.
 */
using System;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Depressed
{
    internal class Motion3A : SubMotion
    {
        private int[][] _groupInfo;
        private GameObject _container;

        /// <summary>
        /// Cancels the camera and text tweens, then hides the container after 0.2 s. OnHide is
        /// always given Vector2.down, whatever direction is passed in.
        /// </summary>
        public override void Dispose(Vector2 direction)
        {
            LeanTween.cancel(_parent.Camera.gameObject);
            LeanTween.cancel(_mesh.gameObject);
            OnHide(_container, 0.2f, Vector2.down);
            base.Dispose(direction);
            _groupInfo = null;
            _container = null;
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            base.OnLineStart(line, atlas);

            var text = _mesh;
            // Rows as arrays of word indices, or null when packing fails. Both branches produce
            // size, which drives the scaling and the later effects.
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
                // Shifts every word by (-size.x/2, +size.y/2). For a block spanning x 0..w and y
                // -h..0, this puts the block's center on the origin.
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
            // Fits to the smaller of the two screen ratios, then takes 55 percent of it. Example:
            // ratios 0.5 and 2 multiply the scale by 0.275.
            container.localScale = container.localScale *
                Mathf.Min(Depressed.SCREEN_WIDTH / size.x, Depressed.SCREEN_HEIGHT / size.y) * 0.55F;

            SwayIn(_container, line.Duration);

            // Recorded after centering but before the row offsets, so the closing tween can slide
            // words back to their laid-out x.
            var originalPositions = text.Select(word => word.transform.localPosition).ToArray();

            if (_groupInfo != null && _groupInfo.Length > 1)
            {
                // The last row is pushed right by a quarter of the width, and every other row is
                // pushed left by the same amount.
                var l = size.x * 0.25f;
                for (var i = 0; i < _groupInfo.Length; i++)
                {
                    var o = i >= _groupInfo.Length - 1 ? l : -l;
                    foreach (var index in _groupInfo[i])
                    {
                        var transform = _mesh[index].transform;
                        transform.Translate(o, 0, 0, Space.Self);
                    }
                }
            }

            // Every word starts hidden. Characters are also zeroed in row 0, or in all words when
            // there are no rows. OnCharacterStart pops a circle only on characters that are not
            // yet at alpha 1.
            for (var i = 0; i < _mesh.ChildCount; i++)
            {
                var word = _mesh[i];
                word.Alpha = 0F;
                if (!(_groupInfo == null || _groupInfo[0].Contains(i))) continue;
                foreach (var c in word) c.Alpha = 0;
            }

            if (_groupInfo != null && _groupInfo.Length > 1)
            {
                // The text starts offset so row 0's first word sits near the center, at local z
                // -100. It moves to x 0 over dur1, which runs from line start to the end of row
                // 0's last word. It then moves to rest over the time until row 1's first word
                // ends.
                var w1 = text[0].transform;
                var p1 = new Vector3(-w1.localPosition.x,
                    -w1.localPosition.y + text[0].VisibleHeight * w1.transform.localScale.y * 0.5f,
                    -100f);
                var iw = _groupInfo[0].Last();
                var dur1 = line.Children[iw].End - line.Start;
                var p2 = new Vector3(0, p1.y, -100f);
                var p4 = new Vector3(0, 0, 0F);
                var w2 = _groupInfo[1].First();
                var dur2 = line.Children[w2].End - line.Children[iw].End;
                text.transform.localPosition = p1;
                LeanTween.moveLocal(text.gameObject, p2, dur1)
                    .setEase(LeanTweenType.easeInOutQuad)
                    .setOnComplete(() => { LeanTween.moveLocal(text.gameObject, p4, (float)dur2).setEase(LeanTweenType.easeInOutCirc); });
            }

            // The camera drifts to a random point 50 units away during the first 20 percent of the
            // line, then returns with an overshooting ease over the remaining 80 percent.
            var cameraTransform = _parent.CameraTransform;
            var cameraOrigin = cameraTransform.localPosition;
            var cameraMoveTarget = cameraOrigin + UnityEngine.Random.onUnitSphere * 50F;
            LeanTween
                .moveLocal(_parent.Camera.gameObject, cameraMoveTarget, line.Duration * 0.2F)
                .setEase(LeanTweenType.easeInOutCirc)
                .setOnComplete(() =>
                {
                    LeanTween
                        .moveLocal(_parent.Camera.gameObject, cameraOrigin, line.Duration * 0.8F)
                        .setEase(LeanTweenType.easeInOutBack);
                });

            // This value tween has no update and only acts as a timer. At 90 percent of the line,
            // words slide back to their recorded x, undoing the row offsets, and a rectangle 10
            // percent larger than the text spins in.
            LeanTween.value(text.gameObject, 0f, 1f, line.Duration * 0.9f)
                .setOnComplete(() =>
                {
                    for (var i = 0; i < _mesh.ChildCount; i++)
                    {
                        LeanTween
                            .moveLocalX(_mesh[i].gameObject, originalPositions[i].x, 0.25F)
                            .setEase(LeanTweenType.easeInOutQuad);
                    }

                    DrawRectEffect(size * 1.1f, 0.25f);
                });
        }

        public override void OnWordStart(LyricElement word)
        {
            base.OnWordStart(word);
            if (_mesh == null) return;
            WordMesh(word).Alpha = 1;
        }

        /// <summary>
        /// Skips characters that are already visible. The circle sits half the glyph width right
        /// and half its height down from the mesh origin, at 0.15 scale. After 0.075 s, a 0.075 s
        /// tween sets 0.7 scale at value exactly 0. At exactly 1 it sets full scale and shows the
        /// character, then the circle is destroyed.
        /// </summary>
        public override void OnCharacterStart(LyricElement character)
        {
            base.OnCharacterStart(character);
            if (_mesh == null) return;
            var mesh = CharMesh(character);
            if (mesh.Alpha == 1F) return;
            var circle = new GameObject("Circle");
            var transform = circle.transform;
            transform.SetParent(mesh.transform, false);
            var bound = mesh.GlyphBounds;
            transform.localPosition = new Vector3(bound.extents.x, -bound.extents.y, 0F);

            var shape = MakeShape(circle, Color.black, ShaderType.Color);
            shape.Clear();
            shape.Filled = true;
            shape.Circle(0F, 0F, 50F);
            shape.Update();

            var duration = 0.15f;
            transform.localScale = new Vector3(0.15f, 0.15f, 1);
            LeanTween
                .value(circle, 0f, 1f, duration * 0.5f)
                .setEase(LeanTweenType.easeInOutCirc)
                .setDelay(duration * 0.5f)
                .setOnUpdate(value =>
                {
                    if (value == 0f)
                    {
                        transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                    }
                    else if (value == 1f)
                    {
                        transform.localScale = Vector3.one;
                        mesh.Alpha = 1f;
                    }
                }).setDestroyOnComplete(true);
        }

        /// <summary>
        /// The outline is centered on the container. It is turned 90 degrees about Z, then rotated
        /// back to its original angles over duration.
        /// </summary>
        private void DrawRectEffect(Vector3 size, float duration)
        {
            var rect = new GameObject("Rect");
            var transform = rect.transform;
            transform.SetParent(_container.transform, false);
            var shape = MakeShape(rect, Color.black, ShaderType.Color);
            shape.LineWidth = 2;
            shape.Filled = false;
            shape.Clear();
            shape.Rectangle(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
            shape.Update();
            var e = transform.localEulerAngles;
            transform.Rotate(0f, 0f, 90f);
            LeanTween
                .rotateLocal(rect, e, duration)
                .setEase(LeanTweenType.easeInOutCirc);
        }

        /// <summary>
        /// Moves go 1000 units along the direction and 1000 along local z while turning it 90
        /// degrees about the matching axis, after delay and over 0.2 s. Any direction other than
        /// right, left or up is treated as down. go is destroyed when the move ends.
        /// </summary>
        private void OnHide(GameObject go, float delay, Vector2 direction)
        {
            var ease = LeanTweenType.easeInSine;
            var xform = go.transform;
            Vector3 dest, euler;
            if (direction == Vector2.right)
            {
                dest = xform.localPosition + new Vector3(1000, 0, 1000f);
                euler = xform.localEulerAngles + new Vector3(0f, -90f, 0f);
            }
            else if (direction == Vector2.left)
            {
                dest = xform.localPosition + new Vector3(-1000, 0, 1000f);
                euler = xform.localEulerAngles + new Vector3(0f, 90f, 0f);
            }
            else if (direction == Vector2.up)
            {
                dest = xform.localPosition + new Vector3(0, 1000, 1000f);
                euler = xform.localEulerAngles + new Vector3(90f, 0f, 0f);
            }
            else
            {
                dest = xform.localPosition + new Vector3(0, -1000, 1000f);
                euler = xform.localEulerAngles + new Vector3(-90f, 0f, 0f);
            }

            LeanTween
                .moveLocal(go, dest, 0.2f)
                .setDelay(delay)
                .setEase(ease)
                .setDestroyOnComplete(true);

            LeanTween
                .rotateLocal(go, euler, 0.2f)
                .setDelay(delay)
                .setEase(ease);
        }
    }
}
