/*
 * Adds Perlin-noise drift to the local position and roll of the object it sits on. In TilingMotion
 * that object is the default camera under the tweened CameraBase, so the wobble rides on the
 * camera moves. Update overwrites the local position every frame.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	class WobbleCam : MonoBehaviour
	{
		public Vector3 PositionSpeed { get; set; }
		public Vector3 PositionStrength { get; set; }
		public Vector3 PositionOffset { get; set; }
		public float RotationSpeed { get; set; }
		public float RotationStrength { get; set; }

		private float[] _random;

		private void Awake()
		{
			this.PositionSpeed = Vector3.one * .3f;
			this.PositionStrength = Vector3.one * 150;
			this.PositionOffset = Vector3.zero;
			this.RotationSpeed = 0.1f;
			this.RotationStrength = 10;

			// Six random seeds give each axis its own noise track. The roll reuses the x track's
			// seeds at a different speed.
			_random = new[] {
				UnityEngine.Random.value * 1000,
				UnityEngine.Random.value * 1000,
				UnityEngine.Random.value * 1000,
				UnityEngine.Random.value * 1000,
				UnityEngine.Random.value * 1000,
				UnityEngine.Random.value * 1000,
			};
		}

		public void Update()
		{
			var time = Time.time;
			// Noise lies roughly between 0 and 1, so with the defaults each axis swings about ±75
			// around PositionOffset and the roll swings about ±5 degrees.
			transform.localPosition = PositionOffset + new Vector3(
				(Mathf.PerlinNoise(_random[0] + time * this.PositionSpeed.x, _random[1]) - .5f) * this.PositionStrength.x,
				(Mathf.PerlinNoise(_random[2] + time * this.PositionSpeed.y, _random[3]) - .5f) * this.PositionStrength.y,
				(Mathf.PerlinNoise(_random[4] + time * this.PositionSpeed.z, _random[5]) - .5f) * this.PositionStrength.z
			);

			var euler = transform.localEulerAngles;
			euler.z = (Mathf.PerlinNoise(_random[0] + time * this.RotationSpeed, _random[1]) - .5f) * this.RotationStrength;
			transform.localEulerAngles = euler;
		}
	}
}
