/*
 * Stages one lyric element as a sequence of words, each arriving in turn with a ripple: an outline
 * circle grows and fades behind the word, the word's text grows outward from its centre, and a few
 * small filled circles spread around the screen. Init derives the element's Duration, schedules
 * one AddMotion per word at the cumulative start time of the words before it, and destroys the
 * whole motion after 1.3 times Duration. AddMotion places each word about a quarter turn around an
 * ellipse from the previous one through the shared _radius angle. SetAnimation and
 * CreateRandomSpreadCircles both run from AddMotion. The curve prefab loaded in Init drives every
 * circle's scale, so Init must run before any AddMotion call.
 */
using System.Collections.Generic;
using log4net;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using Screen = LyricSpeaker.Graphics.Screen;
using UnityEngine.SceneManagement;
using System;

namespace LyricSpeaker.Motions.Ripple
{
    public class MotionB : BaseMotion
    {
        /// <summary>
        /// Upper value for the spread-circle count per word; it is divided by the text's child
        /// count and clamped to 1 or 2.
        /// </summary>
        public int MaxCircleNum = 7;

        /// <summary>
        /// Despite its name this is an angle in radians, carried across AddMotion calls so each
        /// word is placed relative to the previous one.
        /// </summary>
        private float _radius;
        private AnimationManager _animationManager;
        private LyricTextMesh _text;

        private float _onWordDuration;
        private AnimationCurveManager _animationCurveManager;

        private List<ExtendWord> _words;

        /// <summary>
        /// Every MoveBack component added by SetAnimation is collected here.
        /// </summary>
        private List<MoveBack> _moveBacks = new List<MoveBack>();
        private List<BaseCircle> _circles = new List<BaseCircle>();
        public override void Init(LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs)
        {
            _words = extendTextMeshs.Words;
            _animationManager = animationManager;
            _text = text;
            _text.gameObject.layer = gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);

            // The container text is made fully transparent; visible text comes from each word's
            // children fading in through SetAnimation.
            _text.Color = new Color(0, 0, 0, 0);
            // The element lasts until the next element starts, or its own Duration if it is the
            // last one.
            this.Duration = text.Element.Next != null ? text.Element.Next.Start - text.Element.Start : text.Element.Duration;

            // Each word gets an equal share of Duration, capped at 4 seconds: 10 s over 4 words
            // gives 2.5 s, but 20 s over 4 words gives 4 s.
            _onWordDuration = Mathf.Min(Duration / _words.Count, 4f);


            GameObject go = Instantiate(Resources.Load<GameObject>("Motions/Ripple/AnimationCurve_FadeIn"), Vector3.zero, Quaternion.identity);
            _animationCurveManager = go.GetComponent<AnimationCurveManager>();
            _animationCurveManager.transform.SetParent(transform);

            // Destroying at 1.3 times Duration leaves time for fade-outs that run past the start
            // of the next element.
            LeanTween.delayedCall(this.gameObject, this.Duration * 1.3f, () =>
            {
                Destroy(this.gameObject);
            });

            float delay = 0;

            foreach (ExtendWord word in _words)
            {
                float wordMotionDuration = _onWordDuration;

                // The last word instead runs to the end of Duration, capped at 8 seconds.
                wordMotionDuration = word.Index == _words.Count - 1 ? Mathf.Min(Duration - delay, 8f) : wordMotionDuration;

                // Tying the call to the word's GameObject means it is cancelled with that word;
                // delay is the sum of earlier word durations, so with durations 1 s and 2 s the
                // third word starts at 3 s.
                LeanTween.delayedCall(word.gameObject, delay, () =>
                {
                    AddMotion(word, wordMotionDuration);
                });

                delay += word.Duration;
            }
        }

