/*
 * Pairs two Slash children that start at this object's origin and are moved and faded together.
 * Open slides them apart in local x, FadeOut retracts the left slash toward its lower end and the
 * right slash toward its upper end, and Move tweens the whole pair in world space. Init must run
 * before any other call.
 */
using UnityEngine;
using Slash = LyricSpeaker.Motions.Cycle.Slash;

namespace LyricSpeaker.Motions.Cycle
{
    public class SlashMotion : MonoBehaviour
    {
        private Slash _left;
        private Slash _right;

        public SlashMotion Init(float height = 200f) 
        {
            // Both slashes use a fixed size of 300.
            _left = Constants.CreateGameObject(transform, "slash").AddComponent<Slash>().Init(300f);
            _right = Constants.CreateGameObject(transform, "slash").AddComponent<Slash>().Init(300f);
            InitValues();
            return this;
        }

        public void InitValues()
        {
            _left.transform.localPosition = new Vector3(0, 0, 0);
            _right.transform.localPosition = new Vector3(0, 0, 0);
        }

        public void Fadein(float duration)
        {
            _left.FadeIn(duration);
            _right.FadeIn(duration);
        }

        public void Move(Vector3 start, Vector3 to, float duration, AnimationCurve curve = null)
        {
            this.transform.position = start;
            LeanTween.value(gameObject, 0, 1, duration)
                .setOnUpdate((float v) =>
                {
                    this.transform.position = curve == null ? Vector3.Lerp(start, to, v) : Vector3.Lerp(start, to, curve.Evaluate(v)); ;
                });
        }

        public void Open(float width, float duration, AnimationCurve curv = null)
        {
            // Resets both slashes to the origin first, so each call opens from the center.
            InitValues();
            _left.MoveX(-width, duration, curv);
            _right.MoveX(width, duration, curv);
        }

        public void FadeOut(float duration, float delay = 0f, AnimationCurve curve = null)
        {
            // The retraction starts after delay, and both slashes use the same duration and curve.
            LeanTween.delayedCall(gameObject,delay , () =>
            {
                _left.FadeOutToDown(duration, curve);
                _right.FadeOutToUp(duration, curve);
            });
        }
    }
}
