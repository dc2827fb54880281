/*
 * A static factory: each method creates a child GameObject on the parent's layer, adds one circle
 * component and calls its Init. CreateVibrationCircles uses it to lay out a row of three filled
 * dotted circles and start their pulse and fade-in immediately.
 */
using System.Collections.Generic;
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    static class CircleMesh
    {
        public static GameObject CreateGameObject(Transform parent, string name)
        {
            // The layer is copied from the parent, so the circle sits on the same layer.
            GameObject go = new GameObject(name)
            {
                layer = parent.gameObject.layer
            };

            go.transform.SetParent(parent);

            return go;
        }

        public static CircleLineMsh CreateLineCircleMsh(Transform parent, float radius, float alpha)
        {
            var go = CreateGameObject(parent, "circle line");
            var circle = go.AddComponent<CircleLineMsh>();
            circle.Init(parent, radius, alpha);

            return circle;
        }

        public static CircleFillMesh CreateFillCircle(Transform parent, float radius, float alpha)
        {
            var go = CreateGameObject(parent, "circle fill");
            var circle = go.AddComponent<CircleFillMesh>();
            circle.Init(parent, radius, alpha);

            return circle;
        }

        public static CircleLineDotMesh CreateLineDotCircle(Transform parent, float radius, float alpha)
        {

            var go = CreateGameObject(parent, "circle line dot");
            var circle = go.AddComponent<CircleLineDotMesh>();
            circle.Init(parent, radius, alpha);
            
            return circle;
        }

        public static CircleFillDotMesh CreateFillDotCircle(Transform parent, float radius, float alpha)
        {
            var go = CreateGameObject(parent, "circle fill line dot");
            var circle = go.AddComponent<CircleFillDotMesh>();
            circle.Init(parent, radius, alpha);

            return circle;
        }

        public static List<CircleFillDotMesh> CreateVibrationCircles(Transform parent, float Duration, float startX, float startY, Vector3 moveVec)
        {
            List<CircleFillDotMesh> circles = new List<CircleFillDotMesh>();

            // Spacing is a quarter to a fifth of the screen width, halved; a width of 1920 with a
            // divisor of 4 gives 240.
            float offset = LyricSpeaker.Graphics.Screen.width / Random.Range(4f, 5f) / 2f;
            float size = Random.Range(35f, 50f);
            for (int i = 0; i < 3; i++)
            {
                var c = CreateFillDotCircle(parent, size, 0);

                c.MoveVec = moveVec;
                // The x offsets are 0, offset and 2·offset from (startX, startY), so the row
                // starts at startX and extends to the right: 0, 240 and 480 in the example.
                c.transform.localPosition = new Vector3(-offset + ((i + 1) * offset), 0f, 0f) + new Vector3(startX, startY, 0f);
                c.StartViblationMotion(1.2f, 1f, 0.5f);
                // Each circle is created at alpha 0 and fades in over a tenth of Duration, capped
                // at 1 s.
                c.FadeIn(Mathf.Min(Duration * 0.1f, 1f), 0);

                circles.Add(c);
            }

            return circles;
        }
    }
}
