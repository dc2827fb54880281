/*
 * A LineCircle that pulses its scale once per cycle and repeats while IsLoop is set, drifting by
 * MoveVec every frame. Its own Update destroys it once StandByDestroy is set and Alpha is exactly
 * zero.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class VibrationCircle : LineCircle
    {
        public bool IsAnimationComplete = false;
        public float ScaleUpRate = 1.05f;
        public Vector3 MoveVec = Vector3.zero;

        public void Start()
        {
            InitStyle();
        }

        public void SetLoop(bool loop)
        {
            IsLoop = loop;
        }

        public void StartAnimation(float duration, float delay, float scale, float scaleUpRate = 1.05f)
        {
            ScaleUpRate = scaleUpRate;

            IsAnimationComplete = false;
            Duration = duration;
            Delay = delay;
            BaseScale = new Vector3(scale, scale, scale);
            transform.localScale = BaseScale;

            // The phase runs from π to 3π, so the sine first goes negative. The circle shrinks by
            // (ScaleUpRate − 1) of BaseScale, swells by the same amount, and settles back; at 1.05
            // that is ±5%.
            LeanTween.value(gameObject, Mathf.PI, Mathf.PI * 3f, duration * 0.45f)
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate(s =>
                {
                    transform.localScale = BaseScale + BaseScale * (ScaleUpRate - 1f) * Mathf.Sin(s);
                }).setDelay(Delay).setEase(LeanTweenType.easeOutCirc);

            // The cycle is flagged complete after duration, counted from this call, and Update
            // then restarts it when looping.
            LeanTween.delayedCall(duration, () =>
            {
                IsAnimationComplete = true;
            });
        }

        public void FadeIn(float duration, float delay)
        {
            LeanTween.value(gameObject, 0f, 1f, duration).setOnUpdate(v =>
            {
                Alpha = v;
            }).setDelay(delay);
        }

        void Update()
        {
            InitStyle();

            if (IsLoop && IsAnimationComplete)
            {
                // Restarting passes BaseScale.x, so every repeat keeps the scale from the first
                // start.
                StartAnimation(Duration, Delay, BaseScale.x, ScaleUpRate);
            }

            // When EnableForceRemove is off, FadeOut only sets StandByDestroy, and destruction
            // waits here for Alpha to be exactly 0.
            if (StandByDestroy && Alpha == 0)
            {
                Destroy(gameObject);
            }

            // MoveVec is added in world space once per frame, so the drift speed depends on frame
            // rate.
            this.transform.position += MoveVec;
        }
    }
}
