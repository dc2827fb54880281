/*
 * Drives a looping rain effect made of several RainPrimitive objects that all share four animation
 * curves. Init builds the curves and the primitives, and it must run before StartAnimation, Pause
 * or Restart, because all three walk the primitive list. StartAnimation and Restart use LeanTween
 * to schedule each primitive's first pass at staggered, slightly randomised delays. After that,
 * each primitive keeps looping by itself while its IsLoop flag is set. Pause clears those flags,
 * so running passes finish and waiting ones are cancelled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Cycle
{
    public class IntroA : BaseIntro
    {
        /// <summary>
        /// Filled by Init and null until then, so the other methods depend on Init having been
        /// called.
        /// </summary>
        private List<RainPrimitive> _rainPrimitives;

        public float Duration;

        /// <summary>
        /// Every primitive receives these curve instances by reference, so changing one at run time
        /// changes it for all primitives.
        /// </summary>
        public AnimationCurve LineInAnimationCurve;
        public AnimationCurve LineOutAnimationCurve;
        public AnimationCurve CircleAnimationCurve;
        public AnimationCurve CircleFadeOutAnimationCurve;

        /// <summary>
        /// num sets how many primitives are created; the default 4 gives four rain lines.
        /// </summary>
        public void Init(int num = 4)
        {
            // 0 0 0 1 1
            // 0.1419078 0.7676264 4.376979 4.376979
            // 0.2673455 0.9735515 0.1296401 0.1296401
            // 0.6266194 0.9944543 0.01341105 0.01341105
            // 1.001 1.003137 -0.04681109 -0.04681109
            LineInAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>
            {
                new List<float> { 0, 0, 0, 1, 1 },
                new List<float> { 0, 0.1419078f, 0.7676264f, 4.376979f, 4.376979f },
                new List<float> { 0, 0.2673455f, 0.9735515f, 0.1296401f, 0.1296401f },
                new List<float> { 0, 0.6266194f, 0.9944543f, 0.01341105f, 0.01341105f },
                new List<float> { 0, 1.001f, 1.003137f, -0.04681109f, -0.04681109f },
            });
            // 0 0 0 0.07470491 0.07470491
            // 0 0.1755982 0.0709065 0.6238674 0.6238674
            // 0 0.2754079 0.8726592 2.77764 2.77764
            // 0 0.3451104 0.967806 0.4298241 0.4298241
            // 0 0.5352333 1.005415 0.04697929 0.04697929
            LineOutAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>
            {
                new List<float> { 0, 0, 0, 0.07470491f, 0.07470491f },
                new List<float> { 0, 0.1755982f, 0.0709065f, 0.6238674f, 0.6238674f },
                new List<float> { 0, 0.2754079f, 0.8726592f, 2.77764f, 2.77764f },
                new List<float> { 0, 0.3451104f, 0.967806f, 0.4298241f, 0.4298241f },
                new List<float> { 0, 0.5352333f, 1.005415f, 0.04697929f, 0.04697929f },
            });
            // 0 0.2117808 0 5.912009 5.912009 
            // 0 0.3586625 0.719465 2.709655 2.709655 
            // 1 0.4959354 0.9280042 0.187419 0.5097781 
            // 1 0.6529614 0.9644672 0.1737475 0.1737475 
            // 0 1 1 0.07120257 0.07120257
            CircleAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>
            {
                new List<float> { 0, 0.2117808f, 0, 5.912009f, 5.912009f },
                new List<float> { 0, 0.3586625f, 0.719465f, 2.709655f, 2.709655f },
                new List<float> { 1, 0.4959354f, 0.9280042f, 0.187419f, 0.5097781f },
                new List<float> { 1, 0.6529614f, 0.9644672f, 0.1737475f, 0.1737475f },
                new List<float> { 0, 1, 1, 0.07120257f, 0.07120257f },
            });
            // 0 0.3049999 0 -0.09912746 -0.09912746
            // 0 0.9541016 1 0.8087649 0.8087649
            CircleFadeOutAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>
            {
                new List<float> { 0, 0.3049999f, 0, -0.09912746f, -0.09912746f },
                new List<float> { 0, 0.9541016f, 1, 0.8087649f, 0.8087649f },
            });

            IsLoop = true;
            _rainPrimitives = new List<RainPrimitive>();
            // Each primitive is created under this object's transform. With num 0 the list stays
            // empty and the later loops do nothing.
            for (var i = 0; i < num; i++)
            {
                var rain = MotionCycleGraphics.CreateRainPrimitive(transform);
                rain.LineInAnimationCurve = LineInAnimationCurve;
                rain.LineOutAnimationCurve = LineOutAnimationCurve;
                rain.CircleAnimationCurve = CircleAnimationCurve;
                rain.CircleFadeOutAnimationCurve = CircleFadeOutAnimationCurve;
                _rainPrimitives.Add(rain);
            }
        }

        /// <summary>
        /// duration is kept in Duration because Restart reuses it for its stagger.
        /// </summary>
        public override void StartAnimation(float duration, float delay)
        {
            Duration = duration;
            IsLoop = true;
            foreach (var rainPrimitive in _rainPrimitives)
            {
                rainPrimitive.IsLoop = true;
                var start = new Vector3(
                    UnityEngine.Random.Range(100f, 800f),
                    UnityEngine.Random.Range(100f, 400f)
                );
                // The direction (-1,-1), normalised, places the end 500 units down and to the left
                // of the start, about 353.6 on each axis. For example, a start of (400, 300) ends
                // near (46.4, -53.6).
                var 斜め = new Vector3(-1, -1).normalized;
                var end = start + 斜め * 500;
                // The closure captures this iteration's primitive, start and end. The call is
                // scheduled on the primitive's own gameObject so that Pause can cancel it there.
                LeanTween.delayedCall(rainPrimitive.gameObject, delay, () => { rainPrimitive.StartAnimation(duration, start, end); });
                // Each next primitive starts 80 to 100 percent of Duration/(count-1) later. With
                // Duration 4 and four primitives the gap is about 1.07 to 1.33, so the first
                // passes spread over roughly one Duration. The increment after the last primitive
                // is never used.
                delay += Duration / (_rainPrimitives.Count - 1) * UnityEngine.Random.Range(0.8f, 1f);
            }
        }

        /// <summary>
        /// Clears every loop flag, so primitives in the middle of a pass finish it and then park
        /// their line. Primitives that are not animating are only waiting on a delayed call;
        /// cancelling all tweens on their gameObject drops that call, so they never start again.
        /// </summary>
        public override void Pause()
        {
            IsLoop = false;
            foreach (var rainPrimitive in _rainPrimitives)
            {
                rainPrimitive.IsLoop = false;
                if (!rainPrimitive.IsAnimation)
                {
                    LeanTween.cancel(rainPrimitive.gameObject);
                }
            }
        }

        /// <summary>
        /// Pressing the D key passes all four curves, each with its own label, to
        /// MotionCycleGraphics.DebugLogAnimationCurve.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown("d"))
            {
                MotionCycleGraphics.DebugLogAnimationCurve(LineInAnimationCurve, "line in");
                MotionCycleGraphics.DebugLogAnimationCurve(LineOutAnimationCurve, "line out");
                MotionCycleGraphics.DebugLogAnimationCurve(CircleAnimationCurve, "circle in");
                MotionCycleGraphics.DebugLogAnimationCurve(CircleFadeOutAnimationCurve, "circle out");
            }
        }

        /// <summary>
        /// Unlike StartAnimation, the first primitive starts at once, start heights reach up to
        /// 450, and every pass uses a fixed duration of 1.6. The stagger still uses Duration from
        /// the last StartAnimation call or as set on the field; when Duration is 0, all primitives
        /// start together.
        /// </summary>
        public override void Restart()
        {
            IsLoop = true;
            var delay = 0f;
            foreach (var rainPrimitive in _rainPrimitives)
            {
                rainPrimitive.IsLoop = true;
                var start = new Vector3(
                    UnityEngine.Random.Range(100f, 800f),
                    UnityEngine.Random.Range(100f, 450f)
                );
                var 斜め = new Vector3(-1, -1).normalized;
                var end = start + 斜め * 500;
                LeanTween.delayedCall(rainPrimitive.gameObject, delay, () => { rainPrimitive.StartAnimation(1.6f, start, end); });
                delay += Duration / (_rainPrimitives.Count - 1) * UnityEngine.Random.Range(0.8f, 1f);
            }
        }
    }
}
