/*
 * Opens a diagonal window for the lyric line. A thin black bar slides in from the left, rises,
 * switches on a mask rectangle attached above it, and drops back. A copy of the bar then rises
 * while the original falls. The text is drawn through that mask. The group is tilted along the
 * screen diagonal, and the whole motion grows by 0.03% per frame. Cleanup lifts the bar, removes
 * the copy and destroys the motion.
 */
using System;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark {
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

			// The copy is made before the mask is parented to the bar, so it carries no mask; it
			// stays hidden until the last step of the opening.
			_upper = UnityEngine.Object.Instantiate(bottom.gameObject);
			SetParent(_upper, _maskGroup.transform);
			_upper.SetActive(false);

			var mask = NewShapeMesh("Mask", MaterialLibrary.CreateMask(-1));
			SetParent(mask.gameObject, bottom.transform);
			mask.Filled = true;
			// The mask starts at y 8, the top edge of the 16-unit bar, and moves with the bar as
			// its child.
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

			// atan(1 / aspect) is the angle of the screen diagonal, about 29.4 degrees at 16:9.
			_maskGroup.transform.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.Atan(1.0f / DefaultCamera.aspect) * Mathf.Rad2Deg);

			var text = LyricTextMesh.Create(el, Font, 100.0f, LyricTextMeshOrigin.TopLeft, 0.0f);
			SetParent(text.gameObject, null);
			text.Mask = mask.Mask;
			Layout.PackIntoRect(text, 3.0f, HorizontalAlign.Left, H * 1.1f);
			// Fits the text within 70% of the screen width or 648 units of height, whichever limit
			// is tighter.
			var ver = Mathf.Min(1080.0f * DefaultCamera.aspect * 0.7f / text.VisibleWidth, 648.0f / text.VisibleHeight);
			text.transform.localScale = Vector3.one * ver;
			// Shifting by the negated, scaled glyph centre places the text's middle at the origin.
			text.transform.localPosition = -text.VisibleGlyphBounds.center * ver;
		}

		public override void Cleanup(MotionInfo nextMotionInfo) {
			var wait = nextMotionInfo != null ? nextMotionInfo.Pre : 0.0f;
			// The exit waits 0.4 s minus the next motion's lead time, never less than zero.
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
			// The growth compounds per frame; after 1000 frames the scale is about 1.35.
			transform.localScale = s;
		}
	}
}
