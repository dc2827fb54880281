/*
 * Draws four nested shapes that morph from circle toward square with the public morph value: this
 * shape filled, plus three outlines (one dashed) turned to random angles. Update redraws all four
 * every frame, and AnimateIn grows the size and then drifts the outlines apart.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
	internal class MorphElement : Shape
	{
		private float _morph;
		[Range(0, 1)]
		public float morph;
		public float size = 100;
		public float lineWidth = 1;
		public Shape[] shapes;

		// Use this for initialization
		void Awake()
		{
			shapes = new Shape[] {
				this,
				Shape.Create<Shape>(transform, new Color()),
				Shape.Create<Shape>(transform, new Color()),
				Shape.Create<Shape>(transform, new Color())
			};
		}

		void Start()
		{
			shapes[0].builder.Filled = true;
			shapes[2].builder.LineDash = Param.LineDash;

			for (int i = 1; i < shapes.Length; i++)
			{
				shapes[i].transform.Rotate(0, 0, Random.Range(0f, 90f));
				shapes[i].color = color;
				shapes[i].builder.Filled = false;
			}

			_morph = -1;
		}

		void OnDestroy()
		{
			shapes = null;
		}

		// Update is called once per frame
		void Update()
		{
			// Each shape scales size and morph by its own factor, so at morph 0.5 they use 0.55,
			// 0.5, 0.54 and 0.575 and morph out of step.
			shapes[0].DrawMorphCircle2Square(size * 0.8f, morph * 1.1f, lineWidth, true);
			shapes[1].DrawMorphCircle2Square(size * 0.9f, morph * 1.0f, lineWidth, false);
			shapes[2].DrawMorphCircle2Square(size * 0.87f, morph * 1.08f, lineWidth, false);
			shapes[3].DrawMorphCircle2Square(size * 1.0f, morph * 1.15f, lineWidth, false);

			_morph = morph;
		}

		public void AnimateIn(float duration, float size)
		{
			// The size argument shadows the field: this.size grows from 0 to it over the first 30%
			// of duration.
			this.size = 0;
			LeanTween.value (gameObject, 0, size, duration * 0.3f).setEase (Param.EaseBasic).setOnUpdate (value =>
			{
				this.size = value;
			});

			// The offsets are random points within 0.3 × size of the center; over the remaining
			// 70% of duration, each outline moves out to its offset from the center.
			var moveness = new Vector3[]
			{
				Random.insideUnitCircle * 0.3f * size,
				Random.insideUnitCircle * 0.3f * size,
				Random.insideUnitCircle * 0.3f * size,
			};

			LeanTween.value (gameObject, 0, 1, duration * 0.7f).setDelay(duration * 0.3f).setEase (Param.EaseBasic).setOnUpdate (value =>
			{
				shapes[1].transform.localPosition = moveness[0] * value;
				shapes[2].transform.localPosition = moveness[1] * value;
				shapes[3].transform.localPosition = moveness[2] * value;
			});
		}
	}
}
