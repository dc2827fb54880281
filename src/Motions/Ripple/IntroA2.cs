/*
 * Builds and plays the IntroA2 ripple. It places two DoubleCircle pairs on opposite sides, each
 * following a shared 0–1 Timeline through animation-curve prefabs. It also places three line
 * circles around a wide ellipse; these scale up and pulse in alpha. Init creates everything and
 * must run before StartAnimation. StartAnimation tweens Timeline and destroys this object when the
 * tween completes. Update clamps Timeline and pushes it to each DoubleCircle every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class IntroA2 : MonoBehaviour
    {
        public float Timeline;

        readonly List<DoubleCircle> _doubleCircles = new List<DoubleCircle>();
        AnimationCurveManager _animationCurve;
        List<BaseCircle> _lineCircles = new List<BaseCircle>();

        public void Init()
        {
            var radius = 300f;
            var dir = new Vector3(1, -1, 1);
            var animationCurveGameObject = Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_IntroA2"),
                Vector3.zero, Quaternion.identity) as GameObject;
            _animationCurve = animationCurveGameObject.GetComponent<AnimationCurveManager>();
            _animationCurve.transform.SetParent(this.transform);

            // Both radius curves are shared by the two DoubleCircles, so the pairs animate with
            // the same curve shapes and differ only by their random OffsetScale.
            var animationCurveRadius01GameObject = Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_IntroA2_Radius01",
                    typeof(GameObject)), Vector3.zero, Quaternion.identity) as
                GameObject;

            var animationCurveRadius01 = animationCurveRadius01GameObject.GetComponent<AnimationCurveManager>();
            animationCurveRadius01.transform.SetParent(this.transform);

            var animationCurveRadius02GameObject = Instantiate(Resources.Load("Motions/Ripple/AnimationCurve_IntroA2_Radius02"),
                    Vector3.zero, Quaternion.identity) as
                GameObject;
            var animationCurveRadius02 = animationCurveRadius02GameObject.GetComponent<AnimationCurveManager>();
            animationCurveRadius02.transform.SetParent(this.transform);

            for (int i = 0; i < 2; i++)
            {
                var doubleCircle = Constants.CreateGameObject(this.transform, "circle").AddComponent<DoubleCircle>();
                doubleCircle.OffsetScale = UnityEngine.Random.Range(0.7f, 1f);

                var offsetRadius = UnityEngine.Random.Range(250f, 300f);
                // offsetY is 1 − (offsetRadius/300) × random(0–80) × dir.y. On the first pass
                // dir.y is −1, which puts it between 1 and about 81; for example, radius 300 and a
                // random 40 give 41. The second pass flips the sign and puts it between about −79
                // and 1.
                var offsetY = 1f - (offsetRadius / radius) * UnityEngine.Random.Range(0f, 80f) * dir.y;
                // The int overload of Random.Range gives 150 to 299, and dir.x puts the second
                // pair on the negative-X side.
                var offsetX = UnityEngine.Random.Range(150, 300) * dir.x;

                doubleCircle.transform.localPosition = new Vector3(offsetX, offsetY, 0);
                doubleCircle.Init(offsetRadius, animationCurveRadius01, animationCurveRadius02);

                _doubleCircles.Add(doubleCircle);

                // Negating both axes mirrors the second pair through the origin from the first.
                dir = new Vector3(dir.x * -1f, dir.y * -1f, 1f);
            }

            // Each of the three circles advances the angle by 2π divided by a random 2.5–3.5,
            // about a third of a turn. This spreads them around an ellipse with radius 600–750
            // that is squashed to 0.4 in Y.
            var rad = UnityEngine.Random.Range(0, Mathf.PI * 2);

            for (int i = 0; i < 3; i++)
            {
                var deltaCircle = CircleMesh.CreateLineCircleMsh(transform, UnityEngine.Random.Range(100, 200), 0);
                var deltaRad = UnityEngine.Random.Range(600f, 750f);
                var deltaX = (float)Math.Cos(rad) * deltaRad;
                var deltaY = (float)Math.Sin(rad) * deltaRad * 0.4f;

                deltaCircle.transform.localPosition = new Vector3(deltaX, deltaY, 0);
                _lineCircles.Add(deltaCircle);

                rad += Mathf.PI * 2 / UnityEngine.Random.Range(2.5f, 3.5f);
            }
        }

        public void StartAnimation(float duration = 1f)
        {
            // Timeline runs from 0 to 1 over duration, and on completion the whole GameObject is
            // destroyed.
            LeanTween.value(gameObject, 0, 1, duration)
                .setOnUpdate(t => { this.Timeline = t; })
                .setOnComplete(() =>
                {
                    Destroy(gameObject);
                });

            foreach (var circle in _lineCircles)
            {
                // Each line circle waits a random 20–50% of duration, then animates over 80% of
                // the remaining time. For example, duration 2.5 with a delay of 0.75 gives d =
                // 1.4, so the circle finishes at 2.15, before the destroy at 2.5.
                var delay = duration * UnityEngine.Random.Range(0.2f, 0.5f);
                var d = (duration - delay) * 0.8f;

                LeanTween.value(circle.gameObject, 0, 1, d)
                    .setOnUpdate(s => { circle.Scale = s; })
                    .setDelay(delay).setEase(LeanTweenType.easeOutQuint);
                // Tweening from 0 to π and taking the sine makes alpha rise to 1 at mid-tween and
                // return to 0 at the end.
                LeanTween.value(circle.gameObject, 0, Mathf.PI, d)
                    .setOnUpdate(s => { circle.Alpha = Mathf.Sin(s); })
                    .setDelay(delay);
            }
        }

        public void Update()
        {
            // The clamp keeps DoubleCircle's alpha formulas, which turn negative past time 1,
            // inside their range.
            Timeline = Mathf.Clamp(Timeline, 0, 1);
            foreach (var circle in _doubleCircles)
            {
                circle.UpdateTimeLine(Timeline);
            }
        }
    }
}
