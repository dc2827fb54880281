/*
 * Static helpers shared by the Wind motions for screen size, text checks, range mapping, chance
 * and colouring.
 */
namespace LyricSpeaker.Motions.Wind
{
    using LyricSpeaker.Text;
    using UnityEngine;

    public class WindUtils
    {
        public static Rect ScreenSize()
        {
            // Height is fixed at 1080 and the width follows the aspect ratio; a 2560×1440 screen
            // gives 1920.
            return new Rect(0f, 0f, 1080f / LyricSpeaker.Graphics.Screen.height * LyricSpeaker.Graphics.Screen.width, 1080f);
        }
 
        public static bool IsLyric(string text)
        {
            // text must not be null, because Trim runs first; whitespace-only text returns false.
            if (string.IsNullOrEmpty(text.Trim()) || text == " ")
            {
                return false;
            }
            return true;
        }
       
        /// <summary>
        /// Values outside the base range clamp to the result ends; for example, Map(5, 0, 100, 0,
        /// 10) returns 50.
        /// </summary>
        public static float Map(float num, float resMin, float resMax, float baseMin, float baseMax)
	    {
		    if(num < baseMin)
		    {
			    return resMin;
		    }
		    if (num > baseMax)
		    {
			    return resMax;
		    }
		    float rate = (resMax - resMin) / (baseMax - baseMin);
		    return (num - baseMin) * rate + resMin;;
	    }
      
        public static bool Hit(int p = 2)
        {
            // The integer Range excludes p, so the result is true one time in p; with p = 1 it is
            // always true.
            return Mathf.FloorToInt(Random.Range(0, p)) == 0;
        }  

        public static void SetColor(LyricTextMesh mesh, Color color)
        {
            foreach (var t in mesh)
            {
                t.Color = color;
                foreach (var tt in t)
                {
                    tt.Color = color;
                }
            }
        }

    }
}
