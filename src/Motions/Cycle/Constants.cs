/*
 * Shared helpers for the Cycle motions. They create child objects, split a line's words into at
 * most three paragraph objects, and check before a motion is created whether a line suits it. The
 * checks measure a LyricTextMesh without building anything. They use ParagraphInfo to add up
 * durations, character counts and word counts. CheckEnableMotionE repeats CreateParagrap's
 * splitting rule so its result matches what would be built. A line's time is the gap to the next
 * line's start, or the line's own duration for the last line.
 */
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public static class Constants
    {
        public static GameObject CreateGameObject(Transform parent, string name)
        {
            // The child takes its parent's layer, so layer-based rendering and culling treat the
            // two alike.
            var gameObject = new GameObject(name)
            {
                layer = parent.gameObject.layer
            };
            gameObject.transform.SetParent(parent);
            return gameObject;
        }

        /// 単語を wordsPerParagraph 個ずつの Paragraph に分ける（3 つまで，残りの単語は 3 つ目に入る: MotionD と同じ分け方）
        public static List<LyricTextExpantedParagraph> CreateParagrap(Transform parent, LyricTextMesh text, float width, float height
                , float margin, int wordsPerParagraph, bool isLangJa)
        {
            var ret = new List<LyricTextExpantedParagraph>();
            // There is always at least one paragraph, even when wordsPerParagraph is below 1 and
            // no words get added. Japanese lines get no margin.
            ret.Add(CreateParagraph(parent, width, height, isLangJa ? 0f : margin));
            if (wordsPerParagraph >= 1)
            {
                int num = 0;
                foreach (var word in text)
                {
                    ret[ret.Count - 1].AddWord(word);
                    num++;
                    // A new paragraph opens after every wordsPerParagraph words, but only while a
                    // word remains and fewer than three paragraphs exist. For example, 7 words at
                    // 2 per paragraph give 2, 2 and 3 words. 4 words at 2 per paragraph give 2 and
                    // 2, with no empty third.
                    if (num % wordsPerParagraph == 0 && num + 1 <= text.ChildCount && ret.Count < 3)
                    {
                        ret.Add(CreateParagraph(parent, width, height, isLangJa ? 0f : margin));
                    }
                }
            }
            return ret;
        }

        // 他のモーションの Paragraph と同じくマスクは使わない
        private static LyricTextExpantedParagraph CreateParagraph(Transform parent, float width, float height, float margin)
        {
            var paragraph = CreateGameObject(parent, "paragraph").AddComponent<LyricTextExpantedParagraph>();
            paragraph.Init(width, height, margin);
            paragraph.IsMask = false;
            return paragraph;
        }

        // 以下，各モーションが自分で何も出さない（または自分を消す）条件を，生成前に調べる
        // text は Cycle が調べるために作った仮の TextMesh（サイズは各モーションと違う）

        /// MotionA: 頭の単語を回転させて出すので，単語の数と長さが要る
        public static bool CheckEnableMotionA(Transform parent, LyricTextMesh text, bool isLangJa)
        {
            // The time is capped at 10 s. The negated comparison also rejects NaN, as well as any
            // time of 1 s or less.
            var clampedDuration = Mathf.Min(GetDuration(text.Element), 10f);
            if (!(clampedDuration > 1f))
            {
                return false;
            }

            if (isLangJa)
            {
                // Japanese lines need at least two words and a first word longer than three
                // characters.
                return text.ChildCount >= 2 && text[0].ChildCount > 3;
            }

            // Other lines need at least four words, and each of the first three words must be five
            // characters or fewer.
            if (text.ChildCount < 4)
            {
                return false;
            }
            for (int i = 0; i < 3; i++)
            {
                if (text[i].ChildCount > 5)
                {
                    return false;
                }
            }
            return true;
        }

        /// MotionB: どの行でも出せる
        public static bool CheckEnableMotionB(Transform parent, LyricTextMesh text, bool isLangJa)
        {
            return true;
        }

        /// MotionC: 左右に分けた文字の移動量が揃っていて，文字が少なく，時間がある行
        public static bool CheckEnableMotionC(Transform parent, LyricTextMesh text, bool isLangJa)
        {
            // MotionC はサイズ 100 で作るので，その大きさに直して測る
            var sizeRatio = 100f / text.Size;

            int charCount = 0;
            foreach (var word in text)
            {
                charCount += word.ChildCount;
            }
            // A line with no characters is rejected here, which also avoids dividing by charCount
            // below.
            if (charCount == 0)
            {
                return false;
            }

            var visibleWidth = text.VisibleWidth * sizeRatio;
            var visibleHeight = text.VisibleHeight * sizeRatio;
            // The scale fits the text into 55% of the screen width or 300 units of height,
            // whichever limit is tighter.
            var scale = Mathf.Min(LyricSpeaker.Graphics.Screen.width * 0.55f / visibleWidth, 300 / visibleHeight);
            var charWidth = visibleWidth / charCount;
            var margin = isLangJa ? 0f : 30f;

            // A single word is split by its characters, each given the average character width.
            // Otherwise the words are split, each with its own visible width.
            LyricTextMeshElement paraOrBody = text.ChildCount == 1 ? text[0] : text;
            // With an odd count, the left side gets the extra item. For example, 5 words give 3
            // left and 2 right.
            int half = Mathf.CeilToInt(paraOrBody.ChildCount / 2f);
            float leftWidth = 0;
            float rightWidth = 0;
            int leftCount = 0;
            int rightCount = 0;
            for (int i = 0; i < paraOrBody.ChildCount; i++)
            {
                var width = text.ChildCount == 1 ? charWidth : paraOrBody[i].VisibleWidth * sizeRatio;
                if (i < half)
                {
                    leftWidth += width;
                    leftCount++;
                }
                else
                {
                    rightWidth += width;
                    rightCount++;
                }
            }
            // Each side adds one margin between neighbouring items: 30 units for non-Japanese
            // lines, none for Japanese.
            leftWidth += Mathf.Max(leftCount - 1, 0) * margin;
            rightWidth += Mathf.Max(rightCount - 1, 0) * margin;

            var clampedDuration = Mathf.Min(GetDuration(text.Element), 8f);
            // The line passes only if the scaled halves differ by less than 100 units, it has at
            // most 13 characters, and its time (capped at 8 s) is at least 1.5 s.
            return Mathf.Abs(leftWidth * scale - rightWidth * scale) < 100 && charCount <= 13 && clampedDuration >= 1.5f;
        }

        /// MotionE: 3 つの Paragraph に分かれて（3 語以上），最後の Paragraph が 1 秒より長い行
        public static bool CheckEnableMotionE(Transform parent, LyricTextMesh text, bool isLangJa)
        {
            // CreateParagrap と同じ分け方
            int wordsPerParagraph = Mathf.FloorToInt(text.ChildCount / 3f);
            // Lines with fewer than three words give zero words per paragraph and are rejected.
            if (wordsPerParagraph < 1)
            {
                return false;
            }

            var paragraphs = new List<ParagraphInfo> { new ParagraphInfo() };
            int num = 0;
            foreach (var word in text)
            {
                paragraphs[paragraphs.Count - 1].AddWord(word);
                num++;
                if (num % wordsPerParagraph == 0 && num + 1 <= text.ChildCount && paragraphs.Count < 3)
                {
                    paragraphs.Add(new ParagraphInfo());
                }
            }

            // For example, 7 words give paragraphs of 2, 2 and 3 words. The line passes when the
            // durations of the last three words sum to more than 1 s. Gaps between words are not
            // counted.
            return paragraphs.Count == 3 && paragraphs[2].Duration > 1f;
        }

        /// MotionF: 1.5 秒ごとの Paragraph に分けて，どれも 30 文字以内の行
        public static bool CheckEnableMotionF(Transform parent, LyricTextMesh text, bool isLangJa)
        {
            const float minParagraphDur = 1.5f;
            var line = text.Element;
            var clampedDuration = Mathf.Min(GetDuration(line), 8f);

            var paragraphs = new List<ParagraphInfo> { new ParagraphInfo() };
            // When the line's own duration is under 1.5 s, all words go into a second paragraph
            // after an empty first one. The merge below then folds them back into one paragraph.
            // The line is rejected outright if the gap to the next line is also under 1.5 s.
            if (line.Duration < minParagraphDur)
            {
                // 動きの時間が1.5秒未満のときは何も出さない
                if (clampedDuration < minParagraphDur)
                {
                    return false;
                }
                paragraphs.Add(new ParagraphInfo());
                foreach (var word in text)
                {
                    paragraphs[paragraphs.Count - 1].AddWord(word);
                }
            }
            else
            {
                // Otherwise each paragraph gathers words until it reaches 1.5 s, with no limit on
                // the number of paragraphs.
                paragraphs = SplitByDuration(text, minParagraphDur, int.MaxValue);
            }

            // A last paragraph shorter than 1.5 s is folded into the one before it.
            if (paragraphs[paragraphs.Count - 1].Duration < minParagraphDur && paragraphs.Count > 1)
            {
                paragraphs[paragraphs.Count - 2].Add(paragraphs[paragraphs.Count - 1]);
                paragraphs.RemoveAt(paragraphs.Count - 1);
            }

            foreach (var paragraph in paragraphs)
            {
                // Any paragraph over 30 characters rejects the whole line.
                if (paragraph.CharacterNum > 30)
                {
                    return false;
                }
            }
            return true;
        }

        /// MotionG: 1 秒で 2 つに分けて，最初が 12 文字未満で 1 秒より長く，後ろが 2 単語以上の行
        public static bool CheckEnableMotionG(Transform parent, LyricTextMesh text, bool isLangJa)
        {
            // The first paragraph closes once its words reach 1 s, and all remaining words go into
            // the second.
            var paragraphs = SplitByDuration(text, 1f, 2);
            var first = paragraphs[0];
            var last = paragraphs[paragraphs.Count - 1];
            // A line that never reaches 1 s stays in one paragraph and fails the Count == 2 test.
            return first.CharacterNum < 12 && first.Duration > 1f && paragraphs.Count == 2 && last.WordCount >= 2;
        }

        private static float GetDuration(LyricElement line)
        {
            // For example, a line starting at 10 s with the next line at 13 s gives 3 s, whatever
            // its own end time.
            return line.Next != null ? line.Next.Start - line.Start : line.Duration;
        }

        // 前の Paragraph が minDuration に達したら次の Paragraph を始める（maxCount まで）
        private static List<ParagraphInfo> SplitByDuration(LyricTextMesh text, float minDuration, int maxCount)
        {
            var ret = new List<ParagraphInfo> { new ParagraphInfo() };
            foreach (var word in text)
            {
                // The check runs before a word is added, so the word that crosses the threshold
                // stays in the earlier paragraph. For example, with 1 s, words of 0.6, 0.6 and 0.5
                // s split as 1.2 s and then 0.5 s.
                if (ret[ret.Count - 1].Duration >= minDuration && ret.Count < maxCount)
                {
                    ret.Add(new ParagraphInfo());
                }
                ret[ret.Count - 1].AddWord(word);
            }
            return ret;
        }

        // LyricTextExpantedParagraph の数値だけ（GameObject を作らずに数える）
        private class ParagraphInfo
        {
            public float Duration;
            public int CharacterNum;
            public int WordCount;

            public void AddWord(LyricTextMeshElement word)
            {
                // This is a sum of word durations only. Pauses between words add nothing.
                Duration += word.Element.Duration;
                CharacterNum += word.ChildCount;
                WordCount++;
            }

            /// <summary>
            /// Used to fold a short last paragraph into the one before it.
            /// </summary>
            public void Add(ParagraphInfo other)
            {
                Duration += other.Duration;
                CharacterNum += other.CharacterNum;
                WordCount += other.WordCount;
            }
        }
    }
}
