/*
 * Holds one editable curve and evaluates it at a given time.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// Resources の AnimationCurve_* プレハブに付いて、カーブを一本持つ
    /// </summary>
    public class AnimationCurveManager : MonoBehaviour
    {
        public AnimationCurve Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public float GetEvaluate(float t)
        {
            if (Curve == null)
            {
                // Without a curve the input passes through, like the default linear curve.
                return t;
            }
            return Curve.Evaluate(t);
        }
    }
}
