/*
 * Animates the glyph children of one word transform in and out, each with its own line shape.
 * Setup must run first: it stores the timing and the shared completion list, and creates a
 * "_lines" container matched to the words' transform. StartFadeInAnimtion then pushes each child
 * back in z and gives it a random size. It spawns a TYPO LineMotion at the child's position and
 * schedules FadeIn and FadeOut through LeanTween. When a child finishes moving forward, an
 * OnAnimationComoletedWord entry is added to the shared list so the owner keeps drifting it.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Tilt
{
    public class FadeInOutWordMotion : MonoBehaviour
    {
        private List<OnAnimationComoletedWord> onAnimationCompletedWord;

        public Transform words;

        public float textsduration { get; set; }

        public float duration { get; set; }

        public float overlap { get; set; }

        private GameObject linesWrapper;

        private GameObject linesLayer;

        void Start()
        {
        }

        public void Setup(float _textsduration, float _duration, Transform _words,
            GameObject _linesWrapper,
            List<OnAnimationComoletedWord> _onAnimationCompletedWord)
        {
            onAnimationCompletedWord = _onAnimationCompletedWord;
            textsduration            = _textsduration;
            duration                 = _duration;
            words                    = _words;
            linesWrapper             = _linesWrapper;
            // The lines container copies the words' position, scale and rotation, so a line placed
            // at a child's local position sits on that glyph.
            linesLayer               = new GameObject(words.name + "_lines");
            linesLayer.transform.SetParent(linesWrapper.transform);
            linesLayer.transform.localPosition    = words.transform.localPosition;
            linesLayer.transform.localScale       = words.transform.localScale;
            linesLayer.transform.localEulerAngles = words.transform.localEulerAngles;
        }

        public void StartFadeInAnimtion(float delay, float _overlap)
        {
            // overlap has to be set here, before FadeOut is scheduled below, because FadeOut adds
            // it to its start time.
            overlap = _overlap;
            int cnt = 0;
            foreach (Transform item in words.transform)
            {
                // The z offset lies between -100 and -200 and is scaled by
                // clamp(textsduration*0.3, 0.8, 1.3)/1.3. For example, textsduration 2 gives 0.6,
                // which clamps to 0.8, a factor of about 0.615, so -150 becomes about -92.
                float z    = UnityEngine.Random.Range(-100f, -200f);
                float _s   = UnityEngine.Random.Range(1.1f, 0.8f);
                float _t   = textsduration * 0.3f;
                z *= Mathf.Clamp(_t, 0.8f, 1.3f) / 1.3f;
                item.transform.localPosition += new Vector3(0, 0, z);
                item.transform.localScale    =  Vector3.one * _s;
                var l = Instantiate(Resources.Load<GameObject>("Motions/Tilt/LineShape")).AddComponent<LineMotion>();
                l.name = item.name + "_line";
                l.Init(LineType.TYPO);
                l.gameObject.layer           = linesWrapper.layer;
                l.transform.SetParent(linesLayer.transform);
                l.transform.localPosition    = item.transform.localPosition;
                l.transform.localScale       = item.transform.localScale;
                // About 80% of lines get a short x scale of 0.1–0.2 and the rest a long one of
                // 0.4–0.5. The z scale follows the glyph's random size _s.
                float lineLength             = Random.Range(0.0f, 1.0f) > 0.2f ? Random.Range(0.1f, 0.2f) : Random.Range(0.4f, 0.5f);
                l.transform.localScale = new Vector3(lineLength, 1, 25f * (_s - 0.1f));
                // Fade-in and movement windows are 30% of textsduration, capped at 2.5 s and 2.3
                // s. The fade-out window is 10%, capped at 1.3 s.
                FadeIn(item, l, Mathf.Min(textsduration * 0.3f, 2.5f), Mathf.Min(textsduration * 0.3f, 2.3f), delay);
                FadeOut(item, l, Mathf.Min(textsduration * 0.1f, 1.3f), delay);
                cnt++;
            }
        }

        public void FadeIn(Transform word, LineMotion l, float fadeInDuration, float moveDuration, float delay_paragraph)
        {
            // The visible fade uses 35% of the window, and its start is random within 5%–100% of
            // the remaining 65%. For example, a window of 2 gives time 0.7 and a delay between
            // 0.065 and 1.3. The line fades in over the first half of the delay, starting after
            // the second half, so it is fully lit just as the glyph starts.
            float time = fadeInDuration * 0.35f;
            float delay = (fadeInDuration - time) * Random.Range(0.05f, 1f);
            float delay1 = delay * 0.5f;
            float delay2 = delay - delay1;
            l.FadeInTypoType(delay1, delay2 + delay_paragraph);
            var word_ltmelement = word.GetComponent<LyricSpeaker.Text.LyricTextMeshElement>();
            LeanTween.delayedCall(word.gameObject, delay + delay_paragraph, () => 
            {
                // Opacity reaches 1 in a tenth of the fade while the color brightens from black to
                // white over the whole fade, so the glyph shows dark first and then lightens.
                LeanTween.value(word.gameObject, 0, 1, time * 0.1f).setOnUpdate( (float a) => 
                {
                    word_ltmelement.Alpha = a;
                });
                LeanTween.value(word.gameObject, 0, 1, time).setOnUpdate( (float a) => 
                {
                    word_ltmelement.Color = new Color(a, a, a, word_ltmelement.Alpha);
                });
                // z eases from its pushed-back value to -20 over moveDuration minus the random
                // delay, floored at 0. The line follows one unit lower in z.
                LeanTween.value(word.gameObject, word.transform.localPosition.z, -20, Mathf.Max(moveDuration - delay, 0)).
                setEase(LeanTweenType.easeOutExpo).setOnUpdate(
                    (float z) => 
                    {
                        word.transform.localPosition   = new Vector3(word.transform.localPosition.x, word.transform.localPosition.y, z);
                        l.transform.localPosition      = new Vector3(l.transform.localPosition.x, l.transform.localPosition.y, z - 1);
                    }
                ).setOnComplete(() =>
                {
                    // Once in place, the glyph and its line are handed over for a slow per-frame
                    // drift of 0.01–0.1 along z.
                    var btwVec = new OnAnimationComoletedWord();
                    float z    = Random.Range(0.01f, 0.1f);
                    btwVec.SetWord(word, z);
                    btwVec.SetLines(l.transform);
                    onAnimationCompletedWord.Add(btwVec);
                });
            });
        }

        public void FadeOut(Transform word, LineMotion l, float fadeoutDuration, float delay_paragraph)
        {
            // The fade-out begins fadeoutDuration before the end of textsduration, plus a random
            // share of 80% of that window, the paragraph delay and overlap. For example,
            // textsduration 10 gives a window of 1, a start of 9, a fade of 0.2 and a random delay
            // of 0–0.8.
            float start              = textsduration - fadeoutDuration;
            float time               = fadeoutDuration * 0.2f;
            float delay              = (fadeoutDuration - time) * Random.Range(0.0f, 1.0f);
            var word_ltmelement      = word.GetComponent<LyricSpeaker.Text.LyricTextMeshElement>();
            LeanTween.delayedCall(word.gameObject, start + delay + delay_paragraph + overlap, () =>
            {
                LeanTween.value(word.gameObject, 1, 0, time).setOnUpdate((float a) =>
                {
                    word_ltmelement.Color = new Color(a, a, a, word_ltmelement.Alpha);
                }).setOnComplete(()=>
                {
                    // The color dims to black first, and only then does opacity drop to 0 over 0.1
                    // s.
                    LeanTween.value(word.gameObject, 1, 0, 0.1f).setOnUpdate((float a) =>
                    {
                        word_ltmelement.Alpha = a;
                    });
                });
                // The line is flashed in and back out again during the fade-out.
                l.FadeInTypoType(time * 0.3f, time * 0.4f);
            });
        }

        public void FadeIn()
        {
        }

        void Update()
        {
        }
    }
}
