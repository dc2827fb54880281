/*
 * Covers the screen with three stacked rectangles, each 1.2 times the screen size, and animates
 * them vertically. One is in this shape's color and two are in that color at one-third alpha.
 * AnimateIn unfolds them from zero height in a staggered order, and AnimateOut collapses them
 * while sliding them upward, staggered the other way.
 */
using UnityEngine;
using LyricSpeaker.Graphics;
using System.Collections;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Sad
{
	internal class BackgroundRect3 : Shape
	{
		public Shape[] shapes;

		private bool animateIn;

		// Use this for initialization
		void Start()
		{
			shapes = new Shape[]
			{
				Shape.Create<Shape> (transform, color),
				Shape.Create<Shape> (transform, Color.gray),
				Shape.Create<Shape> (transform, Color.gray)
			};

			var c = color;
			c.a = .33333334f;
			shapes[1].color = shapes[2].color = c;

			foreach (var shape in shapes)
			{
				shape.DrawRect(Screen.width * 1.2f, Screen.height * 1.2f, 0, true);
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
			// The parent keeps zero height until the frame ends, so the children stay hidden until
			// each one has been flattened below.
			transform.localScale = new Vector3 (1, 0, 1);

			yield return new WaitForEndOfFrame ();

			transform.localScale = new Vector3 (1, 1, 1);

			for (int i = 0; i < shapes.Length; i++) {
				var shape = shapes[i];
				shape.transform.localScale = new Vector3(1, 0, 1);
				// The delay is delay × (2 − i): with 0.1, shape 2 starts at once, shape 1 at 0.1 s
				// and shape 0 at 0.2 s.
				LeanTween.scaleY (shape.gameObject, 1, duration).setEase (Param.EaseBasic).setDelay(delay * (2 - i));
			}
		}

		public void AnimateOut(float duration, float delay = 0.1f)
		{
			// This is half the rectangle's height, so each shape shrinks toward the top edge of
			// where it was drawn; shape i starts after delay × i.
			var height = Screen.height / 2 * 1.2f;
			for (int i = 0; i < shapes.Length; i++) {
				var shape = shapes[i];
				LeanTween.scaleY (shape.gameObject, 0, duration).setEase (Param.EaseBasic).setDelay(delay * i);
				LeanTween.moveLocalY (shape.gameObject, height, duration).setEase (Param.EaseBasic).setDelay(delay * i);
			}
		}
	}
}
