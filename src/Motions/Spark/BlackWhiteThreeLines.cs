/*
 * 0.4 s after the line starts, lays the lyric out as text rows and splits them across three
 * layers. A black band sliding in from the left shows only row 0, and a second black band shows
 * only row 2. The original text slides in from the right and shows only the black middle row. Each
 * band carries its own clone of the text, and every layer hides the rows it does not own by
 * setting their alpha to zero. Update drifts the texts in opposite directions, and Cleanup moves
 * the bands away and destroys the motion.
 */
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
			// The scale shrinks as H grows; H = 200 gives 1000 / 500 = 2.
			var ver = 1000.0f / (300.0f + H);
			var solidText = LyricTextMesh.Create(el, Font, 100.0f, LyricTextMeshOrigin.TopLeft, 0.0f);

			SetParent(solidText.gameObject, null);

			// Each row is an array of element indexes into solidText; later code reads lines[1]
			// directly, so at least two rows are required.
			var lines = Layout.BreakToLines(solidText, 3, 150.0f);
			var lineCount = lines.Length;

			for(int i = 0; i < lineCount; i++) {
				// The middle row is black, the outer rows white, to contrast with the black bands
				// they ride on.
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

			// Moves every element left by half the visible width and up by 150 + H/2 + T before
			// the text is scaled.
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

			// The bands are 300 units wider than the view, so their ends stay off screen while
			// they slide.
			var w = 1080.0f * DefaultCamera.aspect + 300.0f;
			var hw = w * 0.5f;
			_upperBlack.Rectangle(-hw, 203.0f, w, 406.0f);

			_upperText = solidText.Clone();
			// worldPositionStays true keeps the clone where it is as it becomes a child of the
			// band, so it then moves with the band.
			_upperText.transform.SetParent(_upperBlack.transform, true);

			// b becomes the union of row 0's glyph bounds, each shifted into text space by its
			// element's position.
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

			// space is half the screen width left beside the scaled row; at 16:9 (width 1920) a
			// 1000-unit row at scale 1 gives 460, so the offset lies between -92 and 276.
			var space = (1080.0f * DefaultCamera.aspect - b.size.x * ver) * 0.5f;
			_upperText.transform.localPosition = new Vector3(UnityEngine.Random.Range(-space * 0.2f, space * 0.6f), 0.0f);

			for(int i = 1; i < lineCount; i++) {
				for(int j = 0; j < lines[i].Length; j++) {
					_upperText[lines[i][j]].Alpha = 0.0f;
				}
			}

			// The band starts one band width to the left and slides to 0 in 0.2 s.
			_upperBlack.transform.localPosition = new Vector3(-w, 0.0f);
			LeanTween.moveLocalX(_upperBlack.gameObject, 0.0f, 0.2f);


			// Lower

			_lowerBlack = NewShapeMesh("Lower");
			_lowerBlack.Filled = true;
			_lowerBlack.Color = Color.black;

			_lowerBlack.Rectangle(-hw, -609.0f, w, 406.0f);

			_lowerText = solidText.Clone();
			_lowerText.transform.SetParent(_lowerBlack.transform, true);

			// With only two rows, b still holds row 0's bounds, so the lower space is computed
			// from the upper row.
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
				// The middle text starts one screen width to the right at z 10, then slides to a
				// random x between 20% and 80% of its own space.
				solidText.transform.localPosition = new Vector3(1080.0f * DefaultCamera.aspect, 0.0f, 10.0f);
				LeanTween.moveLocalX(solidText.gameObject, UnityEngine.Random.Range(space * 0.2f, space * 0.8f), 0.2f);
			}


			// Setting this field is what lets Update start moving the texts.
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
			// Pre is the lead time of the next motion; the exit starts 0.55 s minus that time,
			// never below zero, so Pre 0.2 gives 0.35 s.
			var wait = nextMotionInfo != null ? nextMotionInfo.Pre : 0.0f;
			var delay = Mathf.Max(0.0f, 0.55f - wait);

			LeanTween.delayedCall(gameObject, delay, () => {
				// The middle text vanishes 0.07 s into the 0.15 s band move.
				LeanTween.delayedCall(_middleText.gameObject, 0.07f, () => {
					_middleText.gameObject.SetActive(false);
				});
				LeanTween.moveLocalY(_upperBlack.gameObject, -1620.0f, 0.15f);
				// Both band tweens last 0.15 s; the lower one's completion destroys the whole
				// motion.
				LeanTween.moveLocalY(_lowerBlack.gameObject, +1620.0f, 0.15f).setOnComplete(() => { UnityEngine.Object.Destroy(gameObject); });
			});

			base.Cleanup(nextMotionInfo);
		}
		private void Update() {
			// Nothing moves until the delayed Setup has set the texts.
			if(_middleText == null) { return; }
			
			var p = _upperText.transform.localPosition;
			// Drift is 0.2 units per frame, so its speed depends on the frame rate.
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
}
