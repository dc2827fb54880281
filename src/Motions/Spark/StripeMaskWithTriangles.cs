/*
 * Shows a line as large left-aligned text hidden under white stripe masks, between two grids of
 * striped black triangles that scroll in opposite directions. OnLineStart resets the lists and
 * schedules Setup 0.4 s later. Setup builds the text, six masks per text element and both triangle
 * grids. OnWordStart, also delayed 0.4 s, shrinks one element's six masks to reveal it, relying on
 * the masks being stored in element order. Cleanup flips each triangle by 90 degrees, then slides
 * both halves off screen and destroys the object.
 */
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Motions.Common;
using LyricSpeaker.Text;
using UnityEngine;
using Layout = LyricSpeaker.Text.Layout;

namespace LyricSpeaker.Motions.Spark
{
    /// <summary>
    /// 左右から斜めストライプが流れ込んで、大きな歌詞を表示する
    /// </summary>
    internal class StripeMaskWithTriangles : BaseMotion
    {
        /// <summary>
        /// ジオメトリの右側を保持するゲームオブジェクト
        /// </summary>
        private GameObject _right;

        /// <summary>
        /// ジオメトリの左側を保持するゲームオブジェクト
        /// </summary>
        private GameObject _left;

        /// <summary>
        /// テキストに一瞬かぶるマスク
        /// </summary>
        private List<ShapeMesh> _textMasks;

        /// <summary>
        /// ジオメトリに含まれる三角形
        /// </summary>
        private List<GameObject> _triangles;

        /// <summary>
        /// 行の開始通知
        /// </summary>
        /// <param name="el">行の歌詞データ</param>
        public override void OnLineStart(LyricElement el)
        {
            // OnWordStart indexes the masks with el.Index * 6, so this list must hold six masks
            // per text element, added in the order the text enumerates them.
            _textMasks = new List<ShapeMesh>();
            _triangles = new List<GameObject>();

            // OnWordStart uses the same 0.4 s delay, which keeps each reveal aligned with this
            // delayed build.
            LeanTween.delayedCall(gameObject, 0.4f, () => { Setup(el); });
        }

