/*
 * Shows a lyric line inside a diamond. On line start a mask is created; 0.6 s later the text is
 * laid out, fitted to the screen, pushed off to the right and eased toward the center, while a
 * masked black diamond outline is drawn. Each word start, also 0.6 s late, slides its element left
 * by one screen width into place. Cleanup slides the mask off to the right before the object is
 * destroyed.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    class OpeningInvertedDia : BaseMotion
    {
        private Text.LyricTextMesh _text;
        private Graphics.ShapeMesh _mask;
        public override void OnLineStart(Core.LyricElement el)
        {
            _mask = NewShapeMesh("LineMask", Graphics.MaterialLibrary.CreateMask());
            // This delay matches the one in OnWordStart so that Setup has created _text before any
            // word looks itself up in it.
            LeanTween.delayedCall(gameObject, 0.6f, () => { Setup(el); });
        }
        private void Setup(Core.LyricElement el)
        {
            _text = Text.LyricTextMesh.Create(
                el, Font, 100, Text.LyricTextMeshOrigin.TopLeft, 0);
            _text.SharedMaterial = Font.CreateMaterial(Shader.Find("Lyric Speaker/Spark/InvertedText"));
            SetParent(_text.gameObject);

            Text.Layout.PackIntoRect(_text, 1.6f, Text.HorizontalAlign.Left, H * 1.05f);

            var margin = DefaultScreenHeight * 0.04f;
            {
                // The margin is 0.04 of the height, 43.2 units at 1080. Two margins are taken from
                // the width and four from the height, and the smaller ratio is used so that
                // neither side overflows.
                var scale = Mathf.Min((DefaultScreenWidth - margin * 2) / _text.MeshBounds.size.x, (DefaultScreenHeight - margin * 4) / _text.MeshBounds.size.y);
                _text.transform.localScale = Vector3.one * scale;
            }

            // Centers the elements on the origin, then adds one screen width divided by the scale.
            // Once scaled, every element sits exactly one screen width to the right, and
            // OnWordStart removes that offset word by word.
            var d = -_text.MeshBounds.center;
            d.x += DefaultScreenWidth / _text.transform.localScale.x;
            foreach (var textElement in _text)
                textElement.transform.localPosition += d;

            // move from right to center

            _text.transform.localPosition = new Vector3(Mathf.Min(el.Duration * 20, 100), 0);
            // The text starts up to 100 units to the right, 20 per second of line duration, so a 3
            // s line starts at 60. It eases to 0 over the duration plus 1 s.
            LeanTween.moveLocalX(_text.gameObject, 0, el.Duration + 1).setEase(LeanTweenType.easeOutSine);

            {
                var material = new Material(Shader.Find("Lyric Speaker/Spark/DiaGrad"));
                // The diamond outline is drawn only inside the mask shape.
                Graphics.MaskMaterialExtension.SetMask(material, _mask.Mask);
                material.SetFloat("_Aspect", DefaultCamera.aspect);
                var line = NewShapeMesh("Line", material);
                line.Color = Color.black;
                line.Filled = true;
                var w = DefaultScreenWidth * 0.5f;
                var h = DefaultScreenHeight * 0.5f;
                // Traces an inner diamond at half the screen width and height, then an outer one
                // 3% larger, traced in the opposite direction.
                line.MoveTo(w, 0);
                line.LineTo(0, -h);
                line.LineTo(-w, 0);
                line.LineTo(0, h);
                line.LineTo(w, 0);
                var w2 = w * 1.03f;
                var h2 = h * 1.03f;
                line.LineTo(w2, 0);
                line.LineTo(0, h2);
                line.LineTo(-w2, 0);
                line.LineTo(0, -h2);
                line.LineTo(w2, 0);

                _mask.Filled = true;
                _mask.Rectangle(-w, -h, w * 2, h * 2);
                // The mask starts one screen height down and rises to 0 over 0.3 s. Only then is
                // it applied to the text, and after a further 0.2 s the outer diamond grows from
                // 1.03 to 2 times over 0.13 s.
                _mask.transform.localPosition = new Vector3(0, -DefaultScreenHeight, 0);
                LeanTween.moveLocalY(_mask.gameObject, 0, 0.3f)
                    .setOnComplete(() =>
                    {
                        _text.Mask = _mask.Mask;
                        LeanTween.value(line.gameObject, 1.03f, 2f, 0.13f)
                        .setDelay(0.2f)
                        .setOnUpdate(v =>
                        {
                            line.Clear();
                            line.MoveTo(w, 0);
                            line.LineTo(0, -h);
                            line.LineTo(-w, 0);
                            line.LineTo(0, h);
                            line.LineTo(w, 0);
                            // Reassigning the captured w2 and h2 moves only the outer diamond; the
                            // inner one stays fixed.
                            w2 = w * v;
                            h2 = h * v;
                            line.LineTo(w2, 0);
                            line.LineTo(0, h2);
                            line.LineTo(-w2, 0);
                            line.LineTo(0, -h2);
                            line.LineTo(w2, 0);

                        });
                    });
            }
        }

        public override void OnWordStart(Core.LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.6f, () =>
            {
                var textElement = _text[el.Index];
                // Subtracts the same screen-width offset, in the text's local units, that Setup
                // added, so the word lands at its laid-out spot in 0.1 s.
                var x = textElement.transform.localPosition.x - DefaultScreenWidth / _text.transform.localScale.x;
                LeanTween.moveLocalX(textElement.gameObject, x, 0.1f);
            });
        }

        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            var nextMotionPre = nextMotionInfo == null ? 0 : nextMotionInfo.Pre;
            // Example: a Pre of 0.2 starts the mask slide after 0.33 s; a Pre at or above 0.53
            // starts it at once.
            var delay = Mathf.Max(0, 0.52999997f - nextMotionPre);
            LeanTween.moveLocalX(_mask.gameObject, DefaultScreenWidth, 0.17f)
                .setDelay(delay)
                .setOnComplete(() => { Destroy(gameObject); });

            // The base call schedules its own delayed Destroy as well.
            base.Cleanup(nextMotionInfo);
        }

    }
}
