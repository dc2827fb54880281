/*
 * Lays each lyric line out as a text tile in a chain running along x, using _maxX as the next left
 * edge and _prevBounds as the last tile's rectangle, and tweens a camera rig to frame each new
 * tile. Start must run before the first line, because it reparents the default camera under
 * CameraBase, which OnLineStart and AddEmpty move, and adds WobbleCam. AddEmpty extends the chain
 * with a blank box, and OnWordStart reveals words in the newest tile. ClearAll drops the tiles but
 * keeps the chain position.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	class TilingMotion : BaseMotion
	{
		private GameObject _particle;
		private GameObject _cameraBase;
		/// <summary>
		/// Kept oldest first. OnLineStart keeps at most ten tiles, and OnWordStart reads the last
		/// one.
		/// </summary>
		private List<LyricTextMesh> _tiles;
		private float _maxX;
		private Bounds _prevBounds;

		private void Awake()
		{
			_tiles = new List<LyricTextMesh>();
			_prevBounds = new Bounds();
		}

		private void Start()
		{
			var particlePrefab = Resources.Load<GameObject>("Motions/Particles/Floating Dots");
			_particle = Instantiate(particlePrefab);
			_particle.layer = this.Layer;
			_particle.transform.SetParent(this.DefaultCamera.transform, false);
			_particle.transform.localPosition = new Vector3(0, 0, 3500);

			_cameraBase = this.NewGameObject("CameraBase");
			this.DefaultCamera.transform.SetParent(_cameraBase.transform, false);
			this.DefaultCamera.transform.localPosition = Vector3.zero;
			this.DefaultCamera.gameObject.AddComponent<WobbleCam>();
		}

		public override void OnLineStart(LyricElement el)
		{
			var vert = UnityEngine.Random.value < .5f;

			var text = LyricTextMesh.Create(el, this.Font, 100, LyricTextMeshOrigin.TopLeft, 0);
			text.gameObject.layer = this.Layer;
			text.transform.SetParent(this.transform, false);

			foreach (var word in text) {
				// Words start hidden and are revealed one by one by OnWordStart.
				word.Alpha = 0;
			}

			// 分割
			var seps = Layout.PackIntoRect(text, 2, HorizontalAlign.Left);

			// 分割が生じれば各行を揃える
			if (seps != null) {
				// Builds one rectangle per packed row: the union of its words' visible glyph
				// bounds, shifted into text-local space.
				var lineBounds = seps.Select((indices, n) => {
					var bounds = text[indices[0]].VisibleGlyphBounds;
					bounds.center += text[indices[0]].transform.localPosition;
					for (var i = 1; i < indices.Length; i++) {
						var bounds2 = text[indices[i]].VisibleGlyphBounds;
						bounds2.center += text[indices[i]].transform.localPosition;
						bounds.Encapsulate(bounds2);
					}
					return bounds;
				}).ToArray();
				var maxWidth = lineBounds.Max(b => b.size.x);

				var y = 0f;
				for (var i = 0; i < seps.Length; i++) {
					// Each row is scaled to match the widest row. For example, widths 400 and 200
					// give scale 2 for the second row, whose x offsets double, and rows stack
					// downward by their scaled heights.
					var scale = maxWidth / lineBounds[i].size.x;
					for (var j = 0; j < seps[i].Length; j++) {
						var word = text[seps[i][j]];
						word.transform.localScale = Vector3.one * scale;
						var pos = word.transform.localPosition;
						pos.x *= scale;
						pos.y = y;
						word.transform.localPosition = pos;
					}
					y -= lineBounds[i].size.y * scale;
				}

				text.UpdateBounds();
			}

			var scale_ = UnityEngine.Random.Range(0.5f, 1.5f);
			text.transform.localScale = Vector3.one * scale_;

			var width = text.VisibleWidth * scale_;
			var height = text.VisibleHeight * scale_;
			// A horizontal tile takes the band from the previous bottom up to the previous top
			// plus its height. A vertical tile is turned 90 degrees with width and height swapped,
			// and takes the band from the previous top down to below the previous bottom.
			var top = _prevBounds.max.y + height;
			var bottom = _prevBounds.min.y;

			if (vert) {
				text.transform.localEulerAngles = new Vector3(0, 0, 90);
				width = text.VisibleHeight * scale_;
				height = text.VisibleWidth * scale_;
				top = _prevBounds.max.y;
				bottom = _prevBounds.min.y - height;
			}

			var center_z = _prevBounds.center.z;
			var z = UnityEngine.Random.Range(-400f, 400f);
			// vHalf is the tangent of half the vertical field of view, and hHalf is the half
			// horizontal angle. tH is the distance at which the tile just fits, multiplied by
			// 1.6–2.5, so the tile fills about 40–62% of the view.
			var vHalf = Mathf.Tan(this.DefaultCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			var hHalf = Mathf.Atan(vHalf * this.DefaultCamera.aspect);
			var tH = Mathf.Max((text.VisibleGlyphBounds.size.x * scale_ * .5f) / Mathf.Tan(hHalf), (text.VisibleGlyphBounds.size.y * scale_ * .5f) / vHalf) * UnityEngine.Random.Range(1.6f, 2.5f);
			var screenW = tH * Mathf.Tan(hHalf) * 2;
			var screenH = tH * vHalf * 2;
			// The camera offset is up to ±20% of the spare screen space. It is swapped for
			// vertical tiles because the rig then rolls by 90 degrees.
			var aX = (screenW - text.VisibleWidth * scale_) * UnityEngine.Random.Range(-0.2f, 0.2f);
			var aY = (screenH - text.VisibleHeight * scale_) * UnityEngine.Random.Range(-0.2f, 0.2f);
			if (vert) {
				var tmp = aX;
				aX = aY;
				aY = tmp;
			}
			
			// (tH+z)/tH − 1 equals z/tH, so the left edge moves by z/tH times half the width plus
			// aX. For example, tH 1000, z 200, width 600 and aX 50 give −70.
			_maxX -= (((tH + z) / tH) - 1) * (width * .5f + aX);
			// blpct is 0.1–0.3 or 0.7–0.9, placing the tile's y that fraction of the way from the
			// top of the band toward its bottom.
			var blpct = UnityEngine.Random.Range(0.2f, 0.4f) * (UnityEngine.Random.value < .5f ? 1 : -1) + .5f;
			text.transform.localPosition = new Vector3(_maxX, bottom * blpct + top * (1 - blpct), center_z + z);
			_maxX += width;

			var bounds = new Bounds();
			bounds.center = text.transform.localPosition;
			// The opposite corner lies right and down for horizontal tiles, and right and up for
			// vertical ones.
			bounds.Encapsulate(text.transform.localPosition + new Vector3(width, vert ? height : -height));
			_prevBounds = bounds;

			var prevpos = _cameraBase.transform.localPosition;
			prevpos.x = bounds.center.x + aX;
			prevpos.y = bounds.center.y + aY;
			// The rig sits tH in front of the tile on z, offset from the rectangle's centre by aX
			// and aY.
			prevpos.z = text.transform.localPosition.z - tH;
			var t = UnityEngine.Random.Range(0.7f, 1f);
			var d = UnityEngine.Random.Range(0.1f, 0.4f);
			// There is a 70% chance of easeInOutQuint. The move and the roll share the same
			// duration, delay and ease.
			var tt = UnityEngine.Random.value < .7f ? LeanTweenType.easeInOutQuint : LeanTweenType.easeOutCubic;
			LeanTween.moveLocal(_cameraBase.gameObject, prevpos, t).setDelay(d).setEase(tt);
			LeanTween.rotateZ(_cameraBase.gameObject, (vert ? 90 : 0) + UnityEngine.Random.Range(-15f, 15f), t).setDelay(d).setEase(tt);

			_tiles.Add(text);
			// Trimming happens after the new tile is added, so the last entry stays the newest for
			// OnWordStart.
			if (_tiles.Count > 10) {
				text = _tiles[0];
				_tiles.RemoveAt(0);
				Destroy(text.gameObject);
			}
		}

		/// <summary>
		/// Uses the same placement as OnLineStart, but for a random 300–500 box with no text, a
		/// fixed 0.8 camera move and no delay. Tough calls it when an overlay motion takes the
		/// line.
		/// </summary>
		public void AddEmpty()
		{
			var vert = UnityEngine.Random.value < .5f;

			var scale_ = UnityEngine.Random.Range(0.5f, 1.5f);
			var w = UnityEngine.Random.Range(300f, 500f);
			var h = UnityEngine.Random.Range(300f, 500f);
			var width = w * scale_;
			var height = h * scale_;
			var top = _prevBounds.max.y + height;
			var bottom = _prevBounds.min.y;

			if (vert) {
				width = h * scale_;
				height = w * scale_;
				top = _prevBounds.max.y;
				bottom = _prevBounds.min.y - height;
			}

			var center_z = _prevBounds.center.z;
			var z = UnityEngine.Random.Range(-400f, 400f);
			var vHalf = Mathf.Tan(this.DefaultCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			var hHalf = Mathf.Atan(vHalf * this.DefaultCamera.aspect);
			var tH = Mathf.Max((w * scale_ * .5f) / Mathf.Tan(hHalf), (h * scale_ * .5f) / vHalf) * UnityEngine.Random.Range(1.6f, 2.5f);
			var screenW = tH * Mathf.Tan(hHalf) * 2;
			var screenH = tH * vHalf * 2;
			var aX = (screenW - w * scale_) * UnityEngine.Random.Range(-0.2f, 0.2f);
			var aY = (screenH - h * scale_) * UnityEngine.Random.Range(-0.2f, 0.2f);
			if (vert) {
				var tmp = aX;
				aX = aY;
				aY = tmp;
			}

			_maxX -= (((tH + z) / tH) - 1) * (width * .5f + aX);
			var blpct = UnityEngine.Random.Range(0.2f, 0.4f) * (UnityEngine.Random.value < .5f ? 1 : -1) + .5f;
			var pos = new Vector3(_maxX, bottom * blpct + top * (1 - blpct), center_z + z);
			_maxX += width;

			var bounds = new Bounds();
			bounds.center = pos;
			bounds.Encapsulate(pos + new Vector3(width, vert ? height : -height));
			_prevBounds = bounds;

			var prevpos = _cameraBase.transform.localPosition;
			prevpos.x = bounds.center.x + aX;
			prevpos.y = bounds.center.y + aY;
			prevpos.z = pos.z - tH;
			var tt = LeanTweenType.easeInOutQuint;
			LeanTween.moveLocal(_cameraBase.gameObject, prevpos, 0.8f).setEase(tt);
			LeanTween.rotateZ(_cameraBase.gameObject, (vert ? 90 : 0) + UnityEngine.Random.Range(-15f, 15f), 0.8f).setEase(tt);
		}

		public override void OnWordStart(LyricElement el)
		{
			// Assumes a tile was created for this line, since el.Index indexes the words of the
			// newest tile.
			var text = _tiles.Last();
			var word = text[el.Index];

			LeanTween.value(word.gameObject, 0, 1, 1).setEase(LeanTweenType.easeInCubic).setOnUpdate(a =>
			{
				word.Alpha = a;
			});

			var defPos = word.transform.localPosition;
			var pos = defPos;
			// The word starts at least 700 units to the right and slides back over 1, while its
			// alpha rises with easeInCubic.
			pos.x += Mathf.Max(text.VisibleWidth, 700);
			word.transform.localPosition = pos;
			LeanTween.moveLocalX(word.gameObject, defPos.x, 1).setEase(LeanTweenType.easeInOutCubic);
		}

		public void ClearAll()
		{

			// _maxX and _prevBounds are left unchanged, so the next tile continues from the last
			// position.
			foreach (var text in _tiles) {
				Destroy(text.gameObject);
			}
			_tiles.Clear();
		}
	}
}
