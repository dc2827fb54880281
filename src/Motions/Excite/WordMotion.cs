/*
 * Floats a lyric word in from a drifting, scattered position to its resting place. Awake fades the
 * text in, and Open drives _alpha up and later back down. Each Update reads _alpha: at 0 the word
 * wanders on Perlin noise at 0.3 scale, and at 1 it sits at its starting local position at full
 * scale. Anchor turns a local point into world space through a Transform.
 */
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using LyricSpeaker.SkeletalAnimation;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Excite
{
    internal class WordMotion : MonoBehaviour
    {
        /// <summary>
        /// All drift is added to this captured position, so the word returns here exactly when
        /// _alpha reaches 1.
        /// </summary>
        private Vector3 _origin;
        private float[] _offset;
        private float _alpha;
        private LyricTextMeshElement _text;

        private void Awake()
        {
            _origin = transform.localPosition;

            // Random seeds in 0..1000 give each word its own noise path.
            _offset = new float[]{
                (float)UnityEngine.Random.value * 1000f,
                (float)UnityEngine.Random.value * 1000f,
                (float)UnityEngine.Random.value * 1000f,
                (float)UnityEngine.Random.value * 1000f,
                (float)UnityEngine.Random.value * 1000f,
                (float)UnityEngine.Random.value * 1000f,
                (float)UnityEngine.Random.value * 1000f,
                (float)UnityEngine.Random.value * 1000f,
                (float)UnityEngine.Random.value * 1000f,
            };

            _text = GetComponent<LyricTextMeshElement>();
            _text.Alpha = 0f;

            // The text fade takes 1.5 s and is separate from _alpha, which only moves and scales
            // the word.
            LeanTween.value(gameObject, _text.Alpha, 1f, 1.5f)
                .setEase(LeanTweenType.easeOutSine)
                .setOnUpdate((float value) => {
                    _text.Alpha = value;
                });
        }

        private void Update()
        {
            // Drift shrinks linearly as _alpha rises; at _alpha 0.5 the x offset stays within
            // about ±250 instead of ±500.
            var rest = 1 - _alpha;
            var position = _origin;
            position.x += (Mathf.PerlinNoise(_offset[0], _offset[1]) - 0.5f) * 1000f * rest;
            position.y += (Mathf.PerlinNoise(_offset[2], _offset[3]) - 0.5f) * 500f * rest;
            // The z noise is not centred, so a scattered word only sits at or behind its origin,
            // by up to about 500 units.
            position.z += (Mathf.PerlinNoise(_offset[4], _offset[5])) * 500f * rest;

            // Each noise pair advances only its first seed, and by a fixed step per frame, so
            // drift speed follows frame rate.
            _offset[0] += 0.003f;
            _offset[2] += 0.002f;
            _offset[4] += 0.002f;

            transform.localPosition = position;
            transform.localScale = Vector3.one * (0.3f + _alpha * 0.7f);

        }

        public void Open(float duration)
        {
            // After a 1 s delay, _alpha rises to 1 over 0.7 s. The 3 s fall to 0 starts duration −
            // 0.7 s after that rise ends.
            LeanTween.value(gameObject, 0f, 1f, 0.7f)
                .setDelay(1f)
                .setEase(LeanTweenType.easeInOutCubic)
                .setOnUpdate((float value) => _alpha = value)
                .setOnComplete(() => {
                    LeanTween.value(gameObject, 1f, 0f, 3f)
                        .setDelay(duration - 0.7f)
                        .setEase(LeanTweenType.easeInOutSine)
                        .setOnUpdate((float value) => _alpha = value);
                });
        }

        private void OnDestroy()
        {
            // Cancels the pending tweens, whose callbacks write to this component's fields.
            LeanTween.cancel(gameObject);
        }
    }

    internal class Anchor
    {
        public Transform transform;
        public Vector3 position;

        public Vector3 Current
        {
            get
            {
                return transform.TransformPoint(position);
            }
        }

        /// <summary>
        /// The clone shares the same Transform and so follows it too; only position is copied as a
        /// value.
        /// </summary>
        public Anchor Clone()
        {
            var anchor = new Anchor();
            anchor.transform = this.transform;
            anchor.position = this.position;
            return anchor;
        }
    }
}
