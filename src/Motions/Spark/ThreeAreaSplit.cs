/*
 * Splits the screen into three areas: a masked upper band of black stripes on yellow, a black
 * gradient area sliding in at the lower right, and a masked lower-left area that holds the line's
 * text. OnLineStart and OnWordStart both wait 0.7 s. Setup builds every area and slides the text
 * in over the line's duration. Each element is first shifted one screen width to the right,
 * outside its mask, so it appears only when OnWordStart moves it back.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Motions.Common;
using LyricSpeaker.Text;
using UnityEngine;
using Layout = LyricSpeaker.Text.Layout;

namespace LyricSpeaker.Motions.Spark
{
    /// <summary>
    /// 画面の大部分を、上に黄黒のストライプ、右下に黒、左にテキストとする
    /// </summary>
    internal class ThreeAreaSplit : BaseMotion
    {
        #region Private Members

        /// <summary>
        /// 上部のストライプ模様を保持するゲームオブジェクト
        /// </summary>
        private GameObject _stripe;

        /// <summary>
        /// 用いるテキスト
        /// </summary>
        private LyricTextMesh _text;

        #endregion

        /// <summary>
        /// 行の開始通知
        /// </summary>
        /// <param name="el">行の歌詞データ</param>
        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.7f, () => { Setup(el); });
        }

        private void Setup(LyricElement el)
        {
            // 上部は黒 - 黄色のストライプ。角度は45度
            // 分割するポリゴンを作る
            var upperMask = NewShapeMesh("UpperMask", MaterialLibrary.CreateMask(-1));
            upperMask.Color = Color.yellow;
            upperMask.Filled = true;
            // The unit rectangle is scaled to screen size and raised by 0.1·height, so the yellow
            // band spans the full width from y = 0.1·height to 0.5·height.
            upperMask.Rectangle(-0.5f, 0f, 1f, 0.4f);
            upperMask.transform.localScale = new Vector3(DefaultScreenWidth, DefaultScreenHeight);
            upperMask.transform.localPosition = new Vector3(0f, 0.1f * DefaultScreenHeight, 0f);

            // 上部に出すストライプ
            _stripe = NewGameObject("Stripe");
            _stripe.transform.localPosition = upperMask.transform.localPosition;

            var sq2 = Mathf.Sqrt(2f);
            var padY = 45f;
            // lh is √2·45 ≈ 63.6, so stripes repeat every ≈127.3 units. stripeLength is long
            // enough to cross the 0.4·height band at 45°.
            var lh = sq2 * padY;
            var stripeLength = DefaultScreenHeight * 0.4f * sq2 + padY;
            var triPadding = 0.4f * DefaultScreenHeight + padY / sq2;

            var count = 0;
            // The loop starts 200 units left of the screen so that the band stays covered while
            // the group drifts 200 units to the right.
            for (float x = -DefaultScreenWidth * 0.5f - 200; x < DefaultScreenWidth * 0.5f + DefaultScreenHeight * 0.4f; x += lh * 2)
            {
                var it = NewShapeMesh("Stripe", null);
                // Sharing the band's mask clips every stripe to the yellow area.
                it.Mask = upperMask.Mask;
                it.Color = Color.black;
                it.Filled = true;

                // 45度傾けた帯
                it.Rectangle(-stripeLength, -padY, stripeLength, padY);
                it.transform.localEulerAngles = new Vector3(0f, 0f, 45f);
                SetParent(it.gameObject, _stripe.transform);

                it.transform.localPosition = new Vector3(x + padY, triPadding, -1f);
                it.transform.localScale = new Vector3(0f, 1f, 1f);
                // Each stripe grows from zero width in 0.07 s, with starts staggered by 0.01 s per
                // stripe.
                LeanTween.scaleX(it.gameObject, 1f, 0.07f).setDelay(count * 0.01f);

                count++;
            }
            LeanTween.moveLocalX(_stripe.gameObject, 200f, 10f);

            // 下部は黒のグラデーション
            var mat = new Material(Shader.Find("Lyric Speaker/Spark/LinearGrad"));
            // The gradient direction points down and to the right, and the matrix is built from
            // 0.1 to 1.2 times that vector.
            var direc = new Vector3(DefaultScreenWidth * 0.4f, -DefaultScreenHeight * 0.6f);
            mat.SetMatrix("_GradMatrix", MaterialLibrary.CreateGradationMatrix(direc * 0.1f, direc * 1.2f));

            var bottomBlack = NewShapeMesh("BottomBlack", mat);
            bottomBlack.Filled = true;
            bottomBlack.Rectangle(0, -DefaultScreenHeight, DefaultScreenWidth * 0.5f, DefaultScreenHeight);
            bottomBlack.transform.localPosition = new Vector3(
                -0.5f * DefaultScreenWidth,
                0.1f * DefaultScreenHeight,
                1f);

            // The half-width rectangle hangs down from y = 0.1·height and slides from x =
            // −0.5·width to 0.1·width in 0.1 s, covering the lower right.
            LeanTween.moveLocalX(bottomBlack.gameObject, 0.1f * DefaultScreenWidth, 0.1f);

            // 残った左側のエリアにテキストを敷く
            var textMask = NewShapeMesh("TextMask", MaterialLibrary.CreateMask(-1));
            textMask.Filled = true;
            // The text mask covers the lower-left 0.6 × 0.6 of the screen and meets the other two
            // areas at x = 0.1·width and y = 0.1·height.
            textMask.Rectangle(
                -DefaultScreenWidth * 0.5f,
                -DefaultScreenHeight * 0.5f,
                DefaultScreenWidth * 0.6f,
                DefaultScreenHeight * 0.6f);

            _text = LyricTextMesh.Create(el, Font, 100f, LyricTextMeshOrigin.TopLeft);
            _text.Mask = textMask.Mask;
            SetParent(_text.gameObject, null);

            // 表示しているエリアの縦横比でレイアウトして
            var width = 0.6f * DefaultScreenWidth;
            var height = 0.6f * DefaultScreenHeight;
            // Packing uses the text area's width-to-height ratio, which equals the screen's aspect
            // ratio.
            Layout.PackIntoRect(_text, width / height, HorizontalAlign.Left, H * 1.1f);

            // 画面に収まるようにスケールして
            var size = Mathf.Min(width * 0.95f / _text.MeshBounds.size.x, height * 0.95f / _text.MeshBounds.size.y);
            _text.transform.localScale = Vector3.one * size;

            var cen = -_text.MeshBounds.center;
            // Each element is centred and then pushed W/size to the right. After scaling, that is
            // one full screen width, outside the mask.
            cen.x += DefaultScreenWidth / size;
            foreach (var t in _text)
            {
                var trans = t.transform;
                var p = trans.localPosition;
                p += cen;
                trans.localPosition = p;
            }

            // 画面中央外からスライドしてくる
            float px = -0.2f * DefaultScreenWidth;

            // The text starts 20 units per second of duration to the right of its resting x and
            // eases into place over the whole line.
            _text.transform.localPosition = new Vector3(px + el.Duration * 20f, -0.2f * DefaultScreenHeight);
            LeanTween.moveLocalX(_text.gameObject, px, el.Duration)
                .setEase(LeanTweenType.easeOutSine);
        }

        /// <summary>
        /// ワードの開始通知
        /// </summary>
        /// <param name="el">ワードの歌詞データ</param>
        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.7f, () =>
            {
                var word = _text[el.Index];
                // Subtracting the same width divided by the current scale cancels the offset added
                // in Setup.
                var x = word.transform.localPosition.x - DefaultScreenWidth / _text.transform.localScale.x;
                LeanTween.moveLocalX(word.gameObject, x, 0.1f);
            });
        }
    }
}
