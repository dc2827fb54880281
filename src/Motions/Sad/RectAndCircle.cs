/*
 * Draws a filled square and a filled circle on either side of this shape's origin, joins them with
 * a dashed line on this shape's own mesh, and hangs three randomly placed outline children under
 * each. The property setters only raise needsRedraw, and Update rebuilds the geometry once per
 * flagged frame and copies this shape's color to every child. AnimateInOut pushes Distance
 * outward, then AnimateOut collapses it, fades the alpha and scatters the children.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Sad
{
	class RectAndCircle : Shape
	{
		public float Distance { get => _distance; set { _distance = value; needsRedraw = true; } }
		public float Rotation { get => _rotation; set { _rotation = value; needsRedraw = true; } }
		public float RectRaduis { get => _rectRaduis; set { _rectRaduis = value; needsRedraw = true; } }
		public float CircleRadius { get => _circleRadius; set { _circleRadius = value; needsRedraw = true; } }

		private float _distance = 800;
		private float _rotation = 0;
		private float _rectRaduis = 40;
		private float _circleRadius = 60;

		public Shape rect;
		public Shape circle;

		public List<Shape> rects;
		public List<Shape> circles;

		private void Awake()
		{
			var color = new Color(0f, 0f, 0f, 0.5f);

			// rect and circle become parents, so the children made below move with them when
			// Update repositions them.
			rect = Shape.Create<Shape>(transform, color);
			circle = Shape.Create<Shape>(transform, color);

			rects = new List<Shape>();
			circles = new List<Shape>();
			for (var i = 0; i < 3; i++)
			{
				var rect = Shape.Create<Shape>(this.rect.transform, color).DrawSquare(100, 1);
				// Both arguments are ints, so Unity's integer overload picks whole degrees from
				// -90 to 89.
				rect.transform.Rotate(0, 0, Random.Range(-90, 90));
				// Random.insideUnitCircle scaled by 80 keeps each child within 80 units of its
				// parent's centre.
				rect.transform.localPosition = Random.insideUnitCircle * 80;
				this.rects.Add(rect);

				var circle = Shape.Create<Shape>(this.circle.transform, color).DrawCircle(100, 1);
				circle.transform.localPosition = Random.insideUnitCircle * 80;
				this.circles.Add(circle);
			}
		}

		private void Start()
		{
			// The dash pattern applies to the connecting line that Update draws on this shape's
			// builder.
			builder.LineDash = new float[] { 4, 4 };

			UpdateColor();
			// This forces the first Update to draw even though no setter has run yet.
			needsRedraw = true;
		}

		private Color _lastColor;
		private void UpdateColor()
		{
			var color = this.color;

			rect.color = color;
			circle.color = color;
			foreach(var v in rects)
			{
				v.color = color;
			}
			foreach (var v in circles)
			{
				v.color = color;
			}

			_lastColor = color;
		}

		private void OnDestroy()
		{
			this.rect = null;
			this.circle = null;
		}

		void Update()
		{
			if (!needsRedraw) return;

			// With Distance 800 the square sits at x = 400 and the circle at x = -400, so they are
			// exactly Distance apart.
			rect.transform.localPosition = new Vector3(Distance * 0.5f, 0, 0);
			circle.transform.localPosition = new Vector3(Distance * -0.5f, 0, 0);

			rect.DrawSquare(RectRaduis, filled: true);
			this.circle.DrawCircle(CircleRadius, filled: true);

			DrawLine(rect.transform.localPosition, circle.transform.localPosition);

			// Rotate is relative, so each redraw adds Rotation degrees to the current angle
			// instead of setting it.
			transform.Rotate(0, 0, Rotation);

			// The color check runs only on redraw frames, so a color change alone shows on the
			// children after the next setter call.
			if (this.color != _lastColor)
			{
				UpdateColor();
			}

			needsRedraw = false;
		}

		public void AnimateInOut(float duration)
		{
			// The timeline is 80% of duration moving outward, then 10% collapsing and 10% fading.
			LeanTween.value(gameObject, 0, 1, duration * 0.8f)
				.setEase(Param.EaseBasic)
				.setOnUpdate((value) =>
				{
					Distance = value * 800;
				})
				.setOnComplete(() =>
				{
					AnimateOut(duration * 0.1f, duration * 0.1f);
				});
		}

		public void AnimateOut(float duration1, float duration2)
		{
			LeanTween.value(gameObject, 1, 0, duration1)
				.setEase(LeanTweenType.easeInExpo)
				.setOnUpdate((value) =>
				{
					Distance = value * 800;
				});

			const float chiledSpeed = 10;
			LeanTween.value(gameObject, 1, 0, duration2)
				.setDelay(duration1)
				.setEase(Param.EaseBasic)
				.setOnUpdate((value) =>
				{
					// These setters raise needsRedraw on every tick, and that makes Update notice
					// the alpha change and pass it to the children. RectRaduis shrinks once per
					// callback, for example 40, 32, 25.6.
					CircleRadius = 0;
					RectRaduis *= 0.8f;

					var c = color;
					c.a = value;
					this.color = c;

					// circles is indexed with the rects count; Awake fills both lists with three
					// items.
					for (var i = 0; i < rects.Count; i++)
					{
						var p = rects[i].transform;
						// Translate works in the child's own axes by default, and a child sitting
						// exactly at its parent's origin has a zero direction and stays put.
						p.Translate(p.localPosition.normalized * (chiledSpeed * value));

						var q = circles[i].transform;
						q.Translate(q.localPosition.normalized * (chiledSpeed * value));
					}
				});
		}
	}
}
