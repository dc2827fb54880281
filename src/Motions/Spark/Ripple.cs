/*
 * Draws four staggered circles that grow from radius 0 to 100 and then destroys its own object.
 * Start launches four tweens that write radii into a shared array, and Update rebuilds the shape
 * from that array every frame, so each circle appears once its tween begins.
 */
using LyricSpeaker.Graphics;
using UnityEngine;
using LibTessDotNet;

namespace LyricSpeaker.Motions.Spark
{
    /// <summary>
    /// 波紋
    /// </summary>
    internal class Ripple : MonoBehaviour
    {
        /// <summary>
        /// このコンポーネントが描くためのメッシュ
        /// </summary>
        private ShapeMesh _shape;

        private float[] _r;
        private void Start()
        {
            _shape = GetComponent<ShapeMesh>();
            _shape.Color = Color.black;
            _shape.Filled = true;
            // Even-odd winding switches the fill at each nested circle, so the concentric circles
            // render as alternating rings instead of one solid disc.
            _shape.Winding = WindingRule.EvenOdd;

            _r = new float[4];
            LeanTween.value(gameObject, 0f, 100f, 0.6f)
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((float v) => _r[0] = v);

            LeanTween.value(gameObject, 0f, 100f, 0.6f)
                .setDelay(0.1f)
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((float v) => _r[1] = v);

            LeanTween.value(gameObject, 0f, 100f, 0.6f)
                .setDelay(0.2f)
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((float v) => _r[2] = v);

            // The last ripple starts at 0.3 s and ends at 0.9 s, after the other three have
            // finished; when it completes, the whole game object is destroyed.
            LeanTween.value(gameObject, 0f, 100f, 0.6f)
                .setDelay(0.3f)
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((float v) => _r[3] = v)
                .setDestroyOnComplete(true);
        }

        private void Update()
        {
            _shape.Clear();
            foreach (var r in _r)
            {
                // A radius still at 0 belongs to a tween that is waiting out its delay, so it is
                // not drawn.
                if (r > 0f)
                {
                    _shape.Circle(0f, 0f, r);
                }
            }
        }

        private void OnDestroy()
        {
            // Cancelling by game object stops any tween still writing into the radius array after
            // the component is gone.
            LeanTween.cancel(gameObject);
        }
    }
}
