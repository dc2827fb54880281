/*
 * Builds a fade-in and fade-out animation for each child of a words transform. Setup must run
 * first: it stores the shared completion list and creates a lines layer under linesWrapper that
 * copies words' local transform. StartFadeInAnimtion then gives every child two LineMotion bars,
 * one above and one below, pushes the child back along local z, and passes it to FadeIn and
 * FadeOut, which schedule LeanTween calls on the child's GameObject. When a child's fade-in move
 * finishes, a record of the child and its two bars is appended to the shared list. FadeOut reads
 * the overlap value stored by StartFadeInAnimtion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Motions.Tilt
{
    using LyricSpeaker.Core;
    using LyricSpeaker.Text;

    public class FadeInOutWordMotionChorus : MonoBehaviour
    {
        public float textsduration { get; set; }
        public float duration { get; set; }
        /// <summary>
        /// Owned by the caller and passed in through Setup. FadeIn appends one entry per child as
        /// each move completes, so entries arrive in finishing order, not child order.
        /// </summary>
        private List<OnAnimationComoletedWord> onAnimationCompletedWord;
        public Transform words;
        private GameObject linesWrapper;
        GameObject linesLayer_onWords;
        public float overlap{ get; set; }
        public float height{ get; set; }
        // Start is called before the first frame update
        void Start()
        {

        }

        public void Setup(float _textsduration,float _duration,float textheight ,Transform _words,GameObject _linesWrapper, List<OnAnimationComoletedWord> _onAnimationCompletedWord)
        {
            onAnimationCompletedWord = _onAnimationCompletedWord;
            textsduration = _textsduration;
            duration = _duration;
            words = _words;
            linesWrapper = _linesWrapper;
            height = textheight;
            // Created once per Setup with the same local position, scale and rotation as words, so
            // bars placed at a child's local x and z line up with that child when linesWrapper
            // shares the space of words' parent.
            linesLayer_onWords = new GameObject(words.name + "_lines");
            linesLayer_onWords.transform.SetParent(linesWrapper.transform);
            linesLayer_onWords.transform.localPosition = words.transform.localPosition;
            linesLayer_onWords.transform.localScale = words.transform.localScale;
            linesLayer_onWords.transform.localEulerAngles = words.transform.localEulerAngles;
            linesLayer_onWords.layer = _linesWrapper.layer;
        }
        public void StartFadeInAnimtion(float delay, float _overlap, float scale)
        {
            overlap = _overlap;
            foreach (Transform letter in words.transform)
            {
                // Random depth offset between -100 and -200, scaled below by the clamped fade-in
                // length.
                float randJump_y = UnityEngine.Random.Range(-100f, -200f);
                float scalerand = UnityEngine.Random.Range(1.1f, 1.0f);


                letter.transform.localScale = Vector3.one * scalerand;
                List<LineMotion> lines = new List<LineMotion>();
                // Two bars per child: index 0 goes above and index 1 below. FadeIn's completion
                // handler reads lines[0] and lines[1], so it needs both.
                for (int i = 0; i < 2; i++)
                {
                    LineMotion line = GameObject.Instantiate(Resources.Load<GameObject>("Motions/Tilt/LineShape")).AddComponent<LineMotion>();
                    line.name = letter.name + "_line";
                    line.Init(LineType.TYPO);
                    line.gameObject.layer = linesWrapper.layer;
                    line.transform.SetParent(linesLayer_onWords.transform);
                    float line_y = 0;
                    if (i == 0)
                    {
                        // up line
                        line_y = height * scale / 2.0f;
                    }
                    else
                    {
                        //down line
                        line_y = -height * scale / 2.0f;
                    }
                    // Bar y is half the scaled text height, widened by 1.2 and the child's random
                    // scale. For example, height 100, scale 1 and scalerand 1.05 give ±63.
                    line.transform.localPosition = new Vector3(letter.transform.localPosition.x, line_y * 1.2f * scalerand, letter.transform.localPosition.z);
                    line.transform.localEulerAngles = Vector3.zero;
                    line.transform.localScale = new Vector3(0.3f, 1.0f, 25.0f);
                    lines.Add(line);
                }



                float rand_animlegth = textsduration * 0.3f;
                // The factor is clamp(0.3·textsduration, 0.8, 1.3)/1.3. With textsduration 5, 1.5
                // clamps to 1.3, giving 1 and the full jump; with textsduration 2, 0.6 clamps to
                // 0.8, giving about 0.62.
                randJump_y *= Mathf.Clamp(rand_animlegth, 0.8f, 1.3f) / 1.3f;
                letter.transform.localPosition += new Vector3(0, 0, randJump_y);
                // Fade-in length is capped at 2.5 and move length at 3. With textsduration 5 both
                // are 1.5, and the fade-out lasts 0.5.
                FadeIn(letter, lines, Mathf.Min(rand_animlegth, 2.5f), Mathf.Min(textsduration * 0.3f, 3f), delay);
                FadeOut(letter, lines, Mathf.Min(textsduration * 0.1f, 1.5f), delay);
            }
        }

        public void FadeIn(Transform word, List<LineMotion> lines, float fadeInDuration, float moveDuration, float delay_paragraph)
        {
            // The colour ramp takes 30% of fadeInDuration, and the start delay is a random 5–100%
            // of the other 70%. For example, 1.5 gives a 0.45 ramp and a start delay between about
            // 0.05 and 1.05.
            float delay_Animation = fadeInDuration * 0.3f;
            float defdelay = (fadeInDuration - delay_Animation) * UnityEngine.Random.Range(0.05f, 1.0f);
            float defdelay1 = defdelay * 0.5f;
            float defdelay2 = defdelay - defdelay1;
            foreach (LineMotion va in lines)
            {
                // Bars get half the start delay as the first argument, and the other half plus the
                // paragraph delay as the second.
                va.FadeInTypoType(defdelay1, defdelay2 + delay_paragraph);
            }
            var word_ltmelement = word.GetComponent<LyricTextMeshElement>();
            LeanTween.delayedCall(word.gameObject, defdelay + delay_paragraph, () =>
            {
                // Alpha reaches 1 in a tenth of the ramp, while colour goes from black to white
                // over the full ramp, keeping whatever alpha the first tween has set.
                LeanTween.value(word.gameObject, 0f, 1f, delay_Animation * 0.1f).setOnUpdate((a) =>
                {
                    word_ltmelement.Alpha = a;
                });
                LeanTween.value(word.gameObject, 0f, 1f, delay_Animation).setOnUpdate((a) =>
                {
                    word_ltmelement.Color = new Color(a, a, a, word_ltmelement.Alpha);
                });
                // The move from the pushed-back z to -20 is shortened by the start delay, and
                // becomes zero-length if the delay exceeds moveDuration.
                LeanTween.value(word.gameObject, word.transform.localPosition.z, -20f, Mathf.Max(moveDuration - defdelay, 0)).setEase(LeanTweenType.easeOutQuad).setOnUpdate((z) =>
                {
                    word.transform.localPosition = new Vector3(word.transform.localPosition.x,
                    word.transform.localPosition.y,
                    z);
                }).setOnComplete(()=>{

                    OnAnimationComoletedWord ret = new OnAnimationComoletedWord();
                    float randspeed = UnityEngine.Random.Range(0.01f, 0.1f);
                    ret.SetWord(word,randspeed);
                    ret.SetLines(lines[0].transform);
                    ret.SetLines(lines[1].transform);
                    onAnimationCompletedWord.Add(ret);
                });
            });

        }

        public void FadeOut(Transform word, List<LineMotion> lines, float fadeoutDuration, float delay_paragraph)
        {
            // Fade-out starts fadeoutDuration before textsduration ends, plus a random share of
            // 70% of that duration, the paragraph delay and overlap. For example, textsduration 5
            // with a 0.5 fade starts between 4.5 and 4.85 before the other delays.
            float fadeout_delay = textsduration - fadeoutDuration;
            float all = fadeoutDuration * 0.3f;
            float defdelay = (fadeoutDuration - all) * UnityEngine.Random.Range(0, 1.0f);
            var word_ltmelement = word.GetComponent<LyricTextMeshElement>();
            LeanTween.delayedCall(word.gameObject, fadeout_delay + defdelay + delay_paragraph + overlap, () =>
            {
                LeanTween.value(word.gameObject, 1f, 0f, all).setOnUpdate((a) =>
                {
                    word_ltmelement.Color = new Color(a, a, a, word_ltmelement.Alpha);
                }).setOnComplete(()=>{
                    LeanTween.value(word.gameObject, 1f, 0f, 0.1f).setOnUpdate((a) =>
                    {
                        word_ltmelement.Alpha = a;
                    });
                });
                foreach (LineMotion line in lines)
                {
                    // Bars get the same call used for fade-in, with arguments of 30% and 40% of
                    // the colour ramp length.
                    line.FadeInTypoType(all * 0.3f, all * 0.4f);
                }

            });
        }

        public void FadeIn()
        {

        }
        // Update is called once per frame
        void Update()
        {

        }
    }

}
