/*
 * Animates one lyric element as a text block: StartMotion builds the mesh, packs it into rows,
 * scales the object to fit a 1080-high reference screen, stacks and staggers the rows, then flies
 * each part in from a random far spot. When the last part lands it raises OnShowedMotion,
 * schedules the fly-out, and destroys its own object once the last part has left. SlitUtils
 * supplies the reference screen size and small shared helpers.
 */
using System;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Slit {
	public
	class SlitMotion : MonoBehaviour {

		private SlitBase _parent;
		private LyricElement _el;
		private LyricTextMesh _line;

		/// <summary>
		/// _slow is the share of the element's duration used to fly in, and 1 - _slow feeds the
		/// fly-out timing; _dist is the z distance each part travels.
		/// </summary>
		private LeanTweenType _ease = LeanTweenType.easeInOutExpo;
		private float        _slow = 0.75f;
		private float        _dist = 5000f;
		private float        _showInterval;

		public event SlitMotionCallBack OnShowedMotion;
		public delegate void SlitMotionCallBack(SlitMotion m);

		public LyricElement el { get { return _el; } }

		public virtual void StartMotion(SlitBase parent, LyricElement el) {
			_parent = parent;
			_el = el;

			var txtMesh = LyricTextMesh.Create (
				_el, _parent.atlas,
				100f,
				LyricTextMeshOrigin.TopLeft,
				_parent.tracking);
			_line = txtMesh;

			_line.transform.SetParent (transform);
			_line.gameObject.layer = gameObject.layer;
			SlitUtils.SetColor (txtMesh, Color.white);

			var width = 100f;
			// mapping holds one array of child indices per packed row; null skips row layout.
			var mapping = Layout.PackIntoRect (_line, 2f, HorizontalAlign.Center, width);
			var size = new Rect (0, 0, _line.Width, _line.VisibleHeight);
			if (mapping != null) {
				size.width = Mathf.Abs(Layout.JustifyAndResize(_line, mapping, 100f).x);
				var last = _line [_line.ChildCount-1];
				size.height = Mathf.Abs (last.transform.localPosition.y) + last.Height * last.transform.localScale.y;

				if (mapping.Length == 1) {
					_line.transform.localPosition = new Vector3 (-_line.MeshBounds.center.x, _GetLineSize (_line, mapping, 0).height * 0.5f, 0f);
				} else {
					_line.transform.localPosition = new Vector3 (-_line.MeshBounds.center.x, size.height * 0.5f, 0f);
				}
			} else {
				_line.transform.localPosition = new Vector3 (-_line.MeshBounds.center.x, size.height * 0.5f, 0f);
			}

			var justifyScale = 0.8f;
			// Fits 80% of the reference width unless the height would then pass 64% of 1080: width
			// 800 on 1920 gives 1.92, but a 400-high block would be 768 tall, so scale becomes
			// 691.2 / 400 = 1.728.
			var scale = SlitUtils.ScreenSize ().width * justifyScale / _line.Width;
			if (size.height * scale >= SlitUtils.ScreenSize ().height * justifyScale * 0.8f) {
				scale = SlitUtils.ScreenSize ().height * justifyScale * 0.8f / size.height;
			}
			gameObject.transform.localScale = new Vector3 (scale, scale, scale);

			if (mapping != null) {
				var height = 0f;
				var maxWidth = 0f;
				// Row i shifts right by i times 2.5% of the reference width (48 on 1920), forming
				// a staircase; a single row gets none.
				var gapping = SlitUtils.ScreenSize ().width * 0.025f;
				for (var i = 0; i < mapping.Length; i++) {
					var lineSize = _GetLineSize (_line, mapping, i);
					if (i == mapping.Length-1) {
						maxWidth = lineSize.width + gapping * (i-1);
					}
					for (var j = 0; j < mapping [i].Length; j++) {
						var w = mapping [i] [j];
						var c = _line [w];

						var gap = gapping;
						gap *= i;

						if (mapping.Length == 1) {
							gap = 0;
						}

						// Each part is centered on its row's midline by subtracting its scaled
						// glyph center, then pushed below all earlier rows.
						if (_parent.lyricData.Language != "ja") {
							c.gameObject.transform.localPosition = new Vector3 (
								c.gameObject.transform.localPosition.x,
								-(c.VisibleGlyphBounds.center.y * c.transform.localScale.y) - lineSize.height * 0.5f - height,
								c.gameObject.transform.localPosition.z);
						} else {
							c.gameObject.transform.localPosition = new Vector3 (
								c.gameObject.transform.localPosition.x,
								-(c.VisibleGlyphBounds.center.y * c.transform.localScale.y) - lineSize.height * 0.5f - height,
								c.gameObject.transform.localPosition.z);
						}
						c.transform.Translate (gap, 0, 0);
					}

					height += lineSize.height;
					if (i != (mapping.Length-1)) {
						// Divided by scale so the gap shows as 64.8 units once the object's scale
						// applies.
						height += SlitUtils.ScreenSize ().height * 0.06f * (1f/scale);
					}
				}

				// Centers the block using half the total height and half of the last row's width
				// plus i-1 stagger steps.
				_line.transform.localPosition = new Vector3 (-maxWidth * 0.5f, height * 0.5f, _line.transform.localPosition.z);
			}

			_Show (_line, () => {
				if (OnShowedMotion != null) {
					OnShowedMotion(this);
				}

				_Hide (_line, () => {
					Destroy(gameObject);
				});
			});
		}

		private void _Show(LyricTextMesh text, Action callback) {
			var i = 0;
			var delay = 0f;

			var ratio = 0.25f;
			// Parts start one after another across a quarter of the duration, at most 0.5 s apart:
			// a 4 s line with 8 parts gives 0.125 s. Each flight takes 75% of the duration, at
			// most 1.75 s.
			var showInterval = Mathf.Min (_el.Duration * ratio / text.ChildCount, 0.5f);
			var duration = Mathf.Min (_el.Duration * _slow, 1.75f);

			_showInterval = showInterval;

			foreach (var child in text) {
				LeanTween.rotateLocal (child.gameObject, new Vector3 (), duration)
					.setEase(_ease)
					.setDelay (delay);
				// Targets are read before the part is displaced below, so each returns to its
				// laid-out spot and zero rotation; only the last arrival runs the callback.
				var obj = LeanTween.moveLocal (child.gameObject, child.gameObject.transform.localPosition, duration)
					.setEase(_ease)
					.setDelay (delay);
				if (i == (text.ChildCount - 1)) {
					obj.setOnComplete(callback);
				}

				var size = SlitUtils.ScreenSize ().width * 0.5f;
				child.gameObject.transform.localPosition = new Vector3 (child.gameObject.transform.localPosition.x + UnityEngine.Random.Range (-size * 2, 0),
					child.gameObject.transform.localPosition.y + UnityEngine.Random.Range (0, size * 2),
					child.gameObject.transform.localPosition.z + _dist);
				child.gameObject.transform.rotation = Quaternion.Euler (new Vector3 (UnityEngine.Random.Range (-90f, 90f), 0f, 0f));

				delay += showInterval;
				i++;
			}
		}

		private void _Hide(LyricTextMesh text, Action callback) {
			var i = 0;


			// Without a next element it waits a quarter of this duration plus 2 s; with one, a
			// quarter plus the gap to the next start, lasting a quarter of the next's duration: 4
			// s, 0.5 s gap, 2 s next gives delay 1.5, duration 0.5.
			var delay = _el.Duration * (1f - _slow) + 2f;

			var duration = 1.75f;
			if (_el.Next != null) {
				duration = _el.Next.Duration * (1f - _slow);
				delay = _el.Duration * (1f - _slow) + (_el.Next.Start - _el.End);
			}
			// A non-positive length, such as a zero-duration next element, falls back to 0.75 s.
			if (duration <= 0f) {
				duration = 0.75f;
			}
			var showInterval = _showInterval * 0.25f;

			// Capped at 5 s; counted from when the fly-in finished.
			delay = Mathf.Min (delay, 5f);


			foreach (var word in text) {

				var size = SlitUtils.ScreenSize ().width * 0.5f;
				var obj = LeanTween.moveLocal (word.gameObject, new Vector3 (
					word.gameObject.transform.localPosition.x + UnityEngine.Random.Range (size * 1f, size * 2),
					word.gameObject.transform.localPosition.y + UnityEngine.Random.Range (-size, size),
					word.gameObject.transform.localPosition.z + _dist), duration)
					.setEase(_ease)
					.setDelay (delay)
					.setOnComplete(() => {
						word.transform.localScale = new Vector3(0f, 0f, 0f);
					});

				if (i == (text.ChildCount - 1)) {
					obj.setOnComplete(callback);
				}

				delay += showInterval;
				i++;
			}
		}

		/// <summary>
		/// Row height is its tallest part; width is the last part's distance from x 0 plus its
		/// scaled visible width. Rect x and y stay 0.
		/// </summary>
		private	Rect _GetLineSize(LyricTextMesh mesh, int[][] info, int line) {
			var size = new Rect(0, 0, 0, 0);
			for (var i = 0; i < info[line].Length; i++) {
				var charIndex = info[line][i];
				var c = mesh[charIndex];
				if (i == 0) {
					size.height = _GetMeshHeight(c);
				} else {
					size.height = Mathf.Max(size.height, _GetMeshHeight(c));
				}
			}

			var endIdx = info [line] [info [line].Length - 1];
			var endMesh = mesh [endIdx];
			size.width = Mathf.Abs(endMesh.transform.localPosition.x) + endMesh.VisibleWidth * endMesh.transform.localScale.x;

			return size;
		}

		private float _GetMeshHeight(LyricTextMeshElement m) {
			// Takes the smaller of visible height and mesh-bounds height, times the part's y
			// scale.
			return Mathf.Min (m.VisibleHeight, m.MeshBounds.size.y) * m.transform.localScale.y;
		}

		private void OnDestroy() {
			_parent = null;
			_el = null;

			// Destroys the text mesh's object and drops all event subscribers.
			if (_line != null) {
				Destroy (_line.gameObject);
				_line = null;
			}

			OnShowedMotion = null;
		}
	}

	public
	class SlitUtils {
		public static Rect ScreenSize() {
			// Height fixed at 1080, width following the aspect ratio: 1280x720 gives 1920x1080.
			return new Rect (0, 0, 1080f / Graphics.Screen.height * Graphics.Screen.width, 1080f);
		}

		public static bool IsLyric(string text) {
			if (string.IsNullOrEmpty(text.Trim()) || text == " ") {
				return false;
			}
			return true;
		}

		public	static float Map(float num, float resMin, float resMax, float baseMin, float baseMax) {
			// Clamps to the base range, then maps linearly: Map(5, 0, 100, 0, 10) gives 50.
			if (num < baseMin) return resMin;
			if (num > baseMax) return resMax;
			var deco = (resMax - resMin) / (baseMax - baseMin);
			return (num - baseMin) * deco + resMin;
		}

		public static bool Hit(int p = 2) {
			// Integer Range excludes its maximum, so this is true one time in p; p = 1 is always
			// true.
			return UnityEngine.Random.Range (0, p) == 0;
		}

		public static void SetColor(LyricTextMesh mesh, Color color) {
			// Colors children and grandchildren, not the root mesh itself.
			foreach (var m in mesh) {
				m.Color = color;
				foreach (var o in m) {
					o.Color = color;
				}
			}
		}
	}
}
