/*
 * Reveals a lyric line from a horizontal center seam: the line and a clone slide to the same
 * height from below and above, each with its own mask id, and an upper and a lower mask rectangle
 * meeting at y 0 are built from those ids while a black seam line flashes across. Each word start,
 * after the same 0.5 s delay as the line setup, drops an inverted square outline at a random spot
 * near the text that pops in and thins out. Cleanup covers the view with a turning black triangle,
 * destroys the text, then draws a screen-sized black rectangle with a growing triangular hole
 * before destroying the motion. Update slowly enlarges the whole motion every frame.
 */
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    internal class TwoLinesMaskOutFromCenter : BaseMotion
    {
        GameObject _textGroup;
        /// <summary>
        /// Text extents offset by the rise y, read by OnWordStart to place ripples around the text.
        /// </summary>
        Bounds _textBounds;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () =>
            {
                Setup(el);
            });
        }

        void Setup(LyricElement el)
        {
            _textGroup = NewGameObject("Text");

            var line = LyricTextMesh.Create(el, Font, 100);
            SetParent(line.gameObject, _textGroup.transform);
            var breaks = Layout.BreakToLines(line, 2, H * 1.7f);
            // Without breaks the line becomes one row holding every word index 0..n-1.
            if (breaks == null) breaks = new[] {Enumerable.Select(line, (word, n) => n).ToArray()};
            Layout.Align(line, breaks, HorizontalAlign.Center);

            // Fits within 80% of screen width and 65% of height; e.g. a 2000 x 400 mesh on a 1920
            // x 1080 screen gives 0.768 and 1.755, so s = 0.768.
            var s1 = DefaultScreenWidth * 0.8f / line.MeshBounds.size.x;
            var s2 = DefaultScreenHeight * 0.65f / line.MeshBounds.size.y;
            var s = Mathf.Min(s1, s2);
            line.transform.localScale = Vector3.one * s;

            // y is the rows' final height; the line starts one 1.7 H row spacing below it and
            // rises there in 0.1 s after a 0.1 s delay.
            var y = (H * 1.35f + T) * s;
            line.transform.localPosition = new Vector3(-line.MeshBounds.center.x * s, y - H * 1.7f * s);
            LeanTween.moveLocalY(line.gameObject, y, 0.1f).setDelay(0.1f);

            // Calculate text bounds in parent space
            var p1 = line.transform.TransformPoint(line.MeshBounds.min);
            p1.y += y;
            var p2 = line.transform.TransformPoint(line.MeshBounds.max);
            p2.y += y;
            _textBounds = new Bounds();
            _textBounds.SetMinMax(p1, p2);

            var line2 = line.Clone(true);
            line2.Mask = MaterialLibrary.GetNextMaskId();
            // The clone starts the same distance above y and falls to it, meeting the original.
            line2.transform.localPosition = new Vector3(-line2.MeshBounds.center.x * s, y + H * 1.7f * s);
            LeanTween.moveLocalY(line2.gameObject, y, 0.1f).setDelay(0.1f);

            // Each line gets its own mask id; the upper half-screen mask is created from line's id
            // and the lower one from line2's.
            line.Mask = MaterialLibrary.GetNextMaskId();

            var w = DefaultScreenWidth * 0.5f;
            var h = DefaultScreenHeight * 0.5f;

            // Upper mask
            var upperMask = NewShapeMesh("UpperMask", MaterialLibrary.CreateMask(line.Mask));
            SetParent(upperMask.gameObject, _textGroup.transform);
            upperMask.Filled = true;
            upperMask.Rectangle(-w, 0, w * 2, h);

            // Lower mask
            var lowerMask = NewShapeMesh("LowerMask", MaterialLibrary.CreateMask(line2.Mask));
            SetParent(lowerMask.gameObject, _textGroup.transform);
            lowerMask.Filled = true;
            lowerMask.Rectangle(-w, -h, w * 2, h);

            // Center line
            var centerLine = NewShapeMesh("CenterLine");
            // Not placed under _textGroup; it destroys itself when its animation ends.
            centerLine.Filled = false;
            centerLine.Color = Color.black;
            centerLine.LineWidth = 14f;
            centerLine.MoveTo(-w * 0.95f, 0);
            centerLine.LineTo(w * 0.95f, 0);
            centerLine.transform.localScale = new Vector3(0, 1, 1);
            // Grows from the center across 95% of the screen in 0.1 s, waits 0.15 s, collapses to
            // zero height in 0.15 s, then is destroyed.
            LeanTween.scaleX(centerLine.gameObject, 1, 0.1f).setOnComplete(() =>
            {
                LeanTween.scaleY(centerLine.gameObject, 0, 0.15f).setDelay(0.15f).setOnComplete(() =>
                {
                    Object.Destroy(centerLine.gameObject);
                });
            });
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () =>
            {
                // Ripple effect
                var x = 0f;
                var y = 0f;
                // Try to find an area outside the textMesh
                var bounds = _textBounds;
                // Bounds.Expand grows the size, so 200 adds 100 on each side.
                bounds.Expand(200);
                // Up to 20 tries for a point in that margin outside the text; if all fall inside,
                // the last one is used.
                for (var i = 0; i < 20; i++)
                {
                    x = Random.Range(bounds.min.x, bounds.max.x);
                    y = Random.Range(bounds.min.y, bounds.max.y);
                    if (!_textBounds.Contains(new Vector3(x, y))) break;
                }

                var shape = NewShapeMesh("RectRipple", MaterialLibrary.CreateInvert(0));
                shape.Filled = false;
                shape.LineWidth = 30;
                // A 200 x 200 square outline centered on its origin, drawn at z -1.
                shape.Rectangle(-100, -100, 200, 200);
                shape.transform.localScale = Vector3.zero;
                shape.transform.localPosition = new Vector3(x, y, -1);
                // Pops to a random scale between 0.8 and 1.5 in 0.15 s, then redraws each update
                // with the stroke thinning from 30 to 0 over 0.15 s; setDestroyOnComplete removes
                // the shape afterwards.
                LeanTween.scale(shape.gameObject, Vector3.one * Random.Range(0.8f, 1.5f), 0.15f)
                    .setEase(LeanTweenType.easeOutSine)
                    .setOnComplete(() =>
                    {
                        LeanTween.value(shape.gameObject, 30, 0, 0.15f)
                            .setOnUpdate(v =>
                            {
                                shape.Clear();
                                shape.LineWidth = v;
                                shape.Rectangle(-100, -100, 200, 200);
                            })
                            .setDestroyOnComplete(true);
                    });
            });
        }

        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            var next = nextMotionInfo?.Pre ?? 0;
            // Waits 0.45 s minus the next motion's Pre, clamped at 0, applied to the first tween
            // only.
            var d = Mathf.Max(0, 0.45f - next);
            var mesh = NewShapeMesh("TriangleMask");
            mesh.Color = Color.black;
            mesh.Filled = true;
            // EvenOdd winding turns overlapping areas into holes, which the second phase uses to
            // cut the triangle out of the screen rectangle.
            mesh.Winding = LibTessDotNet.WindingRule.EvenOdd;
            // Random base angle p: vertices sit at p + π and p ± 0.24π (about ±43 degrees) at
            // radius v times 1.5 screen widths, and the triangle turns by v radians as it grows.
            var p = Random.Range(-Mathf.PI, Mathf.PI);
            LeanTween.value(mesh.gameObject, 0, 1, 0.25f)
                .setDelay(d)
                .setOnUpdate(v =>
                {
                    mesh.Clear();
                    var r = v * DefaultScreenWidth * 1.5f;
                    var a = Mathf.PI + p - v;
                    mesh.MoveTo(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
                    a = -Mathf.PI * 0.24f + p - v;
                    mesh.LineTo(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
                    a = Mathf.PI * 0.24f + p - v;
                    mesh.LineTo(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
                })
                .setOnComplete(() =>
                {
                    // The text is destroyed while the first triangle covers the view; a new random
                    // angle orients the hole.
                    Object.Destroy(_textGroup);
                    p = Random.Range(-Mathf.PI, Mathf.PI);
                    LeanTween.value(mesh.gameObject, 0, 1, 0.25f)
                        .setOnUpdate(v =>
                        {
                            mesh.Clear();
                            mesh.Rectangle(
                                -DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f,
                                DefaultScreenWidth, DefaultScreenHeight
                            );
                            var r = v * DefaultScreenWidth * 1.5f;
                            var a = Mathf.PI + p - v;
                            mesh.MoveTo(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
                            a = -Mathf.PI * 0.24f + p - v;
                            mesh.LineTo(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
                            a = Mathf.PI * 0.24f + p - v;
                            mesh.LineTo(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
                        })
                        .setOnComplete(() =>
                        {
                            Object.Destroy(gameObject);
                        });
                });
        }

        void Update()
        {
            var scale = transform.localScale;
            // Grows 0.02% per frame; at 60 frames per second that compounds to about 1.2% per
            // second.
            scale *= 1.0002f;
            transform.localScale = scale;
        }
    }
}