        /// <summary>
        /// ジオメトリやテキスト設定を行う
        /// </summary>
        /// <param name="el">行の歌詞データ</param>
        protected void Setup(LyricElement el)
        {
            _right = NewGameObject("Right");
            var tg = NewGameObject("TextGroup");
            SetParent(tg, _right.transform);

            var text = LyricTextMesh.Create(el, Font, 100f, LyricTextMeshOrigin.TopLeft);
            SetParent(text.gameObject, tg.transform);

            // The text is packed to a 4:1 aspect, left-aligned, with a line height of H * 1.1.
            Layout.PackIntoRect(text, 4f, HorizontalAlign.Left, H * 1.1f);
            text.transform.localPosition = new Vector3(0f, 0f, 0.1f);

            // テキストのスケールを計算
            float lineLimit = 3.5f;
            // The scale fits the text to 70% of the screen width, capped at 3.5. For example, with
            // a 1920-wide screen a 400-wide text scales by 3.36, while a 300-wide text would need
            // 4.48 and gets 3.5.
            float scaleBg = Mathf.Min(
                            lineLimit,
                            DefaultScreenWidth * 0.7f / (text.MeshBounds.size.x));
            tg.transform.localScale = Vector3.one * scaleBg;
            // This places the scaled text's left edge at x = −0.2·width − 30 and its top edge 30
            // units below y = 0.5·height.
            tg.transform.localPosition = new Vector3(
                -0.2f * DefaultScreenWidth - text.MeshBounds.min.x * scaleBg - 30f,
                0.5f * DefaultScreenHeight - text.MeshBounds.max.y * scaleBg - 30f);

            // テクスチャのマスクを作る
            foreach (var e in text)
            {
                var b = e.MeshBounds;
                b.center += e.transform.localPosition;
                // Bounds are moved into the group's space and enlarged 5% around their centre,
                // then cut into six horizontal bands.
                b.size *= 1.05f;
                var lineHeight = b.size.y / 6;

                for (int i = 0; i < 6; i++)
                {
                   var tm = NewShapeMesh("ShapeMesh", null);
                   SetParent(tm.gameObject, tg.transform);

                   tm.Filled = true;
                   tm.Color = Color.white;

                   // Even bands are anchored at the left edge and odd bands at the right. When
                   // scaled to zero, they collapse in alternating directions.
                   if (i % 2 == 0)
                   {
                       tm.transform.localPosition = new Vector3(b.min.x, b.min.y + i * lineHeight);
                       tm.Rectangle(0, 0, b.size.x, lineHeight);
                   }
                   else
                   {
                       tm.transform.localPosition = new Vector3(b.max.x, b.min.y + i * lineHeight);
                       tm.Rectangle(-b.size.x, 0, b.size.x, lineHeight);
                   }

                   _textMasks.Add(tm);
                }
            }

            // 右側にジオメトリを加える
            var triSize = DefaultScreenWidth * 0.23f;
            var startX = -DefaultScreenWidth * 0.2f - 30f;
            // The rows fill the height left below the text. For example, with height 1080, width
            // 1920 and a scaled text height of 400, (1080 − 400 − 60) / 441.6 rounds up to 2 rows
            // of four.
            var rows = Mathf.CeilToInt(
                (DefaultScreenHeight - text.MeshBounds.size.y * scaleBg - 60f) / triSize);
            for (var y = 0; y < rows; y++)
            {
                for (var x = 0; x < 4; x++)
                {
                    // Rows start just below the text block. Odd columns are dropped by 0.4 of a
                    // triangle to stagger the grid.
                    var startY = DefaultScreenHeight * 0.5f -
                        text.MeshBounds.size.y * scaleBg - 60f + triSize * 0.4f;
                    if (x % 2 == 1)
                    {
                        startY -= triSize * 0.4f;
                    }

                    AddTriangle(_right, startX + (x + 1) * triSize, startY - (y + 1) * triSize, triSize, 0f);
                }
            }

            // 左側にもジオメトリを加える
            _left = NewGameObject("Left");
            var triSizeL = DefaultScreenWidth * 0.2f;
            var startXL = -DefaultScreenWidth * 0.2f - 60f;
            // cols is ceil(0.3 / 0.2) = 2 for any screen width. For a 1920×1080 screen, rowsL is
            // ceil(1080 / 384) = 3.
            var cols = Mathf.CeilToInt(DefaultScreenWidth * 0.3f / triSizeL);
            var rowsL = Mathf.CeilToInt(DefaultScreenHeight / triSizeL);
            for (int y = 0; y < rowsL; y++)
            {
                for (var x = 0; x < cols; x++)
                {
                    var startYL = DefaultScreenHeight * 0.6f;
                    if (x % 2 == 1)
                    {
                        startYL -= triSizeL * 0.4f;
                    }

                    AddTriangle(_left, startXL - x * triSizeL, startYL - y * triSizeL, triSizeL, 90f);
                }
            }

            // 片方は上、もう片方は下にスクロールする
            float dur = el.Duration + 3f;
            // The scroll covers 15 units per second of the extended duration, capped at 10000. The
            // right group moves down and the left group moves up.
            float yLimit = Mathf.Min(10000f, dur * 15f);
            LeanTween.moveLocalY(_right.gameObject, -yLimit, dur);
            LeanTween.moveLocalY(_left.gameObject, yLimit, dur);
        }

