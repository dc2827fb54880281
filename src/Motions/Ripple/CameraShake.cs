/*
 * Sways a look-at target along a sine and cosine path and turns this camera toward it each frame.
 * The size of the sway scales with an intensity that EnableCameraShake and DisableCameraShake
 * tween toward 1 or 0. Init must run before the first Update, because Update writes to the target.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class CameraShake : MonoBehaviour
    {
        Transform _target;

        public float Width = 8f;
        public float Height = 6f;


        float _intencity;

        public void Init(Transform target)
        {
            _target = target;
        }

        public void EnableCameraShake(float duration)
        {
            LeanTween.value(this.gameObject, this._intencity, 1f, duration).setOnUpdate(i =>
            {
                this._intencity = i;
            });
        }

        public void DisableCameraShake(float duration)
        {
            LeanTween.value(this.gameObject, this._intencity, 0f, duration).setOnUpdate(i =>
            {
                this._intencity = i;
            });
        }

        public void Update()
        {
            // At intensity 1 the target moves within ±Width in X and ±Height in Y. The different
            // rates (4 and 3) keep the path from being a plain circle.
            var x = Mathf.Sin(Time.time * 4f) * Width * _intencity;
            var y = Mathf.Cos(Time.time * 3f) * Height * _intencity;
            _target.localPosition = new Vector3(x, y, 0f);
            transform.LookAt(_target);
        }
    }
}
