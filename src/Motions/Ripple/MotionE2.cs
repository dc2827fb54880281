/*
 * Plays one lyric line word by word over an alpha mask circle. On Init the text is reparented and
 * made transparent, the mask is created over it, the object's destruction is scheduled and each
 * word gets a delayed start. When a word starts, OnExWordStart lays it out and picks its animation
 * by position. Early words pop in and out, and the second-to-last word (or the first of two) pops
 * in and drives the mask's timeline. The last word pushes the timeline further before everything
 * fades.
 */
using System.Collections.Generic;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class MotionE2 : BaseMotion
    {
        private LyricTextMesh _text; //文字列を保持しているGameObject
        /// <summary>
        /// Line time split evenly over the line's children: 6s over 3 children gives 2s each.
        /// </summary>
        public float DivideEquallyDuration; //各wordを平均して処理する時間
        private AlphaMaskCircle _alphaMaskCircle;
        private List<ExtendWord> _words;
        public override void Init(LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs)
        {
            _words = extendTextMeshs.Words;
            // Line time runs up to the next line's start, so any gap is included; the final line
            // uses its own duration.
            Duration = text.Element.Next != null ? text.Element.Next.Start - text.Element.Start : text.Element.Duration;
            DivideEquallyDuration = Duration / text.Element.Children.Length;
            _text = text;
            _text.gameObject.layer = this.gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);
            _text.Color = new Color(1, 1, 1, 0);
            var go = new GameObject();
            _alphaMaskCircle = go.AddComponent<AlphaMaskCircle>();
            _alphaMaskCircle.transform.SetParent(transform);
            _alphaMaskCircle.name = "alphaMaskCircles";
            _alphaMaskCircle.gameObject.layer = this.gameObject.layer;
            _alphaMaskCircle.Init(_text);

            // The last word's fade ends 1.1 × its duration after it starts, so with the remainder
            // as its duration it finishes within 1.1 × Duration.
            LeanTween.delayedCall(gameObject, Duration * 1.1f, (() => { Destroy(gameObject); }));
            var delay = 0f;
            foreach (var w in _words)
            {
                var duration = w.Duration;
                // Words run back to back by their own durations, but the word whose Index is
                // Count−1 gets the time left in the line, capped at 8s: a 10s line with words of
                // 3s, 2s and 4s starts them at 0, 3 and 5s and gives the last one 5s.
                if (w.Index == _words.Count - 1)
                {
                    duration = Mathf.Min(Duration - delay, 8f);
                }

                LeanTween.delayedCall(w.gameObject, delay, (() => { OnExWordStart(w, duration); }));
                delay += w.Duration;
            }
        }

        public void OnExWordStart(ExtendWord word, float duration)
        {
            word.UpdatePosition(new Vector3(0, 0, 20f), 455f, 175f, 60f, MultipleLineStyle.LeftCenterRight);
            // With two words only the first takes the pop-in path; a one-word line reaches just
            // the last-word branch below.
            if (_words.Count == 2)
            {
                if (word.Index == 0)
                {
                    FadeInOnly(word, duration);
                    // The mask timeline runs 0→1 in the final 40% of the word, e.g. from 1.2s to
                    // 2s of a 2s word, while the mask itself fades in over the first 30%.
                    LeanTween.value(word.gameObject, 0, 1, duration * 0.4f).setDelay(duration * 0.6f).setOnUpdate(v =>
                    {
                        _alphaMaskCircle.Timeline = v;
                    });
                    _alphaMaskCircle.FadeIn(duration * 0.3f);
                }
            }
            if (_words.Count >= 3)
            {

                if (word.Index < _words.Count - 2)
                {
                    FadeInoutMotion(word, duration);
                    _alphaMaskCircle.FadeInOut(duration);
                }

                if (word.Index == _words.Count - 2)
                {
                    FadeInOnly(word, duration);
                    LeanTween.value(word.gameObject, 0, 1, duration * 0.4f).setDelay(duration * 0.6f).setOnUpdate(v =>
                    {
                        _alphaMaskCircle.Timeline = v;
                    });
                    _alphaMaskCircle.FadeIn(duration * 0.3f);
                }
            }

            // The last word shows at once: the mask appears with zero fade time and its timeline
            // continues 1→3 over at most 6s. At 80% of the word both the mask and the glyphs fade
            // over 30%, so a 5s word is gone at 5.5s.
            if (word.Index == _words.Count - 1)
            {
                _alphaMaskCircle.FadeIn(duration * 0f);
                word.SetColor(Color.white);
                LeanTween.value(word.gameObject, 1, 3f, Mathf.Min(duration, 6f)).setOnUpdate(v =>
                {
                    _alphaMaskCircle.Timeline = v;
                }).setEase(LeanTweenType.easeOutCubic);
                LeanTween.delayedCall(word.gameObject, duration * 0.8f, () =>
                {
                    _alphaMaskCircle.FadeOut(duration * 0.3f);
                    // A word with a single child is animated per element inside that child;
                    // otherwise each child is animated.
                    if (word.Child.Count == 1)
                    {
                        foreach (var c in word.Child[0])
                        {
                            LeanTween.value(c.gameObject, 1f, 0f, duration * 0.3f).setOnUpdate(a =>
                            {
                                c.Color = new Color(1, 1, 1, a);
                            });
                        }
                    }
                    else
                    {
                        foreach (var c in word.Child)
                        {
                            LeanTween.value(c.gameObject, 1f, 0f, duration * 0.3f).setOnUpdate(a =>
                            {
                                c.Color = new Color(1, 1, 1, a);
                            });
                        }
                    }
                });
            }
        }

        public void FadeInoutMotion(ExtendWord word, float duration)
        {
            if (word.Child.Count == 1)
            {
                foreach (var obj in word.Child[0])
                {
                    SetFainOutMotion(obj, duration);
                }
            }
            else
            {
                foreach (var obj in word.Child)
                {
                    SetFainOutMotion(obj, duration);
                }
            }
        }

        private void SetFainOutMotion(LyricTextMeshElement c, float duration)
        {
            // Each glyph waits 10–13% of the word. Its scale snaps to zero, then grows back to its
            // original X scale on all axes over 10%. Alpha rises over 40% starting at 0.8 of that
            // wait, and a final 10% fade starts at 80–90%. For a 2s word the growth starts at
            // about 0.2–0.26s and the fade-out ends by 1.8–2.0s.
            var delay = duration * Random.Range(0.1f, 0.13f);
            var scale = c.transform.localScale.x;
            c.transform.localScale = Vector3.zero;
            LeanTween.scale(c.gameObject, new Vector3(scale, scale, scale), duration * 0.1f).setDelay(delay).setEase(LeanTweenType.easeOutCubic);
            LeanTween.value(c.gameObject, 0f, 1f, duration * 0.4f).setOnUpdate(a =>
            {
                c.Color = new Color(1, 1, 1, a);
            }).setDelay(delay * 0.8f);
            LeanTween.value(c.gameObject, 1f, 0f, duration * 0.1f).setDelay(duration * Random.Range(0.8f, 0.9f)).setOnUpdate(a =>
            {
                c.Color = new Color(1, 1, 1, a);
            }).setEase(LeanTweenType.easeOutCubic);
        }

        private void FadeInOnly(ExtendWord word, float duration)
        {
            if (word.Child.Count == 1)
            {
                foreach (var c in word.Child[0])
                {
                    SetFadeInOnlryMotion(c, duration);
                }
            }
            else
            {
                foreach (var c in word.Child)
                {
                    SetFadeInOnlryMotion(c, duration);
                }
            }
        }

        private void SetFadeInOnlryMotion(LyricTextMeshElement c, float duration)
        {
            // This is the same pop-in with a 10–20% wait but no gradual fade-out; at the full
            // duration the glyph is set to transparent black in one step.
            var delay = duration * Random.Range(0.1f, 0.2f);
            var scale = c.transform.localScale.x;
            c.transform.localScale = Vector3.zero;
            LeanTween.scale(c.gameObject, new Vector3(scale, scale, scale), duration * 0.1f).setDelay(delay).setEase(LeanTweenType.easeOutCubic);
            LeanTween.value(c.gameObject, 0f, 1f, duration * 0.4f).setOnUpdate(a =>
            {
                c.Color = new Color(1, 1, 1, a);
            }).setDelay(delay * 0.8f);
            LeanTween.delayedCall(c.gameObject, duration, () => { c.Color = new Color(0, 0, 0, 0); });
        }
    }
}
