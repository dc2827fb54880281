/*
 * Cuts a lyric text into word groups by spoken duration and turns each group into an ExtendWord on
 * its own child GameObject. Init stores the text and language and runs SplitByDuration. That call
 * rebuilds Words, gives each word its elements, language and running index, and returns the list.
 * ReplaceWordParent can then move the words under another transform.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Text;
using LyricSpeaker.Scripts.System;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// Layout values shared by both classes; in ExtendWord, LineCount comes from SplitLineByCount
    /// and Scale from UpdatePosition or the one-line layout.
    /// </summary>
    public class ExtendWordPrimitive : MonoBehaviour
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public float Scale { get; set; }
        public float CharacterMargin { get; set; }
        public float Duration { get; set; }
        public int LineCount { get; set; }
        public int StartWordIndex { get; set; }

        public float ScaledWidth { get; set; }
        public float ScaledHeight { get; set; }
    }
    /// <summary>
    /// 参考元のExtendText情報を保ちながら単語毎に分離されたExtendWordを作ります
    /// </summary>
    public class ExtendTextMeshs : ExtendWordPrimitive
    {
        private LyricTextMesh _text;
        private string _language;

        public List<ExtendWord> Words = new List<ExtendWord>();

        public List<ExtendWord> Init(LyricTextMesh text, float durationThreshold, string langage)
        {
            _text = text;
            _language = langage;
            SplitByDuration(durationThreshold);
            return Words;
        }

        public void ReplaceWordParent(Transform transform)
        {
            foreach (var t in Words)
            {
                t.transform.SetParent(transform);
            }
        }

        /// <summary>
        /// 実行毎にWordsをリセットします
        /// </summary>
        public List<ExtendWord> SplitByDuration(float duration)
        {
            Words.Clear();
            Words = new List<ExtendWord>();
            var texts = new List<List<LyricTextMeshElement>>();
            float lineDuration = 0.0f;
            // Starting with one empty group means an empty text still yields one ExtendWord with
            // no elements.
            texts.Add(new List<LyricTextMeshElement>());
            foreach (var element in _text)
            {
                // A group closes only once its total already exceeds the threshold, so each group
                // overshoots by at most its last element. With threshold 1.0 and durations 0.6,
                // 0.6, 0.3 and 0.5, the groups are [0.6, 0.6] and [0.3, 0.5].
                if (lineDuration > duration)
                {
                    lineDuration = 0.0f;
                    texts.Add(new List<LyricTextMeshElement>());
                }
                texts.Last().Add(element);
                lineDuration += element.Element.Duration;
            }
            var i = 0;
            foreach (var text in texts)
            {
                Words.Add(Constants.CreateGameObject(transform, "ExWord").AddComponent<ExtendWord>());
                Words.Last().SetUp(text, _language);
                Words.Last().Index = i;
                i++;
            }
            return Words;
        }
    }
}
