/*
 * Plays one lyric line. The first two words are offset to opposite sides and handed to
 * SlideInWord, each with a ring that moves in from y = ±900 to meet it. Every later word is placed
 * at the centre with a growing ring while its characters scale and fade in and out. Init sets up
 * the text, schedules destruction of the motion after Duration, positions every word, schedules
 * the two slide-ins, then schedules AddMotion at each word's cumulative start time. CenterMotion
 * returns early for the first two words, so each word gets one of the two treatments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Ripple
{
    public class MotionE1 : BaseMotion
    {
        private LyricTextMesh _text;
        public float DivideEquallyDuration = 0f;
        private float _totalWordDuration;
        private AlphaMaskCircle _alphaMaskCircle;
        List<ExtendWord> _words;
        public override void Init(LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs)
        {
            _words = extendTextMeshs.Words;
            // Duration runs to the start of the next element, so the motion also covers any gap
            // after this line; the last element uses its own duration.
            Duration = text.Element.Next != null ? text.Element.Next.Start - text.Element.Start : text.Element.Duration;
            // Fallback length for words whose Duration is 0: Duration shared evenly across the
            // children.
            DivideEquallyDuration = Duration / text.Element.Children.Length;

            _text = text;
            _text.gameObject.layer = this.gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);
            _text.Color = new Color(1, 1, 1, 0);
            // Destroys this motion's object Duration seconds later. The delayed call is tied to
            // the text's object.
            LeanTween.delayedCall(_text.gameObject, Duration, () => Destroy(gameObject));
            _text.transform.localPosition = Vector3.zero;

            int xx = 200;
            int yy = 50;

            int index = 0;
            // With a single child, the word keeps a zero offset.
            if (_text.ChildCount == 1)
            {
                xx = 0;
                yy = 0;
            }
            float totalDuration = 0;
            _totalWordDuration = 0;
            foreach (ExtendWord w in _words)
            {
                _totalWordDuration += w.Duration;

                // The signs flip before use, so word 0 is offset by (-200, -50) and word 1 by
                // (200, 50), each multiplied by a random 1 to 1.5 in x and 1 to 2 in y. Later
                // words get no offset.
                if (index < 2)
                {
                    yy*=-1;
                    xx*=-1;
                }
                else
                {
                    xx = 0;
                    yy = 0;
                }
                var randomVector = new Vector3(xx*UnityEngine.Random.Range(1f,1.5f), yy*UnityEngine.Random.Range(1f,2f), 0);
                w.UpdatePosition(randomVector, 400, 250, 60);

                if (index < 2)
                {
                    float duration = w.Duration > 0 ? w.Duration : DivideEquallyDuration;
                    float initialDelay = 0f;
                    float accDelay = 0f;
                    // Word 0 stays up through the second element's duration too, so both words are
                    // on screen together.
                    if (index == 0 && _text.ChildCount > 1)
                    {
                        duration += _text[1].Element.Duration;
                    }

                    // Word 1 starts after only 10% of the time before it, and its duration grows
                    // by the other 90%. For example, if word 0 lasts 1 s, word 1 starts at 0.1 s
                    // and lasts its own length plus 0.9 s.
                    if (index == 1)
                    {
                        accDelay = totalDuration * 0.9f;
                        initialDelay = -totalDuration * 0.9f;
                    }
                    SetSlideInMotion(w, duration + accDelay, totalDuration + initialDelay);
                    totalDuration += w.Duration > 0 ? w.Duration : DivideEquallyDuration;
                }
                index ++;
            }

            totalDuration = 0;
            // Start times here add the raw w.Duration with no equal-share fallback, so a word with
            // Duration 0 starts together with the next one.
            foreach (ExtendWord w in _words)
            {
                var duration = w.Duration;
                if (w.Index == _words.Count - 1)
                {
                    duration = w.Duration;
                }
                LeanTween.delayedCall(w.gameObject, totalDuration, () => AddMotion(w, duration));
                totalDuration += w.Duration;
            }
        }

        public void AddMotion(ExtendWord word, float duration)
        {
            if (_words.Count == 1 || _words.Count >= 2)
            {
                CenterMotion(word, duration);
            }
        }


        private void CenterMotion(ExtendWord word, float duration)
        {
            // Words 0 and 1 already received their slide-in in Init.
            if (word.Index < 2)
                return;

            float circleRadius = 500;
            float ellipseRadius = 300;
            word.UpdatePosition(Vector3.zero, circleRadius, ellipseRadius, 60, MultipleLineStyle.LeftCenterRight);
            float addedDuration = 0;

            // The last word also takes any part of Duration the words leave uncovered. For
            // example, Duration 5 with words totalling 4 s adds 1 s. The result is then capped at
            // 10 s.
            if (word.Index + 1 == _words.Count)
            {
                duration += this.Duration - _totalWordDuration;
            }
            duration = Mathf.Min(duration + addedDuration, 10);

            // The ring at the word's position grows through ScaleUpCircle over the first 70% of
            // duration, then fades over the last 20% and is destroyed.
            var circle = CircleMesh.CreateLineCircleMsh(transform, 325, 1f);

            #region position
            circle.transform.localPosition = word.transform.localPosition;
            #endregion
            circle.Scale = 0f;
            circle.UpdateVertex();

            var scaleupMotion = circle.GetOrAddComponent<ScaleUpCircle>();
            scaleupMotion.Init();

            LeanTween.value(scaleupMotion.gameObject, 0f, 1f, duration * 0.7f)
                .setOnUpdate((float t) =>
                {
                    scaleupMotion.Time = t;
                    circle.Scale = scaleupMotion.GetValue();
                });

            LeanTween.value(circle.gameObject, 1f, 0f, duration * 0.2f).setDelay(duration * 0.8f).setOnUpdate((float a) => circle.Alpha = a).setOnComplete(() => Destroy(circle));

            foreach (var c in word.Child)
            {
                if (word.Child.Count == 0)
                {
                    foreach (var cc in c)
                    {
                        SetCharacterMotion(cc, duration);
                    }
                    continue;
                }
                SetCharacterMotion(c, duration);
            }

        }


        /// <summary>
        /// The target scale is the current x scale times a random 0.6 to 1. With duration 2, the
        /// element scales up for 0.2 s after a 0.2 to 0.4 s delay. Its alpha starts rising at 80%
        /// of that delay, over 0.8 s. It fades out over 0.2 s starting between 1.6 and 1.8 s.
        /// </summary>
        private void SetCharacterMotion(LyricTextMeshElement c, float duration)
        {
            float scale = c.transform.localScale.x * UnityEngine.Random.Range(0.6f, 1f);
            c.transform.localScale = Vector3.zero;
            float delay = duration * UnityEngine.Random.Range(0.1f, 0.2f);
            LeanTween.scale(c.gameObject, new Vector3(scale, scale, scale), duration* 0.1f)
                .setDelay(delay)
                .setEase(LeanTweenType.easeOutCubic);

            LeanTween.value(c.gameObject, 0, 1, duration* 0.4f).setOnUpdate((float a) => c.Color = new Color(1, 1, 1, a)).setDelay(delay*0.8f);
            LeanTween.value(c.gameObject, 1, 0, duration* 0.1f).setDelay(duration*UnityEngine.Random.Range(0.8f, 0.9f)).setOnUpdate((float a) => c.Color = new Color(1, 1, 1, a)).setEase(LeanTweenType.easeOutCubic);


        }

        /// <summary>
        /// Shows the element fully opaque at its parent's origin, with no tween.
        /// </summary>
        private void AlphaMaskCircleMotion(LyricTextMeshElement word, float duration, float delay)
        {
            word.Color = new Color(1, 1, 1, 1);
            word.transform.localPosition = Vector3.zero;
        }

        private void SetSlideInMotion(ExtendWord word, float duration, float delay)
        {
            LeanTween.delayedCall(word.gameObject, delay, () =>
            {
                SlideInWord slideInMotion = new SlideInWord();
                slideInMotion.AddWord(word);
                // The slide-in lasts 30% of the word's duration, or of duration if the word has
                // none, capped at 0.5 s. For example, a 1 s word gets 0.3 s and a 3 s word gets
                // 0.5 s.
                var slideInTime = word.Duration > 0 ? Mathf.Min(word.Duration * 0.3f, 0.5f) : Mathf.Min(duration * 0.3f, 0.5f);
                slideInMotion.FateIn(slideInTime, slideInTime * 1.1f);
                float fadeOutDelay = duration * 0.7f;
                slideInMotion.FadeOut(duration * 0.2f, fadeOutDelay);

                var w = word;
                var circle = CircleMesh.CreateLineCircleMsh(transform, UnityEngine.Random.Range(280f, 320f), 1f);
                circle.Scale = 0.05f;
                var scaleUpMotion = circle.GetOrAddComponent<ScaleUpCircle>();
                scaleUpMotion.Init();

                float y = 0;
                // The ring starts on the opposite vertical side from the word: a word above 0 has
                // its ring start at y = -900.
                if (w.transform.localPosition.y > 0f)
                    y = -900f;
                else
                    y = 900f;

                #region position
                circle.transform.localPosition = new Vector3(w.transform.localPosition.x, y, 0);
                LeanTween.moveLocalY(circle.gameObject, w.transform.localPosition.y, slideInTime).setEase(LeanTweenType.easeOutSine);
                #endregion

                // Growth starts at 90% of slideInTime, slightly before the ring arrives, and runs
                // for the rest of duration.
                LeanTween.value(circle.gameObject, 0.05f, 1f, duration - slideInTime)
                    .setOnUpdate((float s) =>
                    {
                        scaleUpMotion.Time = s;
                        circle.Scale = scaleUpMotion.GetValue();
                    })
                    .setDelay(slideInTime * 0.9f);

                circle.FadeOut(duration * 0.2f, duration * 0.8f);

                circle.UpdateVertex();
            });
        }
    }
}
