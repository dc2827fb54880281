/*
 * Gives a slowly drifting point from Perlin noise over time, with per-axis random seeds fixed once
 * per run.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Sprint
{
	internal static class NoisedPosition
	{
		private static readonly float[] _offsets =
		{
			Random.value * 1000f, Random.value * 1000f,
			Random.value * 1000f, Random.value * 1000f,
			Random.value * 1000f, Random.value * 1000f
		};

		public static Vector3 Current
		{
			get
			{
				var x = (Mathf.PerlinNoise(NoisedPosition._offsets[0] + Time.time * 0.101f, NoisedPosition._offsets[1]) - 0.5f) * 3f;
				var y = (Mathf.PerlinNoise(NoisedPosition._offsets[2] + Time.time * 0.073f, NoisedPosition._offsets[3]) - 0.5f) * 3f;
				// With noise near 0..1, z stays around -6.2 to -5.2 while x and y span about ±1.5.
				var z = (Mathf.PerlinNoise(NoisedPosition._offsets[4] + Time.time * 0.123f, NoisedPosition._offsets[5])) - 0.2f - 6f;

				return new Vector3(x, y, z);
			}
		}
	}
}
