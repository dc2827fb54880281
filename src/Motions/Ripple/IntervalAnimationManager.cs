/*
 * Plays filler ripple animations between lyric lines by picking one of four intro types at random
 * each time the previous one finishes. Update calls StartAnimation whenever no animation is
 * running and the interval has not been ended. Each call subtracts the duration it used from the
 * remaining interval time. Spawned circles are tracked in three lists so FadeOutCircles can fade
 * and forget them all in one pass. Init must supply the AnimationManager before the first
 * StartAnimation.
 */
using System;
using System.Collections.Generic;
using LyricSpeaker.Graphics;
using UnityEngine;
using UnityEngine.UI;

namespace LyricSpeaker.Motions.Ripple
{
    public class IntervalAnimationManager : MonoBehaviour
    {
        public List<LineCircle> Circles = new List<LineCircle>();
        public List<BaseCircle> SpreadCircleses = new List<BaseCircle>();
        public List<BaseCircle> VibrationCircles = new List<BaseCircle>();

        public bool IsEndInterval = false;
        public bool IsAnimation = false;

        private float _intervalDuration;
        private IntervalAnimationTypes _currentAnimationType;
        private AnimationManager _animationManager;
        public float Duration;

        public void Init(AnimationManager animationManager)
        {
            // Starting as IntroC excludes nothing from the first pick, because only IntroB and
            // IntroA2 are removed when they were the previous type.
            _currentAnimationType = IntervalAnimationTypes.IntroC;
            _animationManager = animationManager;
        }

        public void setIntervalDuration(float duration)
        {
            _intervalDuration = duration;
        }

        public void StartAnimation(float duration = 4f)
        {
            // With under 3 seconds left this only fades out the current circles over 2 seconds.
            // IsAnimation stays false, so Update calls back in on the next frame.
            if (_intervalDuration < 3f)
            {
                IsEndInterval = false;
                FadeOutCircles(2f);
                return;
            }

            IsAnimation = true;
            var randomTypes = new List<IntervalAnimationTypes>();
            randomTypes.Add(IntervalAnimationTypes.IntroA1);
            randomTypes.Add(IntervalAnimationTypes.IntroB);
            randomTypes.Add(IntervalAnimationTypes.IntroC);
            randomTypes.Add(IntervalAnimationTypes.IntroA2);


            // Removing the previous type when it was IntroB or IntroA2 keeps either of those from
            // playing twice in a row. IntroA1 and IntroC may repeat and handle that case in the
            // switch.
            if (_currentAnimationType == IntervalAnimationTypes.IntroB)
            {
                randomTypes.Remove(IntervalAnimationTypes.IntroB);
            }
            if (_currentAnimationType == IntervalAnimationTypes.IntroA2)
            {
                randomTypes.Remove(IntervalAnimationTypes.IntroA2);
            }

            var currenttype = randomTypes[UnityEngine.Random.Range(0, randomTypes.Count)];

            switch (currenttype)
            {
                case IntervalAnimationTypes.IntroC:
                    // A repeated IntroC first fades its old vibration circles over 0.5 s.
                    // FadeOutCircles then fades them again and clears the lists before new aligned
                    // ripples are added.
                    if (_currentAnimationType == IntervalAnimationTypes.IntroC)
                    {
                        SwitchVibrationCircles();
                    }
                    FadeOutCircles(duration * 0.1f);
                    VibrationCircles.AddRange(_animationManager.AlignedRippleAnimation());
                    break;
                case IntervalAnimationTypes.IntroA1:
                    // A repeated IntroA1 leaves the existing spread circles in place and adds
                    // nothing new.
                    if (_currentAnimationType != IntervalAnimationTypes.IntroA1)
                    {
                        FadeOutCircles(duration * 0.1f);
                        SpreadCircleses.AddRange(_animationManager.CreateRandomSreadCircles(transform, 8, duration * 0.5f, duration * 0.7f));
                    }
                    break;
                case IntervalAnimationTypes.IntroB:
                    // IntroB is capped at 4 seconds, and the cap is split 5%, 80% and 15% across
                    // the three arguments of the sine wave call.
                    duration = Mathf.Min(duration, 4f);
                    FadeOutCircles(duration * 0.1f);
                    _animationManager.SinWaveAnimation(duration * 0.05f, duration * 0.8f, duration * 0.15f);
                    break;
                case IntervalAnimationTypes.IntroA2:
                    // IntroA2 is capped at 2.5 s, but the next pick is scheduled after 80% of that
                    // (2 s). The following intro therefore starts before this one destroys itself.
                    duration = Mathf.Min(duration, 2.5f);
                    FadeOutCircles(duration * 0.1f);
                    _animationManager.CreateIntroA2().StartAnimation(duration);
                    duration *= 0.8f;
                    break;
            }

            _currentAnimationType = currenttype;

            // IsAnimation clears after the chosen, possibly capped, duration so Update can start
            // the next pick. That same duration is then charged against the remaining interval.
            LeanTween.delayedCall(gameObject, duration, () => { IsAnimation = false; });
            _intervalDuration -= duration;
        }

        public void SwitchVibrationCircles()
        {
            foreach (var circle in VibrationCircles)
            {
                circle.FadeOut(0.5f, 0);
            }
        }

        /// <summary>
        /// Fades every tracked circle and then clears all three lists, so the manager drops its
        /// references while the circles' own fades run.
        /// </summary>
        public void FadeOutCircles(float duration = 0, float delay = 0)
        {
            foreach (var circle in Circles)
            {
                circle.FadeOut(duration, delay);
            }

            foreach (var circle in SpreadCircleses)
            {
                circle.FadeOut(duration, delay);
            }

            foreach (var circle in VibrationCircles)
            {
                circle.FadeOut(duration, delay);
            }

            SpreadCircleses.Clear();
            VibrationCircles.Clear();
            Circles.Clear();
        }

        public void FadeOut(float duration = 0.5f, float delay = 0)
        {
            FadeOutCircles(duration, delay);
        }

        public void NextAnimation()
        {
        }

        public void Update()
        {
            if (!IsAnimation && !IsEndInterval)
            {
                StartAnimation(6f);
            }
            // Pressing the D key destroys every child object under this GameObject.
            if (Input.GetKeyDown("d"))
            {
                foreach (Transform child in gameObject.transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }
}
