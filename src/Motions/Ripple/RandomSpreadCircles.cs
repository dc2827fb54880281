/*
 * A LineCircle that appears at a random point in one quarter turn, grows its radius quickly, and
 * fades over Duration while sliding in Z. When IsLoop is set it restarts at a new random spot.
 * Start turns off EnableForceRemove, so FadeOut only sets StandByDestroy and the object is
 * destroyed when its current cycle ends. The base Init must have run before Start, which reads
 * LineCircleObj.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class RandomSpreadCircles : LineCircle
    {
        private Transform _transform;
        private bool IsFadeOut { get; set; } = false;

        public FadeInRandomCircleArea Area = FadeInRandomCircleArea.RightTop;

        public void Start()
        {
            LineCircleObj.layer = this.gameObject.layer;

            EnableForceRemove = false;
            StandByDestroy = false;
        }

        public void SetLoop(bool loop)
        {
            IsLoop = loop;
        }

        public void StartAnimation(float duration, float delay, float seed = -1f)
        {
            Duration = duration;
            Delay = delay;

            IsFadeOut = false;
            Radius = 0;
            Alpha = 0;
            transform.localScale = Vector3.one;

            // The incoming seed is overwritten with a fresh random value. Above zero, the offset
            // follows 1 − seed³ from 850 at seed 0 down to 100 at seed 1, so most circles land far
            // out. For example, seed 0.5 gives 0.875 and an offset of about 756.
            var offset = UnityEngine.Random.Range(100f, 850f);
            seed = UnityEngine.Random.Range(0, 1f);
            if (seed > 0f)
            {
                offset = Mathf.Lerp(100f, 850f, 1f - Mathf.Pow(seed, 3f));
            }
            var x = offset;
            var y = LyricSpeaker.Graphics.Screen.height * 0.5f;
            // y is half the screen height, and y2 scales the offset by height/(2·width), so the
            // vertical reach follows the screen's aspect.
            var y2 = offset * (y / LyricSpeaker.Graphics.Screen.width);

            var angle = 0f;
            // The random 0.2–0.4 size shrinks by up to 30% as vertical reach grows, giving a
            // factor of 0.7 when y2 equals half the height. Any y2 under 200 counts as 200.
            var scale = UnityEngine.Random.Range(0.2f, 0.4f) * (1 - Mathf.Max(y2, 200f) / y * 0.3f);

            switch (Area)
            {
                case FadeInRandomCircleArea.RightTop:
                    angle = UnityEngine.Random.Range(0, Mathf.PI / 2);
                    break;

                case FadeInRandomCircleArea.RightBottom:
                    angle = UnityEngine.Random.Range(Mathf.PI / 2, Mathf.PI);
                    break;

                case FadeInRandomCircleArea.LeftBottom:
                    angle = UnityEngine.Random.Range(Mathf.PI, Mathf.PI * 1.5f);
                    break;

                case FadeInRandomCircleArea.LeftTop:
                    angle = UnityEngine.Random.Range(Mathf.PI * 1.5f, Mathf.PI * 2);
                    break;
            }

            transform.localPosition = new Vector3(Mathf.Cos(angle) * x, Mathf.Sin(angle) * y2, 0);

            var scaleUpDuration = Duration * 0.2f;

            // Everything waits for Delay. The Z move finishing marks the cycle as done, which lets
            // Update restart it or destroys the object if StandByDestroy was set meanwhile.
            LeanTween.delayedCall(Delay, () =>
            {
                LeanTween.value(gameObject, 0, 1, scaleUpDuration).setEase(LeanTweenType.easeOutCirc)
                    .setOnUpdate(s =>
                    {
                        // The radius eases out to the chosen scale over the first 20% of Duration,
                        // and an enabled center dot grows to 0.05 alongside it.
                        setRadius(scale * s);

                        if (IsCenterDot == 1)
                        {
                            CenterDotRadius = 0.05f * s;
                        }

                    });

                LeanTween.value(gameObject, 1.0f, 0.0f, Duration)
                    .setOnUpdate(a =>
                    {
                        this.Alpha = a;
                    });

                LeanTween.moveLocalZ(gameObject, 1000, Duration)
                .setOnComplete(() =>
                {
                    IsFadeOut = true;
                    if (StandByDestroy)
                    {
                        Destroy(gameObject);
                    }
                });
            });

            InitStyle();
        }

        private void Update()
        {
            InitStyle();
            // A looping circle restarts with the stored Duration and Delay, so each repeat waits
            // Delay again and picks a new position and size.
            if (IsLoop && IsFadeOut)
            {
                Debug.Log("start loop");
                StartAnimation(Duration, Delay);
            }
            InitStyle();
        }
    }
}
