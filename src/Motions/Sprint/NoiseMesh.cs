/*
 * Builds a jittered, flat-colored triangle sheet over the Sprint world bounds and reshapes it
 * every frame. Start creates the mesh, its reflection material and the fade-in tweens, and keeps a
 * rest copy of every vertex. Each Update rebuilds every vertex from that copy: it flattens
 * vertices near the Modifier collider, scales depth by the fade-in and adds a sweeping wave, then
 * uploads positions and colors. LateUpdate passes the mirror camera's visible rectangle to the
 * material. Modifier and MirrorCamera must be assigned before the first frame, and Inverted before
 * Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Sprint
{
	internal class NoiseMesh : MonoBehaviour
	{
		public Collider Modifier { get; set; }
		private readonly float _falloff = 3.0f;

		public Camera MirrorCamera { get; set; }
		public Texture MirrorTexture { get; set; }
		public bool Inverted { get; set; }

		private Mesh _mesh;
		private List<Vector3> _vertices;
		private List<Vector3> _originalVertices;
		// G = used in wave
		private List<Color> _colors;
		private Material _material;

		public Bounds Bounds { get { return this._mesh.bounds; } }

		private float _modifierStrength; // 0 ~ 1 外部エフェクト
		private float _noiseStrength; // 0 ~ 1 フェードイン

		private float _waveRotation;
		private float _waveWidth = 5f;
		public float _waveIntervalSecs = 2.0f;
		private float _waveMoningRange = 20f;
		private float _waveStrength = 1f; // 0 ~ 1
		private float _waveAmplifer = 1f;
		private AnimationCurve _waveCurve;

		/// <summary>
		/// Starts at the lowest float so the first Update never counts as a wrap and keeps the wave
		/// parameters chosen in Start.
		/// </summary>
		private float prevT = float.MinValue;

		private void Start()
		{
			this._waveRotation = Random.value * Mathf.PI;

			this._vertices = new List<Vector3>();
			this._colors = new List<Color>();
			// Columns are 1.2 apart and rows 2·offset apart, with offset = 0.6·tan 30° ≈ 0.346.
			// The grid covers the world size plus 6 units and is centred on the origin.
			float offset = 0.6f * Mathf.Tan(30f * Mathf.Deg2Rad);
			float ySize = offset * 2f;
			int xCount = Mathf.CeilToInt((Sprint.WORLD_BOUNDS.size.x + 6f) / 1.2f);
			int yCount = Mathf.CeilToInt((Sprint.WORLD_BOUNDS.size.y + 6f) / ySize);
			float xOffset = -(xCount - 1) * 1.2f * 0.5f;
			float yOffset = -(yCount - 1) * ySize * 0.5f;
			int lastColumnEndIndexDiff = yCount * 4 * 3;

			for (int x = 0; x < xCount; x++)
			{
				for (int y = 0; y < yCount; y++)
				{
					// Each cell appends twelve unindexed vertices, four triangles fanned around
					// the point at (x·1.2, y·ySize). Corners shared with the cell below (index -
					// 12) or the previous column (index - yCount·12) are copied, not made anew, so
					// NewVertex's random jitter matches on both sides and no cracks open.
					var index = this._vertices.Count;

					// 前三角形

					if (x == 0)
					{
						this._vertices.Add(this.NewVertex(xOffset + x * 1.2f - 0.6f, yOffset + y * ySize + offset));
					}
					else { this._vertices.Add(this._vertices[index - lastColumnEndIndexDiff + 11]); }

					this._vertices.Add(this.NewVertex(xOffset + x * 1.2f, yOffset + y * ySize));
					if (y == 0)
					{
						if (x == 0)
						{
							this._vertices.Add(this.NewVertex(xOffset + x * 1.2f - 0.6f, yOffset + y * ySize - offset));
						}
						else
						{
							this._vertices.Add(this._vertices[index - lastColumnEndIndexDiff + 9]);
						}
					}
					else
					{
						this._vertices.Add(this._vertices[index - 12]);
					}
					this._vertices.Add(this._vertices[index + 2]);
					this._vertices.Add(this._vertices[index + 1]);

					// 後三角形
					if (y == 0)
					{
						this._vertices.Add(this.NewVertex(xOffset + x * 1.2f, yOffset + y * ySize - ySize));
					}
					else
					{
						this._vertices.Add(this._vertices[index - 2]);
					}
					this._vertices.Add(this._vertices[index + 5]);
					this._vertices.Add(this._vertices[index + 4]);
					if (y == 0)
					{
						this._vertices.Add(this.NewVertex(xOffset + x * 1.2f + 0.6f, yOffset + y * ySize - offset));
					}
					else
					{
						this._vertices.Add(this._vertices[index - 1]);
					}
					this._vertices.Add(this._vertices[index + 8]);
					this._vertices.Add(this._vertices[index + 7]);
					this._vertices.Add(this.NewVertex(xOffset + x * 1.2f + 0.6f, yOffset + y * ySize + offset));

					// One random color per triangle, repeated on its three vertices, gives flat
					// faces; green is overwritten every Update.
					for (int i = 0; i < 4; i++)
					{
						Color c = new Color(Random.value, Random.value, Random.value, 1f);

						this._colors.Add(c);
						this._colors.Add(c);
						this._colors.Add(c);
					}
				}
			}

			var indices = new int[this._vertices.Count];

			for (int i = 0; i < this._vertices.Count; i++)
			{
				indices[i] = i;
			}

			this._mesh = new Mesh();
			this._mesh.SetVertices(this._vertices);
			this._mesh.SetIndices(indices, MeshTopology.Triangles, 0);
			this._mesh.SetColors(_colors);
			this._mesh.MarkDynamic();
			// Optimize may reorder vertex data, so vertices and colors are read back to keep the
			// lists in the mesh's order before the rest copy is taken.
			this._mesh.Optimize();
			this._mesh.GetVertices(this._vertices);
			this._mesh.GetColors(this._colors);
			this._originalVertices = new List<Vector3>(this._vertices);
			this._mesh.RecalculateBounds();
			this._mesh.RecalculateNormals();

			var filter = this.gameObject.AddComponent<MeshFilter>();
			filter.sharedMesh = this._mesh;

			this._material = new Material(Shader.Find("Lyric Speaker/Motions/Sprint/Reflection"));
			this._material.SetFloat("_Inverted", Convert.ToSingle(this.Inverted));

			LeanTween.value(this.gameObject, 0.0f, 1.0f, 1f).
				setEase(LeanTweenType.easeInOutSine).
				setOnUpdate((float v) =>
				{
					this._material.SetFloat("_Alpha", v);
				});

			var renderer = this.gameObject.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = this._material;

			// Wave profile over 0..1: it rises to about 1 at 0.2088, falls to 0.071 by 0.4406 and
			// reaches 0 at 1.
			var abSelT = 0.2088f;
			var bcSelT = 0.4406f;

			this._waveCurve = new AnimationCurve();
			this._waveCurve.AddKey(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f));
			this._waveCurve.AddKey(new Keyframe(abSelT, 0.9981f, 0f, 0f));
			this._waveCurve.AddKey(new Keyframe(bcSelT, 0.071f, -2.5336f, -2.5336f));
			this._waveCurve.AddKey(new Keyframe(1.0f, 0.0f, -0.0239f, -0.0239f));

			LeanTween.value(this.gameObject, 0.0f, 1.0f, 2f).
				setDelay(1.0f).
				setEase(LeanTweenType.easeInOutSine).
				setOnUpdate((float v) =>
				{
					this._noiseStrength = v;
				});
		}

		private Vector3 NewVertex(float x, float y)
		{
			return new Vector3(x + Random.Range(-0.2f, 0.2f), y + Random.Range(-0.2f, 0.2f), -0.5f - Random.value);
		}

		/// <summary>
		/// Ramps the modifier to full over 1 s from its current strength while the wave fades out
		/// in step, so repeated calls do not jump; DisableModifier runs the same ramp toward 0.
		/// </summary>
		public void EnableModifier()
		{
			LeanTween.value(this.gameObject, this._modifierStrength, 1f, 1f).
				setEase(LeanTweenType.easeInOutSine).
				setOnUpdate((float v) =>
				{
					this._modifierStrength = v;
					this._waveStrength = 1f - v;
				});
		}

		public void DisableModifier()
		{
			LeanTween.value(this.gameObject, this._modifierStrength, 0f, 1f).
				setEase(LeanTweenType.easeInOutSine).
				setOnUpdate((float v) =>
				{
					this._modifierStrength = v;
					this._waveStrength = 1f - v;
				});
		}

		private void Update()
		{
			var bounds = this.Modifier.bounds;
			var sqrmagFalloff = this._falloff * this._falloff;

			// t runs from -0.5 to just below 0.5 once per interval. A drop below the previous
			// value starts a new sweep with a fresh amplitude (0.5–1.5), a direction nudged by up
			// to ±0.5 rad and a width of 5–10.
			var t = (Time.time % this._waveIntervalSecs / this._waveIntervalSecs) - 0.5f;

			if (t < this.prevT)
			{
				this._waveAmplifer = Random.Range(0.5f, 1.5f);
				this._waveRotation += Random.Range(-0.5f, 0.5f);
				this._waveWidth = Random.Range(5f, 10f);
			}

			this.prevT = t;
			var xWave = t * this._waveMoningRange;

			var sin = Mathf.Sin(this._waveRotation);
			var cos = Mathf.Cos(this._waveRotation);

			// The envelope clamp01((1 - |t|/0.5)·2) is 1 for |t| ≤ 0.25 and falls to 0 at the
			// ends; for example, |t| = 0.4 gives 0.4, so each sweep starts and ends flat.
			var coseff = this._waveStrength * this._waveAmplifer * Mathf.Clamp01((1 - Mathf.Abs(t) / 0.5f) * 2f);

			for (int i = 0; i < this._originalVertices.Count; i++)
			{
				var v = this._originalVertices[i];

				if (this._modifierStrength > 0f)
				{
					float sqrmag = bounds.SqrDistance(v);

					if (sqrmag <= sqrmagFalloff)
					{
						// Depth is scaled by 1 - (1 - d/3)·strength. At full strength a vertex on
						// the bounds goes flat, one at d = 1.5 keeps half its depth, and one at d
						// = 3 is unchanged.
						v.z *= 1f - (1f - (Mathf.Sqrt(sqrmag) / this._falloff)) * this._modifierStrength;
					}
				}

				v.z *= _noiseStrength;

				var col = this._colors[i];
				col.g = 0;

				if (this._waveStrength > 0f)
				{
					// Apply Wave

					var x = v.x - bounds.center.x;
					var y = v.y - bounds.center.y;
					var rx = x * cos - y * sin - xWave;

					if (-this._waveWidth < rx && rx < this._waveWidth)
					{
						col.g = 1f - Mathf.Abs(rx) / this._waveWidth;
						// rx = width maps to curve time 0 and rx = -width to 1; green falls
						// linearly from 1 at the wave centre to 0 at its edges.
						var wave = this._waveCurve.Evaluate(-rx / this._waveWidth * 0.5f + 0.5f);
						wave *= coseff;
						v.z = (v.z * (1f - wave * 0.2f)) + (wave * 0.3f);
					}
				}
				this._vertices[i] = v;
				this._colors[i] = col;
			}

			this._mesh.SetVertices(this._vertices);
			this._mesh.SetColors(_colors);
			this._mesh.RecalculateNormals();
		}

		private void LateUpdate()
		{
			var updated = this.MirrorCamera.transform.hasChanged;
			if (updated)
			{
				var pos = this.MirrorCamera.transform.position;

				// Half height and half width of the view at z = 0, |z| away; a 60° field of view
				// at z = -10 gives a half height of about 5.77.
				var cameraHeight = Mathf.Tan(Mathf.Deg2Rad * this.MirrorCamera.fieldOfView / 2.0f) * Mathf.Abs(pos.z);
				var cameraWidth = cameraHeight * this.MirrorCamera.aspect;

				this._material.SetVector("_TexRange", new Vector4(pos.x - cameraWidth, pos.y - cameraHeight, pos.x + cameraWidth, pos.y + cameraHeight));
				this._material.SetTexture("_MirrorTex", this.MirrorTexture);
				this.MirrorCamera.transform.hasChanged = false;
			}
		}

		private void OnDestroy()
		{
			LeanTween.cancel(this.gameObject);
			UnityEngine.Object.Destroy(this._material);
			this._material = null;
			UnityEngine.Object.Destroy(_mesh);
			this._mesh = null;
		}
	}
}