        public void AddMotion(ExtendWord word, float duration)
        {
            float upDistance = 60f;

            CircleLineMsh lineCircle = CircleMesh.CreateLineCircleMsh(this.transform, UnityEngine.Random.Range(200f, 350f), 1f);
            lineCircle.Scale = 0;
            lineCircle.UpdateVertex();
            _circles.Add(lineCircle);

            Vector2 area = new Vector2(UnityEngine.Random.Range(500f, 600f), 300);

            // Advances about a quarter turn, plus or minus 0.1π, so successive words circle the
            // centre.
            _radius += UnityEngine.Random.Range(-Mathf.PI * 0.1f, Mathf.PI * 0.1f) + Mathf.PI * 0.5f;

            // With a 1920 px wide screen and area.x 550, the horizontal distance falls between
            // about 304 and 540.
            float distance = UnityEngine.Random.Range((Screen.width - area.x) / 4.5f, (Screen.width - area.y) / 3f);

            float height = UnityEngine.Random.Range(50f, 180f);

            Vector3 newPos = new Vector3(Mathf.Cos(_radius) * distance,
                                                        Mathf.Sin(_radius) * height, 0);

            // A lone word is centred and given a larger layout area.
            if (_words.Count == 1)
            {
                newPos = Vector3.zero;
                area = new Vector2(UnityEngine.Random.Range(550f, 650f), 400);
            }


            // With duration 4: circle fade-in is min(0.8, 0.5) = 0.5, word fade-in is min(0.8, 1)
            // = 0.8, and text fade-in is (4 − 0.8) × 0.3 = 0.96.
            float circleFadeInDuration = Mathf.Min(duration * 0.2f, 0.5f);

            float onWordFadeInDeration = Mathf.Min(duration * 0.2f, 1f);
            float textFadeInDeration = (duration - onWordFadeInDeration) * 0.3f;

            // The circle starts upDistance further along z and moves back to the word's plane over
            // the text fade-in time.
            Vector3 startPos = newPos + new Vector3(0, 0, upDistance);
            lineCircle.transform.localPosition = startPos;
            LeanTween.moveLocal(lineCircle.gameObject, startPos - new Vector3(0, 0, upDistance), textFadeInDeration);


            // The circle's scale follows the loaded curve over the word's whole duration.
            LeanTween.value(lineCircle.gameObject, 0, 1, duration).setOnUpdate((float s) =>
            {
                lineCircle.Scale = _animationCurveManager.GetEvaluate(s);
            });

            lineCircle.MoveVec = new Vector3(0, 0, 6);
            word.UpdatePosition(newPos, area.x, area.y, 60, MultipleLineStyle.LeftCenterRight);

            // A single-line word animates each character with one shared random offset; a
            // multi-line word animates each line as a unit with its own offset.
            if (word.Child.Count == 1)
            {
                float offsetPosScale = UnityEngine.Random.Range(0.15f, 0.3f);
                foreach (LyricTextMeshElement child in word.Child[0])
                {
                    SetAnimation(child, circleFadeInDuration, newPos, upDistance, textFadeInDeration, offsetPosScale);
                }
            }
            else
            {
                foreach (LyricTextMeshElement line in word.Child)
                {
                    float offsetPosScale = UnityEngine.Random.Range(0.15f, 0.3f);
                    SetAnimation(line, circleFadeInDuration, newPos, upDistance, textFadeInDeration, offsetPosScale);
                }
            }

            float wordFadeOutDuration = circleFadeInDuration * UnityEngine.Random.Range(0.5f, 1);
            float wordFadeOutDelay = duration - circleFadeInDuration;

            // Fades the outline circle to zero over the time before the word ends, after a short
            // delay of 0.5–1 times the circle fade-in. The tween is bound to the word's
            // GameObject.
            LeanTween.value(word.gameObject, 1, 0, wordFadeOutDelay).setOnUpdate((float a) =>
            {
                lineCircle.Alpha = a;
            }).setDelay(wordFadeOutDuration).setEase(LeanTweenType.easeInQuart);

            word.FadeOut(wordFadeOutDelay * 1.5f, wordFadeOutDuration, LeanTweenType.easeInQuart);


            // Integer division, then a clamp: 7/3 gives 2, 7/5 gives 1, 7/10 gives 0, which
            // becomes 1.
            int circleNum = Mathf.Clamp(MaxCircleNum / _text.ChildCount, 1, 2);
            CreateRandomSpreadCircles(circleNum, Mathf.Min(textFadeInDeration, 1.5f), (duration * 0.7f), (duration * 0.6f));
        }

        private void SetAnimation(LyricTextMeshElement text, float totalFadeInDelay, Vector3 newPos, float startZ, float leftDuration, float randomDistance = 0f)
        {
            // The start delay is a random 50–100% of the given time, capped at 0.3 s.
            float delay = Mathf.Min(totalFadeInDelay * UnityEngine.Random.Range(0.5f, 1), 0.3f);

            // The target is the element's laid-out position pushed further out along the word's
            // offset, so text drifts away from the screen centre as it appears.
            Vector3 movePos = text.transform.localPosition + newPos * randomDistance;
            text.transform.localPosition = Vector3.zero;

            // The laid-out scale is captured before zeroing so the grow tween can restore it; only
            // x is read and applied uniformly.
            float scale = text.transform.localScale.x;

            text.transform.localScale = Vector3.zero;

            MoveBack move = text.GetOrAddComponent<MoveBack>();
            _moveBacks.Add(move);

            LeanTween.delayedCall(text.gameObject, delay, () =>
            {
                LeanTween.value(text.gameObject, 0, 1, leftDuration).setOnUpdate((float a) =>
                {
                    text.Color = new Color(1, 1, 1, a);
                }).setEase(LeanTweenType.easeOutCubic);
                LeanTween.value(text.gameObject, 0, scale, leftDuration).setOnUpdate((float a) =>
                {
                    text.transform.localScale = new Vector3(a, a, a);
                }).setEase(LeanTweenType.easeOutCubic);
                LeanTween.moveLocal(text.gameObject, movePos, leftDuration).setEase(LeanTweenType.easeOutCubic);
            });
        }

