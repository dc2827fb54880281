/*
 * This sub-motion shows one lyric element as a laid-out LyricTextMesh whose glyphs fly in from far
 * off-screen and later fly back out. StartMotion builds and scales the text, attaches
 * WindMotionBCahara and WindAutoDispose to every glyph, records a start offset and delay per
 * glyph, and starts _Show. _startX and _delay are filled in the same nested iteration order later
 * used to read them, so each glyph keeps its own pair. When all entry tweens complete, a delayed
 * call starts _Hide, and when all exit tweens complete the object destroys itself.
 */
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Wind
{
	public class WindMotionB : WindSubMotion
	{
		List<LyricTextMesh> _texts = new List<LyricTextMesh>();
		List<GameObject> _charas = new List<GameObject>();
		List<float> _startX = new List<float>();
		List<float> _delay = new List<float>();
		public override void StartMotion (Wind parent, Core.LyricElement el, int key)
		{
			base.StartMotion (parent, el, key);

			// The loop runs once, so _texts holds a single mesh and the i == 0 branch always
			// applies.
			for (int i = 0; i < 1; i++) {
				var m = _MakeTextMesh ();
				_texts.Add (m);
				_MakeChara (m);
				if (i == 0) {
					// r is 1.5 screen widths and p lies between r and 1.5r, for example 2880 to
					// 4320 on a 1920-wide screen. When WindUtils.Hit(2) is true, the glyph starts
					// on the left instead.
					float r = WindUtils.ScreenSize ().width*1.5f;
					foreach (var v1 in m) {
						foreach (var v2 in v1) {
							float p = r + Random.Range (0f, r*0.5f);
							if (WindUtils.Hit (2)) {
								p *= -1f;
							}
							_startX.Add (p);
							_delay.Add (Random.Range (0f, 0.2f));
						}
					}
				}
			}
			_Show ();
		}
		LyricTextMesh _MakeTextMesh()
		{
			var t = LyricTextMesh.Create (_el, _parent.atlas, 100f, LyricTextMeshOrigin.TopLeft, 300f);
			t.transform.SetParent (this._con.transform);
			t.gameObject.layer = this.gameObject.layer;
			WindUtils.SetColor (t, Color.white);
			float w = 150f;
			var info = Layout.BreakToLines (t, 2, w);
			Layout.JustifyAndResize (t, info, w);
			_SetLayout (t, info);
			return t;
		}

		void _SetLayout(LyricTextMesh line, int[][] info)
		{
			var rect = new Rect (0f, 0f, line.Width, line.VisibleHeight);
			float scale2 = 0.8f;
			// Fits the text to 80% of screen width; if that makes it reach 64% (0.8 * 0.8) of
			// screen height, it fits that height instead. For example, at 1920x1080 with width 150
			// and height 80, a scale of 10.24 would give 819 >= 691.2, so the scale becomes 8.64.
			float scale = (WindUtils.ScreenSize().width*scale2) / line.Width;
			if ((rect.height*scale) >= WindUtils.ScreenSize().height*scale2*0.8f) {
				scale = (WindUtils.ScreenSize().height*scale2*0.8f) / rect.height;
			}
			this.transform.localScale = new Vector3 (scale, scale, scale);
			float events = 0f;
			for (int num = 0; num < info.Length; num++) {
				Rect lineSize = this._GetLineSize (line, info, num);
				for (int k = 0; k < info [num].Length; k++) {
					int num2 = info [num] [k];
					var current = line [num2];
					// Centres each glyph vertically within its line and stacks it below the lines
					// above by the running offset.
					current.gameObject.transform.localPosition = new Vector3 (current.gameObject.transform.localPosition.x, -current.VisibleGlyphBounds.center.y * current.transform.localScale.y - lineSize.height * 0.5f - events, current.gameObject.transform.localPosition.z);
				}
				events += lineSize.height;
				if (num != info.Length - 1) {
					// The gap of 8% of screen height is divided by the scale so it stays 8% after
					// this transform's scaling.
					events += WindUtils.ScreenSize().height * 0.08f*(1f/scale);
				}
			}
			// Places the glyph centre at local x = 15 and centres the stacked block vertically on
			// this object's origin.
			line.transform.localPosition = new Vector3 (line.VisibleGlyphBounds.center.x * -1f + 15f, events * 0.5f, line.transform.localPosition.z);
		}

		void _MakeChara(LyricTextMesh text)
		{
			foreach (var v1 in text) {
				foreach (var v2 in v1) {
					var chara = v2.gameObject.AddComponent<WindMotionBCahara> ();
					v2.gameObject.AddComponent<WindAutoDispose> ();
					chara.mesh = v2;
				}
			}
		}

		int _showedCnt = 0;
		void _Show()
		{
			int num = _texts.Count;
			for (int i = 0; i < num; i++) {
				int cnt = 0;
				foreach (var v1 in _texts [i]) {
					foreach (var v2 in v1) {
						// Reads by cnt in the same order as written, so glyph n always uses the
						// nth offset and delay.
						float delay = _delay [cnt] + (i*0.025f);
						float time = 0.4f;
						float s = _startX [cnt];
						// Completion is counted only for the first text; when the count reaches
						// _MeshNum, every glyph has arrived.
						var l = v2.gameObject.GetComponent<WindMotionBCahara> ().Show (v2.transform.localPosition.x + s, v2.transform.localPosition.x, time, delay, LeanTweenType.easeOutSine, _el.Duration >= 3f);
						if (i == 0) {
							l.setOnComplete (() => {
								_showedCnt ++;
								if (_showedCnt >= _MeshNum()) {
									this._eShowed ();
								}
							});
						}
						// The glyph is moved to its start position at once so it does not appear
						// at its resting spot before its delayed tween begins.
						v2.transform.localPosition = new Vector3 (v2.transform.localPosition.x + s, v2.transform.localPosition.y, v2.transform.localPosition.z);
						cnt++;
					}
				}
			}
			
		}
		void _eShowed()
		{
			// Hold time is up to 5 s, or, when a next element exists, the gap to its start minus 1
			// s, floored at 0. For example, a next start 4.5 s later gives 3.5 s, counted from
			// when the entry finishes.
			var time = Mathf.Min (5f, _el.Duration);
			if (_el.Next != null) {
				var nt = _el.Next.Start - this._el.Start;
				time = Mathf.Max (0f, nt - 1f);
			}
			LeanTween.delayedCall (time, _Hide);
		}
		int _hidedCnt = 0;
		void _Hide()
		{
			// Returns early when OnDestroy has already cleared the lists before the delayed call
			// fires.
			if (_texts == null) {
				return;
			}
			int num = _texts.Count;
			for (int i = 0; i < num; i++) {
				int cnt = 0;
				foreach (var v1 in _texts [i]) {
					foreach (var v2 in v1) {
						float delay = _delay [cnt] + (i*0.01f);
						float time = 1f;
						float s = _startX [cnt];
						// Exit tweens run from the current x to the stored offset s itself, not to
						// the position plus s.
						var l = v2.gameObject.GetComponent<WindMotionBCahara> ().Hide (v2.transform.localPosition.x, s, time, delay, LeanTweenType.easeInSine);
						if (i == 0) {
							l.setOnComplete (() => {
								this._hidedCnt++;
								if (_hidedCnt >= _MeshNum()) {
									this._eHided ();
								}
							});
						}
						cnt++;
					}
				}
			}
		}
		void _eHided()
		{
			// Destroying the object also destroys its glyphs, whose WindAutoDispose cancels their
			// tweens and releases their materials.
			GameObject.Destroy (this.gameObject);
		}
		int _MeshNum()
		{
			int len = 0;
			foreach (var v1 in _texts [0]) {
				foreach (var v2 in v1) {
					len += 1;
				}
			}
			return len;
		}

		public override void OnDestroy()
		{
			base.OnDestroy ();
			if (_texts != null) {
				_texts.Clear ();
			}
			_texts = null;
			if (_charas != null) {
				_charas.Clear ();
			}
			_charas = null;
			if (_startX != null) {
				_startX.Clear ();
			}
			_startX = null;
			if (_delay != null) {
				_delay.Clear ();
			}
			_delay = null;
		}
	}
}
