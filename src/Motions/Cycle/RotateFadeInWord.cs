/*
 * After delay, tweens a word's alpha, position and z rotation together over duration.
 */
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    class RotateFadeInWord : MonoBehaviour
    {
        public void Init(Vector3 start, Vector3 end, float duration, float delay, AnimationCurve curve, Transform parent)
        {
            LyricTextMeshElement word = gameObject.GetComponent<LyricTextMeshElement>();

            LeanTween.delayedCall(gameObject, delay, () =>
            {
                LeanTween.value(gameObject, 0, 1, duration).setOnUpdate((float v) =>
                {
                    // Alpha is full after the first third of the tween; for example, v = 0.2 gives
                    // 0.6.
                    word.Alpha = Mathf.Clamp(v * 3, 0, 1);
                    transform.position = Vector3.Lerp(start, end, curve.Evaluate(v));
                    // Rotation eases from −45° to 0 with the same curve value as the position.
                    transform.localEulerAngles = Vector3.Lerp(new Vector3(0, 0, -45f), new Vector3(0, 0, 0), curve.Evaluate(v));
                });
            });
        }
    }
}
