/*
 * Draws three dashed arcs, this shape and two gray children, that sweep open and then close up
 * during a single AnimateInOut call. Props holds each arc's scale and its start and end angles.
 * Tween callbacks write these values and set needsRedraw, and Update redraws all three only then.
 * Rings 1 and 2 share a radius of 1.2 × size but are turned 180° apart, so their arcs sit on
 * opposite sides.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Sad
{
	internal class DashedCircles : Shape
	{
		public List<Shape> shapes;

		public float size = 100;
		private Prop[] props = new Prop[]
		{
			new Prop(){scale = 1f, start = 0, end = 0},
			new Prop(){scale = 1.2f, start = 0, end = 0},
			new Prop(){scale = 1.2f, start = 0, end = 0},
		};
		public struct Prop{
			public float scale;
			public float start, end;
		}

		// Use this for initialization
		void Awake()
		{
			shapes = new System.Collections.Generic.List<Shape>();
			shapes.Add(this);
			shapes.Add(Shape.Create<Shape>(transform, Color.gray));
			shapes.Add(Shape.Create<Shape>(transform, Color.gray));
		}

		void Start()
		{
			for (int i = 0; i < shapes.Count; i++)
			{
				var shape = shapes [i];
				// Every ring, this one included, takes this shape's color and the shared dash
				// pattern.
				shape.color = this.color;
				shape.builder.LineDash = Param.LineDash;
				shape.builder.LineWidth = 1f;
			}

			shapes [0].transform.localEulerAngles = new Vector3 (0, 0, 90);
			shapes [1].transform.localEulerAngles = new Vector3 (0, 0, 180);

			needsRedraw = true;
		}

		void OnDestroy()
		{
			props = null;
			shapes.Clear();
			shapes = null;
		}

		// Update is called once per frame
		void Update()
		{
			if (!needsRedraw)
				return;

			for (int i = 0; i < shapes.Count; i++) {
				var shape = shapes[i];
				var prop = props[i];

				shape.DrawArc (size * prop.scale, prop.start, prop.end, true, 2f);
			}

			needsRedraw = false;
		}

		public void AnimateInOut(float duration)
		{
			// First half: start stays at 0 while end grows, so the arcs open; at value 0.5, ring 0
			// spans 0–135° and rings 1 and 2 span 0–45°.
			LeanTween.value (gameObject, 0, 1, duration * 0.5f).setEase (LeanTweenType.easeOutSine).setOnUpdate (value =>
			{
				ref var p1 = ref props[0];
				ref var p2 = ref props[1];
				ref var p3 = ref props[2];
				p1.start = p2.start = p3.start = 0;
				props[0].end = value * 270;
				ref var p4 = ref props[1];
				ref var p5 = ref props[2];
				p4.end = p5.end = value * 90;
				needsRedraw = true;
			});

			// Second half: end is held at the full sweep while start climbs up to it, so each arc
			// shrinks from its start until it disappears.
			LeanTween.value (gameObject, 0, 1, duration * 0.5f).setDelay (duration * 0.5f).setEase (LeanTweenType.easeInSine).setOnUpdate (value =>
			{
				props[0].start = value * 270;
				ref var p1 = ref props[1];
				ref var p2 = ref props[2];
				p1.start = p2.start = value * 90;
				props[0].end = 270;
				ref var p3 = ref props[1];
				ref var p4 = ref props[2];
				p3.end = p4.end = 90;
				needsRedraw = true;
			});
		}
	}
}
