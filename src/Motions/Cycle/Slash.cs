/*
 * Draws one line segment with a LineRenderer along the (1,1) diagonal, centered on this object's
 * world position and offset by DiffZ in z. Init must run first, because it creates the material
 * and renderer that Alpha, Size, Update and UpdateVertex all use. The object also needs a parent.
 * _slider controls how much of the segment shows: at 1 the whole length is visible, below 1 it
 * shrinks toward the upper end, and between 1 and 2 it shrinks toward the lower end. Tweens drive
 * alpha, local x and _slider, and Update recomputes the endpoints every frame.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class Slash : MonoBehaviour
    {
        public float _slider = 1f;
        public float DiffZ = -40f;
        private LineRenderer _lineRenderer;
        private Material _lineMaterial;
        private float _size;
        private float _alpha;

        public Slash Init(float size)
        {
            _lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            // _alpha is still 0 here, so the line starts fully transparent until FadeIn or Alpha
            // raises it.
            _lineMaterial.SetColor("_Color", new Color(1, 1, 1, _alpha));
            _lineMaterial.SetInt("_ZWrite", 2);

            _lineRenderer = gameObject.AddComponent<LineRenderer>();
            _lineRenderer.positionCount = 2;
            _lineRenderer.startWidth = 6f;
            _lineRenderer.endWidth = 6f;
            _lineRenderer.material = _lineMaterial;

            Size = size;
            return this;
        }
        
        public void FadeIn(float duraion)
        {
            LeanTween.value(gameObject, 0, 1, duraion)
                .setOnUpdate((float v) =>
                {
                    Alpha = v;
                });
        }

        public float Alpha
        {
            get
            {
                return this._alpha;
            }

            set
            {
                this._alpha = value;
                // Writes the color anew on each change, so this setter also needs Init to have
                // run.
                _lineMaterial.SetColor("_Color", new Color(1, 1, 1, _alpha));
            }
        }

        public float Size
        {
            get
            {
                return this._size;
            }

            set
            {
                this._size = value;
                UpdateVertex();
            }
        }

        private void Update()
        {
            UpdateVertex();
        }

        public void MoveX(float to, float duration = 0f, AnimationCurve curve = null)
        {
            // Tweens only local x, from its value at call time to 'to', and keeps y and z.
            var start = transform.localPosition;
            var tov3 = new Vector3(to, start.y, start.z);
            LeanTween.value(gameObject, 0, 1, duration)
                .setOnUpdate((float v) =>
                {
                    transform.localPosition = curve == null ? Vector3.Lerp(start, tov3, v) : Vector3.Lerp(start, tov3, curve.Evaluate(v));
                    UpdateVertex();
                });
        }

        private void UpdateVertex()
        {
            // World position of this object, which is the midpoint of the full segment.
            Vector3 p2 = transform.parent.TransformPoint(transform.localPosition);
            Vector3 n1 = new Vector3(1, 1, 0).normalized;
            Vector3 v1 =new Vector3(0, 0, 0);
            Vector3 v2 = new Vector3(0, 0, 0);

            // For example, with size 300 and slider 0.5, v1 sits 150 up the diagonal and v2 lands
            // back on the midpoint. Above 2 neither branch runs, and both ends sit at (0,0,DiffZ).
            if (_slider <= 1)
            {
                v1 = p2 + n1 * _size / 2;
                v2 = v1 - n1 * _size * _slider;
            }
            else if (_slider > 1 && _slider <= 2)
            {
                v2 = p2 - n1 * _size / 2;
                v1 = v2 + n1 * _size * (2 - _slider);
            }

            var d = new Vector3(0, 0, DiffZ);
            _lineRenderer.SetPosition(0, v1 + d);
            _lineRenderer.SetPosition(1, v2 + d);
        }

        public void FadeOutToUp(float duration, AnimationCurve curve = null)
        {
            LeanTween.value(gameObject, 0, 1, duration)
                .setOnUpdate((float v) =>
                {
                    // Slider goes from 1 to 0, so the segment shrinks toward its upper end.
                    _slider = curve == null ? Mathf.Lerp(1, 0, v) : Mathf.Lerp(1, 0, curve.Evaluate(v));
                });
        }

        public void FadeOutToDown(float duration, AnimationCurve curve = null)
        {
            LeanTween.value(gameObject, 0, 1, duration)
                .setOnUpdate((float v) =>
                {
                    // Slider goes from 1 to 2, so the segment shrinks toward its lower end.
                    _slider = curve == null ? Mathf.Lerp(1, 2, v) : Mathf.Lerp(1, 2, curve.Evaluate(v));
                });
        }
    }
}
