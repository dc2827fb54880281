/*
 * Animates a row of five columns, each made of a center, a top and a bottom RectPrimitive. The
 * columns fade in, spread vertically and then move away. Init must run first: it builds the
 * fade-in curve, creates the fifteen rectangles and spaces the columns evenly across areaSize
 * around startPosition. StartAnimation chains FadeIn and MoveEscape in one delayed call and
 * schedules a second call that either restarts the cycle or resets positions, depending on
 * _isLoop. InitValues, FadeOut and Destroy cancel the delayed calls scheduled on this object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class IntroBMotion : BaseMotion
    {
        /// <summary>
        /// Init fills the three lists in step, so index i in each list refers to the same column.
        /// </summary>
        private List<RectPrimitive> _centers = new List<RectPrimitive>();

        private List<RectPrimitive> _tops = new List<RectPrimitive>();

        private List<RectPrimitive> _bottoms = new List<RectPrimitive>();

        /// <summary>
        /// Column count. The spacing in Init and the sine stagger in FadeIn divide by _rainNum - 1.
        /// </summary>
        private int _rainNum = 5;

        public AnimationCurve FadeInAnimationCurve = new AnimationCurve();

        /// <summary>
        /// These three curves are passed to MoveEscape as they are; nothing in this class assigns
        /// them.
        /// </summary>
        public AnimationCurve FadeOutScaleACurve;

        public AnimationCurve FadeOutAlphaACurve;

        public AnimationCurve FadeOutMoveACurve;

        private float _areaSize;

        private float _duration;

        private bool _isLoop;

        private Vector3 _startPosition;

        public void Init(Vector3 startPosition, float areaSize = 200)
        {
            // Keyframe arguments are time, value, in-tangent and out-tangent. The curve rises from
            // 0 at time 0 to 1 at time 1, and all fifteen rectangles share it.
            this.FadeInAnimationCurve.AddKey(new Keyframe(0, 0, 0.4686035f, 0.4686035f));
            var k = new Keyframe(0.35f, 0.87f, 1.08f, 1.05f);
            k.tangentMode = 1;
            this.FadeInAnimationCurve.AddKey(k);
            this.FadeInAnimationCurve.AddKey(new Keyframe(0.625f, 0.97f, 0.055f, 0.055f));
            this.FadeInAnimationCurve.AddKey(new Keyframe(1f, 1f, 0.1f, 0.1f));
            _areaSize = areaSize;
            _startPosition = startPosition;
            var color = new Color(0, 0, 0, 1);
            var x = -_areaSize / 2;
            // Example: with areaSize 200 the margin is 50, so the columns sit at x offsets -100,
            // -50, 0, 50 and 100 from startPosition.
            var margin = _areaSize / (_rainNum - 1);
            for (var i = 0; i < _rainNum; i++)
            {
                var center = MotionCycleGraphics.CreateRectPrimitive(transform, this.FadeInAnimationCurve);
                var top = MotionCycleGraphics.CreateRectPrimitive(transform, this.FadeInAnimationCurve);
                var bottom = MotionCycleGraphics.CreateRectPrimitive(transform, this.FadeInAnimationCurve);

                var position = new Vector3(x, 0) + _startPosition;
                center.transform.localPosition = position;
                top.transform.localPosition = position;
                bottom.transform.localPosition = position;

                center.StartPosition = position;
                top.StartPosition = position;
                bottom.StartPosition = position;

                center.SetColor(color);
                top.SetColor(color);
                bottom.SetColor(color);

                _centers.Add(center);
                _tops.Add(top);
                _bottoms.Add(bottom);

                x = x + margin;
            }
        }

        public void Destroy()
        {
            // Pending delayed calls on this object are cancelled first, so none of them runs after
            // the object is destroyed.
            LeanTween.cancel(gameObject);
            Object.Destroy(gameObject);
        }

        public void FadeOut()
        {
            // Cancelling this object's delayed calls also removes the pending loop check from
            // StartAnimation, so the cycle does not restart after a fade-out.
            LeanTween.cancel(gameObject);
            for (var i = 0; i < _rainNum; i++)
            {
                _centers[i].FadeOut();
                _tops[i].FadeOut();
                _bottoms[i].FadeOut();
            }
        }

        private void InitValues()
        {
            // Dropping pending calls here means a repeated StartAnimation replaces the earlier
            // schedule instead of running two cycles side by side.
            LeanTween.cancel(gameObject);

            for (var i = 0; i < _rainNum; i++)
            {
                _centers[i].InitPosition();
                _tops[i].InitPosition();
                _bottoms[i].InitPosition();
            }
        }

        /// <summary>
        /// FadeInする
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        public IntroBMotion FadeIn(float duration)
        {
            // The stagger factor 1 - sin(π·i/4) is 1 at both ends and about 0 in the middle. So
            // the center column moves first and the outer columns last, symmetrically. With
            // duration 1 the first phase is 0.3; column 0 gets d = 0.15 and column 2 gets d = 0.
            var firstMoveDuration = duration * 0.3f;
            var secondMoveDuration = duration * 0.7f;
            for (var i = 0; i < _rainNum; i++)
            {
                var d = firstMoveDuration * 0.5f * (1 - Mathf.Sin(Mathf.PI / (_rainNum - 1f) * i));
                // The two arguments always sum to firstMoveDuration.
                _centers[i].FadeIn(firstMoveDuration - d, d);
                _tops[i].FadeIn(firstMoveDuration - d, d);
                _bottoms[i].FadeIn(firstMoveDuration - d, d);

                // Continuing the example with secondMoveDuration 0.7: column 0 gets d2 = 0.15 +
                // 0.07 + 0.14 = 0.36, and column 2 gets 0.07. Again, the pair of values passed to
                // MoveY sums to 0.7.
                var d2 = d + secondMoveDuration * 0.1f + secondMoveDuration * 0.2f * (1 - Mathf.Sin(Mathf.PI / (_rainNum - 1f) * i));
                // For areaSize 200 the scale goes from (4, about 22.2) to (4, about 28.6).
                var startScale = new Vector3(4, _areaSize / 9f);
                var endScale = new Vector3(4, _areaSize / 7f);
                _centers[i].MoveY(0, secondMoveDuration - d2, d2, startScale, endScale);
                // Top and bottom get targets of plus and minus half of areaSize; the center gets
                // 0.
                _tops[i].MoveY(_areaSize / 2, secondMoveDuration - d2, d2, startScale, endScale);
                _bottoms[i].MoveY(-_areaSize / 2, secondMoveDuration - d2, d2, startScale, endScale);
            }

            return this;
        }

        /// <summary>
        /// 逃げる動きをさせる
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        public IntroBMotion MoveEscape(float duration, float delay)
        {
            for (var i = 0; i < _rainNum; i++)
            {
                // Every rectangle gets the same distance, 0.8 of areaSize (160 for 200), the same
                // timing and the same curves.
                _centers[i].MoveEscape(_areaSize * 0.8f, duration, delay, FadeOutMoveACurve, FadeOutScaleACurve, FadeOutAlphaACurve);
                _tops[i].MoveEscape(_areaSize * 0.8f, duration, delay, FadeOutMoveACurve, FadeOutScaleACurve, FadeOutAlphaACurve);
                _bottoms[i].MoveEscape(_areaSize * 0.8f, duration, delay, FadeOutMoveACurve, FadeOutScaleACurve, FadeOutAlphaACurve);
            }

            return this;
        }

        public void StartAnimation(float duration, float delay)
        {
            this._duration = duration;
            InitValues();
            // FadeIn takes the first 35 percent of duration and MoveEscape the remaining 65
            // percent, delayed by that 35 percent. So the whole motion spans delay to delay +
            // duration.
            LeanTween.delayedCall(gameObject, delay, () => { FadeIn(duration * 0.35f).MoveEscape(duration * 0.65f, duration * 0.35f); });
            LeanTween.delayedCall(
                gameObject,
                (duration + delay) * 1.1f,
                () =>
                {
                    if (_isLoop)
                    {
                        StartAnimation(_duration, 0);
                    }
                    else
                    {
                        InitValues();
                    }
                }
            );
        }

        public void Pause()
        {
            // _isLoop is cleared before FadeOut so that nothing can restart the cycle.
            _isLoop = false;
            FadeOut();
        }

        public void Restart()
        {
        }
    }
}
