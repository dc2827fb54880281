/*
 * Draws three concentric rings from a per-ring Prop array: this shape plus two gray children. It
 * plays an intro in which the first ring opens and fades while two dashed rings sweep out as arcs.
 * Tween callbacks only change props and set needsRedraw; Update then redraws every ring once and
 * clears the flag. Index i of shapes matches index i of props, so both must keep three entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Sad
{
	internal class ConcentricCircles : Shape
	{
		public List<Shape> shapes;

		public float size = 100;

		public Prop[] props = new Prop[3];
		/// <summary>
		/// Per-ring state: scale multiplies size to give the radius, and an angle of 360 or more
		/// draws a full circle instead of an arc.
		/// </summary>
		public struct Prop
		{
			public float scale;
			public float alpha;
			public float lineWidth;
			public float angle;
			public bool fill;
		}

		// Use this for initialization
		void Awake()
		{
			shapes = new List<Shape> ();
			shapes.Add (this);
			shapes.Add (Shape.Create<Shape> (transform, Color.gray));
			shapes.Add (Shape.Create<Shape> (transform, Color.gray));

			props [0].alpha = 1;
			props [1].alpha = 1;
			props [2].alpha = 1;

			needsRedraw = true;
		}

		void OnDestroy()
		{
			props = null;
			shapes.Clear ();
			shapes = null;
		}
			
		void Update()
		{
			if (!needsRedraw)
				return;

			// Only RGB comes from this.color; alpha is per ring. Because shapes[0] is this shape,
			// this.color's alpha ends up equal to props[0].alpha.
			var defaultColor = this.color;
			for (int i = 0; i < shapes.Count; i++)
			{
				var shape = shapes [i];
				var prop = props [i];

				if (prop.angle >= 360)
				{
					shape.DrawCircle (prop.scale * size, prop.lineWidth, prop.fill);
				}
				else
				{
					// An arc ignores fill and runs from 0 to angle; the ring's z rotation turns
					// where it begins.
					shape.DrawArc (prop.scale * size, 0, prop.angle, true, prop.lineWidth);
				}

				shape.color = new Color (defaultColor.r, defaultColor.g, defaultColor.b, prop.alpha);
			}

			needsRedraw = false;
		}

		public void AnimateIn(float duration, Color fadeColor)
		{
			var mainDuration = duration;

			{
				// 最初に全体が開く
				props[0].angle = 360;
				// Ring 0 grows from radius 0 to size over the whole duration while its line width
				// falls from 20 to 0, and it fades out over the second half.
				LeanTween.value (gameObject, 0, 1, mainDuration).setEase (Param.EaseBasic).setOnUpdate (value =>
				{
					props[0].scale = value;
					props[0].lineWidth = Mathf.Lerp (20, 0, value);
					needsRedraw = true;
				});

				// そのまま
				LeanTween.value (gameObject, 1, 0, mainDuration * 0.5f).setEase(LeanTweenType.easeInOutCubic).setDelay (duration * 0.5f).setOnUpdate (value =>
				{
					props[0].alpha = value;
					needsRedraw = true;
				});
			}

			{
				// 次に回転

				var area = duration * 0.85f;
				// Ring 1 starts after 0.15 × duration and sweeps to 270° while its scale goes from
				// 0.8 to 0.9. Its fade covers the last 30% of that span, so with duration 2 it
				// starts at 0.3 s and fades from 1.49 s to 2.0 s.
				var delay = duration - area;

				var shape = shapes [1];
				shape.transform.localEulerAngles = new Vector3 (0, 0, 90);
				shape.builder.LineDash = new []{ 4f, 4f };

				LeanTween.value (gameObject, 0, 1, area).setDelay(delay).setOnUpdate (value =>
				{
					props[1].scale = 0.8f + value * 1 * 0.1f;
					props[1].angle = value * 270;
					needsRedraw = true;
				});

				LeanTween.value (gameObject, 1, 0, area * 0.3f).setEase(LeanTweenType.easeInOutCubic).setDelay (delay + area * 0.7f).setOnUpdate (value =>
				{
					props[1].alpha = value;
					needsRedraw = true;
				});

			}

			{
				// 次

				var area = duration * 0.75f;
				// Ring 2 runs for 0.75 × duration after a 0.25 × duration delay, with scale going
				// from 0.7 to 0.8. It is rotated −90° against ring 1's +90°, and its fade also
				// ends exactly at duration.
				var delay = duration - area;

				var shape = shapes [2];
				shape.transform.localEulerAngles = new Vector3 (0, 0, -90);
				shape.builder.LineDash = new []{ 4f, 4f };

				LeanTween.value (gameObject, 0, 1, area).setDelay(duration - area).setOnUpdate (value =>
				{
					props[2].scale = 0.7f + value * 0.1f;
					props[2].angle = value * 270;
					needsRedraw = true;
				});

				LeanTween.value (gameObject, 1, 0, area * 0.3f).setEase(LeanTweenType.easeInOutCubic).setDelay (delay + area * 0.7f).setOnUpdate (value =>
				{
					props[2].alpha = value;
					needsRedraw = true;
				});
			}

			// Runs after the intro for 0.2 × duration. Because value goes from 1 to 0, color moves
			// from fadeColor back to startColor, and Update copies the new RGB into every ring.
			var startColor = color;
			LeanTween.value (gameObject, 1, 0, duration * 0.2f).setDelay (duration).setEase(LeanTweenType.easeInCubic).setOnUpdate (value =>
			{
				var c = Color.Lerp(startColor, fadeColor, value);
				color = c;
				needsRedraw = true;
			});
		}
	}
}
