/*
 * Collects words; FateIn then slides each character of every word in from the side of the screen
 * the word sits on, fading it from clear to white, with the starts staggered across 30% of the
 * duration. FadeOut schedules, after a delay, a fade of each character from its current alpha to
 * zero. The shared _isFadeOut flag, set by the first fade-out callback, stops any fade-in tweens
 * still running from writing colour; the next FateIn clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// 単語 (ExtendWord) の文字を横から滑り込ませながらフェードインし、指定の時間の後にフェードアウトする
    /// </summary>
    public class SlideInWord
    {
        public float SlideDistance = 120f;

        private readonly List<ExtendWord> _words = new List<ExtendWord>();
        private bool _isFadeOut;

        public void AddWord(ExtendWord word)
        {
            _words.Add(word);
        }

        public void FateIn(float duration, float delay)
        {
            _isFadeOut = false;
            foreach (var word in _words)
            {
                //画面の外側から中心に向かって滑り込む
                float dir = word.transform.localPosition.x > 0f ? 1f : -1f;
                // With 4 children and duration 1 the step is 0.1 s, so the last child starts 0.3 s
                // after the first; a single child gets no step, which also avoids dividing by
                // zero.
                float childDelay = word.Child.Count > 1 ? duration * 0.3f / (word.Child.Count - 1) : 0f;
                float currentDelay = delay;

                foreach (var child in word.Child)
                {
                    LyricTextMeshElement c = child;
                    Vector3 pos = c.transform.localPosition;
                    c.transform.localPosition = pos + new Vector3(SlideDistance * dir, 0, 0);
                    c.Color = new Color(1, 1, 1, 0);

                    LeanTween.moveLocal(c.gameObject, pos, duration)
                        .setDelay(currentDelay)
                        .setEase(LeanTweenType.easeOutQuart);

                    LeanTween.value(c.gameObject, 0f, 1f, duration)
                        .setDelay(currentDelay)
                        .setEase(LeanTweenType.easeOutSine)
                        .setOnUpdate((float a) =>
                        {
                            if (!_isFadeOut)
                            {
                                c.Color = new Color(1, 1, 1, a);
                            }
                        });

                    currentDelay += childDelay;
                }
            }
        }

        public void FadeOut(float duration, float delay)
        {
            foreach (var word in _words)
            {
                foreach (var child in word.Child)
                {
                    LyricTextMeshElement c = child;
                    LeanTween.delayedCall(c.gameObject, delay, () =>
                    {
                        _isFadeOut = true;
                        // The alpha is read when the delay ends, so an unfinished fade-in fades
                        // out from where it stopped instead of jumping to full.
                        float alpha = c.Color.a;
                        LeanTween.value(c.gameObject, alpha, 0f, duration)
                            .setEase(LeanTweenType.easeInSine)
                            .setOnUpdate((float a) =>
                            {
                                c.Color = new Color(1, 1, 1, a);
                            });
                    });
                }
            }
        }
    }
}
