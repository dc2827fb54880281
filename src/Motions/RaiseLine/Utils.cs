/*
 * Static helpers for the motions: a virtual screen 1080 units high scaled to the display's aspect
 * ratio, a check for non-blank text, clamped linear mapping, a one-in-p random check and colouring
 * of a whole text mesh.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
	public class Utils
	{
		public static Rect ScreenSize()
		{
			// Width keeps the display's aspect ratio: a 1280×720 display gives 1080/720×1280 =
			// 1920.
			return new Rect(0, 0, 1080.0f / LyricSpeaker.Graphics.Screen.height * LyricSpeaker.Graphics.Screen.width, 1080.0f);
		}

		public static bool IsLyric(string text)
		{
			if (string.IsNullOrEmpty(text.Trim())
				 || text == " ")
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clamps outside the base range, for example Map(5, 0, 100, 0, 10) returns 50 and Map(12,
		/// …) returns 100.
		/// </summary>
		public static float Map(float num, float resMin, float resMax, float baseMin, float baseMax)
		{
			if (num < baseMin)
			{
				return resMin;
			}
			if (num > baseMax)
			{
				return resMax;
			}
			var res = (resMax - resMin) / (baseMax - baseMin);
			return (num - baseMin) * res + resMin;

		}

		/// <summary>
		/// The integer Random.Range excludes p, so this is true with a chance of 1 in p: a half for
		/// the default.
		/// </summary>
		public static bool Hit(int p = 2)
		{
			return Random.Range(0, p) == 0;
		}

		public static void SetColor(LyricSpeaker.Text.LyricTextMesh mesh, Color color)
		{
			foreach (Text.LyricTextMeshElement word in mesh)
			{
				word.Color = color;
				foreach (Text.LyricTextMeshElement alpha in word)
				{
					alpha.Color = color;
				}
			}
		}
	}
}
