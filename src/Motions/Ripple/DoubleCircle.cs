/*
 * Holds two line circles with the same radius whose scale and alpha follow a shared 0–1 timeline.
 * Each circle's scale comes from its own animation curve times OffsetScale. Init must run first,
 * because it creates the circles and stores the curves that UpdateTimeLine reads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class DoubleCircle : MonoBehaviour
    {
        private readonly List<BaseCircle> _circles = new List<BaseCircle>();

        private AnimationCurveManager _animationCurveRadius02;
        private AnimationCurveManager _animationCurveRadius01;

        public float Radius;
        public float OffsetScale;

        public List<BaseCircle> Init(float radius, AnimationCurveManager curve01, AnimationCurveManager curve02)
        {
            _animationCurveRadius01 = curve01;
            _animationCurveRadius02 = curve02;

            Radius = radius;
            for (int i = 0; i < 2; i++)
            {
                var circle = CircleMesh.CreateLineCircleMsh(transform, Radius, 0);
                _circles.Add(circle);
                circle.transform.localPosition = transform.localPosition;
            }

            return _circles;
        }

        public void UpdateTimeLine(float time)
        {
            float alpha1 = 1f, alpha2 = 1f;
            // Each alpha stays at 1 up to a threshold and then falls linearly to 0 at time 1.
            // Circle 0 starts fading at 0.5, so time 0.75 gives 0.5. Circle 1 starts at 0.3, so
            // time 0.65 gives 0.35/0.7 = 0.5.
            if (time >= 0.5f) alpha1 = (1f - time) / 0.5f;
            if (time >= 0.3f) alpha2 = (1f - time) / 0.7f;

            _circles[0].Radius = Radius;
            // Both circles take the same base radius, so only their curves and alphas tell them
            // apart.
            _circles[0].Scale = OffsetScale * _animationCurveRadius01.GetEvaluate(time);
            _circles[0].Alpha = alpha1;

            _circles[1].Radius = Radius;
            _circles[1].Scale = OffsetScale * _animationCurveRadius02.GetEvaluate(time);
            _circles[1].Alpha = alpha2;
        }
    }
}
