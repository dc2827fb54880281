/*
 * Lays out the current lyric line and the next one on two mirrored panels, each pushed 2300 units
 * into depth and turned -70 or +70 degrees about Y, while the motion object sits at z -1350 turned
 * 34 degrees. Black ceiling and floor rectangles bracket each line's two rows. Words start 1.2
 * screen widths to the right and OnWordStart slides them in; a last word that fits at 2.15x is
 * enlarged and revealed by sliding the whole line instead. The first OnLineStart builds everything
 * and the second turns the object to -34 degrees; OnWordStart and Cleanup depend on the lists
 * Setup fills, and Cleanup slides the right panel out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathF = UnityEngine.Mathf;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LyricSpeaker.Motions.Spark
{
    internal class TwoLinesCeilAndFloor : BaseMotion
    {
        /// <summary>
        /// Counts OnLineStart callbacks; OnWordStart subtracts one to index _lines and _isLastBig,
        /// so 1 picks the first line and 2 the second.
        /// </summary>
        int _lineStartCount;

        List<LyricTextMesh> _lines;
        /// <summary>
        /// Per line, whether its last word was enlarged to 2.15x.
        /// </summary>
        List<bool> _isLastBig;

        // right mask
        ShapeMesh _rightCeil;
        ShapeMesh _rightFloor;

        const float X0 = -2087.468f;
        const float X1 = -533.0133f;
        /// <summary>
        /// W equals X1 - X0, the width of the text band between the two edges.
        /// </summary>
        const float W = 1554.4547f;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.3f, () =>
            {
                // Post-increment: the first call sees 0 and runs Setup, later calls only turn the
                // object from 34 to -34 degrees.
                if (_lineStartCount++ > 0)
                {
                    LeanTween.rotateY(gameObject, -34f, 0.1f);

                    return;
                }

                Setup(el);
            });
        }

        void Setup(LyricElement el)
        {
            transform.position = DefaultCamera.transform.position;

            var line = LyricTextMesh.Create(el, Font, 100);
            Layout.BreakToLines(line, 2, H * 1.1f);
            // el.Next is built here, so the second line exists before its own line start.
            var line2 = LyricTextMesh.Create(el.Next, Font, 100);
            // Both lines share one scale s, the smallest of each line's fit into W, 2.1 rows of H
            // fitting 65% of screen height, and 3.5; e.g. widths 500 and 700 give 3.11 and 2.22,
            // so s is at most 2.22.
            Layout.BreakToLines(line2, 2, H * 1.1f);

            // Scale the line if it is too big or too small
            var s = new[]
            {
                W / line2.MeshBounds.size.x,
                W / line.MeshBounds.size.x,
                (DefaultScreenHeight * 0.65f) / (H * 2.1f),
                3.5f
            }.Min();

            var left = NewGameObject("Left");
            SetParent(line.gameObject, left.transform);
            line.transform.localScale = Vector3.one * s;
            // Local x puts the scaled mesh's left edge on X0; y lifts the rows by 1.05 H + T in
            // scaled units.
            line.transform.localPosition = new Vector3(X0 - line.MeshBounds.min.x * s, (H * 1.05f + T) * s);

            // The offset is in line-local units, so after scale s each word sits 1.2 screen widths
            // right; OnWordStart subtracts the same amount.
            var x = DefaultScreenWidth * 1.2f / s;
            foreach (var w in line)
            {
                var wx = (Component) w;
                var p = wx.transform.localPosition;
                p.x += x;
                wx.transform.localPosition = p;
            }

            _isLastBig = new List<bool> {false, false};
            var lastWord = line[line.ChildCount - 1];
            // The last word is enlarged only when 2.15 times its scaled width still fits in W.
            _isLastBig[0] = lastWord.MeshBounds.size.x * 2.15f * s < W;
            if (_isLastBig[0])
            {
                lastWord.transform.localScale = Vector3.one * 2.15f;
                lastWord.transform.localPosition =
                    new Vector3(
                        DefaultScreenWidth * 1.5f / s + (W / s - lastWord.MeshBounds.size.x * 2.15f) * 0.35f,
                        T * 1.2f + H * 0.025f
                    );
            }

            // ceil
            var ceilMesh = NewShapeMesh("Ceil");
            SetParent(ceilMesh.gameObject, left.transform);
            ceilMesh.Filled = true;
            ceilMesh.Color = Color.black;
            // The line-space heights -T and -(T + 2.1 H), converted by the line's transform,
            // bracket the two rows; ceiling and floor keep a 0.07 H gap from them.
            var floorBoundsMin = line.transform.TransformPoint(new Vector3(0, -(T + H * 2.1f)));
            var ceilBoundsMin = line.transform.TransformPoint(new Vector3(0, -T));
            // The ceiling spans 1.5 screen widths ending at local x 0 and one screen height
            // upward; the floor mirrors it downward.
            ceilMesh.Rectangle(0, 0, DefaultScreenWidth * 1.5f, DefaultScreenHeight);
            ceilMesh.transform.localPosition = new Vector3(-DefaultScreenWidth * 1.5f, ceilBoundsMin.y - H * 0.07f);

            // floor
            var floorMesh = NewShapeMesh("Floor");
            SetParent(floorMesh.gameObject, left.transform);
            floorMesh.Filled = true;
            floorMesh.Color = Color.black;
            floorMesh.Rectangle(0, 0, DefaultScreenWidth * 1.5f, -DefaultScreenHeight);
            floorMesh.transform.localPosition = new Vector3(-DefaultScreenWidth * 1.5f, floorBoundsMin.y + H * 0.07f);

            left.transform.localPosition = new Vector3(0, 0, 2300);
            left.transform.localEulerAngles = new Vector3(0, -70);

            var right = NewGameObject("Right");
            SetParent(line2.gameObject, right.transform);
            line2.transform.localScale = Vector3.one * s;
            // The right line starts at -X1, mirroring the left band.
            line2.transform.localPosition = new Vector3(-X1, (H * 1.05f + T) * s);
            x = DefaultScreenWidth * 1.2f / s;
            var x2 = W / s;
            // W / s is W in line-local units; adding the slack between it and the line's width
            // right-aligns the line in the band once the park offset is removed.
            x += x2 - line2.MeshBounds.size.x;
            foreach (var w in line2)
            {
                var wx = (Component) w;
                var p = wx.transform.localPosition;
                p.x += x;
                wx.transform.localPosition = p;
            }

            lastWord = line2[line2.ChildCount - 1];
            _isLastBig[1] = lastWord.MeshBounds.size.x * 2.15f * s < W;
            if (_isLastBig[1])
            {
                lastWord.transform.localScale = Vector3.one * 2.15f;
                // Same placement as the left big word, but indented by 70% of the slack.
                lastWord.transform.localPosition =
                    new Vector3(
                        DefaultScreenWidth * 1.5f / s + (x2 - lastWord.MeshBounds.size.x * 2.15f) * 0.7f,
                        T * 1.2f + H * 0.025f
                    );
            }

            _rightCeil = NewShapeMesh("Ceil");
            SetParent(_rightCeil.gameObject, right.transform);
            _rightCeil.Filled = true;
            _rightCeil.Color = Color.black;
            var floorBoundsMin2 = line2.transform.TransformPoint(new Vector3(0, -(T + H * 2.1f)));
            var ceilBoundsMin2 = line2.transform.TransformPoint(new Vector3(0, -T));
            // Negative width extends the rectangle toward -x, so placed at +1.5 screen widths it
            // covers 0 to 1.5 screen widths, mirroring the left ceiling.
            _rightCeil.Rectangle(0, 0, -DefaultScreenWidth * 1.5f, DefaultScreenHeight);
            _rightCeil.transform.localPosition = new Vector3(DefaultScreenWidth * 1.5f, ceilBoundsMin2.y - H * 0.07f);

            _rightFloor = NewShapeMesh("Floor");
            SetParent(_rightFloor.gameObject, right.transform);
            _rightFloor.Filled = true;
            _rightFloor.Color = Color.black;
            _rightFloor.Rectangle(0, 0, -DefaultScreenWidth * 1.5f, -DefaultScreenHeight);
            _rightFloor.transform.localPosition = new Vector3(DefaultScreenWidth * 1.5f, floorBoundsMin2.y + H * 0.07f);

            right.transform.localPosition = new Vector3(0, 0, 2300);
            right.transform.localEulerAngles = new Vector3(0, 70);

            transform.localPosition = new Vector3(0, 0, -1350);
            transform.localEulerAngles = new Vector3(0, 34);

            // Index 0 is this line and index 1 the next.
            _lines = new List<LyricTextMesh> {line, line2};
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.3f, () =>
            {
                var line = _lines[_lineStartCount - 1];
                if (_isLastBig[_lineStartCount - 1] && el.Index == line.ChildCount - 1)
                {
                    // Moves the line so the parked big word lands in the band, overshooting by 100
                    // / s, then eases back over the parent line's duration plus 2 s.
                    var x = line.transform.localPosition.x - DefaultScreenWidth * 1.5f;
                    var dx2 = 100 / line.transform.localScale.x;
                    LeanTween.moveLocalX(line.gameObject, x + dx2, 0.2f).setOnComplete(() =>
                    {
                        LeanTween.moveLocalX(line.gameObject, x, el.Parent.Duration + 2);
                    });

                    return;
                }

                var word = line[el.Index];
                var s = line.transform.localScale.x;
                // Rest x is the current x minus the 1.2-screen-width park offset; dx = 50 / s is
                // 50 units after scaling (s = 2 gives 25 local), so the word overshoots rest by dx
                // in 0.2 s, then drifts to dx past rest over the line's duration plus 2 s.
                var x2 = word.transform.localPosition.x - DefaultScreenWidth * 1.2f / s;
                var dx = 50 / s;
                LeanTween.moveLocalX(word.gameObject, x2 + dx, 0.2f).setOnComplete(() =>
                {
                    LeanTween.moveLocalX(word.gameObject, x2 - dx, el.Parent.Duration + 2);
                });
            });
        }

        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            var next = nextMotionInfo?.Pre ?? 0;
            // Waits 0.55 s minus the next motion's Pre, never below 0.
            var d = Mathf.Max(0, 0.55f - next);
            LeanTween.delayedCall(gameObject, d, () =>
            {
                var right = _lines[1];
                // Stops tweens on the right line object itself, such as the big-word drift;
                // per-word tweens run on the word objects.
                LeanTween.cancel(right.gameObject);

                LeanTween.moveLocalX(right.gameObject,
                    right.transform.localPosition.x - DefaultScreenWidth * 1.5f, 0.15f);
                // After 0.1 s the right ceiling slides to x 0, covering -1.5 to 0 screen widths,
                // while the floor slides out to 3 screen widths; the floor's completion destroys
                // the motion.
                LeanTween.moveLocalX(_rightCeil.gameObject, 0, 0.15f).setDelay(0.1f);
                LeanTween.moveLocalX(_rightFloor.gameObject, DefaultScreenWidth * 3f, 0.15f).setDelay(0.1f)
                    .setOnComplete(() =>
                    {
                        Object.Destroy(gameObject);
                    });
            });
            base.Cleanup(nextMotionInfo);
        }
    }
}
