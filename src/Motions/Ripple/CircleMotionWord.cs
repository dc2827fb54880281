/*
 * Lays out one group of lyric elements inside a box and animates it. SetUp sums durations and
 * character counts, then splits the elements into up to three lines. UpdatePosition picks one
 * scale that fits every line to the box width and the stacked lines to its height, and places each
 * line left, centre or right. For the left/right styles it then nudges the side lines toward the
 * middle. Move, fade and colour calls act on the element objects through LeanTween, with optional
 * delays. Scale, _lines and _widthOfLines are shared between these steps, so SetUp must run before
 * UpdatePosition.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Scripts.Service;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class ExtendWord : ExtendWordPrimitive
    {
       
        /// <summary>
        /// Holds the same list passed to SetUp, not a copy; the animation helpers index it by
        /// element, not by line.
        /// </summary>
        public List<LyricTextMeshElement> Child = new List<LyricTextMeshElement>();
        /// <summary>
        /// Child grouped into rows by TextSplitAuto; UpdatePosition positions these elements and
        /// reassigns the same list.
        /// </summary>
        private List<List<LyricTextMeshElement>> _lines = new List<List<LyricTextMeshElement>>();
        public int Index;
        /// <summary>
        /// Unscaled width of each line placed by AligneByType in the current layout pass, in
        /// placement order; AdjustmentCenterPos reads it.
        /// </summary>
        private List<float> _widthOfLines = new List<float>(); 
        private string _language;

        //短い単語を分割しない時のための分割しないとする文字数
        private int _minCharacterNumThreeLine_En = 18;
        private int _minCharacterNumTwoLine_En = 9;
        private int _minCharacterNumTwoLine_Ja = 8;
        /// <summary>
        /// Sum of ChildCount over all elements, compared with the thresholds above to choose the
        /// line count.
        /// </summary>
        private int _characterNum;

        public void SetUp(List<LyricTextMeshElement> text, string language)
        {
            _language = language;
            Child = text;
            Duration = 0.0f;
            foreach (var child in text)
            {
                Duration += child.Element.Duration; 
                _characterNum += child.ChildCount;
            }
            // TextSplitAuto reads _characterNum, which is only added to in the loop above, so this
            // call must come after the loop.
            _lines = TextSplitAuto(Child);
        }

        public void UpdatePosition(Vector3 position, float width, float height, float characterMargin, MultipleLineStyle style = MultipleLineStyle.LeftCenterRight)
        {
            transform.localPosition = position;
            // Scale has to be set before TextAlignMultiple, which reads it for every offset and
            // element size.
            Scale = CalculateMultiLineScale(_lines, width, height, characterMargin);
            _lines = TextAlignMultiple(style, _lines, position, width, height, characterMargin);
        }

        public void SetLocalEulerAngles(Vector3 angle)
        {
            foreach (var child in Child)
            {
                child.transform.localEulerAngles = angle;
            }
        }

        public void SetColor(Color color)
        {
            foreach (var child in Child)
            {
                child.Color = color;
            }
        }

        public void Move(Vector3 to, float duration, float delay, LeanTweenType type)
        {
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                foreach (var child in Child)
                {
                    // Each child's start position is read when the delay ends, so the move is
                    // relative to where the element is at that moment, by the offset to.
                    LeanTween.moveLocal(child.gameObject, child.transform.localPosition + to, duration).setEase(type);
                }
            });
        }

        public void Translate(Vector3 to)
        {
            foreach (var child in Child)
            {
                child.transform.localPosition += to;
            }
        }

        public void MoveLine(int index, Vector3 to, float duration, float delay, LeanTweenType type)
        {
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                // index counts elements in Child, not lines, and is checked when the delay ends,
                // so if the list is shorter by then the call does nothing.
                if (index < Child.Count)
                {
                    LeanTween.moveLocal(Child[index].gameObject, Child[index].transform.localPosition + to, duration).setEase(type);
                }
            });
        }

        public void FadeIn(float duration, float delay, LeanTweenType type)
        {
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                foreach (var child in Child)
                {
                    // Colour is set to white with the tweened alpha, so any tint from SetColor is
                    // replaced.
                    LeanTween.value(child.gameObject, 0.0f, 1.0f, duration).setEase(type)
                        .setOnUpdate((float a) => { child.Color = new Color(1.0f, 1.0f, 1.0f, a); });
                }
            });
        }

        public void FadeInLine(int index, float duration, float delay, LeanTweenType type)
        {
            // The bound is checked once now; the callbacks read Child[index] again later, after
            // the delay.
            if (index < Child.Count)
            {
                LeanTween.delayedCall(Child[index].gameObject, delay, () =>
                {
                    LeanTween.value(Child[index].gameObject, 0.0f, 1.0f, duration).setEase(type)
                        .setOnUpdate((float a) => { Child[index].Color = new Color(1.0f, 1.0f, 1.0f, a); });
                });
            }
        }


        public void FadeOutLine(int index, float duration, float delay, LeanTweenType type)
        {
            if (index < Child.Count)
            {
                LeanTween.delayedCall(Child[index].gameObject, delay, () =>
                {
                    LeanTween.value(Child[index].gameObject, 1.0f, 0.0f, duration).setEase(type)
                        .setOnUpdate((float a) => { Child[index].Color = new Color(1.0f, 1.0f, 1.0f, a); });
                });
            }
        }


        public void FadeOut(float duration, float delay, LeanTweenType type)
        {
            foreach (var child in Child)
            {
                // Unlike FadeIn, the tweens are created now and wait through setDelay, rather than
                // being created after a delayed call.
                LeanTween.value(child.gameObject, 1.0f, 0.0f, duration).setEase(type)
                    .setOnUpdate((float a) => { child.Color = new Color(1.0f, 1.0f, 1.0f, a); })
                    .setDelay(delay);
            }
        }

        /// <summary>
        /// 複数行のタイポグラフィを画面の枠内に収まるように自動調整するために、描画倍率を算出する関数
        /// </summary>
        /// <param name="texts">平行世界間の表示の差異を格納したlistのlist</param>
        /// <param name="width">描画するbox領域の横幅</param>
        /// <param name="height">描画するbox領域の高さ</param>
        /// <param name="characterMargin">文字間の余白. 0.1の場合、作成するタイポグラフィの横は文字間余白0.1分長くなる</param>
        /// <returns>描画倍率</returns>
        private float CalculateMultiLineScale(List<List<LyricTextMeshElement>> texts, float width, float height, float characterMargin)
        {
            // The 9999 start caps the scale when no line gives a finite bound, such as when there
            // are no lines.
            float resultScale = 9999.0f;
            foreach (var text in texts)
            {
                resultScale = Mathf.Min(CalculateScale(text, width, height, characterMargin), resultScale);
            }
            float result = height / CalculateHeight(texts);
            //一行に収まらない場合はスケールを算出して縮小するようにする
            foreach (var text in texts)
            {
                resultScale = Mathf.Min(CalculateScale(text, width, height, characterMargin), resultScale);
            }
            resultScale = Mathf.Min(resultScale, result);
            return resultScale;
        }

        /// <summary>
        /// タイポグラフィを画面の枠内に収まるように自動調整するために、描画倍率を算出する関数
        /// </summary>
        /// <param name="texts">描画するタイポグラフィ</param>
        /// <param name="width">描画するbox領域の横幅</param>
        /// <param name="height">描画するbox領域の高さ</param>
        /// <param name="characterMargin">文字間の余白. 0.1の場合、作成するタイポグラフィの横は文字間余白0.1分長くなる</param>
        /// <returns>描画倍率</returns>
        private float CalculateScale(List<LyricTextMeshElement> texts, float width, float height, float characterMargin)
        {
            float maxHeight = 0;
            float totalWidth = 0;
            var index = 0;
            foreach (var text in texts)
            {
                totalWidth += text.VisibleWidth;
                // n elements get n − 1 margins, in unscaled units, matching TextAlign, which
                // multiplies the margin by Scale.
                totalWidth += index != 0 ? characterMargin : 0;
                maxHeight = Mathf.Max(text.VisibleHeight, maxHeight);
                index++;
            }
            // The line must fit both ways, so the smaller ratio wins. A zero totalWidth or
            // maxHeight makes that ratio infinite in float arithmetic rather than throwing.
            return Mathf.Min(width / totalWidth, height / maxHeight);
        }

        /// <summary>
        /// 一行文の配置
        /// 指定されたTextAlignType (左, 中央, 右) に沿って配置を決めるために,
        /// AligneByTypeは渡されたTextのcenterposから左右にオフセットした位置に対し,
        /// TextAlignを呼び出して, 各textの位置を決定する
        /// </summary>
        private void AligneByType(TextAlignType type, List<LyricTextMeshElement> texts, Vector3 centerPos, float width, float height, float characterMargin)
        {
            float maxHeight = 0;
            float totalWidth = 0;
            var index = 0;

            foreach (var text in texts)
            {
                totalWidth += text.VisibleWidth;
                totalWidth += index != 0 ? characterMargin : 0;
                maxHeight = Mathf.Max(text.VisibleHeight, maxHeight);
                index++;
            }
            // Widths are appended, so the caller must clear this list before a layout pass; each
            // entry's index follows the order of calls.
            _widthOfLines.Add(totalWidth);
            float startx = 0;
            switch (type)
            {
                case TextAlignType.Center:
                    startx = -width/2 + (width - totalWidth * Scale) / 2;
                    break;
                case TextAlignType.Left:
                    startx = -width/2;
                    break;
                case TextAlignType.Right:
                    startx = -width/2 + (width - totalWidth * Scale) ;
                    break;
                // Any other type leaves startx at 0, so the line starts at the box centre.
                default:
                    {
                        break;
                    }
            }
            TextAlign(texts, startx, centerPos, characterMargin);
        }
        
        private void AligneOneLineCenter(List<List<LyricTextMeshElement>> texts, Vector3 centerPos, float width, float height, float characterMargin)
        {
            float maxHeight = 0;
            float totalWidth = 0.0f;
            float visibleHeight = -999;
            var index = 0;
            foreach (var text in texts)
            {
                foreach (var element in text)
                {
                    totalWidth += element.VisibleWidth;
                    visibleHeight = Mathf.Max(element.VisibleHeight, visibleHeight);
                    totalWidth += index != 0 ? characterMargin : 0;
                    maxHeight = Mathf.Max(element.VisibleHeight, maxHeight);
                    index++;
                } 
            }
            
            // This replaces the Scale from UpdatePosition with one that fits all elements in a
            // single row.
            Scale = Mathf.Min(width / totalWidth, height / visibleHeight);
            Width = totalWidth * Scale;
            // Starting at minus half the scaled row width centres the row on centerPos.x; z is
            // fixed at 0 here.
            float startx = -totalWidth * Scale / 2;
            foreach (var text in texts)
            {
                foreach (var chara in text)
                {
                    var elementScale = (chara.VisibleWidth) * Scale / 2;
                    startx += elementScale;
                    chara.transform.localScale = new Vector3(Scale, Scale, Scale);

                    chara.transform.localPosition = new Vector3(centerPos.x + startx, centerPos.y, 0);
                    startx += elementScale + characterMargin * Scale;
                }
            }
        }
         
        public void TextAlign(List<LyricTextMeshElement> texts, float startx, Vector3 centerPos, float characterMargin)
        {
            foreach (var chara in texts)
            {
                // Each element is advanced by half its scaled width before and after placement, so
                // its position is the middle of its slot. With Scale 1, margin 2, startx −20 and
                // widths 10 and 20, the centres land at −15 and 2, and startx ends at 14.
                var elementScale = (chara.VisibleWidth) * Scale / 2;
                startx += elementScale;
                chara.transform.localScale = new Vector3(Scale, Scale, Scale);

                chara.transform.localPosition = new Vector3(centerPos.x + startx, centerPos.y, centerPos.z);
                startx += elementScale + characterMargin * Scale;
            }
        }

        /// <summary>
        /// Total unscaled height of the stacked lines, each counted by its tallest element; empty
        /// lines add 0.
        /// </summary>
        public float CalculateHeight(List<List<LyricTextMeshElement>> texts)
        {
            float value = 0;
            foreach (var text in texts)
            {
                value += CalculateMaxHeightOfLine(text);
            }
            return value;
        }

        public float CalculateMaxHeightOfLines(List<List<LyricTextMeshElement>> texts)
        {
            float value = 0;
            foreach (var text in texts)
            {
                foreach (var element in text)
                {
                    value = Mathf.Max(element.VisibleHeight, value);
                }
            }
            return value;
        }

        public float CalculateMaxHeightOfLine(List<LyricTextMeshElement> text)
        {
            float value = 0;
            foreach (var element in text)
            {
                value = Mathf.Max(element.VisibleHeight, value);
            }
            return value;
        }

        /// <summary>
        /// 複数行のタイポグラフィを画面の枠内に収まるように配置する関数
        /// 行数を指定するが、単語数が1,2の場合は行数を1,2にS制限して表示する
        /// </summary>
        /// <param name="style">複数行の場合のデザインの指定</param>
        /// <param name="texts">表示する単語の情報を格納したlistのlist</param>
        /// <param name="position">配置する中心のポジション</param>
        /// <param name="width">描画するbox領域の横幅</param>
        /// <param name="height">描画するbox領域の高さ</param>
        /// <param name="characterMargin">文字間の余白. 0.1の場合、作成するタイポグラフィの横は文字間余白0.1分長くなる</param>
        public List<List<LyricTextMeshElement>> TextAlignMultiple(MultipleLineStyle style, List<List<LyricTextMeshElement>> texts, Vector3 position, float width, float height, float characterMargin)
        {
            // LeftCenterRight needs three lines: two lines fall back to LeftRight and one to
            // Center, while zero lines keep the style and place nothing.
            if (style == MultipleLineStyle.LeftCenterRight && texts.Count < 3)
            {
                if (texts.Count > 1)
                {
                    style = MultipleLineStyle.LeftRight;
                }
                if (texts.Count == 1)
                {
                    style = MultipleLineStyle.Center;
                }
            }
            var num = 0;
            // Lines are stacked downward from half the scaled total height, each line's centre
            // half its height below the previous line's bottom. With line heights 50 and 40 and
            // Scale 2, startY starts at 90, the centres are 40 and −50 and the stack ends at −90,
            // so it is centred on position.y.
            float startY = CalculateHeight(texts) * Scale / 2;
            _widthOfLines.Clear();
            switch (style)
            {
                case MultipleLineStyle.LeftCenterRight:
                    {
                        foreach (var text in texts)
                        {
                            var lineYOffset = CalculateMaxHeightOfLine(text) * Scale / 2;
                            startY -= lineYOffset;
                            // Only the first three lines are placed; any further line still moves
                            // startY down but keeps its old position.
                            if (num == 0)
                            {
                                AligneByType(TextAlignType.Left, texts[0], new Vector3(0, startY, 0) + position, width, height, characterMargin);
                            }
                            if (num == 1)
                            {
                                AligneByType(TextAlignType.Center, texts[1], new Vector3(0, startY, 0) + position, width, height, characterMargin);
                            }
                            if (num == 2)
                            {
                                AligneByType(TextAlignType.Right, texts[2], new Vector3(0, startY, 0) + position, width, height, characterMargin);
                            }
                            startY -= lineYOffset;
                            num++;
                        }
                        AdjustmentCenterPos(texts, position, width, height);
                        break;
                    }
                case MultipleLineStyle.LeftRight:
                    {
                        foreach (var text in texts)
                        {
                            var lineYOffset = CalculateMaxHeightOfLine(text) * Scale / 2;
                            startY -= lineYOffset;
                            // The first line goes left and the last right, and lines in between
                            // are not placed. A single line is placed left and then right, so it
                            // ends right-aligned.
                            if (num == 0)
                            {
                                AligneByType(TextAlignType.Left, text, new Vector3(0, startY, 0) + position, width, height, characterMargin);
                            }
                            if (num == texts.Count - 1)
                            {
                                AligneByType(TextAlignType.Right, text, new Vector3(0, startY, 0) + position, width, height, characterMargin);
                            }
                            startY -= lineYOffset;
                            num++;
                        }
                        AdjustmentCenterPos(texts, position, width, height);
                        break;
                    }
                case MultipleLineStyle.Left:
                    {
                        foreach (var text in texts)
                        {
                            var lineYOffset = CalculateMaxHeightOfLine(text) * Scale / 2;
                            startY -= lineYOffset;
                            AligneByType(TextAlignType.Left, text, new Vector3(0, startY, 0) + position, width, height, characterMargin);
                            startY -= lineYOffset;
                        }
                        break;
                    }
                case MultipleLineStyle.Right:
                    {
                        foreach (var text in texts)
                        {
                            var lineYOffset = CalculateMaxHeightOfLine(text) * Scale / 2;
                            startY -= lineYOffset;
                            AligneByType(TextAlignType.Right, text, new Vector3(0, startY, 0) + position, width, height, characterMargin);
                            startY -= lineYOffset;
                        }
                        break;
                    }
                case MultipleLineStyle.Center:
                    {
                        foreach (var text in texts)
                        {
                            var lineYOffset = CalculateMaxHeightOfLine(text) * Scale / 2;
                            startY -= lineYOffset;
                            AligneByType(TextAlignType.Center, text, new Vector3(0, startY, 0) + position, width, height, characterMargin);
                            startY -= lineYOffset;
                        }
                        break;
                    }
                case MultipleLineStyle.OneLineCenter:
                    {
                        AligneOneLineCenter(texts, position, width, height, characterMargin);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // The same list is returned with its elements moved in place.
            return texts;
        }

        public void AdjustmentCenterPos(List<List<LyricTextMeshElement>> texts, Vector3 position, float width, float height)
        {
            // The width count tells how many lines AligneByType placed in this pass. The scale is
            // read back from the first element's localScale, so texts[0] must hold at least one
            // element.
            if (_widthOfLines.Count == 3)
            {
                var scale = texts[0][0].transform.localScale.x;
                var left = position.x - width / 2 + _widthOfLines[0] * scale;
                var right = position.x + width / 2 - _widthOfLines[2] * scale;
                var centerLeft = position.x - _widthOfLines[1] * scale / 2;
                var centerRight = position.x + _widthOfLines[1] * scale / 2;
                // left is the right edge of the left-aligned first line and centerLeft the left
                // edge of the centred line. If a gap lies between them, the first line moves right
                // by 1.1 times the gap, so it overlaps slightly. With box width 600 at x 0, scale
                // 1 and widths 100, 200 and 100, the gap is 100 and the line moves 110.
                if (left < centerLeft)
                {
                    float adjust = centerLeft - left;
                    foreach (var text in texts[0])
                    {
                        text.transform.localPosition += new Vector3(adjust, 0, 0) * 1.1f;
                    }
                }
                // Mirror case: the right-aligned third line moves left by 1.1 times its gap from
                // the centred line's right edge.
                if (right > centerRight)
                {
                    float adjust = right - centerRight;
                    foreach (var text in texts[2])
                    {
                        text.transform.localPosition -= new Vector3(adjust, 0, 0) * 1.1f;
                    }
                }
            }
            if (_widthOfLines.Count == 2)
            {
                var scale = texts[0][0].transform.localScale.x;
                var left = position.x - width / 2 + _widthOfLines[0] * scale;
                var right = position.x + width / 2 - _widthOfLines[1] * scale;
                // With two lines, left is the first line's right edge and right is the second
                // line's left edge; each line moves toward the other by half of 1.1 times the gap.
                // For width 600 and widths 100 and 100, the gap is 400 and each line moves 220.
                if (left < right)
                {
                    float adjust = right - left;
                    foreach (var text in texts[0])
                    {
                        text.transform.localPosition += new Vector3(adjust / 2, 0, 0) * 1.1f;
                    }
                    foreach (var text in texts[1])
                    {
                        text.transform.localPosition -= new Vector3(adjust / 2, 0, 0) * 1.1f;
                    }
                }
            }
        }



        /// <summary>
        /// 単語を単語数で分割する
        /// 基本的に1行3単語以内で分割する
        /// 分割した実装を持つ関数は色々な種類がある
        /// </summary>
        /// <param name="texts">表示する単語の情報を格納したlist</param>
        /// <returns>分割した単語" [label : ["a", "b"], lable2 : ["c", "d"]] "を各平行世界ごとに格納したlist</returns>
        public List<List<LyricTextMeshElement>> TextSplitAuto(List<LyricTextMeshElement> texts)
        {
            var number = 1;
            // Even element counts ask for two lines and odd counts for three; the initial 1 is
            // always overwritten.
            number = texts.Count % 2 == 0 ? 2 : 3;

            //単語数が規定数以下として分割しないとするかどうか判定する
            if (_language != "ja" && _characterNum < _minCharacterNumThreeLine_En)
            {
                number = 2;
            }

            // For languages other than "ja" these checks run in order, so fewer than 9 characters
            // means one line and 9 to 17 means two. For 5 elements and 12 characters, 3 becomes 2.
            if (_language != "ja" && _characterNum < _minCharacterNumTwoLine_En)
            {
                number = 1;
            }

            if (_language == "ja" && _characterNum < _minCharacterNumTwoLine_Ja)
            {
                // Japanese text under 8 characters caps the line count at two.
                number = number == 3 ? 2 : number;
            }
            // The count is an upper bound; SplitLineByCount may yield fewer lines, as when one
            // element is asked for three.
            return SplitLineByCount(texts, number);
        }

        /// <summary>
        /// 単語を数で分割して、各行に含まれる威力
        /// </summary>
        /// <param name="text">表示する単語の情報を格納したlist</param>
        /// <returns>分割した文字列を格納したlistを格納したlist</returns>
        public List<List<LyricTextMeshElement>> SplitLineByCount(List<LyricTextMeshElement> text, int lineCount)
        {
            int elementCount = 0;
            int lineTextCount = 0;
            var lines = new List<List<LyricTextMeshElement>>();
            if (lineCount == 2)
            {
                // Lines are filled in turn with up to ceil(n / lineCount) elements each. 7
                // elements in 3 lines give 3, 3 and 1, while 4 elements in 3 lines give 2 and 2,
                // which is only two lines.
                elementCount = Mathf.CeilToInt(text.Count / 2.0f);
            }
            else if (lineCount == 3)
            {
                elementCount = Mathf.CeilToInt(text.Count / 3.0f);
            }
            else if (lineCount == 1)
            {
                elementCount = text.Count;
            }

            foreach (var t in text)
            {
                // A new line starts at the first element and whenever the current line reaches
                // elementCount.
                if (lineTextCount == 0 || lineTextCount >= elementCount)
                {
                    lineTextCount = 0;
                    lines.Add(new List<LyricTextMeshElement>());
                }
                if (lineTextCount < elementCount)
                {
                    lines.Last().Add(t);
                }

                lineTextCount++;
            }
            // LineCount records the lines actually made, which can be fewer than requested.
            LineCount = lines.Count; 
            return lines;
        }

    }
}
