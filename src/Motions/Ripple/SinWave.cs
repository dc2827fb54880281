/*
 * Wraps a quad loaded from Resources whose material draws a sine line, and tweens that material's
 * colour alpha, amplitude and frequency. Init must run first, since the other methods write to the
 * material it stores. FadeOut destroys this GameObject when it finishes.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class SinWave : MonoBehaviour
    {
        private GameObject plane;
        private Material material;
        public void Init()
        {
            var sineWave = Resources.Load("Motions/Ripple/SineWave_Quad");
            plane = (GameObject)Instantiate(sineWave, new Vector3(0, 0, 0), Quaternion.identity);
            plane.transform.localEulerAngles = new Vector3(0, 0, 0);
            plane.transform.SetParent(transform);
            // Renderer.material returns this renderer's own material instance, so the tweens below
            // leave the shared asset unchanged.
            material = plane.GetComponent<Renderer>().material;
            material.SetColor("_Color", new Color(1, 1, 1, 0));
            material.SetFloat("_Amplitude", 0);
            material.SetFloat("_Frequence", -40);
            material.SetFloat("_LineWidth", 0.08f);
            plane.gameObject.layer = this.gameObject.layer;
        }

        public void FadeIn(float dulation = 1, float delay = 0)
        {
            LeanTween.value(gameObject, 0, 1, dulation).setOnUpdate(a =>
            {
                material.SetColor("_Color", new Color(1, 1, 1, a));
            }).setDelay(delay);
        }

        public void FadeOut(float dulation = 1, float delay = 0)
        {
            LeanTween.value(gameObject, 1, 0, dulation).setOnUpdate(a =>
            {
                material.SetColor("_Color", new Color(1, 1, 1, a));
            }).setDelay(delay).setOnComplete(() => { Destroy(gameObject); });
        }

        public void StartAnimation(float dulation, float delay)
        {
            // Amplitude ramps 0→0.25 over 40% of dulation, capped at 2s, after delay. The
            // frequency sweep −40→0 starts 0.3 of that ramp after the call, not after delay, and
            // lasts 90% of dulation. For dulation 10 that gives a 2s ramp and a 9s sweep from
            // 0.6s.
            var dur = Mathf.Min(dulation * 0.4f, 2);
            LeanTween.value(gameObject, 0, 0.25f, dur).setOnUpdate(a =>
            {
                material.SetFloat("_Amplitude", a);
            }).setDelay(delay).setEase(LeanTweenType.easeOutCirc);
            LeanTween.value(gameObject, -40, 0, dulation * 0.9f).setOnUpdate(f =>
            {
                material.SetFloat("_Frequence", f);
            }).setEase(LeanTweenType.easeInOutQuint).setDelay(dur * 0.3f);
        }

        private void Update()
        {
        }
    }
}
