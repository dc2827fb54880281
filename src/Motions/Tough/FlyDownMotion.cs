/*
 * Shows each lyric line as a block of words scattered in depth, with every line placed two screen
 * heights below the previous one so the camera glides down to it. Init builds the camera with a
 * wobble, a stencil mask the size of the viewport, a black frame, a white backdrop and particles.
 * The particles, backdrop, frame and text are all stencil-tested against value 1. OnLineStart lays
 * out each line and tweens _currentY to the line's slot, and Update eases the wobble offset toward
 * _currentY. Open grows the mask the first time, and Cleanup shrinks it before destroying the
 * motion.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	internal class FlyDownMotion : BaseMotion
	{
		Camera _camera;
		WobbleCam _wobble;

		float _viewportWidth;
		float _viewportHeight;

		float _nextY;
		float _currentY;

		GameObject _particle;
		Material _particleMaterial;

		List<LyricTextMesh> _lines;

		GameObject _mask;
		Material _maskMaterial;

		Material _bgMaterial;

		MaskFrame _frame;

		public override void Init()
		{
			_lines = new List<LyricTextMesh>();

			_camera = NewCamera(10f, 10000f);

			// Distance at which a 1080-unit-tall area exactly fills the vertical field of view:
			// for a 60° FOV, 540 / tan 30° ≈ 935.3.
			float z = 540f / Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad * 0.5f);

			_wobble = _camera.gameObject.AddComponent<WobbleCam>();
			_wobble.PositionOffset = new Vector3(0f, 0f, -z);
			_wobble.Update();

			// Because of how z is derived, the height comes back as 1080. The width follows the
			// aspect, so 16:9 gives 1920.
			_viewportHeight = z * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 2f;
			_viewportWidth = _viewportHeight * _camera.aspect;

			// The first line sits two viewport heights below the origin, and each later line goes
			// a further two heights down, so lines never share the screen.
			_nextY = -_viewportHeight * 2f;

			var particlePrefab = Resources.Load<GameObject>("Motions/Particles/Floating Dots");
			_particle = Object.Instantiate(particlePrefab);
			_particle.layer = Layer;
			_particle.transform.SetParent(_camera.transform, false);
			// The particles are parented to the camera, so they follow it down instead of staying
			// behind.
			_particle.transform.localPosition = new Vector3(0f, -600f, 3500f);
			var renderer = _particle.GetComponent<ParticleSystemRenderer>();
			_particleMaterial = new Material(renderer.sharedMaterial);
			_particleMaterial.SetFloat("_Stencil", 1f);
			// Particles draw only where the stencil equals 1, the value given to the mask
			// material.
			_particleMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			renderer.sharedMaterial = _particleMaterial;

			var mb = new ShapeMeshBuilder();
			mb.Filled = true;
			mb.Rectangle(-_viewportWidth * 0.5f, -_viewportHeight * 0.5f, _viewportWidth, _viewportHeight);
			mb.Update();

			_mask = NewGameObject("Mask");
			_mask.AddComponent<MeshFilter>().sharedMesh = mb.Mesh;
			var mr = _mask.AddComponent<MeshRenderer>();
			_maskMaterial = new Material(Shader.Find("Lyric Speaker/Mask"));
			_maskMaterial.SetFloat("_Stencil", 1f);
			mr.sharedMaterial = _maskMaterial;

			_mask.transform.SetParent(_camera.transform, false);
			_mask.transform.localPosition = new Vector3(0f, 0f, z);
			// The mask starts at zero scale, so everything stencil-tested stays hidden until Open
			// grows it. OnLineStart checks this scale to decide when to call Open.
			_mask.transform.localScale = Vector3.zero;

			var maskFrame = NewGameObject("MaskFrame");
			_frame = maskFrame.AddComponent<MaskFrame>();
			maskFrame.transform.SetParent(_camera.transform, false);
			// The frame sits one unit in front of the mask plane.
			maskFrame.transform.localPosition = new Vector3(0f, 0f, z - 1f);

			var mb2 = new ShapeMeshBuilder();
			mb2.Filled = true;
			mb2.Rectangle(-1000f, -1000f, 2000f, 2000f);
			mb2.Update();

			var bg = NewGameObject("White");
			bg.AddComponent<MeshFilter>().sharedMesh = mb2.Mesh;
			var bgMr = bg.AddComponent<MeshRenderer>();
			_bgMaterial = new Material(Shader.Find("Lyric Speaker/Color"));
			_bgMaterial.SetColor("_Color", Color.white);
			_bgMaterial.SetFloat("_Stencil", 1f);
			_bgMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			// Depth writes are off, so this backdrop does not depth-reject text that lies behind
			// it.
			_bgMaterial.SetInt("_ZWrite", 0);
			bgMr.sharedMaterial = _bgMaterial;

			bg.transform.SetParent(_camera.transform, false);
			bg.transform.localPosition = new Vector3(0f, 0f, z);
		}

		public override void OnLineStart(LyricElement el)
		{
			var mesh = LyricTextMesh.Create(el, Font, 100f, LyricTextMeshOrigin.Center);
			mesh.gameObject.layer = Layer;
			mesh.transform.SetParent(transform, false);
			mesh.SharedMaterial.SetFloat("_Stencil", 1f);
			mesh.SharedMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);

			// Each inner array holds the word indices of one row. If packing fails, every word
			// falls into a single row.
			int[][] lines = Layout.PackIntoRect(mesh, 3f, HorizontalAlign.Center, 130f);
			if (lines == null)
			{
				lines = new[] { mesh.Select((w, n) => n).ToArray() };
			}

			foreach (var line in lines)
			{
				// dx carries the horizontal shift that RandomScale builds up within one row, and
				// it resets for each row.
				float dx = 0f;
				for (int i = 0; i < line.Length; i++)
				{
					var word = mesh[line[i]];

					if (LyricData.Language == "ja")
					{
						foreach (var ch in word)
						{
							RandomScale(ch, ref dx);
						}
					}
					else
					{
						RandomScale(word, ref dx);
					}
				}
			}

			// Bounds must be refreshed after the random scaling, so that centring uses the scaled
			// glyphs.
			mesh.UpdateBounds();

			float cameraZ = _camera.transform.position.z;

			foreach (var word in mesh)
			{
				word.transform.localPosition = word.transform.localPosition - mesh.VisibleGlyphBounds.center;

				if (LyricData.Language == "ja")
				{
					foreach (var ch in word)
					{
						RandomZMove(ch, cameraZ);
						RotZNoise.Setup(ch.gameObject, 30f, 0.1f, 0f);
					}
				}
				else
				{
					RandomZMove(word, cameraZ);

					int lineIndex = 0;
					// Finds the row that holds this word. First throws when there is no match,
					// which is swallowed here; the last matching row wins, and the default is row
					// 0. Even rows get +7 and odd rows get -7.
					for (int i = 0; i < lines.Length; i++)
					{
						try
						{
							lines[i].First(n => word.Element.Index == n);
							lineIndex = i;
						}
						catch (System.InvalidOperationException)
						{
						}
					}

					RotZNoise.Setup(word.gameObject, 7f, 0.1f, (lineIndex % 2 == 0) ? 7f : -7f);
				}
			}

			mesh.transform.position = new Vector3(0f, _nextY, 0f);
			RotZNoise.Setup(mesh.gameObject, 30f, 0.03f, 0f);

			// Fits the line into 75–90% of the viewport on its tighter axis. For example, with a
			// 1920×1080 viewport, 3000×800 text and a factor of 0.8, the scale is min(0.512, 1.08)
			// = 0.512.
			float sc = Random.Range(0.75f, 0.9f);
			sc = Mathf.Min(_viewportWidth * sc / mesh.VisibleWidth, _viewportHeight * sc / mesh.VisibleHeight);
			mesh.transform.localScale = new Vector3(sc, sc, 1f);
			_lines.Add(mesh);

			// The glide lasts until the next line starts, capped at 1 second; the last line also
			// takes 1 second.
			float t = el.Next != null ? Mathf.Min(1f, el.Next.Start - el.Start) : 1f;
			LeanTween.value(_camera.gameObject, _currentY, _nextY, t)
				.setEase(LeanTweenType.easeInOutExpo)
				.setOnUpdate((float y) => { _currentY = y; })
				.setOnComplete(() =>
				{
					// Once the move finishes, at most two line meshes are kept: the oldest is
					// removed from the list and destroyed.
					if (_lines.Count > 2)
					{
						var m = _lines[0];
						_lines.RemoveAt(0);
						Object.Destroy(m);
					}
				});

			_nextY -= _viewportHeight * 2f;

			// The mask is still collapsed only before the first Open, so this opens it once.
			if (_mask.transform.localScale.x < 0.5f)
			{
				Open();
			}
		}

		/// <summary>
		/// Kanji are scaled 1–1.5× and other glyphs 0.5–1×. Each element moves left by half of its
		/// own shrink plus the full shrink of the earlier elements in its row. For example, width
		/// 100 at 0.6 gives d = 40: this element shifts 20, and the later ones shift a further 40.
		/// Enlarged glyphs give a negative d and push the others right.
		/// </summary>
		void RandomScale(LyricTextMeshElement el, ref float dx)
		{
			float sc = SDFFontSubsetAtlas.IsKanji(el.Element.Data[0]) ? Random.Range(1f, 1.5f) : Random.Range(0.5f, 1f);
			float d = el.Width - el.Width * sc;
			dx += d * 0.5f;
			var p = el.transform.position;
			p.x -= dx;
			dx += d * 0.5f;

			el.transform.position = p;
			el.transform.localScale = Vector3.one * sc;
		}

		/// <summary>
		/// Picks a random depth and scales x, y and size by the ratio of the new camera distance to
		/// the original one, (p.z − cz) / −cz. With cz = −935 and p.z = 935, the factor s is 2.
		/// </summary>
		void RandomZMove(LyricTextMeshElement el, float cz)
		{
			var p = el.transform.position;
			p.z = Random.Range(-200f, 2000f);

			float s = (-cz + p.z) / (-cz);
			p.x *= s;
			p.y *= s;
			el.transform.position = p;
			el.transform.localScale *= s;
		}

		/// <summary>
		/// After a 0.5 s delay, the mask grows over 0.3 s. The frame's inner hole stays shut until
		/// halfway, then opens to full: at t = 0.75 it is 0.5.
		/// </summary>
		void Open()
		{
			LeanTween.value(gameObject, 0f, 1f, 0.3f)
				.setDelay(0.5f)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnUpdate((float t) =>
				{
					_mask.transform.localScale = Vector3.one * t;
					_frame.Draw(_viewportWidth, _viewportHeight, Mathf.Max(0f, (t - 0.5f) / 0.5f));
				});
		}

		/// <summary>
		/// Reverses Open, shrinking over 0.2 s, and destroys the motion when the tween completes.
		/// </summary>
		public override void Cleanup()
		{
			LeanTween.value(gameObject, 1f, 0f, 0.2f)
				.setDelay(0.5f)
				.setEase(LeanTweenType.easeOutCubic)
				.setOnUpdate((float t) =>
				{
					_mask.transform.localScale = Vector3.one * t;
					_frame.Draw(_viewportWidth, _viewportHeight, Mathf.Max(0f, (t - 0.5f) / 0.5f));
				})
				.setOnComplete(() => { Destroy(gameObject); });
		}

		void Update()
		{
			var p = _wobble.PositionOffset;
			// Each frame closes 8% of the remaining gap, so the easing speed depends on the frame
			// rate.
			p.y += (_currentY - p.y) * 0.08f;
			_wobble.PositionOffset = p;
		}

		void OnDestroy()
		{
			Object.Destroy(_particleMaterial);
			_particleMaterial = null;
			Object.Destroy(_maskMaterial);
			_maskMaterial = null;
			Object.Destroy(_bgMaterial);
			_bgMaterial = null;
		}
	}

	/// <summary>
	/// Black rectangle frame whose hole opens with t. It has ZTest Always, so it draws regardless
	/// of depth, and it is stencil-tested against 1 unless StencilID changes that value.
	/// </summary>
	internal class MaskFrame : MonoBehaviour
	{
		Mesh _mesh;
		ShapeMeshBuilder _shape;
		Material _material;

		public int StencilID
		{
			get { return (int)_material.GetFloat("_Stencil"); }
			set { _material.SetFloat("_Stencil", value); }
		}

		void Awake()
		{
			_mesh = new Mesh();
			_shape = new ShapeMeshBuilder(_mesh);

			gameObject.AddComponent<MeshFilter>().sharedMesh = _mesh;
			var mr = gameObject.AddComponent<MeshRenderer>();
			_material = new Material(Shader.Find("Lyric Speaker/Color"));
			_material.SetColor("_Color", Color.black);
			_material.SetFloat("_Stencil", 1f);
			_material.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			_material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
			mr.sharedMaterial = _material;
		}

		/// <summary>
		/// Traces the outer rectangle, then an inner one scaled by t in the opposite direction. At
		/// t = 0 the inner shape collapses to the centre; at t = 1 it matches the outer edge.
		/// </summary>
		public void Draw(float w, float h, float t)
		{
			_shape.Clear();
			_shape.Filled = true;

			w *= 0.5f;
			h *= 0.5f;
			_shape.MoveTo(w, h);
			_shape.LineTo(w, -h);
			_shape.LineTo(-w, -h);
			_shape.LineTo(-w, h);
			_shape.LineTo(w, h);

			w *= t;
			h *= t;
			_shape.LineTo(w, h);
			_shape.LineTo(-w, h);
			_shape.LineTo(-w, -h);
			_shape.LineTo(w, -h);
			_shape.LineTo(w, h);
			_shape.Close();
			_shape.Update();
		}

		void OnDestroy()
		{
			Object.Destroy(_mesh);
			_mesh = null;
			Object.Destroy(_material);
			_material = null;
		}
	}
}
