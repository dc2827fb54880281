/*
 * Base class for a ripple circle whose tweens drive Scale, Alpha and local position, leaving Init,
 * UpdateVertex and UpdateStyle as empty hooks for subclasses. StartSpreadMotion resets scale and
 * alpha, runs a scale-up and a move back along z, and places the circle at a random point. After
 * duration plus delay it calls itself again while IsAnimationLoop is true. FadeOut clears that
 * flag and sets EnableDestroy once alpha reaches zero, so a running spread or vibration loop stops
 * at its next restart.
 */
using System;
using LyricSpeaker.Graphics;
using RSG;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class BaseCircle : BaseMotion
    {
        public Vector3 MoveVec { get; set; }
        protected int Segments { get; set; }
        public float Radius { get; set; }
        public float Scale { get; set; }
        public float Alpha { get; set; }
        /// <summary>
        /// Read at the end of each spread or vibration cycle; when false, that cycle does not start
        /// another.
        /// </summary>
        public bool IsAnimationLoop = true;
        public Material Material { get; set; }
        public RandomStartPosArea Area;

        /// <summary>
        /// Set to true when a fade-out completes or when a spread cycle ends with looping off; the
        /// shown code only sets it.
        /// </summary>
        public bool EnableDestroy = false;
        

        public virtual void Init(Transform parent, float radius, float alpha = 1f, float scale = 1f)
        {
        }

        public virtual void UpdateVertex()
        {
        }

        public virtual void UpdateStyle()
        {
        }
        
        public virtual void FadeIn(float duration, float delay)
        {
            LeanTween.value(gameObject, 0f, 1f, duration).setOnUpdate((float a) =>
            {
                Alpha = a;
            });
        }

        public virtual void FadeOut(float duration, float delay)
        {
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                LeanTween.value(gameObject, Alpha, 0f, duration)
                    .setOnUpdate((float a) => { Alpha = a; })
                    .setOnComplete(() =>
                    {
                        this.IsAnimationLoop = false;
                        this.EnableDestroy = true;                        
                    });
            });
        }

        public virtual void ScaleUp(float duration, float delay, LeanTweenType type = LeanTweenType.easeOutCubic)
        {
            LeanTween.value(gameObject, 0f, 1f, duration).setOnUpdate((float s) =>
            {
                Scale = s;
            }).setDelay(delay).setEase(type);
        }

        public virtual void MoveBack(float duration, float delay, LeanTweenType type = LeanTweenType.linear)
        {
            LeanTween.value(gameObject, 0f, 1000, duration).setOnUpdate((float z) =>
            {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
                // Alpha falls as the circle recedes, e.g. z = 250 gives alpha 0.75 and z = 1000
                // gives 0.
                Alpha = 1f - (z / 1000f);
            }).setDelay(delay).setEase(type);
        }

        public virtual void StartSpreadMotion(float duration, float delay)
        {
            Scale = 0;
            Alpha = 1f;
            UpdateStyle();
            UpdateVertex();

            // The scale-up takes the first fifth of the cycle, e.g. duration 5 gives 1 second,
            // while the move back spans the whole duration.
            ScaleUp(duration*0.2f, delay, LeanTweenType.easeOutCubic);
            MoveBack(duration, delay, LeanTweenType.linear);
            InitRandomPosition(-1f, -1f);
            // Fires once both tweens have finished, so the restart begins from a fully receded
            // circle.
            LeanTween.delayedCall(gameObject, duration + delay, () =>
            {
                if (IsAnimationLoop)
                {
                    StartSpreadMotion(duration, delay);
                    return;
                }

                EnableDestroy = true;
            });
            
        }

        public virtual void StartViblationMotion(float scaleUpRate, float duration, float delay)
        {
            LeanTween.value(gameObject, Mathf.PI, (Mathf.PI * 3), duration*0.45f).setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate((float s) =>
                {
                    // As s runs from π to 3π, sin goes 0, -1, 0, 1, 0, so with scaleUpRate 1.2 the
                    // scale dips to 0.8, peaks at 1.2 and ends at 1.
                    Scale = 1f + ((scaleUpRate - 1f) * Mathf.Sin(s));
                }).setDelay(delay).setEase(LeanTweenType.easeOutCirc).setOnComplete(() =>
                {
                    if (IsAnimationLoop)
                    {
                        this.StartViblationMotion(scaleUpRate, duration, delay);
                    }
                });
        }
        
        

        public virtual void InitRandomPosition(float seed = -1f, float randomRange = -1f)
        {
            //横方向
            float randWidth = UnityEngine.Random.Range(200f, 850f);
            randWidth = randomRange > 0 ? randomRange : randWidth;

            // The seed is redrawn in [0, 1] here, so the passed seed has no effect.
            seed = UnityEngine.Random.Range(0f, 1f);
            
            if (seed > 0)
            {
                // 1 - seed³ favours wide positions, e.g. seed 0.5 gives 0.875 and a width of
                // 756.25.
                randWidth = Mathf.Lerp(100, 850, (1 -Mathf.Pow(seed, 3)));
            }
            
            //縦方向
            float randHeight = randWidth * (LyricSpeaker.Graphics.Screen.height * 0.5f / LyricSpeaker.Graphics.Screen.width);

            float angle = 0f;
            // Picked at random each cycle but not used in the position computed below.
            Radius = UnityEngine.Random.Range(200f, 300f);

            // Each area limits the angle to one quadrant; any other value leaves the angle at 0,
            // on the positive x axis.
            switch (Area)
            {
                case RandomStartPosArea.RightTop:
                    angle = UnityEngine.Random.Range(0f, 0.5f * Mathf.PI);
                    break;

                case RandomStartPosArea.RightBottom:
                    angle = UnityEngine.Random.Range(1.5f * Mathf.PI, 2 * Mathf.PI);
                    break;

                case RandomStartPosArea.LeftBottom:
                    angle = UnityEngine.Random.Range(Mathf.PI, 1.5f * Mathf.PI);
                    break;

                case RandomStartPosArea.LeftTop:
                    angle = UnityEngine.Random.Range(0.5f * Mathf.PI, Mathf.PI);
                    break;
            }

            // A point on an ellipse whose vertical half-axis is the width scaled by half the
            // screen's height-to-width ratio.
            Vector3 pos = new Vector3(Mathf.Cos(angle) * randWidth, Mathf.Sin(angle) * randHeight, 0f);
            transform.localPosition = pos;
        }
    }
}
