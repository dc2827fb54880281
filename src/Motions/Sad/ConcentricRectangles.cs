/*
 * Draws three concentric gray squares, the middle one dashed, from a per-square Prop array. It
 * plays an intro that grows and spins them and then fades them. Geometry is redrawn only when
 * needsRedraw is set, but color and rotation are pushed to every child each frame. FractalGrids
 * writes props directly and drives size.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Sad
{
	internal class ConcentricRectangles : Shape
	{
		public List<Shape> shapes;

		public float size = 100;

		public Prop[] props = new Prop[3];
		public struct Prop
		{
			public float scale;
			public float alpha;
			public float lineWidth;
			public float rotation;
			public bool fill;
		}

		// Use this for initialization
		void Awake()
		{
			var s0 = Shape.Create<Shape>(transform, Color.gray);
			
			var s1 = Shape.Create<Shape>(transform, Color.gray);
			s1.builder.LineDash = new[] { 4f,4f };

			var s2 = Shape.Create<Shape>(transform, Color.gray);

			shapes = new System.Collections.Generic.List<Shape>();
			shapes.Add(s0);
			shapes.Add(s1);
			shapes.Add(s2);

			props[0].lineWidth = 1;
			props[1].lineWidth = 1;
			props[2].lineWidth = 1;

			props[0].alpha = 1;
			props[1].alpha = 1;
			props[2].alpha = 1;

			needsRedraw = true;
		}

		void OnDestroy()
		{
			shapes.Clear ();
			shapes = null;
		}

		// Update is called once per frame
		void Update()
		{
			var col = this.color;

			for (int i = 0; i < shapes.Count; i++)
			{
				var shape = shapes [i];
				var prop = props [i];

				if (needsRedraw)
				{
					// The square is drawn at scale × size, so size 100 with scale 0.8 draws at 80.
					shape.DrawSquare(prop.scale * size, prop.lineWidth, prop.fill);
				}

				shape.color = new Color (col.r, col.g, col.b, prop.alpha);
				shape.transform.localEulerAngles = new Vector3 (0, 0, prop.rotation);
			}

			needsRedraw = false;
		}

		public void AnimateIn(float duration)
		{
			// The dashed square starts 30° turned from the other two.
			props [1].rotation += 30;

			LeanTween.value (gameObject, 0, 1, duration).setEase (Param.EaseBasic).setOnUpdate (value =>
			{
				// Mathf.Lerp clamps t, so with value × 1.3 the inner square's line width falls
				// from 0.7 × size to 0 by value ≈ 0.77 and then stays at 0. Rotation steps are
				// added on every tween update, so the total spin depends on the number of frames.
				props[0].lineWidth = Mathf.Lerp (this.size * 0.7f, 0, value * 1.3f);
				props[0].scale = 0.1f + 0.7f * value;
				props[1].scale = 0.3f + 0.7f * value;
				props[2].scale = 0.3f + 0.7f * value;

				props[0].rotation += 0.4f;
				props[1].rotation += 0.51f;
				props[2].rotation -= 0.3f;

				needsRedraw = true;
			});

			LeanTween.value (gameObject, 1, 0, duration * 0.2f).setDelay (duration * 0.8f).setEase (LeanTweenType.easeInCubic).setOnUpdate (value =>
			{
				// Square 0's alpha is twice that of the others, so it only drops to 1 halfway
				// through the fade.
				props[0].alpha = value * 2;
				props[1].alpha = value;
				props[2].alpha = value;

				needsRedraw = true;
			});
		}

		/// <summary>
		/// Rotations are added to the current ones rather than replaced; Random.Range with int
		/// bounds returns an int.
		/// </summary>
		public void SetDefaultProp()
		{
			props[0].fill = false;
			props[0].scale = 0.8f;
			props[0].alpha = 0.1f;

			props[1].scale = 1.0f;
			props[1].rotation += Random.Range(-180, 180);
			props[1].alpha = 1f;

			props[2].scale = 1f;
			props[2].rotation += Random.Range(-1800, 180);
			props[2].alpha = 1f;

			needsRedraw = true;
		}
	}
}
