/*
 * Builds a three-part lyric animation from a single lyric line, and the object destroys itself
 * once its clamped duration has passed. Two identical text meshes are created. Each is split into
 * up to three paragraphs, and each text is clipped by its own stencil mask shape. The first text's
 * opening paragraph slides in from the right while an underline draws across. The masks and
 * underlines then rotate and part, revealing the second text's other two paragraphs, which slide
 * and fade in per word. Init must run first, because every Start* method indexes the paragraph
 * lists that Init fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Cycle
{
    /// <summary>
    /// Lyric motion whose Init builds all meshes and masks and schedules every tween up front, so
    /// nothing per-frame drives the animation except the debug keys in Update.
    /// </summary>
    public class MotionD : BaseMotion
    {

        #region Fields, properties, etc.

        //--------------- Fields

        private LyricTextMesh _text;

        /// <summary>
        /// Text shown through the first mask; only its first paragraph is animated.
        /// </summary>
        private LyricTextMesh _firstText;

        /// <summary>
        /// Second copy of the same line, clipped by the second mask; only its second and third
        /// paragraphs are animated.
        /// </summary>
        private LyricTextMesh _lastText;

        /// <summary>
        /// Both underlines are children of the masks container, so rotating the masks also rotates
        /// them.
        /// </summary>
        private PrimitiveLine _underLineLeft;
        private PrimitiveLine _underLineRight;

        /// <summary>
        /// Common parent of both masks and both underlines, rotated as a unit by the mask
        /// animation.
        /// </summary>
        private GameObject _masks;


        /// <summary>
        /// First mask clips the first text; the mask animation moves it diagonally and narrows it.
        /// </summary>
        private ShapeMesh _firstMask;
        /// <summary>
        /// Second mask clips the second text; it starts with zero height and grows, revealing that
        /// text.
        /// </summary>
        private ShapeMesh _secondMask;

        /// <summary>
        /// Paragraph margin used only when the line is not Japanese.
        /// </summary>
        private float _margin = 60;

        private float _paragraphWidth = 1000f;
        private float _paragraphHeight = 200f;

        private List<LyricTextExpantedParagraph> _paragraphsFirst = new List<LyricTextExpantedParagraph>();
        private List<LyricTextExpantedParagraph> _paragraphsLast = new List<LyricTextExpantedParagraph>();

        /// <summary>
        /// World positions of the first paragraph's characters, recorded before any animation moves
        /// them.
        /// </summary>
        private List<Vector3> _firstLinePositions = new List<Vector3>();

        //--------------- Inspector assigned

        public AnimationCurve FadeinFirstLineACurve;

        /// <summary>
        /// Eases the underlines collapsing from ±600 toward the centre.
        /// </summary>
        public AnimationCurve FadeOutLinesACurve;

        /// <summary>
        /// Drives the mask sequence: values below 0.5 rotate, values of 0.5 or more translate and
        /// resize.
        /// </summary>
        public AnimationCurve MaskACurve;

        public AnimationCurve FadeInSecondLineACurve;

        public AnimationCurve FadeOutSecondLineACurve;

        #endregion Fields, properties, etc.

        #region Public methods

        /// <summary>
        /// Sets up meshes, paragraphs and masks, starts the three animations when there are at
        /// least three paragraphs, then schedules self-destruction.
        /// </summary>
        public override void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true)
        {
            // The span runs to the next line's start when one exists, so gaps between lines are
            // included; the last line falls back to its own duration.
            this.Duration = line.Next != null ? (line.Next.Start - line.Start) : line.Duration;
            // Capped at 8 seconds; this bounds the tween lengths and the lifetime of the object.
            this.ClampedDuration = Mathf.Min(this.Duration, 8f);

            _firstText = createTextMesh(line, font);

            _lastText = createTextMesh(line, font);

            _masks = Constants.CreateGameObject(this.transform, "masks");

            // Both texts start hidden; visibility comes from per-character alpha tweens.
            _firstText.Alpha = 0f;
            _lastText.Alpha = 0f;


            _paragraphsFirst = CreateParagrap(_firstText);
            _paragraphsLast = CreateParagrap(_lastText);

            _underLineLeft = MotionCycleGraphics.CreatePrimitiveLine(_masks.transform);
            _underLineRight = MotionCycleGraphics.CreatePrimitiveLine(_masks.transform);

            foreach (var item in _paragraphsFirst)
            {
                // Paragraphs are parked far below the view, and only those the animations
                // reposition become visible: paragraph 0 of the first text and paragraphs 1 and 2
                // of the second.
                item.LocalPosition = new Vector3(0, -999, 0);
            }

            foreach (var item in _paragraphsLast)
            {
                item.LocalPosition = new Vector3(0, -999, 0);
            }

            //--- MASK MATERIALS and Texts
            _firstMask = MotionCycleGraphics.CreateShapeMesh("FirstMask", MaterialLibrary.CreateMask(-1));
            // The colour only matters for the mask shape itself; the stencil material decides what
            // is clipped.
            _firstMask.Color = Color.yellow;
            _firstMask.Filled = true;
            // Starts as a 1800-wide, 500-tall rectangle anchored at x = -900, centred
            // horizontally.
            _firstMask.Rectangle(-900, 0f, 1800f, 500f);
            _firstMask.transform.localPosition = new Vector3(0f, 0f);
            _firstMask.transform.SetParent(this.transform);
            _firstMask.gameObject.layer = this.gameObject.layer;

            // Copies the mask's stencil reference onto the text material so the text renders only
            // where this mask writes.
            var defaultFirstMaskStencil = _firstMask.SharedMaterial.GetFloat("_Stencil");
            _firstText.Mask = _firstMask.Mask;
            _firstText.SharedMaterial.SetFloat("_Stencil", defaultFirstMaskStencil);


            // Shape is left unset here; StartFirstLineAnimation gives it a zero-height rectangle.
            _secondMask = MotionCycleGraphics.CreateShapeMesh("SecondMask", MaterialLibrary.CreateMask(-1));
            _secondMask.Color = Color.yellow;
            _secondMask.Filled = true;
            _secondMask.transform.localPosition = new Vector3(0f, 0f);
            _secondMask.transform.SetParent(this.transform);
            _secondMask.gameObject.layer = this.gameObject.layer;

            // Same stencil pairing as the first mask, applied to the second text.
            var defaultSecondMaskStencil = _secondMask.SharedMaterial.GetFloat("_Stencil");
            _lastText.SharedMaterial.SetFloat("_Stencil", defaultSecondMaskStencil);
            _lastText.SharedMaterial.SetMask(_secondMask.Mask);


            // Reparented after setup so the mask rotation in StartMskAnimation rotates both masks
            // around the container.
            _firstMask.transform.SetParent(_masks.transform);
            _secondMask.transform.SetParent(_masks.transform);

            // Recorded before StartFirstLineAnimation moves the words to their start positions.
            foreach (var item in _paragraphsFirst[0].Words)
            {
                foreach (var w in item)
                {
                    _firstLinePositions.Add(w.transform.position);
                }
            }

            // The second-line animation indexes paragraphs 1 and 2, so fewer than three paragraphs
            // means nothing is animated.
            if( _paragraphsFirst.Count >= 3)
            {
                StartFirstLineAnimation(_paragraphsFirst[0].Duration);

                // The mask and second-line animations share the combined length of paragraphs 1
                // and 2, and both are delayed internally by paragraph 0's duration.
                StartMskAnimation(_paragraphsFirst[1].Duration + _paragraphsFirst[2].Duration);
                StartSecondLineAnimation(_paragraphsFirst[1].Duration + _paragraphsFirst[2].Duration);
            }

            // The tween callbacks read these curve fields each time they run, so the curves built
            // here replace any inspector-assigned curves for the tweens scheduled above.
            FadeinFirstLineACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() {
            new List<float>() { 0,0,0,5.965033f,5.965033f,},
            new List<float>() { 0,0.2740572f,0.8081776f,1.425065f,1.425065f,},
            new List<float>() { 1,0.3402796f,0.8799496f,0.8066814f,0.6691667f,},
            new List<float>() { 0,0.5081267f,0.9625344f,0.1066923f,0.1066923f,},
            new List<float>() { 0,1f,1f,0.1010743f,0.1010743f, }}
            );


            MaskACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() {
            new List<float>() { 0,0,0,3.432937f,3.432937f,},
            new List<float>() { 0,1f,1f,1f,1f, }
            });
            FadeOutLinesACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() {
            new List<float>() { 0,0,0,0.1197397f,0.1197397f,},
            new List<float>() { 0,1f,1f,1.361787f,1.361787f, }
            });

            FadeInSecondLineACurve = MotionCycleGraphics.CreateAnimationCurve(new List<List<float>>() {
            new List<float>() { 0,0,0,5.965033f,5.965033f,},
            new List<float>() { 0,0.2740572f,0.8081776f,1.425065f,1.425065f,},
            new List<float>() { 1,0.3402796f,0.8799496f,0.8066814f,0.6691667f,},
            new List<float>() { 0,0.5081267f,0.9625344f,0.1066923f,0.1066923f,},
            new List<float>() { 0,1f,1f,0.1010743f,0.1010743f, }}
            );

            FadeOutSecondLineACurve = MotionCycleGraphics.CreateAnimationCurve(null);


            // Removes the whole motion, including the masks and paragraphs parented under it, once
            // the clamped duration has elapsed.
            LeanTween.delayedCall(this.gameObject, this.ClampedDuration, () =>
             {
                 UnityEngine.Object.Destroy(this.gameObject);
             });
        }
        #endregion Public methods

        #region Private methods

        /// Paragraphの生成と準備
        private List<LyricTextExpantedParagraph> CreateParagrap(LyricTextMesh text)
        {
            // Words per paragraph; for example, 10 children give 3, so words are split 3, 3, 4,
            // with the remainder going to the last paragraph.
            var everParagraph = Mathf.FloorToInt(text.ChildCount / 3.0f);

            var ret = new List<LyricTextExpantedParagraph>();

            //First line
            ret.Add(Constants.CreateGameObject(this.transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
            // Each paragraph gets the same fixed 1000×200 box.
            ret.Last().Init(_paragraphWidth, _paragraphHeight, IsLangJa ? 0f : _margin);
            ret.Last().IsMask = false;

            // With fewer than three children the quota is 0, and a single empty paragraph is
            // returned.
            if (everParagraph >= 1)
            {
                int i = 0;
                foreach (LyricTextMeshElement item in text)
                {
                    ret.Last().AddWord(item);
                    i++;
                    // A new paragraph opens after each full quota, but only if more children
                    // follow and at most three exist; with 9 children and quota 3, i = 9 opens
                    // nothing.
                    if (i % everParagraph == 0 && i + 1 <= text.ChildCount && ret.Count < 3)
                    {
                        ret.Add(Constants.CreateGameObject(this.transform, "paragraph").AddComponent<LyricTextExpantedParagraph>());
                        ret.Last().Init(_paragraphWidth, _paragraphHeight, IsLangJa ? 0f : _margin);
                        ret.Last().IsMask = false;
                    }
                }
            }
            return ret;
        }

        // TextMeshObjectの生成
        private LyricTextMesh createTextMesh(LyricElement line, SDFFontSubsetAtlas font)
        {
            // Centre origin, so a local position of zero centres the text on this object.
            var textMesh = LyricTextMesh.Create(line, font, 300f, LyricTextMeshOrigin.Center);
            textMesh.gameObject.layer = this.gameObject.layer;

            textMesh.Color = Color.white;
            textMesh.transform.SetParent(this.transform);
            textMesh.transform.localPosition = new Vector3(0f, 0f);
            return textMesh;
        }

        /// <summary>
        /// Slides paragraph 0 of the first text in from the right edge while the left underline
        /// grows from x = -600 toward x = 600.
        /// </summary>
        private void StartFirstLineAnimation(float duration = 5)
        {
            LyricTextExpantedParagraph par1 = _paragraphsFirst[0];

            float par1height = par1.VisibleHeight;

            // Raised by half its height so the paragraph sits just above the underline at y = 0.
            par1.LocalPosition = new Vector3(0, (par1height / 2), 0);

            Vector3 startPos = new Vector3(-600, 0, 0);
            Vector3 endPos = new Vector3(600, 0, 0);
            _underLineLeft.RotateEuler = Vector3.zero;
            _underLineLeft.transform.localPosition = Vector3.zero;
            // Both underlines are reset to zero length and zero rotation so that a replay starts
            // cleanly.
            _underLineLeft.UpdateVertex(Vector3.zero, Vector3.zero, 3f);
            _underLineRight.RotateEuler = Vector3.zero;
            _underLineRight.transform.localPosition = Vector3.zero;
            _underLineRight.UpdateVertex(Vector3.zero, Vector3.zero, 3f);

            _masks.transform.localEulerAngles = Vector3.zero;


            _firstMask.transform.localPosition = new Vector3(0f, 0f);
            _secondMask.transform.localPosition = new Vector3(0f, 0f);

            _firstMask.Rectangle(-900, 0f, 1800f, 500f);
            // Zero-height second mask, so the second text stays fully clipped until the mask
            // animation grows it.
            _secondMask.Rectangle(-2000, 0f, 4000f, 0);

            LeanTween.value(_underLineLeft.gameObject, 0f, 1f, duration)
            .setOnUpdate((float v) =>
            {
                // The curve eases the end point, so the line stretches from -600 toward the
                // current point.
                Vector3 currentPos = Vector3.Lerp(startPos, endPos, FadeinFirstLineACurve.Evaluate(v));

                _underLineLeft.UpdateVertex(startPos, currentPos, 3f);
            }).setOnComplete(() =>
            {
                // On completion the right underline spans the full ±600, matching the grown left
                // one.
                _underLineRight.UpdateVertex(startPos, endPos, 3f);
            });

            foreach (var item in par1.Words)
            {
                foreach (var word in item)
                {
                    // The laid-out position is captured as the target before the word is moved off
                    // to start.
                    Vector3 endPosition = word.transform.position;

                    // Each word starts at world x equal to half the screen width, keeping its own
                    // height and depth.
                    Vector3 startPosition = new Vector3(LyricSpeaker.Graphics.Screen.width / 2f,
                                                        endPosition.y,
                                                        endPosition.z);

                    word.transform.position = startPosition;

                    LeanTween.value(word.gameObject, 0f, 1f, duration)
                    .setOnUpdate((float v) =>
                    {
                        word.transform.position = Vector3.Lerp(startPosition, endPosition, FadeinFirstLineACurve.Evaluate(v));
                        // Alpha follows raw linear progress, while position follows the curve.
                        word.Alpha = v;
                    });
                }
            }


        }

        /// <summary>
        /// Positions paragraphs 1 and 2 of the second text diagonally apart, then slides each
        /// character from the paragraph's first-character spot to its place and fades the words in
        /// with a stagger.
        /// </summary>
        private void StartSecondLineAnimation(float duration)
        {
            LyricTextExpantedParagraph par1 = _paragraphsLast[1];
            LyricTextExpantedParagraph par2 = _paragraphsLast[2];

            // For example, widths 600 and 400 give lenghtMaskOut 600 and overflow 120, so
            // paragraph 1 sits at x = -120 and paragraph 2 at x = 220.
            float lenghtMaskOut = Mathf.Max(par1.VisibleWidth, par2.VisibleWidth);

            float overflow = Mathf.Min(par1.VisibleWidth, par2.VisibleWidth) * 0.3f;

            par1.LocalPosition = new Vector3(-((lenghtMaskOut / 2) - (par1.VisibleWidth / 2)) - overflow, par1.VisibleHeight / 2.0f, 0);
            // Both offsets use paragraph 1's height, placing paragraph 2 below the centre line by
            // that amount.
            par2.LocalPosition = new Vector3((lenghtMaskOut / 2) - (par2.VisibleWidth / 2) + overflow, -par1.VisibleHeight / 2.0f, 0);

            // Everything here waits until the first line's segment has finished.
            float startDelay = _paragraphsFirst[0].Duration;

            float xOverFlow = lenghtMaskOut * 0.1f; // ケツの位置が最初に出た座標キッチリと判定されてしまうため、アニメーションさせる

            // Every character of the paragraph starts stacked on the first character's world
            // position.
            Vector3 position = par1.Words[0][0].transform.position;

            var wordDurationRate = 1f;
            // The fade stagger is per word, not per character: currentDuration advances once for
            // each outer word group.
            var wordDuration = duration / par1.CharacterNum;

            var currentDuration = 0f;

            foreach (var word in par1.Words)
            {
                foreach (var w in word)
                {
                    Vector3 endPosition = w.transform.position + new Vector3(xOverFlow, 0, 0);
                    Vector3 startPosition = position;

                    w.transform.position = startPosition;
                    w.Alpha = 0;

                    // The slide lasts until the clamped end, so characters keep drifting until the
                    // object is destroyed.
                    LeanTween.value(w.gameObject, 0f, 1f, ClampedDuration - startDelay)
                        .setOnUpdate((float v) =>
                        {
                            // The world-space lerp is converted into the word container's local
                            // space, since the character is parented there.
                            w.transform.localPosition = word.transform.InverseTransformPoint(Vector3.Lerp(startPosition, endPosition, FadeInSecondLineACurve.Evaluate(v)));
                        })
                        .setDelay(startDelay);

                    LeanTween.value(w.gameObject, 0f, 1f, wordDuration * wordDurationRate)
                        .setOnUpdate((float v) =>
                    {
                        w.Alpha = v;
                    })
                    .setDelay(startDelay + currentDuration);
                }

                currentDuration += wordDuration;
            }
            // Paragraph 2 begins after 30% of paragraph 1's duration, overlapping paragraph 1's
            // slide.
            startDelay += par1.Duration * 0.3f;


            position = par2.Words[0][0].transform.position;
            // Paragraph 2's fade window is compressed to 30% of its duration, spread across its
            // character count.
            wordDuration = par2.Duration * 0.3f / par2.CharacterNum;
            currentDuration = 0f;
            foreach (var word in par2.Words)
            {
                foreach (var w in word)
                {
                    Vector3 endPosition = w.transform.position + new Vector3(xOverFlow, 0, 0);
                    Vector3 startPosition = position;

                    w.transform.position = startPosition;
                    w.Alpha = 0;

                    LeanTween.value(w.gameObject, 0f, 1f, ClampedDuration - startDelay)
                            .setOnUpdate((float v) =>
                            {
                                w.transform.localPosition = word.transform.InverseTransformPoint(Vector3.Lerp(startPosition, endPosition, FadeInSecondLineACurve.Evaluate(v)));
                            })
                            .setDelay(startDelay);

                    LeanTween.value(w.gameObject, 0f, 1f, wordDuration)
                        .setOnUpdate((float v) =>
                    {
                        w.Alpha = v;
                    })
                    .setDelay(startDelay + currentDuration);
                }

                currentDuration += wordDuration;
            }

            _lastText.Alpha = 0f;
            // Up to one second; for example, a duration of 4 gives 0.4 seconds.
            var fadeOutDuration = Mathf.Min(duration * 0.1f, 1f);
            // Measured from the end of the clamped duration, minus the first segment and the fade
            // length.
            var fadeOutDelay = this.ClampedDuration - _paragraphsFirst[0].Duration - fadeOutDuration;

            LeanTween.value(this.gameObject, 1f, 0f, fadeOutDuration)
                .setDelay(fadeOutDelay)
                .setOnUpdate((float v) =>
                {
                    _lastText.Alpha = v;
                }).setDelay(fadeOutDelay);
        }

        /// <summary>
        /// Only 40% of the given duration is used; both tweens below wait for paragraph 0's
        /// duration.
        /// </summary>
        private void StartMskAnimation(float duration)
        {
            float tempDuration = duration;
            tempDuration *= 0.4f;

            LeanTween.value(_masks, 0f, 1f, tempDuration)
            .setOnUpdate((float v) =>
            {

                float fstep = MaskACurve.Evaluate(v);

                // The first half of the curve rotates the container from 0° to 45°; exactly 0.5
                // falls into the second branch only.
                if (fstep < 0.5)
                {

                    float period = fstep / 0.5f;

                    Vector3 maskRot = new Vector3(0, 0, 45f * period);
                    _masks.transform.eulerAngles = maskRot;
                    _underLineLeft.RotateEuler = maskRot;
                    _underLineRight.RotateEuler = maskRot;
                }


                if (fstep >= 0.5)
                {
                    // The second half slides the first mask up-left by up to 900 units; for
                    // example, fstep 0.75 gives period 0.5, a shift of (-318.2, 318.2) and a
                    // distance of 450.
                    float period = (fstep - 0.5f) / 0.5f;

                    float moveVal = 900f;
                    Vector3 move = (new Vector3(-1f, 1f, 0f).normalized) * moveVal * period;

                    var mask1Pos = new Vector3(move.x, move.y, move.z);
                    _firstMask.transform.localPosition = mask1Pos;

                    float dis = Vector3.Distance(mask1Pos, Vector3.zero);
                    // The underlines part by the mask's travel distance, so at a distance of 450
                    // they sit at ±450.
                    _underLineLeft.transform.localPosition = new Vector3(-dis, 0, 0);
                    _underLineRight.transform.localPosition = new Vector3(dis, 0, 0);

                    var invert = 1f - period;
                    // The first mask narrows symmetrically about x = 0 as the second mask's height
                    // grows to -4000 from y = 2000.
                    _firstMask.Rectangle(-900 * invert, 0f, 1800f * invert, 500f);
                    _secondMask.Rectangle(-2000f, 2000f * period, 4000f, -4000f * period - 0);
                }
            }).setDelay(_paragraphsFirst[0].Duration);

            Vector3 startPos = new Vector3(-600, 0, 0);
            Vector3 endPos = new Vector3(600, 0, 0);

            LeanTween.value(_masks, 0f, 1f, tempDuration)
            .setOnUpdate((float v) =>
            {
                var easeV = FadeOutLinesACurve.Evaluate(v);

                // Both underlines collapse their endpoints from ±600 into the origin together.
                var from = Vector3.Lerp(startPos, Vector3.zero, easeV);
                var to = Vector3.Lerp(endPos, Vector3.zero, easeV);
                _underLineLeft.UpdateVertex(from, to, 3f);
                _underLineRight.UpdateVertex(from, to, 3f);

            }).setDelay(_paragraphsFirst[0].Duration);
        }

        /// <summary>
        /// Replays the same sequence Init starts, without the three-paragraph guard.
        /// </summary>
        private void StartAnimation()
        {
            StartFirstLineAnimation(_paragraphsFirst[0].Duration);

            StartMskAnimation(_paragraphsFirst[1].Duration + _paragraphsFirst[2].Duration);
            StartSecondLineAnimation(_paragraphsFirst[1].Duration + _paragraphsFirst[2].Duration);
        }
        public void OnExWordStart(LyricElement el)
        {
        }

        /// <summary>
        /// Debug keys: "s" replays the animation and "d" logs all five curves.
        /// </summary>
        private void Update()
        {
            // Debug Mode

            if (Input.GetKeyDown("s"))
            {
                StartAnimation();
            }

            if (Input.GetKeyDown("d"))
            {
                MotionCycleGraphics.DebugLogAnimationCurve(FadeinFirstLineACurve, "first");
                MotionCycleGraphics.DebugLogAnimationCurve(MaskACurve, "mask");
                MotionCycleGraphics.DebugLogAnimationCurve(FadeOutLinesACurve, "fadeoutline");
                MotionCycleGraphics.DebugLogAnimationCurve(FadeInSecondLineACurve, "fadeinSecond");
                MotionCycleGraphics.DebugLogAnimationCurve(FadeOutSecondLineACurve, "fadeOutSecond");
            }
        }

        #endregion Private methods

    }
}
