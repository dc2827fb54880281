/*
 * Draws a diamond outline that grows once and then goes away. Awake creates the mesh and an
 * invert-blend material. Start tweens a value from 0 to 1 over 1.3 seconds and calls Draw on every
 * update. LeanTween removes the object when the tween ends, and OnDestroy then frees the mesh and
 * material that Awake created.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	class Diamond : MonoBehaviour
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
			_material = new Material(Shader.Find("Lyric Speaker/Blend Invert"));
			mr.sharedMaterial = _material;
		}

		void Start()
		{
			LeanTween.value(gameObject, 0f, 1f, 1.3f)
				.setEase(LeanTweenType.easeOutExpo)
				.setOnUpdate(Draw)
				.setDestroyOnComplete(true);
		}

		public void Draw(float t)
		{
			_shape.Clear();
			_shape.Filled = true;

			// The outer diamond's half-diagonal grows with t, from 0 to 500.
			float s = 500f * t;
			_shape.MoveTo(0f, s);
			_shape.LineTo(s, 0f);
			_shape.LineTo(0f, -s);
			_shape.LineTo(-s, 0f);
			_shape.LineTo(0f, s);

			// The inner diamond appears only once t passes 0.15, and it is traced in the opposite
			// direction. Its size rescales the rest of the range to 0..500, so at t = 0.575 it is
			// 250 while the outer is 287.5; at t = 1 both are 500.
			if (t > 0.15f)
			{
				s = 500f * (t - 0.15f) / 0.85f;
				_shape.LineTo(0f, s);
				_shape.LineTo(-s, 0f);
				_shape.LineTo(0f, -s);
				_shape.LineTo(s, 0f);
				_shape.LineTo(0f, s);
			}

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
