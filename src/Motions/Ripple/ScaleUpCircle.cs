/*
 * Maps Time, clamped to 0–1, through a curve that leaves 0 with slope 3 and flattens out at 1.
 * Before Init runs there is no curve, and GetValue returns the clamped Time unchanged.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// 円の拡大率を Time (0〜1) から求める
    /// はじめに速く広がって、ゆっくり止まる (easeOutCubic と同じ形のカーブ)
    /// </summary>
    public class ScaleUpCircle : MonoBehaviour
    {
        public float Time;
        private AnimationCurve _scaleCurve;

        public void Init()
        {
            Time = 0f;
            _scaleCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 3f), new Keyframe(1f, 1f, 0f, 0f));
        }

        public float GetValue()
        {
            if (_scaleCurve == null)
            {
                return Mathf.Clamp01(Time);
            }
            return _scaleCurve.Evaluate(Mathf.Clamp01(Time));
        }
    }
}
