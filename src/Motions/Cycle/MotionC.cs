/*
 * Animates one lyric line by drawing it twice and masking each copy with its own stencil
 * rectangle; the two rectangles are rotated together by -45 degrees. The first half of the left
 * copy's words slides toward negative x and the second half of the right copy's words slides
 * toward positive x. Init builds the slash line, the circles, the curves, both text meshes and the
 * masks, measures the text for scale and slide distances, and records each moving element's start
 * position. StartAnimation runs only if the line passes size, balance and duration checks, and it
 * launches every tween from those recorded positions, timed by ClampedDuration. Whether or not it
 * ran, the object destroys itself after ClampedDuration.
 */
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Cycle
{
    public class MotionC : BaseMotion
    {
        LyricTextMesh _left;
        LyricTextMesh _right;
        GameObject masks;
        /// <summary>
        /// Counts second-level elements (words inside paragraphs) of the left copy; it divides the
        /// visible width in the right copy's first placement and in _wordWidth.
        /// </summary>
        int _wordCount;
        float _wordWidth;
        /// <summary>
        /// Uniform scale applied to both copies, chosen in Init so the text fits both a width limit
        /// and a height limit.
        /// </summary>
        float _scale;
        /// <summary>
        /// Scaled width of the moving left elements plus margins; StartAnimation adds the scaled
        /// line height to it to get each element's travel.
        /// </summary>
        float _leftMoveDistance;
        float _rightMoveDistance;
        /// <summary>
        /// Parallel to _movableLeftTextInitPositions by index; StartAnimation reads both lists with
        /// one shared counter.
        /// </summary>
        List<LyricTextMeshElement> _movableLeftText = new List<LyricTextMeshElement>();
        List<LyricTextMeshElement> _movableRightText = new List<LyricTextMeshElement>();
        List<Vector3> _movableLeftTextInitPositions = new List<Vector3>();
        List<Vector3> _movableRightTextInitPositions = new List<Vector3>();
        SlashLine _slashLine;
        LineCircle _lineCircle;

        List<LineCircle> _lastCircles = new List<LineCircle>();
        /// <summary>
        /// Total characters in the moving left elements; sets the per-letter spacing step for both
        /// sides.
        /// </summary>
        int _leftCharCount;

        public AnimationCurve CircleSpreadAnimationCurve;
        public AnimationCurve CircleFadeOutAnimationCurve;
        public AnimationCurve TextMoveAnimationCurve;

        public override void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true)
        {
            _slashLine = Constants.CreateGameObject(transform, "slash").AddComponent<SlashLine>().Init();
            _lineCircle = MotionCycleGraphics.CreateLineCircle(transform);
            _lineCircle.InitValues();
            _lineCircle.transform.localPosition = Vector3.zero;
            var _lastCircle1 = MotionCycleGraphics.CreateLineCircle(transform);
            _lastCircle1.InitValues();
            _lastCircle1.transform.localPosition = new Vector3(-150, -150);
            var _lastCircle2 = MotionCycleGraphics.CreateLineCircle(transform);
            _lastCircle2.InitValues();
            _lastCircle2.transform.localPosition = new Vector3(200, 150);
            _lastCircles.Add(_lastCircle1);
            _lastCircles.Add(_lastCircle2);


            TextMoveAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>()
            {
                new List<float>(){0, 0.0901484f, 0, 8.731762f, 8.731762f},
                new List<float>(){1, 0.1913253f, 0.7429659f, 3.726351f, 3.361334f},
                new List<float>(){1, 0.2725047f, 0.8964412f, 0.5615078f, 0.394854f},
                new List<float>(){1, 0.6061674f, 0.957616f, 0.02324581f, 0.02324581f},
                new List<float>(){0, 0.9990234f, 1, 3.257615E-06f, 3.257615E-06f}
            });
            CircleSpreadAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>()
            {
                new List<float>(){0, 0.1997726f, 0, 8.861462f, 8.861462f},
                new List<float>(){0, 0.2883201f, 0.6713153f, 4.169601f, 4.169601f},
                new List<float>(){1, 0.3080629f, 0.7505327f, 3.190339f, 3.997098f},
                new List<float>(){1, 0.3975077f, 0.9179223f, 0.7372021f, 0.393073f},
                new List<float>(){0, 1, 1, 0.126307f, 0.126307f}
            });
            CircleFadeOutAnimationCurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>()
            {
                new List<float>(){0, 0, 0, 0, 0},
                new List<float>(){0, 1, 1, 2, 2}
            });
            IsLangJa = isLangJa;
            masks = Constants.CreateGameObject(transform, "masks");
            // With a following line, the motion lasts until that line starts, so a gap longer than
            // the line itself is covered too; the last line uses its own duration.
            Duration = line.Next != null ? line.Next.Start - line.Start : line.Duration;
            ClampedDuration = Mathf.Min(Duration, 8f);
            _left = LyricTextMesh.Create(line, font, 100, LyricTextMeshOrigin.Center);
            _right = LyricTextMesh.Create(line, font, 100, LyricTextMeshOrigin.Center);
            foreach (var paragraph in _left)
            {
                foreach (var word in paragraph)
                {
                    _wordCount++;
                }
            }

            _left.Color = Color.white;
            _left.gameObject.layer = gameObject.layer;
            _left.transform.localPosition = new Vector3(0, 0, 0);
            _left.transform.SetParent(transform);
            _right.transform.SetParent(transform);
            _right.gameObject.layer = gameObject.layer;
            _right.Color = Color.white;

            // Provisional offset of one average word width; it is overwritten further down once
            // the scale is known.
            _right.transform.localPosition = new Vector3(_left.VisibleWidth / _wordCount, 0);
            // Takes the smaller of two ratios so neither limit is exceeded; e.g. screen width 1000
            // and visible width 500 give 1.1, visible height 100 gives 3, so the scale is 1.1.
            _scale = Mathf.Min(LyricSpeaker.Graphics.Screen.width * 0.55f / _left.VisibleWidth, 300 / _left.VisibleHeight);
            _right.transform.localScale = new Vector3(_scale, _scale, _scale);
            _left.transform.localScale = new Vector3(_scale, _scale, _scale);
            var leftMask = NewShapeMesh("LeftMask", MaterialLibrary.CreateMask());
            leftMask.Color = Color.yellow;
            leftMask.Filled = true;
            leftMask.Rectangle(0, 450 * 2f, -450 * 2f, -1800);
            leftMask.transform.localPosition = new Vector3(0, -_left.VisibleHeight / 2 * _scale, 0);
            leftMask.transform.SetParent(transform);
            leftMask.gameObject.layer = gameObject.layer;
            // Each copy's material takes the stencil value of its own mask material, so each copy
            // shows only where its own rectangle is drawn.
            var stencilLeft = leftMask.SharedMaterial.GetFloat("_Stencil");
            _left.Mask = leftMask.Mask;
            _left.SharedMaterial.SetFloat("_Stencil", stencilLeft);
            var rightMask = NewShapeMesh("RightMask", MaterialLibrary.CreateMask());
            rightMask.Color = Color.yellow;
            rightMask.Filled = true;
            rightMask.Rectangle(0, 450 * 2f, 450 * 2f, -1800);
            rightMask.transform.localPosition = new Vector3(0, 0, 0);
            rightMask.transform.SetParent(transform);
            rightMask.gameObject.layer = gameObject.layer;
            var stencilRight = rightMask.SharedMaterial.GetFloat("_Stencil");
            _right.SharedMaterial.SetFloat("_Stencil", stencilRight);
            _right.SharedMaterial.SetMask(_right.Mask);

            rightMask.transform.SetParent(masks.transform);
            leftMask.transform.SetParent(masks.transform);
            // Rotating the parent turns both rectangles at once, so the boundary between the two
            // shown regions runs diagonally instead of vertically.
            masks.transform.eulerAngles = new Vector3(0, 0, -45);
            LyricTextMeshElement leftParaOrBody = _left;
            // A line with one paragraph is split by words; a line with several paragraphs is split
            // by whole paragraphs.
            if (_left.ChildCount == 1)
            {
                leftParaOrBody = _left[0];
            }
            // Rounds up so an odd count puts the extra element on the left; e.g. 5 words give half
            // = 3, so the left moves words 0 to 2 and the right moves words 3 and 4.
            int half = Mathf.CeilToInt(leftParaOrBody.ChildCount / 2f);
            leftParaOrBody = _left.ChildCount == 1 ? _left[0] : _left;
            for (int i = 0; i < leftParaOrBody.ChildCount; i++)
            {
                if (i < half)
                {
                    _movableLeftText.Add(leftParaOrBody[i]);
                    _leftCharCount += leftParaOrBody[i].ChildCount;
                }
            }
            // Both copies come from the same line, so the same indexes and the same half boundary
            // pick matching elements in the right copy.
            leftParaOrBody = _right.ChildCount == 1 ? _right[0] : _right;
            for (int i = 0; i < leftParaOrBody.ChildCount; i++)
            {
                if (i >= half)
                {
                    _movableRightText.Add(leftParaOrBody[i]);
                }
            }
            _wordWidth = _left.VisibleWidth / _wordCount;
            var baseRectHeight = _right.VisibleHeight * _scale;
            var baseRectWidth = _left.VisibleWidth * _scale;
            var textSide = _right.VisibleHeight * _scale / 2;
            // Places the right copy a full scaled line width plus half the scaled height to the
            // left of center, and the left copy just right of center, with both raised by half the
            // scaled height.
            _right.transform.localPosition = new Vector3(-baseRectWidth - textSide * 1f / _scale, baseRectHeight / 2);
            _left.transform.localPosition = new Vector3(textSide * 1f / _scale, baseRectHeight / 2);
            // Japanese lines get no gap between elements; other lines get 30 units between
            // neighbours, scaled with the text.
            _leftMoveDistance = GetWordsWidth(_movableLeftText, IsLangJa ? 0 : 30) * _scale;
            _rightMoveDistance = GetWordsWidth(_movableRightText, IsLangJa ? 0 : 30) * _scale;
            // The start positions are recorded once here, so every later StartAnimation call,
            // including the debug key, restarts from the same layout.
            foreach (var word in _movableLeftText)
            {
                _movableLeftTextInitPositions.Add(word.transform.localPosition);
            }
            foreach (var word in _movableRightText)
            {
                _movableRightTextInitPositions.Add(word.transform.localPosition);
            }

            int totalWordsCount = 0;
            // Iterates top-level children and sums their child counts, so for a one-paragraph line
            // this is its word count.
            foreach (var word in _left)
            {
                totalWordsCount += word.ChildCount;
            }
            // The animation plays only when the two sides travel nearly the same distance (less
            // than 100 units apart), the line has at most 13 such children, and at least 1.5
            // seconds are available.
            if (Mathf.Abs(_leftMoveDistance-_rightMoveDistance) < 100 && totalWordsCount <= 13 && ClampedDuration >= 1.5f)
            {
                StartAnimation();
            }

            LeanTween.delayedCall(this.gameObject, ClampedDuration, () =>
            {
                Destroy(this.gameObject);
            });
        }
        
        /// <summary>
        /// Sums element widths and puts the margin only between elements; e.g. three elements 40
        /// wide with margin 30 give 40*3 + 30*2 = 180. In a one-paragraph line every element counts
        /// as the average word width.
        /// </summary>
        float GetWordsWidth(List<LyricTextMeshElement> words, float margin = 0)
        {
            float width = 0;
            int i = 0;
            foreach(var el in words)
            {
                width += _left.ChildCount == 1 ? _wordWidth : el.VisibleWidth;
                if (i + 1 < words.Count)
                {
                    width += margin;
                }
                i++;
            }
            return width;
        }

        void StartAnimation () {
            _left.Alpha = 1;
            _right.Alpha = 1;
            var baseRectHeight = _right.VisibleHeight * _scale;
            int i = 0;
            // Letter offsets start at minus the unscaled line height and rise by moveSpan per
            // letter; e.g. a height of 100 and 5 letters give steps of 25 and offsets -100, -75,
            // -50, -25, 0.
            float d = -(float)(baseRectHeight * 1 / _scale);
            float moveSpan = (float)((baseRectHeight * 1 / _scale) / Mathf.Max(1, _leftCharCount - 1));
            foreach (var paraOrWord in _movableLeftText)
            {
                paraOrWord.transform.localPosition = _movableLeftTextInitPositions[i];
                // Each element starts 100 units right of its rest position and eases to a point
                // left of rest by its side's travel divided by the scale, following
                // TextMoveAnimationCurve.
                Vector3 start = paraOrWord.transform.localPosition + new Vector3 (100, 0, 0);
                Vector3 end = paraOrWord.transform.localPosition + new Vector3(-(_leftMoveDistance + baseRectHeight) * 1 / _scale, 0, 0);
                LeanTween.value(paraOrWord.gameObject, 0, 1, ClampedDuration)
                    .setOnUpdate((float v) =>
                {
                    paraOrWord.transform.localPosition = Vector3.Lerp(start, end, TextMoveAnimationCurve.Evaluate(v));
                });
                i++;
                // Letters also drift linearly by their offset over the whole duration, which
                // spreads or closes the spacing while the element slides.
                foreach (var letter in paraOrWord)
                {
                    var moveto = letter.transform.localPosition.x + d;
                    LeanTween.moveLocalX(letter.gameObject, moveto, ClampedDuration).setEase(LeanTweenType.linear);
                    d += moveSpan;
                }
            }

            i = 0;
            // The right side's offsets start at 0 and grow, so its letters spread toward positive
            // x. The step still comes from the left character count, which keeps both sides on the
            // same spacing.
            d = 0;
            moveSpan = (float)((baseRectHeight * 1 / _scale) / Mathf.Max(1, _leftCharCount - 1));
            foreach (var paraOrWord in _movableRightText)
            {
                paraOrWord.transform.localPosition = _movableRightTextInitPositions[i];
                Vector3 start = paraOrWord.transform.localPosition + new Vector3(-100, 0, 0);
                Vector3 end = paraOrWord.transform.localPosition + new Vector3((_rightMoveDistance + baseRectHeight) * 1 / _scale, 0, 0);
                LeanTween.value(paraOrWord.gameObject, 0, 1, ClampedDuration)
                    .setOnUpdate((float v) =>
                    {
                        paraOrWord.transform.localPosition = Vector3.Lerp(start, end, TextMoveAnimationCurve.Evaluate(v));
                    });
                i++;
                foreach (var letter in paraOrWord)
                {
                    var moveto = letter.transform.localPosition.x + d;
                    LeanTween.moveLocalX(letter.gameObject, moveto, ClampedDuration).setEase(LeanTweenType.linear);
                    d += moveSpan;
                }
            }
            _slashLine.StartAnimation(ClampedDuration);
            _lineCircle.InitValues();
            _lineCircle.StartSpread(300, ClampedDuration, 0, CircleSpreadAnimationCurve);
            _lineCircle.FadeOut(ClampedDuration, 0, CircleFadeOutAnimationCurve);

            // Text holds full alpha, then fades from 0.7 to 0.9 of the duration; e.g. 5 seconds
            // fade between 3.5 and 4.5 seconds.
            LeanTween.value(gameObject, 1, 0, ClampedDuration * 0.2f)
                .setDelay(ClampedDuration * 0.7f)
                .setOnUpdate((float v) =>
            {
                _left.Alpha = v;
                _right.Alpha = v;
            });
            // Each outer circle is delayed by ClampedDuration minus its length, so all of them
            // finish exactly at the end. Each next circle is 0.8 times as long and 0.7 times as
            // large; e.g. at 5 seconds the first spreads to 250 from 1.5 s and the second to 175
            // from 2.2 s.
            float duration = ClampedDuration * 0.7f;
            float size = 250;
            foreach (var c in _lastCircles)
            {
                c.InitValues();
                c.StartSpread(size, duration, ClampedDuration - duration, CircleSpreadAnimationCurve);
                c.FadeOut(duration, ClampedDuration - duration, CircleFadeOutAnimationCurve);
                duration *= 0.8f;
                size *= 0.7f;
            }
        }


        protected ShapeMesh NewShapeMesh (string goName = "ShapeMesh", Material material = null) {
            // With no material given, a new material is made from the shader named "Lyric
            // Speaker/Color".
            if (material == null) {
                material = new Material (Shader.Find ("Lyric Speaker/Color"));
            }
            ShapeMesh shapemesh = ShapeMesh.Create (material);
            shapemesh.gameObject.name = goName;
            return shapemesh;
        }

        public LyricTextExpantedParagraph CreateParagrap(float width, float heigt)
        {
            var para = Constants.CreateGameObject(transform, "paragraph").AddComponent<LyricTextExpantedParagraph>();
            // Japanese lines get 0 as the third Init argument and other lines get 60, following
            // the same language switch as the margins in Init.
            para.Init(width, heigt, IsLangJa ? 0 : 60);
            para.IsMask = false;
            return para;
        }

        public void OnExWordStart(LyricElement el)
        {
        }

        void Update ()
        {
            // The "s" key replays StartAnimation from the recorded start positions, even when the
            // checks in Init skipped it; the "d" key logs all three curves.
            if (Input.GetKeyDown ("s")) {
                StartAnimation ();
            }
            if (Input.GetKeyDown("d"))
            {
                MotionCycleGraphics.DebugLogAnimationCurve(CircleSpreadAnimationCurve, "spread");
                MotionCycleGraphics.DebugLogAnimationCurve(CircleFadeOutAnimationCurve, "fadeout");
                MotionCycleGraphics.DebugLogAnimationCurve(TextMoveAnimationCurve, "textmove");
            }
        }
    }
}
