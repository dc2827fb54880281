/*
 * Static helpers for the hover motions: a 1080-high virtual screen size, a lyric text check,
 * clamped linear mapping, a random hit test, and a colour setter for meshes and their child
 * elements.
 */
using Screen = LyricSpeaker.Graphics.Screen;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Hover
{
    public class HoverUtils
    {
        public static Rect ScreenSize()
        {
            // Height fixed at 1080, width scaled by aspect ratio; a 2560x1440 screen gives
            // 1920x1080.
            return new Rect(0, 0, 1080f / Screen.height * Screen.width, 1080);
        }

        public static bool IsLyric(string text)
        {
            // 空文字
            if (string.IsNullOrEmpty(text.Trim()) || text == " ")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clamps to the result range outside the base range, otherwise maps linearly; Map(5, 0,
        /// 100, 0, 10) gives 50.
        /// </summary>
        public static float Map(float num, float resMin, float resMax, float baseMin, float baseMax)
        {
            if (num < baseMin)
            {
                return resMin;
            }
            else if (num > baseMax)
            {
                return resMax;
            }

            float r = (resMax - resMin) / (baseMax - baseMin);
            return (num - baseMin) * r + resMin;
        }

		public static bool Hit(int p = 2)
		{
			// The integer Range excludes p, so the chance is 1 in p; the default gives 50%.
			return Random.Range(0, p) == 0;
		}

		public static void SetColor(LyricTextMesh mesh, Color color)
		{
			foreach (LyricTextMeshElement parent in mesh)
			{
				parent.Color = color;
				foreach (LyricTextMeshElement child in parent)
				{
					child.Color = color;
				}
			}
		}
	}
}
