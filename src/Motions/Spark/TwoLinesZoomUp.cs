/*
 * A lyric-line motion that lays the line out in up to two rows, scales it to fit the screen and
 * pushes it slowly away from the camera. On the second word a screen-wide inverting square pops
 * in. Cleanup slides the text down before destroying the motion's object.
 */
using System;
using System.Linq;
using LyricSpeaker.Core;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using Spark;
using MathExt;

namespace LyricSpeaker.Motions.Spark {
    class TwoLinesZoomUp : BaseMotion {
        LyricTextMesh _text;
        ShapeMesh _square;

        public override void OnLineStart(LyricElement el)
        {
            // Layout begins 0.6 s after the line starts; until then _text is null and Update does
            // nothing.
            LeanTween.delayedCall(base.gameObject, 0.6f, () =>
            {
                Setup(el);
            });
        }

        public void Setup(LyricElement el)
        {
            _text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft, 0);
            SetParent(_text.gameObject);

            // When packing returns null, every word goes into a single row listing indices 0 to
            // n-1.
            var rows = Layout.PackIntoRect(_text, 2, HorizontalAlign.Center, 140);
            if (rows == null)
                rows = new int[][] { _text.Select((w, n) => n).ToArray() };

            float ofsY = _text.VisibleHeight / 2;

            for (int row = 0; row < rows.Length; row++)
            {
                // Each row is shifted left by half the visible width plus its own random offset of
                // up to ±200 units.
                float ofsX = -_text.VisibleWidth / 2 + UnityEngine.Random.Range(-200f, 200f);
                for (int i = 0; i < rows[row].Length; i++) {
                    var pos = _text[rows[row][i]].transform.localPosition;
                    pos.x += ofsX;
                    pos.y += ofsY;
                    _text[rows[row][i]].transform.localPosition = pos;
                }
            }
            
            _text.UpdateBounds();
            // Fits the text to 80% of the screen width (1080 × aspect) or to 756 units of height,
            // whichever is tighter. At aspect 16:9, a 3000 × 500 text gives min(0.512, 1.512) =
            // 0.512.
            var scale = Mathf.Min(
                1080 * DefaultCamera.aspect * 0.8f / _text.VisibleWidth,
                756 / _text.VisibleHeight);

            _text.transform.localScale = Vector3.one * scale;
            // Recentres the scaled glyph bounds on the origin.
            _text.transform.localPosition = -_text.VisibleGlyphBounds.center * scale;
        }

        public override void OnWordStart(LyricElement el)
        {
            var wordNo = el.Index;
            // Only word index 1 triggers the square, half a second after that word starts.
            switch (wordNo)
            {
                case 1:
                    LeanTween.delayedCall(base.gameObject, 0.5f, () =>
                    {
                        ShowSquare();
                    });
                    break;
            }
        }

        void ShowSquare()
        {
            _square = NewShapeMesh("Square", MaterialLibrary.CreateInvert(0));
            _square.Filled = true;
            
            // A square whose side is the screen width, centred on the origin and grown from zero
            // scale over 0.18 s.
            float w = 1080 * DefaultCamera.aspect, w2;
            w2 = w * 0.5f;
            _square.Rectangle(-w2, -w2, w, w);
            
            _square.transform.localScale = Vector3.zero;
            LeanTween.scale(_square.gameObject, Vector3.one, 0.18f);
        }

        void ShowDia()
        {
            float w = 1080 * DefaultCamera.aspect;

            LeanTween.cancel(_square.gameObject);

            LeanTween.value(_square.gameObject, 0, 1, 0.1f)
                .setOnUpdate((float t) =>
                {
                    _square.Clear();
                    _square.MoveTo(w, 0);
                    _square.LineTo(w, -w);
                    _square.LineTo(-w, -w);
                    _square.LineTo(-w, w);
                    _square.LineTo(w, w);
                    _square.LineTo(w, 0);

                    float x = w * t;
                    _square.LineTo(x, 0);
                    _square.LineTo(0, x);
                    _square.LineTo(-x, 0);
                    _square.LineTo(0, -x);
                    _square.LineTo(x, 0);
                    _square.LineTo(w, 0);
                })
                .setDestroyOnComplete(true);
        }

        public override void Cleanup(MotionInfo nextMotionInfo)
        {
            // The outro waits 0.58 s minus the next motion's lead time, never less than zero: Pre
            // 0.2 gives 0.38 s and Pre 1.0 gives 0.
            float pre = nextMotionInfo == null ? 0 : nextMotionInfo.Pre;
            float minDur = 0.58f;
            float waitTime = Mathf.Max(0, minDur - pre);

            LeanTween.delayedCall(base.gameObject, waitTime, () =>
            {
                // The text then drops 1080 units in 0.12 s, and the whole motion object is
                // destroyed.
                LeanTween.moveLocalY(_text.gameObject, -1080, 0.12f)
                    .setOnComplete(() =>
                    {
                        UnityEngine.Object.Destroy(base.gameObject);
                    });
            });
        }

        void Update()
        {
            if (_text == null)
                return;

            var pos = _text.transform.localPosition;
            // Moves 0.4 units toward negative z per frame, so the speed depends on the frame rate.
            pos.z -= 0.4f;
            _text.transform.localPosition = pos;
        }
    }
}
