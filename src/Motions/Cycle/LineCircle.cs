/*
 * Draws a circle outline with a LineRenderer and animates its radius and opacity with LeanTween.
 * Init adds the renderer and material and must run before any other method. Each radius change
 * rebuilds all vertices, and FadeOut finally collapses the circle and parks it far away.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class LineCircle : MonoBehaviour
    {
        public int Segments = 40;
        public float Radius;
        private Color _color = Color.white;

        private LineRenderer _lineRenderer;
        private Material _material;

        public void Init()
        {
            _color.a = 1f;

            _lineRenderer = gameObject.AddComponent<LineRenderer>();
            // The material is created per circle, so changing its colour affects only this
            // outline.
            _material = new Material(Shader.Find("Lyric Speaker/Color"));

            _lineRenderer.material = _material;
            _material.SetColor("_Color", _color);

            // The point count is fixed here from Segments, so Segments must not change afterwards.
            // The extra point repeats the first one to close the loop.
            _lineRenderer.positionCount = Segments + 1;
            _lineRenderer.startWidth = 4;
            _lineRenderer.endWidth = 4;

            UpdateVertex();
        }

        public void InitValues()
        {
            Radius = 0f;
            _color.a = 1f;
            _material.SetColor("_Color", _color);
            UpdateVertex();
        }

        public LineCircle StartSpread(float radius, float duration, float delay , AnimationCurve curve)
        {
            // Animates a 0..1 value shaped by the curve, so the radius grows from zero to the
            // given radius after the delay.
            LeanTween.value(gameObject, 0f, 1f, duration).setOnUpdate((v) =>
            {
                var r = Mathf.Lerp(0, radius, curve.Evaluate(v));
                Radius = r;
                UpdateVertex();
            }).setDelay(delay);

            return this;
        }

        public LineCircle FadeIn(float duration)
        {
            LeanTween.value(gameObject, _color.a, 1f, duration).setOnUpdate((v) =>
            {
                _color.a = v;
                _material.SetColor("_Color", _color);
            });

            return this;
        }

        public LineCircle FadeOut(float duration, float delay, AnimationCurve curve)
        {
            LeanTween.value(gameObject, 0f, 1f, duration).setOnUpdate((v) =>
            {
                // Opacity is one minus the curve value, so a curve rising from 0 to 1 fades the
                // outline out fully.
                _color.a = 1f - curve.Evaluate(v);
                _material.SetColor("_Color", _color);
            }).setDelay(delay).setOnComplete(()=> 
            {
                // Afterwards the outline has zero radius and sits at (-9999, -9999).
                Radius = 0f;
                transform.localPosition = new Vector3(-9999f, -9999f);
                UpdateVertex();
            });
            return this;
        }

        /// <summary>
        /// Places Segments+1 points around a circle centred on localPosition. The angle starts at
        /// 20 degrees and steps by 360/Segments. With 40 segments, the step is 9 degrees and the
        /// last point lands at 380 degrees, the same place as the first. Using sine for x and
        /// cosine for y walks the points clockwise from near the top.
        /// </summary>
        private void UpdateVertex()
        {
            float Pi = 20f;

            float x;
            float y;
            float z = 0f;

            for (var i = 0; i < (Segments + 1); i++)
            {
                x = Mathf.Sin(Mathf.Deg2Rad * Pi) * Radius;
                y = Mathf.Cos(Mathf.Deg2Rad * Pi) * Radius;

                _lineRenderer.SetPosition(i, new Vector3(x, y, z) + transform.localPosition);

                Pi += 360f / Segments;
            }
        }
    }
}
