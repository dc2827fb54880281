/*
 * Reveals a lyric line as white text behind black bars that grow word group by word group, then
 * covers and clears it with a field of white circles. OnLineStart waits 0.4 s and calls Setup.
 * Setup builds and centres the text and scales the whole motion to fit. For each group from
 * Layout.PackIntoRect it makes a black bar with zero X scale. It also adds a mask shape over all
 * groups and a grid of hidden circle copies. OnWordStart grows a group's bar, and Cleanup scales
 * every circle up before destroying the object.
 */
using System;
using System.Collections.Generic;
using Stateless;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Rendering;
using LyricSpeaker.Graphics;
using RSG;
using System.Linq;

namespace LyricSpeaker.Motions.Spark {
    class BlackBlockCircleMask : BaseMotion {

		List<ShapeMesh> _rects;
		/// <summary>
		/// _groupInfo[i] holds the word indices of group i, and _rects[i] is that group's bar, so
		/// the two stay index-aligned.
		/// </summary>
		int[][] _groupInfo;
		List<GameObject> _circles;

		public override void OnLineStart(LyricElement el) {
			DefaultCamera.backgroundColor = Color.gray;
			// OnWordStart uses the same 0.4 s delay before it reads _groupInfo and _rects, which
			// only exist once Setup has run.
			LeanTween.delayedCall(gameObject, 0.4f, () => {
				Setup(el);
			});
		}

		void Setup(LyricElement el) {
			var width = H * 1.38f;
			// paddingX is half the extra width over H; e.g. H = 100 gives width 138 and paddingX
			// 19.
			var paddingX = (width - H) * 0.5f;
			var text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopRight);
			SetParent(text.gameObject, null);

			// When PackIntoRect returns null, every word index 0..n-1 goes into a single group, so
			// one bar spans the whole line.
			_groupInfo = Layout.PackIntoRect(text, 1f, HorizontalAlign.Right, width) ?? new[] { text.Select((w, n) => n).ToArray() };
			// The uniform scale is the smallest of three limits; e.g. aspect 16/9 with text 400
			// wide and 100 high gives min(2.84, 8, 2.7) = 2.7.
			var r = Mathf.Min(800f * DefaultCamera.aspect * 0.8f / text.VisibleWidth, 800f / text.VisibleHeight, 2.7f);
			transform.localScale = Vector3.one * r;
			// Shifting by the negated glyph-bounds centre puts the visible text's centre at this
			// object's origin.
			text.transform.localPosition = -text.VisibleGlyphBounds.center;
			text.Mask = MaterialLibrary.GetNextMaskId();

			_rects = new List<ShapeMesh>();
			var outerBounds = new Bounds();
			for (int i = 0; i < _groupInfo.Length; i++) {
				var innerBounds = new Bounds();
				for (int k = 0; k < _groupInfo[i].Length; k++) {
					var word = text[_groupInfo[i][k]];
					word.Color = Color.white;
					foreach (var ch in word) {
						ch.Color = Color.white;
					}
					var b = new Bounds();
					// Each word's box spans its glyphs horizontally but uses the fixed band -(T +
					// H) to -T vertically, whatever the glyph heights.
					b.SetMinMax(new Vector3(word.VisibleGlyphBounds.min.x, -(T + H)), new Vector3(word.VisibleGlyphBounds.max.x, -T));
					// Expand adds paddingX * 2 to the size, so each side moves out by paddingX.
					b.Expand(paddingX * 2);
					b.center += word.transform.localPosition;

					// The first box seeds innerBounds, because encapsulating into a default Bounds
					// would also pull in the origin; outerBounds is seeded the same way.
					if (k == 0) {
						innerBounds = b;
					}
					else {
						innerBounds.Encapsulate(b);
					}
				}
				if (i == 0) {
					outerBounds = innerBounds;
				}
				else {
					outerBounds.Encapsulate(innerBounds);
				}

				var rect = NewShapeMesh("Rect");
				rect.Mask = text.Mask;
				rect.Color = Color.black;
				rect.Filled = true;
				// The shape runs from -width to 0 and is placed at the group's right edge, so
				// tweening X scale from 0 to 1 grows the bar leftward.
				rect.Rectangle(-innerBounds.size.x, 0, innerBounds.size.x, innerBounds.size.y);
				rect.transform.localPosition = new Vector3(innerBounds.max.x, innerBounds.min.y) + text.transform.localPosition;
				rect.transform.localScale = new Vector3(0, 1, 1);
				_rects.Add(rect);
			}

