/*
 * Runs one looping variant of the intro animation by spawning IntroBMotion children and restarting
 * them on a timer. Init builds three animation curves and sets IsLoop; every child created later
 * receives these same curve instances. StartAnimation destroys the previous children, spawns a new
 * random layout, starts each child, and schedules itself to run again on this object. Pause
 * cancels that pending restart, clears IsLoop and fades the current children out, but leaves them
 * in place; the next StartAnimation destroys them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class IntroB : BaseIntro
    {
        public AnimationCurve FadeOutScaleACurve;
        public AnimationCurve FadeOutAlphaACurve;
        public AnimationCurve FadeOutMoveACurve;
        private List<IntroBMotion> _motions = new List<IntroBMotion>();
        /// <summary>
        /// Must run before StartAnimation, because GenerateMotions hands these curves to each new
        /// child.
        /// </summary>
        public void Init()
        {
            // The scale and move curves are built from identical key data, so the two transforms
            // follow the same timing.
            FadeOutScaleACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>()
            {
                new List<float>() { 0f / 20f, 0f / 20f, 0f / 20f, 0.14164f, 0.14164f},
                new List<float>() { 0f / 20f, 0.4797402f, 0.8022283f, 1.398566f, 1.398566f},
                new List<float>() { 0f / 20f, 1f, 1f, 0.1062313f, 0.1062313f},
            });
            FadeOutAlphaACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>()
            {
                new List<float>() { 0f / 20f, 0.09559631f, 1f, -3.569351f, -3.569351f },
                new List<float>() { 0f / 20f, 1f, 0f, 0.06997535f, 0.06997535f },
            });
            FadeOutMoveACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>()
            {
                new List<float>() { 0f / 20f, 0f / 20f, 0f / 20f, 0.14164f, 0.14164f},
                new List<float>() { 0f / 20f, 0.4797402f, 0.8022283f, 1.398566f, 1.398566f},
                new List<float>() { 0f / 20f, 1f, 1f, 0.1062313f, 0.1062313f},
            });

            IsLoop = true;
        }

        /// <summary>
        /// Destroys every child from the previous cycle so that children do not pile up across
        /// loops.
        /// </summary>
        private void Clear()
        {
            foreach (var anim in _motions)
            {
                anim.Destroy();
            }
            _motions.Clear();
        }

        /// <summary>
        /// Picks one of two layouts with equal odds. One layout is a single child at the centre,
        /// sized randomly between 300 and 480. The other is two children at fixed offsets, given
        /// 350 and 200 as the second Init argument.
        /// </summary>
        private void GenerateMotions()
        {
            if (Random.Range(0, 2) == 0)
            {
                var enter = Constants.CreateGameObject(transform, "introB").AddComponent<IntroBMotion>();
                enter.FadeOutScaleACurve = FadeOutScaleACurve;
                enter.FadeOutAlphaACurve = FadeOutAlphaACurve;
                enter.FadeOutMoveACurve = FadeOutMoveACurve;
                enter.Init(Vector3.zero, Random.Range(300f, 480f));
                _motions.Add(enter);
            }
            else
            {
                var enterLeft = Constants.CreateGameObject(transform, "introB").AddComponent<IntroBMotion>();
                enterLeft.FadeOutScaleACurve = FadeOutScaleACurve;
                enterLeft.FadeOutAlphaACurve = FadeOutAlphaACurve;
                enterLeft.FadeOutMoveACurve = FadeOutMoveACurve;
                enterLeft.Init(new Vector3(-220, 50, 0), 350);
                _motions.Add(enterLeft);

                var enterRight = Constants.CreateGameObject(transform, "introB").AddComponent<IntroBMotion>();
                enterRight.FadeOutScaleACurve = FadeOutScaleACurve;
                enterRight.FadeOutAlphaACurve = FadeOutAlphaACurve;
                enterRight.FadeOutMoveACurve = FadeOutMoveACurve;
                enterRight.Init(new Vector3(270, -200, 0), 200);
                _motions.Add(enterRight);
            }
        }

        /// <summary>
        /// Pressing D prints the three curves through MotionCycleGraphics.DebugLogAnimationCurve.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown("d"))
            {
                MotionCycleGraphics.DebugLogAnimationCurve(FadeOutScaleACurve, "FadeOutScaleACurve");
                MotionCycleGraphics.DebugLogAnimationCurve(FadeOutAlphaACurve, "FadeOutAlphaACurve");
                MotionCycleGraphics.DebugLogAnimationCurve(FadeOutMoveACurve, "FadeOutMoveACurve");
            }
        }

        public override void StartAnimation(float duration, float delay)
        {
            Clear();
            GenerateMotions();

            IsLoop = true;
            foreach (var motion in _motions)
            {
                motion.StartAnimation(duration, delay);
            }

            // The restart fires 0.05 s after the children should finish. For example, duration 4
            // and delay 1 schedule it at 5.05 s. It is tied to this gameObject, so Pause can
            // cancel it.
            LeanTween.delayedCall(gameObject, duration + delay + 0.05f, () =>
            {
                // IsLoop is checked again here so that a Pause that clears the flag also stops the
                // chain.
                if (IsLoop) StartAnimation(duration, delay);
            });
        }

        public override void Pause()
        {
            // Cancels every LeanTween on this object, which drops the pending restart before the
            // children fade out.
            LeanTween.cancel(gameObject);

            IsLoop = false;

            foreach (var motion in _motions)
            {
                motion.FadeOut();
            }
        }

        public override void Restart()
        {

        }
    }
}
