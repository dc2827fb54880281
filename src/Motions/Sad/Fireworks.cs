/*
 * Draws a thick ring with a line, dashed by default, running outward from its edge, and animates
 * both. Pulse fades the whole shape toward a color while three new child rings expand and the line
 * and ring thin away; ThinOut only thins the ring. Property setters set needsRedraw, and Update
 * redraws the ring and line from the current values.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
	internal class Fireworks : Shape
	{
		Shape line;

		private float _radius = 60;
		public float Radius { get { return _radius; } set { _radius = value; needsRedraw = true; } }
		private float _lineLength = 1000;
		public float LineLength { get { return _lineLength; } set { _lineLength = value; needsRedraw = true; } }
		public float _lineWidth = 1;
		public float LineWidth { get { return _lineWidth; } set { _lineWidth = value; needsRedraw = true; } }
		public bool _dashed = true;
		public bool Dashed { get { return _dashed; } set { _dashed = value; needsRedraw = true; } }
		private Vector2 _lineDir = Vector2.down;
		public Vector2 lineDir { get { return _lineDir; } set { _lineDir = value; needsRedraw = true; } }

		private float circleLineWidth;

		// Use this for initialization
		void Start()
		{
			// The ring starts as thick as its radius, so its inner edge reaches the center.
			circleLineWidth = Radius;

			line = Shape.Create<Shape> (transform, new Color ());
			line.color = color;
			line.builder.Filled = false;
			if (Dashed)
			{
				line.builder.LineDash = Param.LineDash;
			}
			needsRedraw = true;
		}
		
		void OnDestroy()
		{
			LeanTween.cancel (gameObject);
			line = null;
		}

		// Update is called once per frame
		void Update()
		{
			if (!needsRedraw) {
				return;
			}

			// The stroke is centered on Radius − width/2, which keeps the outer edge at Radius
			// however thin the stroke gets.
			DrawCircle(Radius - circleLineWidth * 0.5f, circleLineWidth, false);
			line.color = color;
			// The line runs along lineDir from the ring edge out to LineLength; with the defaults
			// it goes straight down from 60 to 1000.
			line.DrawLine(lineDir * Radius, lineDir * LineLength, LineWidth);

			needsRedraw = true;
		}

		public void Pulse(float finalRadius, float duration, Color fadeColor)
		{
			// Each call adds three new child rings, and nothing here removes them.
			var shapes = new Shape[]
			{
				Shape.Create<Shape>(transform, new Color()),
				Shape.Create<Shape>(transform, new Color()),
				Shape.Create<Shape>(transform, new Color())
			};

			var startColor = color;
			var startLineLenth = LineLength;
			var startCircleLineWidth = circleLineWidth;

			shapes [2].builder.LineDash = Param.LineDash;

			// Lineは短くなって円は広がって透明になる
			LeanTween.value (gameObject, 0, 1, duration).setEase (Param.EaseBasic).setOnUpdate (value =>
			{
				var c = Color.Lerp(startColor, fadeColor, value);
				color = c;

				line.color = c;

				for (int i = 0; i < 3; i++) {
					shapes[i].color = c;
				}
				// The rings end at Radius plus all, half and a fifth of finalRadius: Radius 60 and
				// finalRadius 200 give 260, 160 and 100.
				shapes[0].DrawCircle(Mathf.Lerp(Radius, finalRadius + Radius, value), LineWidth, false);
				shapes[1].DrawCircle(Mathf.Lerp(Radius, finalRadius * 0.5f + Radius, value), LineWidth, false);
				shapes[2].DrawCircle(Mathf.Lerp(Radius, finalRadius * 0.2f + Radius, value), LineWidth, false);

				LineLength = Mathf.Lerp(startLineLenth, 0, value);
				circleLineWidth = Mathf.Lerp(startCircleLineWidth, 0, value);

				needsRedraw = true;
			});
		}

		public void ThinOut(float duration, bool destroyOnFinish = false)
		{
			// Thinning starts from Radius, not from the current circleLineWidth, so a ring already
			// thinned by Pulse jumps back to full width first.
			var startCircleLineWidth = Radius;
			var d = LeanTween.value (gameObject, 0, 1, duration).setEase (Param.EaseBasic).setOnUpdate (value =>
			{
				circleLineWidth = Mathf.Lerp(startCircleLineWidth, 0, value);
				needsRedraw = true;
			});

			if (destroyOnFinish) {
				// LeanTween destroys this GameObject when the tween completes, and OnDestroy
				// cancels any other tweens still on it.
				d.setDestroyOnComplete(true);
			}
		}
	}
}
