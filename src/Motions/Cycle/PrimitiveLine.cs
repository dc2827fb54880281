/*
 * Draws one straight segment with a two-point LineRenderer. Init must run first to create the
 * material and renderer. UpdateVertex then stores the endpoints, rotates them by RotateEuler about
 * the origin, offsets them by the object's local position and sets the width. Setting RotateEuler
 * reruns UpdateVertex with the stored endpoints.
 */
using UnityEngine;
namespace LyricSpeaker.Motions.Cycle
{
    public class PrimitiveLine : BaseLine
    {
        public Material Material;
        /// <summary>
        /// Copied into the material color only at the end of each UpdateVertex call, so a new value
        /// shows after the next call.
        /// </summary>
        public float Alpha = 1f;
        public Vector3 Start;
        public Vector3 End;
        public float LineWidth = 2f;

        private Vector3 _rotateEuler = Vector3.zero;
        public Vector3 RotateEuler
        {
            get
            {
                return _rotateEuler;
            }
            set
            {
                _rotateEuler = value;
                UpdateVertex(Start, End, LineWidth);
            }
        }
        private LineRenderer _lineRenderer;
        public PrimitiveLine Init()
        {
            Material = new Material(Shader.Find("Hidden/Internal-Colored"));
            Material.SetColor("_Color", new Color(1f, 1f, 1f, Alpha));
            Material.SetInt("_ZWrite", 2);

            _lineRenderer = gameObject.AddComponent<LineRenderer>();
            _lineRenderer.positionCount = 2;
            _lineRenderer.startWidth = LineWidth;
            _lineRenderer.endWidth = LineWidth;
            _lineRenderer.material = Material;
            return this;
        }
        public override void UpdateVertex(Vector3 start, Vector3 end, float lineWidth = 0f)
        {
            Start = start;
            End = end;

            Matrix4x4 rotateMatrix = Matrix4x4.Rotate(Quaternion.Euler(RotateEuler.x, RotateEuler.y, RotateEuler.z));

            // A width of zero or less, which is also the default argument, keeps the current
            // LineWidth.
            LineWidth = lineWidth > 0 ? lineWidth : LineWidth;
            _lineRenderer.startWidth = LineWidth;
            _lineRenderer.endWidth = LineWidth;

            Vector3 startActual = rotateMatrix.MultiplyPoint3x4(start); // rotate

            startActual += transform.localPosition; // translate
            _lineRenderer.SetPosition(0, startActual);

            Vector3 endActual = rotateMatrix.MultiplyPoint3x4(end);
            endActual += transform.localPosition;
            _lineRenderer.SetPosition(1, endActual);

            Material.SetColor("_Color", new Color(1f, 1f, 1f, Alpha));
        }
    }
}
