/*
 * Draws two screen-covering circles as children, one in this shape's color and one in that color
 * at half alpha, then grows them from zero with a staggered LeanTween scale. The gray passed to
 * Create is overwritten by the half-alpha color.
 */
using UnityEngine;
using LyricSpeaker.Graphics;
using System.Collections;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
	internal class BackgroundCircle2 : Shape
	{
		public Shape[] shapes;

		private bool animateIn;

		// Use this for initialization
		void Start()
		{
			shapes = new Shape[]
			{
				Shape.Create<Shape>(transform, color),
				Shape.Create<Shape>(transform, Color.gray)
			};

			var c = color;
			c.a = .5f;
			shapes[1].color = c;

			// The radius is 1.2 times half the screen diagonal, so a centered circle covers every
			// corner; at 1920×1080 that is about 1101 × 1.2 ≈ 1321.
			var r = new Vector2(Screen.width / 2, Screen.height / 2).magnitude * 1.2f;
			foreach (var shape in shapes)
			{
				shape.DrawCircle(r, 0, true);
			}
		}

		void OnDestroy()
		{
			shapes = null;
		}

		public void AnimateIn(float duration, float delay = 0.1f)
		{
			StartCoroutine(_AnimateIn(duration, delay));
		}

		IEnumerator _AnimateIn (float duration, float delay)
		{
			transform.localScale = Vector3.zero;

			// The children are only read after this wait, so Start must have filled shapes by
			// then.
			yield return new WaitForEndOfFrame();

			transform.localScale = Vector3.one;

			for (int i = 0; i < shapes.Length; i++)
			{
				var shape = shapes[i];
				shape.transform.localScale = Vector3.zero;
				// The delay is delay × (1 − i): with 0.1, the half-alpha circle starts at once and
				// the opaque one starts 0.1 s later.
				LeanTween.scale(shape.gameObject, Vector3.one, duration).setEase(Param.EaseBasic).setDelay(delay * (1 - i));
			}
		}
	}
}
