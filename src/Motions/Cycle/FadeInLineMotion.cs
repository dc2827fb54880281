/*
 * Grows a BaseLine on this object along the segment from start to end after a delay. Over
 * duration, one end follows curve and the other follows outCurve, both interpolated along the same
 * segment.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    class FadeInLineMotion : MonoBehaviour
    {
        public BaseLine BaseLine;

        public void Init(Vector3 start, Vector3 end, float duration, float delay, AnimationCurve curve, AnimationCurve outCurve)
        {
            BaseLine = gameObject.GetComponent<BaseLine>();
            // Collapses the line to the origin until the delay passes.
            BaseLine.UpdateVertex(Vector3.zero, Vector3.zero, 3f);

            LeanTween.delayedCall(gameObject, delay, () =>
            {
                LeanTween.value(gameObject, 0, 1, duration).setOnUpdate((float v) =>
                {
                    Vector3 s = Vector3.Lerp(start, end, curve.Evaluate(v));
                    Vector3 e = Vector3.Lerp(start, end, outCurve.Evaluate(v));
                    BaseLine.UpdateVertex(s, e, 3f);
                });
            });
        }
    }
}
