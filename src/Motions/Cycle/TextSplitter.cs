/*
 * Splits a lyric text into paragraphs of a fixed number of words, each a
 * LyricTextExpantedParagraph under the parent. Words are added in order, and a new paragraph
 * starts after every sepaletaNum words.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public static class TextSplitter
    {
        public static List<LyricTextExpantedParagraph> CreateParagrap(Transform parent, LyricTextMesh text, int sepaletaNum
                , float paragraphWidth, float paragraphHeight, float margin, bool isLangJa)
        {
            List<LyricTextExpantedParagraph> ret = new List<LyricTextExpantedParagraph>();
            ret.Add(Constants.CreateGameObject(parent, "paragraph").AddComponent<LyricTextExpantedParagraph>());
            // Japanese text gets no space between words; other languages use the given margin.
            ret.Last().Init(paragraphWidth, paragraphHeight, isLangJa ? 0 : margin);

            // A sepaletaNum below 1 returns a single empty paragraph.
            if (sepaletaNum >= 1)
            {
                int num = 0;
                foreach (var item in text)
                {
                    ret.Last().AddWord(item);
                    num++;
                    // A new paragraph opens only while ChildCount reports more words, so no empty
                    // trailing paragraph is made. For example, 5 words in groups of 2 give 2, 2
                    // and 1, and 4 words give 2 and 2.
                    if (num % sepaletaNum == 0 && num + 1 <= text.ChildCount)
                    {
                        ret.Add(Constants.CreateGameObject(parent, "paragraph").AddComponent<LyricTextExpantedParagraph>());
                        ret.Last().Init(paragraphWidth, paragraphHeight, isLangJa ? 0 : margin);
                    }
                }
            }
            return ret;
        }
    }
}