        public void CreateRandomSpreadCircles(int circleNum, float fadeInDuration, float duration, float delay)
        {
            List<BaseCircle> circles = _animationManager.CreateRandomCircles(transform, circleNum);


            // A random starting angle, advanced by 90°–120° per circle so circles land in
            // different directions.
            float angle = UnityEngine.Random.Range(0, Mathf.PI * 2);

            foreach (BaseCircle circle in circles)
            {
                BaseCircle c = circle;
                c.Radius = UnityEngine.Random.Range(20f, 70f);

                c.Scale = 0;

                float circleDelay = UnityEngine.Random.Range(0, delay);

                float distance = UnityEngine.Random.Range(Screen.width * 0.2f, Screen.width * 0.5f);

                float height = UnityEngine.Random.Range(150f, 280f);

                angle += UnityEngine.Random.Range(Mathf.PI * 0.5f, Mathf.PI * 2 / 3f);

                Vector3 initPos = new Vector3(Mathf.Cos(angle) * distance,
                                                            Mathf.Sin(angle) * height, 5);


                // Random.Range with ints excludes the upper bound, so type is 0–4; for 4 no case
                // matches and Area keeps its current value.
                int type = UnityEngine.Random.Range(0, 5);

                switch (type)
                {
                    case 0:
                        c.Area = RandomStartPosArea.RightTop;
                        break;
                    case 1:
                        c.Area = RandomStartPosArea.RightBottom;
                        break;
                    case 2:
                        c.Area = RandomStartPosArea.LeftBottom;
                        break;
                    case 3:
                        c.Area = RandomStartPosArea.LeftTop;
                        break;
                }

                c.transform.localPosition = initPos;
                c.InitRandomPosition(-1f, -1f);


                float alpha = UnityEngine.Random.Range(0.3f, 0.6f);

                c.Alpha = alpha;

                c.MoveVec = new Vector3(0, 0, 6);


                //Scale
                LeanTween.value(c.gameObject, 0, 1, duration).setOnUpdate((float s) =>
                {
                    // Uses the same scale curve as the outline circles, starting after this
                    // circle's own random delay.
                    c.Scale = _animationCurveManager.GetEvaluate(s);
                }).setDelay(circleDelay);


                //渐显
                LeanTween.value(c.gameObject, 0, 1, fadeInDuration).setDelay(circleDelay).setOnComplete(() =>
                {
                    // The outer 0→1 tween updates nothing and acts only as a timer. After
                    // circleDelay plus fadeInDuration the circle fades from its starting alpha to
                    // zero over duration, then is destroyed.
                    LeanTween.value(c.gameObject, alpha, 0, duration).setOnUpdate((float a) =>
                    {
                        c.Alpha = a;
                    }).setOnComplete(() =>
                    {
                        Destroy(c.gameObject);
                    });
                });

                c.transform.position = initPos;

                c.UpdateStyle();
                c.UpdateVertex();
            }
        }

    }


    /// <summary>
    /// Per-character helper for MotionC: Init caches the text element, Escape slides it 400 units
    /// left, and FadeOut fades its alpha after a delay.
    /// </summary>
    public class MoveLeft : MonoBehaviour
    {
        /// <summary>
        /// Cleared by Escape; MotionC's fade-in tween checks it, so a character that has escaped
        /// stops receiving fade-in alpha.
        /// </summary>
        public bool EnableUpdate = true;
        private LyricTextMeshElement _mesh;

        /// <summary>
        /// Must run before FadeOut, whose callback uses the cached element.
        /// </summary>
        public void Init()
        {
            _mesh = GetComponent<LyricTextMeshElement>();
        }

        // Update is called once per frame
        public void Update()
        {
            if (!EnableUpdate) return;
        }

        public void Escape(float duration = 1f)
        {
            EnableUpdate = false;
            LeanTween.moveX(gameObject, transform.position.x - 400, duration).setEase(LeanTweenType.easeInExpo);
        }

        /// <summary>
        /// The arguments are in the order duration, then delay.
        /// </summary>
        public void FadeOut(float duration, float delay)
        {
            LeanTween.value(gameObject, 1f, 0f, duration).setOnUpdate((float a) =>
            {
                _mesh.Color = new Color(1, 1, 1, a);
            }).setDelay(delay);
        }
    }
}
