/*
 * Shows two lyric lines against a slanted black strip, each laid out 0.4 s after its line starts.
 * The first line start builds the gradient strip and a slanted mask beside it, and sets the line
 * in stepped rows that crawl left inside the mask while the strip slides in. The next start sets
 * that line on the left in white and sends the first line's text away. OnWordStart moves each sung
 * word 1000 units left, and Cleanup slides the strip off to the right and destroys the motion.
 */
using System;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark {
	internal class DiagonalMaskRTL: BaseMotion {
		public override void OnLineStart(LyricElement el) {
			LeanTween.delayedCall(gameObject, 0.4f, () => { Setup(el); });
		}

		private void Setup(LyricElement el) {
			// The strip's edges lean at 50 degrees: across the 1080-unit height they shift by 2 ×
			// 540 / tan 50°, so shapeLength is about 453.
			var shapeLength = 540.0f / Mathf.Tan(50 * Mathf.Deg2Rad);
			var shapeWidth = 1080.0f * DefaultCamera.aspect;
			var textLength = H * 1.1f;
			var t = Mathf.Tan(50 * Mathf.Deg2Rad);

			if(_isFirstLineStart) {
				_isFirstLineStart = false;
				_firstLineIndex = el.Index;

				var shape = new Material(Shader.Find(@"Lyric Speaker/Spark/LinearGrad"));

				// Black strip
				_shape = NewShapeMesh("Black", shape);
				_shape.Filled = true;
				_shape.MoveTo(-shapeLength, 540);
				_shape.LineTo(+shapeLength, -540);
				_shape.LineTo(+shapeLength - shapeWidth, -540);
				_shape.LineTo(-shapeLength - shapeWidth, 540);
				_shape.Close();
				// The gradient runs 1000 units from the strip's top-left corner at -140 degrees.
				var strokeAngle = -(20 + 120) * Mathf.Deg2Rad;
				var strokeStart = new Vector2(-shapeLength, 540);
				var strokeEnd = strokeStart + new Vector2(Mathf.Cos(strokeAngle), Mathf.Sin(strokeAngle)) * 1000.0f;
				shape.SetMatrix("_GradMatrix", MaterialLibrary.CreateGradationMatrix(strokeStart, strokeEnd));

				_shape.transform.localPosition = new Vector3(-shapeWidth, 0.0f);

				// Right Text
				var rightMask = NewShapeMesh("RightMask", MaterialLibrary.CreateMask(-1));
				rightMask.Filled = true;
				rightMask.MoveTo(-shapeLength, 540);
				rightMask.LineTo(-shapeLength + shapeWidth, 540);
				rightMask.LineTo(+shapeLength + shapeWidth, -540);
				rightMask.LineTo(+shapeLength, -540);
				rightMask.Close();

				_rightText = LyricTextMesh.Create(el, Font, 100.0f, LyricTextMeshOrigin.TopLeft, 0.0f);
				_rightText.Mask = rightMask.Mask;
				SetParent(_rightText.gameObject, null);
				var lines = Layout.PackIntoRect(_rightText, 1.0f, HorizontalAlign.Left, textLength);
				// If packing returns no rows, all elements become a single row of their indexes.
				if(lines == null) { lines = new[] { _rightText.Select((w, n) => { return n; }).ToArray() }; }

				var orgBounds = _rightText.MeshBounds;
				for(int i = 0; i < lines.Length; i++)
				{
					// Row i shifts right by (i + 0.5) × textLength / tan 50° so the rows step
					// along the slant, plus 1000 units that OnWordStart removes word by word.
					var x = (i + 0.5f) * textLength / t + 1000.0f;
					for(int j = 0; j < lines[i].Length; j++) {
						var elem = _rightText[lines[i][j]];
						var p = elem.transform.localPosition;
						p.x += x;
						elem.transform.localPosition = p;
					}
				}
				// Scales the unscaled text width to 30% of the screen width.
				var ver = 1080.0f * DefaultCamera.aspect * 0.3f / orgBounds.size.x;
				_rightText.transform.localScale = Vector3.one * ver;
				var y = -(orgBounds.size.y - textLength) * 0.5f * ver / t;
				// The text starts 70 units right of its rest x and crawls back until the next line
				// starts, so el.Next must exist here.
				_rightText.transform.localPosition = new Vector3(y + 70.0f, -orgBounds.center.y * ver, -5.0f);
				LeanTween.moveLocalX(_rightText.gameObject, y, el.Next.Start - el.Start).setDelay(0.1f);
				LeanTween.moveLocalX(_shape.gameObject, 0.0f, 0.1f).setDelay(0.1f);
				return;
			}

			// Left Text
			{
				var text = LyricTextMesh.Create(el, Font, 100.0f, LyricTextMeshOrigin.TopLeft, 0.0f);
				_leftText = text;
				SetParent(text.gameObject, null);
				// Unlike the first line, this one is right-aligned.
				var lines = Layout.PackIntoRect(text, 1.0f, HorizontalAlign.Right, textLength);
				if(lines == null) { lines = new[] { text.Select((w, n) => { return n; }).ToArray() }; }

				var orgBounds = text.MeshBounds;
				for(int i = 0; i < lines.Length; i++)
				{
					var x = (i + 0.5f) * textLength / t + 1000.0f;
					for(int j = 0; j < lines[i].Length; j++) {
						var elem = text[lines[i][j]];
						elem.Color = Color.white;
						var p = elem.transform.localPosition;
						p.x += x;
						elem.transform.localPosition = p;
						foreach(var glyph in elem) {
							glyph.Color = Color.white;
						}
					}
				}
				var ver = 1080.0f * DefaultCamera.aspect * 0.3f / orgBounds.size.x;
				text.transform.localScale = Vector3.one * ver;
				// The rest x puts the text's full scaled width, plus the slant offset and another
				// 50 units, left of the origin.
				var y = -orgBounds.size.x * ver - (orgBounds.size.y + textLength) * 0.5f * ver / t - 50.0f;
				text.transform.localPosition = new Vector3(y + 70.0f, -orgBounds.center.y * ver, -5.0f);
				LeanTween.moveLocalX(text.gameObject, y, el.Duration + 1.0f);

				var swap = _rightText;
				_rightText = null;
				// The first line's text leaves 1000 units to the left in 0.2 s and is destroyed
				// when the tween completes.
				LeanTween.moveLocalX(swap.gameObject, swap.transform.localPosition.x - 1000.0f, 0.2f).setDestroyOnComplete(true);
			}
		}

		public override void OnWordStart(LyricElement el) {
			LeanTween.delayedCall(gameObject, 0.4f, () => {
				// Words of the first line belong to _rightText and words of any later line to
				// _leftText; el.Index selects the word within its line.
				Component elem = (el.Parent.Index == _firstLineIndex ? _rightText : _leftText)[el.Index];
				var p = elem.transform.localPosition;
				LeanTween.moveLocalX(elem.gameObject, p.x - 1000.0f, 0.2f);
			});
		}

		public override void Cleanup(MotionInfo nextMotionInfo) {
			var wait = nextMotionInfo != null ? nextMotionInfo.Pre : 0.0f;
			var shapeWidth = 1080.0f * DefaultCamera.aspect;

			// After 0.5 s minus the next motion's lead time, the strip slides to twice the screen
			// width, and completing that move destroys the motion.
			LeanTween.moveLocalX(_shape.gameObject, shapeWidth * 2, 0.2f).setDelay(0.5f - wait).setOnComplete(() => { UnityEngine.Object.Destroy(gameObject); });

			base.Cleanup(nextMotionInfo);
		}

		private ShapeMesh _shape;
		private LyricTextMesh _rightText;
		private LyricTextMesh _leftText;
		private int _firstLineIndex;
		/// <summary>
		/// True until the first line start; every later start takes the left-text branch.
		/// </summary>
		private bool _isFirstLineStart = true;
	}
}