        protected void AddTriangle(GameObject parent, float x, float y, float size, float angle)
        {
            var go = NewGameObject("Triangle");
            SetParent(go, parent.transform);

            // The random scale of 0.3–0.9 is paired with a random pull back of up to (1.2 −
            // scale)·size, so smaller triangles spread further from their grid point.
            var scale = Random.Range(0.3f, 0.9f);
            go.transform.localPosition = new Vector3(
                x - Random.value * (1f - scale + 0.2f) * size,
                y - Random.value * (1f - scale + 0.2f) * size);
            go.transform.localScale = Vector3.one * scale;
            go.transform.localEulerAngles = new Vector3(0f, 0f, angle);

            var sh = NewShapeMesh("ShapeMesh", null);
            SetParent(sh.gameObject, go.transform);

            sh.transform.localPosition = new Vector3(0, 0, 0.1f);
            sh.Filled = true;
            sh.Color = Color.black;
            // The triangle's right angle sits at the local origin, with legs running up and to the
            // left by size.
            sh.MoveTo(0, 0);
            sh.LineTo(0, size);
            sh.LineTo(-size, 0);

            var delay = Random.value * 0.3f;
            var lineHeight = size / 6f;
            for (var i = 0; i < 6; i++)
            {
                var it = NewShapeMesh("ShapeMesh", null);
                SetParent(it.gameObject, go.transform);

                it.Filled = true;
                it.Color = Color.white;
                if (i % 2 == 0)
                {
                    // Both band types cover the same area, padded by 2 units. Even bands pivot at
                    // the triangle's right edge and odd bands at its left, so scaling X to 0 wipes
                    // them away in opposite directions.
                    it.Rectangle(-size - 2, i * lineHeight - 2, size + 4, lineHeight + 4);
                }
                else
                {
                    it.Rectangle(-2, i * lineHeight - 2, size + 4, lineHeight + 4);
                    it.transform.localPosition = new Vector3(-size, 0f, 0f);
                }

                // Each band disappears within 0.15 s after a per-triangle delay of up to 0.3 s
                // plus its own delay of up to 0.2 s, and then destroys itself.
                LeanTween.scaleX(it.gameObject, 0f, 0.15f)
                    .setDelay(delay + Random.value * 0.2f)
                    .setDestroyOnComplete(true);
            }

            _triangles.Add(go);
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.4f, () =>
            {
                for (var i = 0; i < 6; i++)
                {
                    // Indexes this element's block of six masks. For example, Index 2 uses masks
                    // 12 to 17.
                    LeanTween.scaleX(_textMasks[el.Index * 6 + i].gameObject, 0f, 0.1f)
                        .setDelay(Random.value * 0.3f)
                        .setDestroyOnComplete(true);
                }
            });
        }

        /// <summary>
        /// このモーションを終了する
        /// </summary>
        /// <param name="nextMotionInfo">次のモーション情報</param>
        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            float pre = nextMotionInfo == null ? 0f : nextMotionInfo.Pre;
            // A next Pre of 0 gives a 0.2 s wait, while RotateSpotlight's 0.7 gives none.
            float delay = Mathf.Max(0.0f, 0.2f - pre);

            LeanTween.delayedCall(gameObject, delay, () =>
            {
                foreach (var go in _triangles)
                {
                    // Triangles from the left grid (90°) turn to 0° and the rest turn to 90°,
                    // swapping orientations.
                    LeanTween.rotateZ(go.gameObject, go.transform.localEulerAngles.z > 45f ? 0 : 90f, 0.1f);
                }

                LeanTween.delayedCall(gameObject, 0.3f, () =>
                {
                    // Cancelling first stops the long scroll tween from still driving the Y
                    // position while the exit slide runs.
                    LeanTween.cancel(_right.gameObject);
                    LeanTween.moveLocalY(_right.gameObject, _right.gameObject.transform.localPosition.y - DefaultScreenHeight, 0.25f);
                    LeanTween.cancel(_left.gameObject);
                    // The whole motion is destroyed when the left group's 0.25 s slide completes.
                    LeanTween.moveLocalY(_left.gameObject, _left.gameObject.transform.localPosition.y + DefaultScreenHeight, 0.25f)
                        .setOnComplete(() => Destroy(gameObject));
                });
            });

            // base.Cleanup runs immediately, before any of the delayed exit steps above.
            base.Cleanup(nextMotionInfo);
        }
    }
}
