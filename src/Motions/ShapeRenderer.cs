/*
 * Renders eight two-dimensional shapes through a private camera into a 1024×1024 render texture,
 * which becomes this object's material texture. Meanwhile the whole object tumbles slowly on
 * Perlin noise. Beat records the beat time, re-tweens every shape and, on the first count of a
 * bar, spins the object. Between beats, Update re-tweens the shapes on some frames, but never
 * within a second of a beat. _shapes and _builers are filled in pairs in Start, so UpdateShapes
 * does nothing before then.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Rendering;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions {
	public class ShapeRenderer : MonoBehaviour {
		public enum ShapePattern {Triangles1, Mix1, Mix2};

		static readonly int ShapeCount = 8;
		/// <summary>
		/// The shape layer sits one above Compositor.MAX_LAYER_ID. The render camera culls every
		/// other layer and clears to white.
		/// </summary>
		static readonly int LAYER_ID = Compositor.MAX_LAYER_ID + 1;

		[SerializeField]
		MeshRenderer _renderer;

		[SerializeField]
		float _lastBeat = 0;

		Camera _camera;
		RenderTexture _renderTexture;
		List<GameObject> _shapes;
		List<ShapeMeshBuilder> _builers;

		void Start () {
			if(_renderer == null) {
				_renderer = GetComponent<MeshRenderer>();
			}

			_renderTexture = new RenderTexture(1024, 1024, 0);
			_renderTexture.antiAliasing = 1;
			_renderTexture.wrapMode = TextureWrapMode.Repeat;

			var camGo = new GameObject ("RenderCamera");
			_camera = camGo.AddComponent<Camera> ();
			camGo.transform.parent = transform;
			_camera.cullingMask = 1 << LAYER_ID;
			_camera.clearFlags = CameraClearFlags.SolidColor;
			_camera.backgroundColor = Color.white;
			_camera.targetTexture = _renderTexture;

			_renderer.material.mainTexture = _renderTexture;

			_shapes = new List<GameObject> ();
			_builers = new List<ShapeMeshBuilder> ();

			for(var i=0; i<ShapeCount; i++) {
				var builder = new ShapeMeshBuilder ();
				_builers.Add (builder);
				_shapes.Add (MakeShapreMesh (builder));
			}
			UpdateShapes ();
			MoveTween ();
		}

		void Update () {
			var d = Time.time * 0.1f;
			var v = new Vector3(
				Mathf.PerlinNoise(0.12f, d) - 0.5f,
				Mathf.PerlinNoise(0.47f, d) - 0.5f, 
				Mathf.PerlinNoise(0.93f, d) - 0.5f
			);
			transform.Rotate (v * 0.3f);

			if(Time.unscaledTime - _lastBeat < 1) {
				// Don't change shapes just after beat
				return;
			}
		
			// Frames divisible by 60 or 43 trigger a faster 0.09 s move, for example frames 43,
			// 60, 86, 120 and 129.
			if(Time.frameCount % 60 == 0 || Time.frameCount % 43 == 0) {
				MoveTween (0.09f);
			}
		}
	
		GameObject MakeShapreMesh(ShapeMeshBuilder shape) {
			var go = new GameObject ("shape");
			go.layer = LAYER_ID;
			var trans = go.transform;
			trans.SetParent (_camera.transform, false);
			trans.localPosition = new Vector3 (0, 0, 100);
			var mat = new Material (Shader.Find ("Lyric Speaker/Blend Invert"));
			var ren = go.AddComponent<MeshRenderer> ();
			ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			ren.receiveShadows = false;
			ren.sharedMaterial = mat;
			ren.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			ren.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			go.AddComponent<MeshFilter>().sharedMesh = shape.Mesh;
			return go;
		}

		public void Beat(BeatInfo beat) {
			_lastBeat = Time.unscaledTime;
			MoveTween ();
			// With four counts per bar, counts 1, 5, 9 and so on give a remainder of 1. These add
			// a random turn of up to ±180 degrees per axis over 0.25 s.
			if(beat.Count % beat.CountsInBar == 1) {
				var rot = transform.localEulerAngles + new Vector3(
					Random.Range(-180f, 180f),
					Random.Range(-180f, 180f),
					Random.Range(-180f, 180f)
				);
				LeanTween.rotateLocal (gameObject, rot, 0.25f).setEase (LeanTweenType.easeInOutCirc);
			}
		}

		public void UpdateShapes() {
			var values = System.Enum.GetValues (typeof(ShapePattern)).Cast<ShapePattern>().ToArray ();
			var ptn = values [(int)(values.Length * Random.value)];
			UpdateShapes (ptn);
		}

		public void UpdateShapes(ShapePattern pattern) {
			if (_builers == null) {
				return;
			}
			foreach(var shape in _builers) {
				if(pattern == ShapePattern.Triangles1) {
					// Repeated arguments weight the draw. This call yields small outlined
					// triangles three times in five and large filled ones twice in five.
					var n = WeightedRandom (0, 0, 0, 1, 1);
					switch (n) {
					case 0:
						DrawTriangle (shape, Random.Range (15f, 20f), false);
						break;
					case 1:
						DrawTriangle (shape, Random.Range (40, 80f), true);
						break;
					}
				}else if(pattern == ShapePattern.Mix1) {
					var n = WeightedRandom (0, 1, 1, 2, 3, 3);
					switch (n) {
					case 0:
						DrawTriangle (shape, Random.Range (20f, 40f), false);
						break;
					case 1:
						DrawTriangle (shape, Random.Range (10f, 20f), true);
						break;
					case 2:
						DrawCircle (shape, Random.Range (20f, 40f), false);
						break;
					case 3:
						DrawCircle (shape, Random.Range (10f, 20f), true);
						break;
					}
				}else if(pattern == ShapePattern.Mix2) {
					var n = WeightedRandom (0, 1, 1, 2, 3, 3);
					switch (n) {
					case 0:
						DrawTriangle (shape, Random.Range (15f, 30f), false);
						break;
					case 1:
						DrawTriangle (shape, Random.Range (40f, 80f), true);
						break;
					case 2:
						DrawCircle (shape, Random.Range (15f, 30f), false);
						break;
					case 3:
						DrawCircle (shape, Random.Range (40f, 80f), true);
						break;
					}
				}
				shape.Update ();
			}
		}

		void DrawTriangle(ShapeMeshBuilder shape, float size, bool filled=true) {
			shape.Filled = filled;
			shape.LineWidth = filled ? 0 : 1.25f;
			// The apex sits 0.866 times size above the centre of a base of width size, giving an
			// equilateral triangle of side size. Size 40 gives an apex at (0, 34.64) and base
			// corners at x ±20.
			var p1 = Vector2.up * 0.866f * size;
			var p2 = Vector2.left * 0.5f * size;
			var p3 = Vector2.right * 0.5f * size;
			shape.Triangle (p1.x, p1.y, p2.x, p2.y, p3.x, p3.y);
		}

		void DrawCircle(ShapeMeshBuilder shape, float size, bool filled=true) {
			shape.Filled = filled;
			shape.LineWidth = filled ? 0 : 1.25f;
			shape.Circle (0, 0, size);
		}

		void MoveTween(float duration=0.18f) {
			foreach(var go in _shapes) {
				var isVertial = Random.value > 0.5f;
				// Each shape slides along one axis only, x within ±70 or y within ±50, staying 100
				// units in front of the render camera.
				var x = isVertial ? Random.Range (-70f, 70f) : 0;
				var y = isVertial ? 0 : Random.Range (-50f, 50f);
				var pos = new Vector3(x, y, 100);
				LeanTween.moveLocal (go, pos, duration).setEase (LeanTweenType.easeOutCirc);
				// The integer Random.Range excludes 3, so the target angle is one of -180, -120,
				// -60, 0, 60 or 120 degrees.
				LeanTween.rotateZ (go, Random.Range (-3, 3) * 60, duration).setEase (LeanTweenType.easeOutCirc);
			}
		}

		void OnDestroy() {
			foreach(var go in _shapes) {
				// Each shape owns its own mesh and material, so both are destroyed here, and the
				// render texture is released afterwards.
				Destroy (go.GetComponent<MeshFilter>().sharedMesh);
				Destroy (go.GetComponent<MeshRenderer> ().sharedMaterial);
			}
			if (_renderTexture != null) {
				_renderTexture.Release ();
				Destroy (_renderTexture);
			}
		}

		static int WeightedRandom(params int[] indexes) {
			return indexes [Random.Range (0, indexes.Length)];
		}
	}	
}
