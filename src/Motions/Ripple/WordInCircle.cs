/*
 * Pairs one word with a line circle. Init builds the circle hidden at zero scale. FadeIn later
 * grows the circle and animates the word's lines in, and FadeOut fades the lines and the circle.
 * The caller supplies the timing as delays that run on this object.
 */
using System;
using LyricSpeaker.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Ripple {
    class WordInCircle : MonoBehaviour {
        private AnimationCurveManager _animationCurveManager;
        public BaseCircle Circle;
        private ExtendWord _extendWord;

        /// <summary>
        /// The circle radius is half of width enlarged by 1.2..1.7. For example, width 380 gives a
        /// radius of 228..323.
        /// </summary>
        public void Init(ExtendWord word, AnimationCurveManager curveManager, float width) {
            _animationCurveManager = curveManager;
            _extendWord = word;
            width = width * Random.Range(1.2f, 1.7f);
            Circle = CircleMesh.CreateLineCircleMsh(transform, width / 2 , 1f);
            Circle.Scale = 0;
            Circle.UpdateVertex();
            Circle.UpdateStyle();
        }

        public void FadeIn(float duration, float delay, Vector3 startPos) {
            LeanTween.delayedCall(gameObject, delay, () => {
                var lineIndex = 0;
                foreach (var member in _extendWord.Child) {
                    // A single-line word animates each element in place, scale only. A multi-line
                    // word flies each whole line in from startPos.
                    if (_extendWord.LineCount == 1) {
                        foreach (var word in member) {
                            SetFadeInAnimation(word, duration, word.transform.localPosition);
                        }
                    }
                    else {
                        SetFadeInAnimation(member, duration, startPos);
                    }
                    lineIndex++;
                }
                // The circle scale follows the shared FadeIn curve over the same duration.
                LeanTween.value(Circle.gameObject, 0, 1f, duration).setOnUpdate(scale => {
                    Circle.Scale = _animationCurveManager.GetEvaluate(scale);
                });
            });
        }

        private void SetFadeInAnimation(LyricTextMeshElement word, float duration, Vector3 startPos) {
            // Random start delay of up to half the duration, capped at 0.6s. The move is shortened
            // so it still ends at duration.
            var delay = Mathf.Min(duration * Random.Range(0f, 0.5f), 0.6f);
            var moveDuration = duration - delay;
            LeanTween.delayedCall(word.gameObject, delay, () => {
                // The target position and scale are read when the delay ends. The element then
                // jumps to startPos at zero scale, turns opaque white and grows to 70..100% of its
                // earlier scale.
                var pos = word.transform.localPosition;
                var scale = word.transform.localScale.x;
                scale *= Random.Range(0.7f, 1f);
                word.transform.localPosition = startPos;
                word.transform.localScale = Vector3.zero;
                word.Color = Color.white;
                LeanTween.scale(word.gameObject, new Vector3(scale,scale,scale), moveDuration).setEase(LeanTweenType.easeOutCirc);
                LeanTween.moveLocal(word.gameObject, pos, moveDuration).setEase(LeanTweenType.easeOutCirc);
            });
        }

        /// <summary>
        /// Each line fades out from opaque white, and the circle fades over the same duration with
        /// no further delay.
        /// </summary>
        public void FadeOut(float duration, float delay) {
            LeanTween.delayedCall(gameObject, delay, () => {
                foreach (var member in _extendWord.Child) {
                    LeanTween.value(member.gameObject, 1f, 0f, duration).setOnUpdate(a => {
                        member.Color = new Color(1f, 1f, 1f, a);
                    });
                }

                Circle.FadeOut(duration, 0);
            });
        }
    }
}
