using System;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark {
	internal class BlackWhiteThreeLines: BaseMotion {
		public override void OnLineStart(LyricElement el) {
			LeanTween.delayedCall(gameObject, 0.4f, () => { Setup(el); });
		}
		private void Setup(LyricElement el) {
			var ver = 1000.0f / (300.0f + H);
			var solidText = LyricTextMesh.Create(el, Font, 100.0f, LyricTextMeshOrigin.TopLeft, 0.0f);

			SetParent(solidText.gameObject, null);

			var lines = Layout.BreakToLines(solidText, 3, 150.0f);
			var lineCount = lines.Length;

			for(int i = 0; i < lineCount; i++) {
				var color = (i == 1 ? Color.black : Color.white);

				for(int j = 0; j < lines[i].Length; j++) {
					var elem = solidText[lines[i][j]];

					elem.Color = color;
					foreach(var glyph in elem) {
						glyph.Color = color;
					}
				}
			}

			Layout.Align(solidText, lines, HorizontalAlign.Center);

			var x = -solidText.VisibleWidth * 0.5f;
			var y = 150.0f + H * 0.5f + T;

			foreach(var elem in solidText) {
				var t = elem.transform;
				Vector3 p = t.localPosition;

				p.x += x;
				p.y += y;
				t.localPosition = p;
			}
			solidText.transform.localScale = Vector3.one * ver;


			// Upper

			_upperBlack = NewShapeMesh("Upper");
			_upperBlack.Filled = true;
			_upperBlack.Color = Color.black;

			var w = 1080.0f * DefaultCamera.aspect + 300.0f;
			var hw = w * 0.5f;
			_upperBlack.Rectangle(-hw, 203.0f, w, 406.0f);

			_upperText = solidText.Clone();
			_upperText.transform.SetParent(_upperBlack.transform, true);

			Bounds b = new Bounds();
			for(int i = 0; i < lines[0].Length; i++) {
				var elem = _upperText[lines[0][i]];
				var g = elem.VisibleGlyphBounds;
				g.center += elem.transform.localPosition;
				if(i == 0) {
					b = g;
				} else {
					b.Encapsulate(g);
				}
			}

			var space = (1080.0f * DefaultCamera.aspect - b.size.x * ver) * 0.5f;
			_upperText.transform.localPosition = new Vector3(UnityEngine.Random.Range(-space * 0.2f, space * 0.6f), 0.0f);

			for(int i = 1; i < lineCount; i++) {
				for(int j = 0; j < lines[i].Length; j++) {
					_upperText[lines[i][j]].Alpha = 0.0f;
				}
			}

			_upperBlack.transform.localPosition = new Vector3(-w, 0.0f);
			LeanTween.moveLocalX(_upperBlack.gameObject, 0.0f, 0.2f);


			// Lower

			_lowerBlack = NewShapeMesh("Lower");
			_lowerBlack.Filled = true;
			_lowerBlack.Color = Color.black;

			_lowerBlack.Rectangle(-hw, -609.0f, w, 406.0f);

			_lowerText = solidText.Clone();
			_lowerText.transform.SetParent(_lowerBlack.transform, true);

			if(lineCount == 3) {
				for(int i = 0; i < lines[2].Length; i++) {
					var elem = _lowerText[lines[2][i]];
					var g = elem.VisibleGlyphBounds;
					g.center += elem.transform.localPosition;
					if(i == 0) {
						b = g;
					} else {
						b.Encapsulate(g);
					}
				}
			}

			space = (1080.0f * DefaultCamera.aspect - b.size.x * ver) * 0.5f;
			_lowerText.transform.localPosition = new Vector3(UnityEngine.Random.Range(-space * 0.7f, 0.0f), 0.0f);

			for(int i = 0; i < 2; i++) {
				for(int j = 0; j < lines[i].Length; j++) {
					_lowerText[lines[i][j]].Alpha = 0.0f;
				}
			}

			_lowerBlack.transform.localPosition = new Vector3(-w, 0.0f);
			LeanTween.moveLocalX(_lowerBlack.gameObject, 0.0f, 0.2f);


			// Middle Text

			{
				var t = lines[1];

				b = new Bounds();
				for(int i = 0; i < t.Length; i++) {
					var elem = solidText[t[i]];
					var g = elem.VisibleGlyphBounds;
					g.center += elem.transform.localPosition;
					if(i == 0) {
						b = g;
					} else {
						b.Encapsulate(g);
					}
				}

				space = (1080.0f * DefaultCamera.aspect - b.size.x * ver) * 0.5f;
				solidText.transform.localPosition = new Vector3(1080.0f * DefaultCamera.aspect, 0.0f, 10.0f);
				LeanTween.moveLocalX(solidText.gameObject, UnityEngine.Random.Range(space * 0.2f, space * 0.8f), 0.2f);
			}


			_middleText = solidText;
			for(int i = 0; i < lineCount; i++) {
				if(i != 1)
				{
					for(int j = 0; j < lines[i].Length; j++)
					{
						solidText[lines[i][j]].Alpha = 0.0f;
					}
				}
			}
		}

		public override void Cleanup(MotionInfo nextMotionInfo) {
			var wait = nextMotionInfo != null ? nextMotionInfo.Pre : 0.0f;
			var delay = Mathf.Max(0.0f, 0.55f - wait);

			LeanTween.delayedCall(gameObject, delay, () => {
				LeanTween.delayedCall(_middleText.gameObject, 0.07f, () => {
					_middleText.gameObject.SetActive(false);
				});
				LeanTween.moveLocalY(_upperBlack.gameObject, -1620.0f, 0.15f);
				LeanTween.moveLocalY(_lowerBlack.gameObject, +1620.0f, 0.15f).setOnComplete(() => { UnityEngine.Object.Destroy(gameObject); });
			});

			base.Cleanup(nextMotionInfo);
		}
		private void Update() {
			if(_middleText == null) { return; }
			
			var p = _upperText.transform.localPosition;
			p.x += 0.2f;
			_upperText.transform.localPosition = p;

			p = _middleText.transform.localPosition;
			p.x -= 0.2f;
			_middleText.transform.localPosition = p;

			p = _lowerText.transform.localPosition;
			p.x += 0.2f;
			_lowerText.transform.localPosition = p;
		}

		private ShapeMesh _upperBlack;
		private LyricTextMesh _upperText;
		private LyricTextMesh _middleText;
		private ShapeMesh _lowerBlack;
		private LyricTextMesh _lowerText;
	}

	internal class DiagonalMaskOpenClose: BaseMotion {
		public override void OnLineStart(LyricElement el) {
			_maskGroup = NewGameObject("MaskGroup");

			var bottom = NewShapeMesh("Bottom");
			SetParent(bottom.gameObject, _maskGroup.transform);
			bottom.Color = Color.black;
			bottom.Filled = true;
			bottom.Rectangle(-1500.0f, -8.0f, 3000.0f, 16.0f);
			bottom.UpdateShape();
			_bottom = bottom.gameObject;

			_upper = UnityEngine.Object.Instantiate(bottom.gameObject);
			SetParent(_upper, _maskGroup.transform);
			_upper.SetActive(false);

			var mask = NewShapeMesh("Mask", MaterialLibrary.CreateMask(-1));
			SetParent(mask.gameObject, bottom.transform);
			mask.Filled = true;
			mask.Rectangle(-1500.0f, 8.0f, 3000.0f, 2000.0f);
			mask.gameObject.SetActive(false);

			bottom.transform.localPosition = new Vector3(-3000.0f, 0.0f, 0.0f);
			LeanTween.moveLocalX(bottom.gameObject, 0.0f, 0.3f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => {
				LeanTween.moveLocalY(bottom.gameObject, 500.0f, 0.15f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => {
					mask.gameObject.SetActive(true);
					LeanTween.moveLocalY(bottom.gameObject, 0.0f, 0.3f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => {
						_upper.SetActive(true);
						LeanTween.moveLocalY(_upper, 550.0f, 0.3f).setEase(LeanTweenType.easeInOutSine);
						LeanTween.moveLocalY(bottom.gameObject, -500.0f, 0.3f).setEase(LeanTweenType.easeInOutSine);
					});
				});
			});

			_maskGroup.transform.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.Atan(1.0f / DefaultCamera.aspect) * Mathf.Rad2Deg);

			var text = LyricTextMesh.Create(el, Font, 100.0f, LyricTextMeshOrigin.TopLeft, 0.0f);
			SetParent(text.gameObject, null);
			text.Mask = mask.Mask;
			Layout.PackIntoRect(text, 3.0f, HorizontalAlign.Left, H * 1.1f);
			var ver = Mathf.Min(1080.0f * DefaultCamera.aspect * 0.7f / text.VisibleWidth, 648.0f / text.VisibleHeight);
			text.transform.localScale = Vector3.one * ver;
			text.transform.localPosition = -text.VisibleGlyphBounds.center * ver;
		}

		public override void Cleanup(MotionInfo nextMotionInfo) {
			var wait = nextMotionInfo != null ? nextMotionInfo.Pre : 0.0f;
			var delay = Mathf.Max(0.0f, 0.4f - wait);

			LeanTween.delayedCall(gameObject, delay, () => {
				LeanTween.moveLocalY(_bottom.gameObject, 700.0f, 0.3f).setEase(LeanTweenType.easeInSine).setOnComplete(() => { UnityEngine.Object.Destroy(gameObject); });
				LeanTween.delayedCall(gameObject, 0.25f, () => {
					UnityEngine.Object.Destroy(_upper);
				});
			});

			base.Cleanup(nextMotionInfo);
		}

		private GameObject _maskGroup;
		private GameObject _bottom;
		private GameObject _upper;

		private void Update() {
			Vector3 s = transform.localScale;
			s *= 1.0003f;
			transform.localScale = s;
		}
	}

	internal class DiagonalMaskRTL: BaseMotion {
		public override void OnLineStart(LyricElement el) {
			LeanTween.delayedCall(gameObject, 0.4f, () => { Setup(el); });
		}

		private void Setup(LyricElement el) {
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
				if(lines == null) { lines = new[] { _rightText.Select((w, n) => { return n; }).ToArray() }; }

				var orgBounds = _rightText.MeshBounds;
				for(int i = 0; i < lines.Length; i++)
				{
					var x = (i + 0.5f) * textLength / t + 1000.0f;
					for(int j = 0; j < lines[i].Length; j++) {
						var elem = _rightText[lines[i][j]];
						var p = elem.transform.localPosition;
						p.x += x;
						elem.transform.localPosition = p;
					}
				}
				var ver = 1080.0f * DefaultCamera.aspect * 0.3f / orgBounds.size.x;
				_rightText.transform.localScale = Vector3.one * ver;
				var y = -(orgBounds.size.y - textLength) * 0.5f * ver / t;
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
				var y = -orgBounds.size.x * ver - (orgBounds.size.y + textLength) * 0.5f * ver / t - 50.0f;
				text.transform.localPosition = new Vector3(y + 70.0f, -orgBounds.center.y * ver, -5.0f);
				LeanTween.moveLocalX(text.gameObject, y, el.Duration + 1.0f);

				var swap = _rightText;
				_rightText = null;
				LeanTween.moveLocalX(swap.gameObject, swap.transform.localPosition.x - 1000.0f, 0.2f).setDestroyOnComplete(true);
			}
		}

		public override void OnWordStart(LyricElement el) {
			LeanTween.delayedCall(gameObject, 0.4f, () => {
				Component elem = (el.Parent.Index == _firstLineIndex ? _rightText : _leftText)[el.Index];
				var p = elem.transform.localPosition;
				LeanTween.moveLocalX(elem.gameObject, p.x - 1000.0f, 0.2f);
			});
		}

		public override void Cleanup(MotionInfo nextMotionInfo) {
			var wait = nextMotionInfo != null ? nextMotionInfo.Pre : 0.0f;
			var shapeWidth = 1080.0f * DefaultCamera.aspect;

			LeanTween.moveLocalX(_shape.gameObject, shapeWidth * 2, 0.2f).setDelay(0.5f - wait).setOnComplete(() => { UnityEngine.Object.Destroy(gameObject); });

			base.Cleanup(nextMotionInfo);
		}

		private ShapeMesh _shape;
		private LyricTextMesh _rightText;
		private LyricTextMesh _leftText;
		private int _firstLineIndex;
		private bool _isFirstLineStart = true;
	}
}
