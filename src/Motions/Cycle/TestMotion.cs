/*
 * Lays out one lyric line as words split between two paragraphs, with the first half 300 above
 * center and the rest 300 below. The object destroys itself when the line's time slot ends. The
 * slot lasts until the next line starts, or for the line's own duration when no line follows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Cycle
{
    public class TestMotion : BaseMotion
    {
        LyricTextMesh _text;
        List<LyricTextExpantedParagraph> _paragraphs = new List<LyricTextExpantedParagraph>();
        public override void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true)
        {
            // The text mesh supplies the word elements; it is parented here and placed at the
            // local origin.
            _text = LyricTextMesh.Create(line, font, 300f, LyricTextMeshOrigin.Center);
            _text.gameObject.layer = gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);
            _text.transform.localPosition = new Vector3(0, 0, 0);

            Duration = line.Next != null ? line.Next.Start - line.Start : line.Duration;

            // Destroying this object at the end of the slot also removes the text mesh parented
            // under it.
            LeanTween.delayedCall(gameObject, Duration, () =>
            {
                Destroy(this.gameObject);
            });
            
            _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
            _paragraphs.Last().Init(1200f, 200f, IsLangJa ? 0f : 60f);
            _paragraphs.Last().LocalPosition = new Vector3(0, 300f, 0);
            _paragraphs.Last().IsMask = false;

            // centerIndex rounds up, so the upper paragraph gets the extra word, and 5 words split
            // 3 and 2. The second paragraph is made only when a word follows the split, so a
            // one-word or empty line keeps a single paragraph, which the lines below then move to
            // −300.
            var centerIndex = Mathf.CeilToInt(_text.ChildCount / 2.0f);
            for (int i = 0; i < _text.ChildCount; i++)
            {
                _paragraphs.Last().AddWord(_text[i]);
                if (i + 1 < _text.ChildCount && i + 1 == centerIndex)
                {
                    _paragraphs.Add(Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
                    _paragraphs.Last().Init(1200f, 200f, IsLangJa ? 0f : 60f);
                }
            }

            _paragraphs.Last().LocalPosition = new Vector3(0, -300f, 0);
            _paragraphs.Last().IsMask = false;
        }

        public void OnExWordStart(LyricElement el)
        {
        }
    }
}