			var bg = NewShapeMesh("Mask", MaterialLibrary.CreateMask(text.Mask));
			bg.Color = Color.yellow;
			bg.Filled = true;
			bg.Rectangle(outerBounds.min.x, outerBounds.min.y, outerBounds.size.x, outerBounds.size.y);
			bg.transform.localPosition = text.transform.localPosition;

			var orig = NewShapeMesh("Circle", MaterialLibrary.CreateMask(-1));
			orig.SharedMaterial.SetFloat("_ZWrite", 1);
			orig.Color = Color.white;
			orig.Filled = true;
			const float R = 40;
			const float INTERVAL = 50;
			orig.Circle(0, 0, R);
			orig.UpdateShape();
			outerBounds.center += text.transform.localPosition;
			_circles = new List<GameObject>();
			// Circles sit on a 50-unit grid, running up to 0.75 R past the max edges; e.g. a
			// 200-wide area gives 5 columns at offsets 0 to 200.
			for (float y = outerBounds.min.y; y < outerBounds.max.y + R * 0.75f; y += INTERVAL) {
				for (float x = outerBounds.min.x; x < outerBounds.max.x + R * 0.75f; x += INTERVAL) {
					var o = UnityEngine.Object.Instantiate(orig.gameObject);
					SetParent(o, null);
					o.transform.localPosition = new Vector3(x + UnityEngine.Random.Range(-15f, 15f), y + UnityEngine.Random.Range(-15f, 15f), -5);       // 白背景なので位置ずらさないと見えないやつが出る
					o.transform.localScale = Vector3.zero;
					_circles.Add(o);
				}
			}

			orig.gameObject.SetActive(false);
		}

		public override void OnWordStart(LyricElement el) {
			LeanTween.delayedCall(gameObject, 0.4f, () => {
				for (int i = 0; i < _groupInfo.Length; i++) {
					// Only a word that opens a group starts a bar; other words leave the bars
					// unchanged.
					if (el.Index == _groupInfo[i][0]) {
						LeanTween.scaleX(_rects[i].gameObject, 1, 0.2f).setEase(LeanTweenType.easeOutSine);
						break;
					}
				}
			});
		}

		public override void Cleanup(MotionInfo nextMotionInfo) {
			var wait = nextMotionInfo == null ? 0 : nextMotionInfo.Pre;
			// Exit waits 0.15 s minus the next motion's Pre, clamped at 0; e.g. Pre 0.1 waits
			// about 0.05 s, and no next motion waits 0.15 s.
			wait = Mathf.Max(0, 0.14999998f - wait);
			LeanTween.delayedCall(gameObject, wait, () => {
				// If Setup never ran, _circles is null; then no circles animate and only the
				// destroy is scheduled.
				foreach (var obj in _circles ?? new List<GameObject>()) {
					LeanTween.scale(obj, Vector3.one * 1.3f, 0.3f).setEase(LeanTweenType.easeOutSine).setDelay(UnityEngine.Random.value * 0.25f);
				}
				// 0.55 s covers the longest circle tween: up to 0.25 s random delay plus the 0.3 s
				// scale.
				LeanTween.delayedCall(gameObject, 0.3f + 0.25f, () => {
					Destroy(gameObject);
				});
			});
			base.Cleanup(nextMotionInfo);
		}

		void Update() {
			var s = transform.localScale;
			// Scale compounds per frame; at 60 fps this is about 1.8% growth per second.
			s *= 1.0003f;
			transform.localScale = s;
		}
	}
}
