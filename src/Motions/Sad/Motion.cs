/*
 * Base behaviour for one motion style: it sits in front of its parent camera at the distance where
 * one unit spans one screen pixel, builds lyric meshes and backgrounds as children, and gives
 * subclasses helpers for fitting, fading, kana resizing and a circular wipe. Subclasses react to
 * OnLineStart and OnBeat, supply the Remove coroutine and may name follow-up types through
 * NextMotion. Start fills the stencil ID that CreateMesh and TransitionCircle apply, so it must
 * run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad {
	abstract class Motion : MonoBehaviour {
		protected float _cameraZ;
		protected int _stencilID;

		public bool BackgroundFill { get; set; }

		public Color ForegroundColor {
			get { return Color.black; }
		}

		public Color BackgroundColor {
			get { return BackgroundFill ? new Color(0.5f, 0.5f, 0.5f) : Color.black; }
		}

		public Color EffectColor {
			get { return new Color(0.7f, 0.7f, 0.7f, 0.6f); }
		}

		public virtual void Start() {
			_stencilID = Parameter.StencilID;

			var fov = transform.parent.GetComponent<Camera>().fieldOfView;
			// Needs a Camera on the parent. fov*PI/360 is half the vertical angle in radians; at
			// height/(2·tan) the view spans exactly Screen.height units, e.g. about 935 for 1080
			// at 60°.
			this._cameraZ = Screen.height / Mathf.Tan(fov * Mathf.PI / 360.0f) / 2;
			this.transform.localPosition = new Vector3(0, 0, this._cameraZ);
		}

		public virtual void OnDestroy() {
		}

		public virtual void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas) {
			if (BackgroundFill) AddBackground(BackgroundColor);
		}

		public virtual void OnBeat(BeatInfo beat) {
		}

		public abstract IEnumerator Remove(float duration);

		public virtual Type[] NextMotion() {
			return null;
		}

		protected LyricTextMesh CreateMesh(LyricElement line, SDFFontSubsetAtlas atlas, float relativeScale = 100f, float spread = 0) {
			line.Data.Trim();
			var mesh = LyricTextMesh.Create(line, atlas, relativeScale, LyricTextMeshOrigin.TopLeft, spread);
			mesh.gameObject.layer = gameObject.layer;
			mesh.transform.SetParent(transform, false);
			mesh.Color = ForegroundColor;
			// Each mesh's material gets the motion's stencil ID, the same value the wipe's mask
			// uses.
			mesh.GetComponent<MeshRenderer>().material.SetFloat("_Stencil", _stencilID);


			return mesh;
		}

		protected Shape AddBackground(Color color) {
			var bg = Shape.Create<Shape>(transform, color);
			// Pushed 10 units farther along the camera's view axis so it sits behind text at z 0,
			// and drawn 1.2 times the screen size to overhang the edges.
			bg.transform.localPosition = Vector3.forward * 10;
			bg.DrawRect(Screen.width * 1.2f, Screen.height * 1.2f, 0, true);
			return bg;
		}

		protected LTDescr TransitionCircle(float duration, Vector3 offset, Color maskColor, int stencilComp = (int)CompareFunction.NotEqual) {
			// Existing child meshes switch to a NotEqual stencil test against the ID that the mask
			// below also carries.
			foreach (var renderer in transform.GetComponentsInChildren<MeshRenderer>()) {
				renderer.material.SetFloat("_StencilComp", (int)CompareFunction.NotEqual);
			}

			var line = Shape.Create<Shape>(transform, Color.black);
			var fill = Shape.Create<Shape>(transform, maskColor);
			var mask = Shape.Create<Shape>(transform, Color.white, Shader.Find("Lyric Speaker/Mask"));
			mask.material.SetFloat("_Stencil", _stencilID);
			line.transform.localPosition = mask.transform.localPosition = fill.transform.localPosition = offset;
			// Radius grows from 0 to the longer screen side; the outline stroke thins from 30 to 1
			// while fill and mask share its radius.
			float length = Mathf.Max(Screen.width, Screen.height);

			// The middle key makes the wipe rise steeply early, reaching about a third of the
			// radius after a tenth of the time.
			var curve = new AnimationCurve();
			curve.AddKey(new Keyframe(0f, 0f, 0f, 0f));
			curve.AddKey(new Keyframe(0.1007f, 0.3183f, 2.3255f, 2.3255f));
			curve.AddKey(new Keyframe(1f, 1f, 0f, 0f));

			return LeanTween.value(gameObject, 0f, 1f, duration)
				.setEase(curve)
				.setOnUpdate(value => {
					line.DrawCircle(length * value, Mathf.Lerp(30f, 1f, value));
					fill.DrawCircle(length * value, 1f, true);
					mask.DrawCircle(length * value, 1f, true);
				});
		}


		public static T Create<T>(Transform parent) where T : Motion {
			var go = Shape.Create(parent);
			go.name = typeof(T).ToString();
			return go.AddComponent<T>();
		}

		/// <summary>
		/// Gives null when the type is a component not derived from Motion.
		/// </summary>
		public static Motion Create(Type type, Transform parent) {
			var go = Shape.Create(parent);
			go.name = type.ToString();
			return go.AddComponent(type) as Motion;
		}

		/// <summary>
		/// Also accepts the typographic apostrophe ’; an empty string passes, since All holds on no
		/// characters.
		/// </summary>
		protected static bool IsAlphabet(string text) {
			return text.All(c => SDFFontSubsetAtlas.IsAlphabet(c) || c== '’');
		}

		protected static bool IsKana(string text) {
			return text.All(c => SDFFontSubsetAtlas.IsKana(c));
		}

		protected static bool IsKanji(string text) {
			return text.All(c => SDFFontSubsetAtlas.IsKanji(c));
		}

		/// <summary>
		/// Mixed text counts as Japanese; an empty string does not.
		/// </summary>
		protected static bool IsJapanese(string text) {
			return !IsAlphabet(text);
		}

		/// <summary>
		/// Scale that fits the mesh on screen: 1920x1080 with a 960x270 mesh gives min(2, 4) = 2.
		/// Zero width gives 0 instead of dividing.
		/// </summary>
		protected static float GetAspect(LyricTextMeshElement mesh) {
			if (mesh.VisibleWidth <= 0f) {
				return 0f;
			}
			return Mathf.Min(Graphics.Screen.width / mesh.VisibleWidth, Graphics.Screen.height / mesh.VisibleHeight);
		}

		/// <summary>
		/// Same fit with each axis weighted by its desired share; a zero-sized axis makes the
		/// result 0.
		/// </summary>
		protected static float GetAspect(LyricTextMeshElement mesh, float desiredRate, float desiredHeight) {
			if (mesh.VisibleWidth <= 0f) {
				return 0f;
			}
			var width_size = Motion.GetAspectWidth(mesh) * desiredRate;
			var height_size = Motion.GetAspectHeight(mesh) * desiredHeight;
			return Mathf.Min(width_size, height_size);
		}

		protected static float GetAspectWidth(LyricTextMeshElement mesh) {
			if (mesh.VisibleWidth <= 0f) {
				return 0f;
			}
			return Graphics.Screen.width / mesh.VisibleWidth;
		}

		protected static float GetAspectHeight(LyricTextMeshElement mesh) {
			if (mesh.VisibleHeight <= 0f) {
				return 0f;
			}
			return Graphics.Screen.height / mesh.VisibleHeight;
		}

		protected static void FadeIn(LyricTextMeshElement mesh, float delay, float duration, LeanTweenType easing = LeanTweenType.notUsed) {
			// Alpha drops to 0 at once, before the delay; notUsed stands for Param.EaseBasic.
			mesh.Alpha = 0;
			var obj = LeanTween.value(mesh.gameObject, 0f, 1f, duration)
				.setDelay(delay)
				.setOnUpdate(value => {
					mesh.Alpha = value;
				});
			if (easing == LeanTweenType.notUsed) {
				obj.setEase(Param.EaseBasic);
			} else {
				obj.setEase(easing);
			}
		}

		/// <summary>
		/// Only ever lowers alpha at the chosen level (line, each word or each character), so parts
		/// already more transparent keep theirs. Other element types throw before any tween starts.
		/// </summary>
		protected static void FadeOut(LyricTextMeshElement mesh, float delay, float duration, LeanTweenType easing = LeanTweenType.notUsed, LyricElementType fadeType = LyricElementType.Line) {
			Action<float> action;

			if (fadeType == LyricElementType.Line) {
				action = value => {
					if (mesh.Alpha > value) {
						mesh.Alpha = value;
					}
				};
			} else if (fadeType == LyricElementType.Word) {
				action = value => {
					foreach (var word in mesh) {
						if (word.Alpha > value) {
							word.Alpha = value;
						}
					}
				};
			} else if (fadeType == LyricElementType.Character) {
				action = value => {
					foreach (var word in mesh) {
						foreach (var c in word) {
							if (c.Alpha > value) {
								c.Alpha = value;
							}
						}
					}
				};
			} else {
				throw new Exception("Unsupported type");
			}

			var obj = LeanTween.value(mesh.gameObject, 1f, 0f, duration)
				.setDelay(delay)
				.setOnUpdate(action);
			if (easing == LeanTweenType.notUsed) {
				obj.setEase(Param.EaseBasic);
			} else {
				obj.setEase(easing);
			}
		}

		protected static void FadeOutAll(GameObject go, float delay, float duration, LeanTweenType easing = LeanTweenType.notUsed) {
			foreach (var mesh in go.GetComponentsInChildren<LyricTextMesh>()) {
				Motion.FadeOut(mesh, delay, duration, easing, LyricElementType.Line);
			}
		}

		/// <summary>
		/// Recurses to leaves made entirely of kana, shrinks them and shifts them to stay
		/// horizontally centered at the chosen vertical anchor: scale 0.8 on 100x100 bounds gives
		/// diff (20, 20), and Bottom moves by (10, -20).
		/// </summary>
		protected static void ResizeKana(LyricTextMeshElement mesh, float scale, VerticalAlign vAlign = VerticalAlign.Middle) {
			if (mesh.ChildCount == 0 && IsKana(mesh.Element.Data)) {
				var diff = (Vector2)mesh.MeshBounds.size * (1 - scale);
				mesh.transform.localScale *= scale;
				// The enum's default is treated like Bottom; Middle moves down 70% of the shrink,
				// and any other value only recenters horizontally.
				if (vAlign == VerticalAlign.Bottom || vAlign == default(VerticalAlign)) {
					mesh.transform.Translate(diff.x / 2f, -diff.y, 0);
				} else if (vAlign == VerticalAlign.Middle) {
					mesh.transform.Translate(diff.x / 2f, -diff.y * 0.7f, 0);
				} else {
					mesh.transform.Translate(diff.x / 2f, 0, 0);
				}
			} else {
				foreach (var child in mesh) {
					Motion.ResizeKana(child, scale, vAlign);
				}
			}
		}
	}
}
