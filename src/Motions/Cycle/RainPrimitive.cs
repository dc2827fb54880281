/*
 * Draws one rain drop as a dash line that shoots from a start point to an end point and then
 * vanishes, while a circle spreads and fades at the end point. StartAnimation runs the line and
 * circle tweens for one pass and schedules a callback at its end. While IsLoop is set, that
 * callback waits a short random time and starts a new pass at a random position; otherwise it
 * parks the line at -999. IsAnimation is true during a pass and false while waiting, which
 * IntroA.Pause uses to decide what to cancel. The four curves must be assigned before
 * StartAnimation.
 */
using System;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class RainPrimitive : MonoBehaviour
    {
        public DashLine DashLine { get; set; }

        public LineCircle LineCircle { get; set; }

        public AnimationCurve LineInAnimationCurve;

        public AnimationCurve LineOutAnimationCurve;

        public AnimationCurve CircleAnimationCurve;

        public AnimationCurve CircleFadeOutAnimationCurve;

        public bool IsLoop { get; set; }

        public bool IsAnimation { get; set; }

        public void Init()
        {
            IsAnimation = false;
            IsLoop = true;
            DashLine = MotionCycleGraphics.CreateDashLine(transform);
            // Both ends start at the same far-away point, so nothing shows until the first pass
            // sets real positions.
            DashLine.Init(new Vector3(-999, -999), new Vector3(-999, -999, 0));
            LineCircle = MotionCycleGraphics.CreateLineCircle(transform);
        }

        public void StartAnimation(float duration, Vector3 start, Vector3 end, float radius = 0)
        {
            // Alpha is reset to 1 because the previous pass may have set it to 0. Both ends begin
            // at start, so the line starts with zero length.
            DashLine.Alpha = 1;
            DashLine.Start = start;
            DashLine.End = start;

            // The head follows LineInAnimationCurve and the tail follows LineOutAnimationCurve
            // over the same span, so the line grows and then shrinks as the tail catches up.
            LeanTween
                .value(gameObject, 0, 1, duration)
                .setOnUpdate((float value) => { DashLine.End = Vector3.Lerp(start, end, LineInAnimationCurve.Evaluate(value)); });
            LeanTween
                .value(gameObject, 0, 1, duration)
                .setOnUpdate((float value) =>
                {
                    DashLine.Start = Vector3.Lerp(start, end, LineOutAnimationCurve.Evaluate(value));
                    // Once the tail's curve value passes 0.98, the line is hidden for the rest of
                    // this pass.
                    if (LineOutAnimationCurve.Evaluate(value) > 0.98f)
                    {
                        DashLine.Alpha = 0;
                    }
                });

            // MainLineScale tweens from 1 - LineIn(0) to 1 - LineIn(1), starting after the first
            // 20 percent of the pass.
            LeanTween
                .value(gameObject, 0, 1, duration * 0.8f)
                .setOnUpdate((float value) => { DashLine.MainLineScale = 1 - LineInAnimationCurve.Evaluate(value); })
                .setDelay(duration * 0.2f);

            // 円の出現アニメーション

            LineCircle.InitValues();
            LineCircle.transform.localPosition = end;
            // The callers here omit radius, so the circle size is picked at random between 150 and
            // 200.
            var targetRadius = radius <= 0 ? UnityEngine.Random.Range(150f, 200f) : radius;
            LineCircle.StartSpread(targetRadius, duration, 0f, CircleAnimationCurve);
            LineCircle.FadeOut(duration, 0, CircleFadeOutAnimationCurve);

            // のループ
            LeanTween.delayedCall(gameObject, duration, () =>
            {
                if (IsLoop)
                {
                    // IsAnimation turns false before the wait, so IntroA.Pause cancels the pending
                    // restart instead of letting it run.
                    IsAnimation = false;
                    RestartRandomPosition(duration, UnityEngine.Random.Range(duration * 0.1f, duration * 0.3f));
                }
                else
                {
                    DashLine.Start = new Vector3(-999, -999, -999);
                    DashLine.End = new Vector3(-999, -999, -999);
                }
            });

            // Set after all tweens are scheduled; it stays true until the end-of-pass callback.
            IsAnimation = true;
        }

        public void RestartRandomPosition(float duration, float delay = 0)
        {
            LineCircle.InitValues();

            var start = new Vector3(
                UnityEngine.Random.Range(-300f, 800f),
                UnityEngine.Random.Range(200f, 500f)
            );
            var 斜め = new Vector3(-1, -1).normalized;
            var end = start + 斜め * UnityEngine.Random.Range(650f, 400f);
            // The wait is scheduled on this gameObject, so cancelling its tweens also drops the
            // pending pass.
            LeanTween.delayedCall(gameObject, delay, () => { StartAnimation(duration, start, end); });
        }
    }
}
