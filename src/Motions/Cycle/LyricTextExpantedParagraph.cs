/*
 * Lays out a line of word meshes side by side and fits them to a drawing area, with a gradient
 * mask sized to the visible text. Init must run first: it creates the word list and the mask. Each
 * AddWord grows the totals, recomputes a uniform scale, and repositions every word around the
 * paragraph's position. Move and LocalPosition keep the words following the paragraph. The fade
 * methods tween each character separately with LeanTween, staggered either at random or outward
 * from the middle.
 */
using System.Collections.Generic;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    public class LyricTextExpantedParagraph : MonoBehaviour
    {
        public List<LyricTextMeshElement> Words;

        public float DrawAreaWidth;
        public float DrawAreaHeight;
        public float OriginalWidth;
        public float OriginalHeight;
        public float VisibleWidth;
        public int CharacterNum;

        public float VisibleHeight;
        public float Scale;

        private float _margin;
        private bool _isMask = true;
        public float Duration;

        private float _alpha;
        /// <summary>
        /// Setting this pushes the same alpha to every word.
        /// </summary>
        public float Alpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                _alpha = value;
                foreach (var w in Words)
                {
                    w.Alpha = _alpha;
                }
            }
        }

        private GameObject _mask;
        private Material _maskMaterial;

        public bool IsMask
        {
            get
            {
                return _isMask;
            }

            // The assigned value is not used; any assignment turns the mask off.
            set
            {
                _isMask = false;
                _mask.SetActive(false);
            }
        }

        public void Init(float width, float height, float margin = 0f)
        {
            DrawAreaWidth = width;
            DrawAreaHeight = height;
            _margin = margin;
            Words = new List<LyricTextMeshElement>();

            // The mask sits 30 units back in local z, and the words are placed 30 units forward in
            // UpdatePosition. Its threshold starts at 0, and MaskFadeOut later drives it.
            _mask = MotionCycleGraphics.CreateAlphaGradationMask(transform);
            _mask.transform.localScale = new Vector3(100, height, 1);
            _mask.transform.localPosition = new Vector3(0, 0, -30f);
            _maskMaterial = _mask.GetComponent<Renderer>().material;
            _maskMaterial.SetFloat("_Threshold", 0);
        }
        /// <summary>
        /// These overloads only cast the padding to float and pass it on as the word margin.
        /// </summary>
        public void Init(float width, float height, double sizePadding) { Init(width, height, (float)sizePadding); }
        public void Init(float width, float height, int leftPadding) { Init(width, height, (float)leftPadding); }

        private bool _enableScaling = true;
        private float _forceScale = 1f;
        /// <summary>
        /// Fixes the scale to the given value. Later AddWord calls no longer fit the text to the
        /// draw area.
        /// </summary>
        public void UpdateScale(float scale)
        {
            _forceScale = scale;
            _enableScaling = false;
            UpdateValues();
            UpdatePosition();
        }

        /// <summary>
        /// Width sums word widths plus one margin between each pair. For example, words 100, 120
        /// and 80 wide with margin 10 give 320. Height is the tallest word.
        /// </summary>
        public void AddWord(LyricTextMeshElement word)
        {
            Words.Add(word);
            OriginalWidth += word.VisibleWidth;
            OriginalWidth += Words.Count > 1 ? _margin : 0;
            OriginalHeight = Mathf.Max(OriginalHeight, word.VisibleHeight);
            Duration += word.Element.Duration;
            CharacterNum += word.ChildCount;
            UpdateValues();
            UpdatePosition();
        }

        /// <summary>
        /// Takes the smaller of the two fit ratios so the text fits both ways. For example, an
        /// 800x100 area and 1000x80 text give min(0.8, 1.25) = 0.8.
        /// </summary>
        private float CalculateScale()
        {
            if (!_enableScaling) return _forceScale;
            return Mathf.Min(DrawAreaWidth / OriginalWidth, DrawAreaHeight / OriginalHeight);
        }

        private void UpdateValues()
        {
            Scale = CalculateScale();
            VisibleWidth = OriginalWidth * Scale;
            VisibleHeight = OriginalHeight * Scale;

            foreach (var word in Words)
            {
                word.transform.localScale = new Vector3(Scale, Scale, Scale);
            }

            // The mask is resized to the scaled text size, replacing the 100-wide size set in
            // Init.
            _mask.transform.localScale = new Vector3(VisibleWidth, VisibleHeight, 1f);
        }

        public void Move(Vector3 to, float duration, float delay, AnimationCurve moveCurve = null)
        {
            // The start point is captured when Move is called, not when the delay ends.
            var start = transform.localPosition;
            LeanTween.value(gameObject, 0f, 1f, duration).setDelay(delay).setOnUpdate((value) =>
            {
                var pos = moveCurve == null ? Vector3.Lerp(start, to, value) : Vector3.Lerp(start, to, moveCurve.Evaluate(value));
                LocalPosition = pos;
            });
        }

        public void MaskFadeOut(float duration, AnimationCurve maskAnimationCurve)
        {
            LeanTween.value(gameObject, 0f, 1f, duration).setOnUpdate((v) =>
            {
                _maskMaterial.SetFloat("_Threshold", maskAnimationCurve.Evaluate(v));
            });
        }

        /// <summary>
        /// Centres the row on the paragraph position. x begins half the visible width to the left,
        /// and each word is placed at its centre: half its scaled width, then the scaled margin
        /// plus its other half before the next word. No margin follows the last word.
        /// </summary>
        private void UpdatePosition()
        {
            var pos = transform.localPosition;
            var xx = pos.x - VisibleWidth / 2f;
            var yy = pos.y;
            var zz = pos.z;

            int num = 0;

            foreach (var word in Words)
            {
                xx += word.VisibleWidth * Scale / 2f;
                word.transform.position = new Vector3(xx, yy, zz + 30f);
                if (num + 1 < Words.Count)
                {
                    xx += _margin * Scale;
                    xx += word.VisibleWidth / 2f * Scale;
                }
                num++;
            }
        }

        public Vector3 LocalPosition
        {
            get
            {
                return transform.localPosition;
            }
            set
            {
                transform.localPosition = value;
                UpdatePosition();
            }
        }

        void Update()
        {

        }

        public void FadeOutRandom(float duration, float delay , bool isOnlyAlpha = false)
        {
            foreach (var word in Words)
            {
                foreach (var c in word)
                {
                    // Each character waits up to half the duration at random, and its alpha tween
                    // is shortened by the same amount. For example, duration 1 and a random 0.3
                    // start at delay+0.3 and run 0.7 s, so alpha ends at delay+duration.
                    var randomDelay = Random.Range(duration * 0f, duration * 0.5f);
                    var newDelay = delay + randomDelay;
                    var newDuration = duration - randomDelay;

                    // Unless isOnlyAlpha is set, the shrink target is 60 to 80 percent of the
                    // paragraph scale.
                    var randomScale = isOnlyAlpha ? Scale : Scale * Random.Range(0.6f, 0.8f);
                    c.transform.localScale = new Vector3(Scale, Scale, Scale);

                    LeanTween.delayedCall(c.gameObject, newDelay, () =>
                    {
                        // The tween starts from the character's alpha when it begins, not when
                        // FadeOutRandom was called.
                        LeanTween.value(c.gameObject, c.Alpha, 0f, newDuration).setOnUpdate((v) =>
                        {
                            c.Alpha = v;
                        });

                        LeanTween.scale(c.gameObject, new Vector3(randomScale, randomScale, randomScale), duration).setEase(LeanTweenType.easeInQuad);
                    });
                }
            }
        }

        public void FadeInRandom(float duration, float delay)
        {
            foreach (var word in Words)
            {
                foreach (var c in word)
                {
                    var randomDelay = Random.Range(duration * 0f, duration * 0.5f);
                    var newDelay = delay + randomDelay;
                    var newDuration = duration - randomDelay;

                    // Characters are hidden at zero scale at once and grow to scale one after
                    // their random delay.
                    c.transform.localScale = new Vector3(0, 0, 0);

                    LeanTween.delayedCall(c.gameObject, newDelay, () =>
                    {
                        LeanTween.value(c.gameObject, c.Alpha, 1f, newDuration).setOnUpdate((v) =>
                        {
                            c.Alpha = v;
                        });

                        LeanTween.scale(c.gameObject, new Vector3(1, 1, 1), newDuration).setEase(LeanTweenType.easeInQuad);
                    });
                }
            }
        }

        public void FadeInRandom_CenterStart(float duration, float delay)
        {
            // Characters reveal outward from the middle. With 10 characters and duration 1, the
            // middle index is 4 and each step away adds 1/10 s. Character 4 starts at once,
            // character 0 after 0.4 s and character 9 after 0.5 s. Each duration is shortened by
            // its delay, so all finish at delay+duration.
            var midIndex = Mathf.FloorToInt(CharacterNum / 2f) - 1;

            int num = 0;
            
            foreach (var word in Words)
            {
                foreach (var c in word)
                {
                    var controlDelay = Mathf.Abs(midIndex - num) * ((duration * 0.5f) / CharacterNum)*2;
                    var newDuration = duration - controlDelay;

                    var newDelay = delay + controlDelay;

                    c.transform.localScale = new Vector3(0, 0, 0);

                    // Each character grows from a random 0.1 to 0.5 of full size. It stays at zero
                    // scale until its delay ends.
                    var startScale = Random.Range(0.1f, 0.5f);

                    LeanTween.delayedCall(c.gameObject, newDelay, () =>
                    {
                        LeanTween.value(c.gameObject, c.Alpha, 1f, newDuration).setOnUpdate((v) =>
                        {
                            c.Alpha = v;
                        }).setEase(LeanTweenType.easeOutSine);

                        LeanTween.value(c.gameObject, 0f, 1f, newDuration).setOnUpdate((v) =>
                        {
                            c.transform.localScale = Vector3.Lerp(new Vector3(startScale, startScale, startScale), Vector3.one, v);
                        }).setEase(LeanTweenType.easeOutSine);
                    });

                    num++;
                }
            }
        }
    }
}
