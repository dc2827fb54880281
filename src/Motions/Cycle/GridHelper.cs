/*
 * Draws two thin lines through the local origin: a vertical one spanning the screen height and a
 * horizontal one spanning its width, each 1 unit wide, with Alpha set to 0.5.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class GridHelper: MonoBehaviour
    {
        public void Init()
        {
            var primitiveLine = MotionCycleGraphics.CreatePrimitiveLine(transform);
            primitiveLine.UpdateVertex(new Vector3(0, -LyricSpeaker.Graphics.Screen.height / 2f, 0), new Vector3(0, LyricSpeaker.Graphics.Screen.height / 2f, 0), 1);
            primitiveLine.Alpha = 0.5f;

            var primitiveLine0 = MotionCycleGraphics.CreatePrimitiveLine(transform);
            primitiveLine0.UpdateVertex(new Vector3(-LyricSpeaker.Graphics.Screen.width / 2f, 0, 0), new Vector3(LyricSpeaker.Graphics.Screen.width / 2f, 0, 0), 1);
            primitiveLine0.Alpha = 0.5f;
        }
    }
}
