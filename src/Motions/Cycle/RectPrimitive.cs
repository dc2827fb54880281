using System;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class RectPrimitive : MonoBehaviour
    {
        private Material _material;
        public Vector3 StartPosition;
        private GameObject _quad;
        private AnimationCurve _moveEscapeAnimationCurve;
        private AnimationCurve _fadeInAnimationCurve;

        public void Init(AnimationCurve moveEscapeAnimation)
        {
            _fadeInAnimationCurve = moveEscapeAnimation;
            // Quadを使う事で反射とかの挙動が一貫しづらくなり光って見えたりするので回転させているQuadを使うのが見た目綺麗になる
            var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
            q.transform.SetParent(transform);
            q.layer = gameObject.layer;
            q.name = "quads";
            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            q.GetComponent<MeshRenderer>().material = _material;
            q.transform.localScale = new Vector3(4, 20);
            _quad = q;
        }

        public void InitPosition()
        {
            _material.SetColor("_Color", new Color(0, 0, 0, 1));
            LeanTween.cancel(gameObject);
            transform.localEulerAngles = Vector3.zero;
            _quad.transform.localScale = new Vector3(4, 20);
        }

        public void MoveEscape(float distance, float duration, float delay, AnimationCurve moveACurve, AnimationCurve scaleACurve, AnimationCurve fadeOutACurve)
        {
            var rotateDuration = duration * (0.2f);
            var translateDuration = duration * UnityEngine.Random.Range(0.2f, 0.8f);
            var translateDelay = rotateDuration * 0.9f;

            // 逃げる動き
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                // 逃げる方向は左上
                var 斜め = new Vector3(-1, -1, 0).normalized;

                LeanTween.rotateZ(gameObject, -45, rotateDuration).setEase(LeanTweenType.easeOutQuint);
                // 左上に移動しながら消えていく動き
                LeanTween
                    .value(gameObject, 0, 1, translateDuration)
                    .setDelay(translateDelay)
                    .setOnUpdate((c) =>
                    {
                        _material.SetColor("_Color", new Color(1, 1, 1, fadeOutACurve.Evaluate(c)));
                    });
                // 細くなっていくアニメーション
                var currentScale = _quad.transform.localScale;
                var endScale = new Vector3(currentScale.x, currentScale.y * UnityEngine.Random.Range(1f, 3.0f), currentScale.z);
                LeanTween
                    .value(gameObject, 0, 1, translateDuration)
                    .setDelay(translateDelay)
                    .setOnUpdate((s) => { _quad.transform.localScale = Vector3.Lerp(currentScale, endScale, scaleACurve.Evaluate(s)); });
                var startPos = transform.localPosition;
                var endPos = transform.localPosition + 斜め * UnityEngine.Random.Range(distance * 0.6f, distance * 1.2f);
                LeanTween
                    .value(gameObject, 0, 1, translateDuration)
                    .setDelay(translateDelay)
                    .setOnUpdate((float p) => { transform.localPosition = Vector3.Lerp(startPos, endPos, moveACurve.Evaluate(p)); });
            });
        }

        public void SetColor(Color color)
        {
            _material.SetColor("_Color", color);
        }

        public void FadeIn(float duration, float delay = 0)
        {
            LeanTween
                .value(gameObject, 0, 1, duration)
                .setOnUpdate(
                    (float v) =>
                    {
                        var color = new Color(1, 1, 1, v);
                        SetColor(color);
                    }
                )
                .setDelay(delay)
                .setEase(LeanTweenType.easeOutQuint);
        }

        public void FadeOut()
        {
            LeanTween.cancel(gameObject);
            var c = _material.GetColor("_Color");
            LeanTween
                .value(gameObject, c.a, 0, 0.5f)
                .setOnUpdate((float v) => { _material.SetColor("_Color", new Color(1, 1, 1, v)); })
                .setOnComplete(() =>
                {
                    transform.localPosition = new Vector3(-9999, -9999);
                });
        }

        public void MoveY(float distance, float duration, float delay, Vector3 startScale, Vector3 endScale)
        {
            var start = transform.localPosition;
            var end = transform.localPosition + new Vector3(0, distance);
            LeanTween
                .value(gameObject, 0, 1, duration)
                .setDelay(delay)
                .setOnUpdate((float v) =>
                {
                    transform.localPosition = Vector3.Lerp(start, end, _fadeInAnimationCurve.Evaluate(v));
                    _quad.transform.localScale = Vector3.Lerp(startScale, endScale, _fadeInAnimationCurve.Evaluate(v));
                });
        }

        public void CancelAnimation()
        {
            LeanTween.cancel(gameObject);
            FadeOut();
        }
    }
}
