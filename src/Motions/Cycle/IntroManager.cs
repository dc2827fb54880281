/*
 * Alternates between two intro animations, IntroA and IntroB, on a self-scheduling timer.
 * BaseIntro is the common surface of start, pause and restart hooks, which are no-ops unless
 * overridden. Init must create both intros first, because the start paths call Pause on IntroB
 * unconditionally. Pause stops both intros and destroys IntroA six seconds later, and StartA
 * recreates it if needed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class BaseIntro : MonoBehaviour
    {
        public virtual bool IsLoop { get; set; }

        public virtual void StartAnimation(float duration, float delay) { }
        public virtual void Pause() { }
        public virtual void Restart() { }
    }

    public class IntroManager : MonoBehaviour
    {
        private BaseIntro _currentIntro;

        private List<System.Type> _introType;
        IntroA _introA;
        IntroB _introB;

        public void Init()
        {
            _introA = MotionCycleGraphics.CreateIntroA(transform);
            _introB = MotionCycleGraphics.CreateIntroB(transform);
        }

        /// <summary>
        /// IntroA's duration is capped at 1.6 s. IntroB is paused first so the two never run
        /// together.
        /// </summary>
        private void StartA(float duration, float delay = 0f)
        {
            if (_introA == null)
            {
                _introA = MotionCycleGraphics.CreateIntroA(transform);
            }
            _introB.Pause();
            _introA.StartAnimation(Mathf.Min(duration, 1.6f), delay);
        }

        private void StartB(float duration, float delay = 0f)
        {
            if (_introA != null)
            {
                _introA.Pause();
            }
            _introB.StartAnimation(duration, delay);
        }

        bool _isLoop = true;
        /// <summary>
        /// If num is -1, the intro is chosen at random; 0 means IntroA and 1 means IntroB. After 4
        /// s (for A) or 9.5 s (for B), the method calls itself with the other intro. For example, A
        /// at delay 0 leads to B with delay 1 after 4 s, then A with delay 0 after 9.5 s. Any other
        /// num starts nothing but still schedules A after 9.5 s.
        /// </summary>
        public void StartAnimation(float delay = 0f, int num = -1)
        {
            // Dropping earlier scheduled calls keeps only one chain pending.
            LeanTween.cancel(gameObject);

            int _num = num;

            if (_num == -1)
            {
                if (Random.Range(0, 2) == 0)
                {
                    _num = 0;
                    StartA(1.6f, delay);
                }
                else
                {
                    _num = 1;
                    StartB(4f, delay);
                }
            }
            else if (_num == 0) StartA(1.6f, delay);
            else if (_num == 1) StartB(4f, delay);

            float nextDuration = _num == 0 ? 4f : 9.5f;
            _isLoop = true;
            int nextnum = _num == 1 ? 0 : 1;
            LeanTween.delayedCall(gameObject, nextDuration, () =>
            {
                Debug.Log(_isLoop);
                StartAnimation(_num == 0 ? 1 : 0, nextnum);
            });

        }

        public void Pause()
        {
            _isLoop = false;
            _introB.Pause();
            if (_introA != null) _introA.Pause();

            LeanTween.cancel(gameObject);

            // Destroys IntroA six seconds after the pause, presumably to let its fade-out play.
            // StartA recreates it later if needed.
            LeanTween.delayedCall(gameObject, 6f, () =>
            {
                if (_introA != null) Destroy(_introA.gameObject);
                _introA = null;
            });
        }
    }
}
