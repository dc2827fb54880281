/*
 * Shows one lyric element word by word. Every word but the last springs in character by character
 * from above and below while a spring line waves across it. The last word slides in from the right
 * as the spring line sweeps away. The spring line and a trail camera are both shifted by the same
 * large x offset, so the line is filmed only by that camera into a screen-sized RenderTexture. A
 * full-screen quad then shows that texture with a ClearFlagsImageEffect holding it as the past
 * frame. Init builds all of this and schedules OnExWordStart at each word's cumulative start time.
 * The motion destroys itself after Duration, and OnDestroy releases the texture.
 */
using System.Collections.Generic;
using log4net;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using Screen = LyricSpeaker.Graphics.Screen;
using UnityEngine.SceneManagement;

namespace LyricSpeaker.Motions.Ripple
{
    public class MotionC : BaseMotion
    {
        /// <summary>
        /// Envelope for the spring amplitude, shared between two tweens in StartSpringLine.
        /// </summary>
        private float _maxAmpHeight = 400f;
        /// <summary>
        /// Applied to both the spring line and the trail camera, so the camera frames the line at
        /// the same relative position the main camera would.
        /// </summary>
        private float _offScreenPosition = -10000f;

        LyricTextMesh _text;
        RenderTexture _textTexture;

        SpringLine _springLine;
        AnimationCurveManager _animationCurveDrop;
        AnimationCurveManager _animationCurveFadeIn;

        private List<ExtendWord> _words;
        public override void Init(LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs)
        {
            _words = extendTextMeshs.Words;

            _text = text;
            _text.gameObject.layer = this.gameObject.layer;
            _text.Color = new Color(1, 1, 1, 0);
            _text.transform.SetParent(transform);
            this.Duration = text.Element.Next != null ? text.Element.Next.Start - text.Element.Start : text.Element.Duration;

            LeanTween.delayedCall(this.gameObject, this.Duration, () =>
            {
                Destroy(this.gameObject);
            });

            GameObject core = new GameObject();
            core.transform.SetParent(transform);
            core.layer = gameObject.layer;

            // The random period offset lies in [−π, 2π) and the angle offset in π ± π/2.
            float offsetPeriod = UnityEngine.Random.Range(-Mathf.PI, Mathf.PI * 2);
            float offsetRad = Mathf.PI + UnityEngine.Random.Range(-Mathf.PI * 0.5f, Mathf.PI * 0.5f);

            _springLine = core.AddComponent<SpringLine>();
            _springLine.DebugMode = false;
            _springLine.OffsetRad = offsetRad;
            _springLine.Init();
            // Zero amplitude keeps the line flat until StartSpringLine animates it.
            _springLine.AmpHeight = 0f;

            Color color = Color.black;


            _springLine.Color = color;
            _springLine.OffsetPeriod = offsetPeriod;


            _springLine.OffsetLinePosition = new Vector3(_offScreenPosition, 0, 0);

            GameObject fadeIn = Instantiate(Resources.Load<GameObject>("Motions/Ripple/AnimationCurve_FadeInMotionC"), Vector3.zero, Quaternion.identity);
            _animationCurveFadeIn = fadeIn.GetComponent<AnimationCurveManager>();
            _animationCurveFadeIn.transform.SetParent(transform);

            GameObject drop = Instantiate(Resources.Load<GameObject>("Motions/Ripple/AnimationCurve_AlphaCircleRadius"), Vector3.zero, Quaternion.identity);
            _animationCurveDrop = drop.GetComponent<AnimationCurveManager>();
            _animationCurveDrop.transform.SetParent(transform);
            // The line's alpha fades in over 10% of Duration, at most 0.3 s.
            LeanTween.value(_springLine.gameObject, 0, 1, Mathf.Min(Duration * 0.1f, 0.3f)).setOnUpdate((float a) =>
            {
                _springLine.Color = new Color(1, 1, 1, a);
            });


            // Sized to the screen, with no depth buffer.
            RenderTexture text_texture = _textTexture = new RenderTexture(Screen.width, Screen.height, 0);
            text_texture.name = "trailtexture";

            GameObject TrialRenderCamera = Constants.CreateGameObject(this.transform, "trail camera");
            Camera trialcam = TrialRenderCamera.AddComponent<Camera>();
            trialcam.clearFlags = CameraClearFlags.SolidColor;
            // A fully transparent clear colour, so only what the camera draws shows through on the
            // quad.
            trialcam.backgroundColor = new Color32(0, 0, 0, 0);
            trialcam.fieldOfView = 40;
            trialcam.transform.SetParent(transform);
            trialcam.gameObject.layer = this.gameObject.layer;
            // Requires the parent to have a child named "Camera"; the trail camera copies its
            // local position before the offset is added.
            trialcam.transform.localPosition = transform.parent.Find("Camera").transform.localPosition;
            trialcam.transform.localPosition += new Vector3(_offScreenPosition, 0, 0);

            trialcam.farClipPlane = 10000f;


            ClearFlagsImageEffect clear = trialcam.GetOrAddComponent<ClearFlagsImageEffect>();
            clear.PastFrame = text_texture;
            clear.TrailLevl = 0.8f;


            trialcam.targetTexture = text_texture;
            //Give a Material
            GameObject TrialRenderQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);

            TrialRenderQuad.layer = this.gameObject.layer;
            TrialRenderQuad.transform.SetParent(transform);
            // The quad is sized to a 1920×1080 frame and placed at z = 1 to display the trail
            // texture.
            TrialRenderQuad.transform.localScale = new Vector3(1920, 1080, 1);

            TrialRenderQuad.transform.localPosition = new Vector3(0, 0, 1);


            Material mat = TrialRenderQuad.GetComponent<MeshRenderer>().material;
            mat.shader = Shader.Find("Lyric Speaker/Texture");
            mat.SetTexture("_MainTex", text_texture);


            float delay = 0;

            foreach (ExtendWord word in _words)
            {
                word.UpdatePosition(Vector3.zero, Screen.width * 0.8f, 300, 60, MultipleLineStyle.OneLineCenter);

                // The last word runs to the end of Duration: with Duration 6 and earlier words of
                // 2 s and 1.5 s, it gets 2.5 s.
                float wordMotionDuration = word.Index == _words.Count - 1 ? this.Duration - delay : word.Duration;

                LeanTween.delayedCall(word.gameObject, delay, () =>
                {
                    OnExWordStart(word, wordMotionDuration);
                });

                delay += word.Duration;
            }
        }

        private void OnDestroy()
        {
            if (_textTexture != null)
            {
                _textTexture.Release();
                Destroy(_textTexture);
            }
        }

        void OnExWordStart(ExtendWord word, float duration)
        {
            // Every word except the last springs in; only the last slides in horizontally.
            if (word.Index != _words.Count - 1)
            {
                SpringWord(word);
                return;
            }
            HorizontalSlideIn(word, duration);
        }

        private void HorizontalSlideIn(ExtendWord word, float duration)
        {
            float delay = 0;
            // Spreads 20% of duration across the lines: 5 s over 2 lines gives a 0.5 s step per
            // line.
            float childDelay = (duration * 0.2f) / word.Child.Count;

            foreach (LyricTextMeshElement line in word.Child)
            {
                foreach (LyricTextMeshElement text in line)
                {
                    SetHolizontalSlideInMotion(text, word, delay);
                }
                delay += childDelay;
            }

            float startAmpheigtDelay = Mathf.Min(duration * 0.2f, 0.6f);

            LeanTween.delayedCall(this.gameObject, startAmpheigtDelay, () =>
            {
                // After the delay the spring line translates 1.25 screen widths left over 15% of
                // duration. Its alpha is v/moveX, which rises from 0 to 1 as it moves.
                float moveX = -Screen.width * 1.25f;
                LeanTween.value(_springLine.gameObject, 0f, moveX, duration * 0.15f).setOnUpdate((float v) =>
                {
                    _springLine.Translate = new Vector3(v, 0, 0);
                    _springLine.Color = new Color(1, 1, 1, v / moveX);
                });
            });
        }

        private void SetHolizontalSlideInMotion(LyricTextMeshElement t, ExtendWord word, float delay)
        {
            float totalDuration = word.Duration;
            float textHeadDuration = word.Duration * 0.8f;
            float textEndDuration = word.Duration * 0.2f;


            float fadeoutDuration = word.Duration * 0.8f;

            Vector3 newPos = t.transform.localPosition;
            t.Color = new Color(1, 1, 1, 0);


            // Each character starts half the word's width to the right and moves back to its
            // laid-out x.
            t.transform.localPosition += new Vector3(word.Width / 2, 0, 0);

            // Uses UnityEngine.Random's int overload, so the starting tilt is −100 to 99 degrees,
            // eased back to zero over the word's duration.
            t.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-100, 100));


            LeanTween.moveLocalX(t.gameObject, newPos.x, fadeoutDuration - delay).setEase(LeanTweenType.easeOutQuart).setDelay(delay);
            // The fade-in lasts 60% of the text's head time minus this line's delay.
            LeanTween.value(t.gameObject, 0, 1, (textHeadDuration - delay) * 0.6f).setEase(LeanTweenType.easeInQuart).setDelay(delay).setOnUpdate((float a) =>
            {
                t.Color = new Color(1, 1, 1, a);
            });


            // The fade-out takes the final 20% of the word's duration and starts at a random point
            // around 75–80% of it.
            LeanTween.value(t.gameObject, 1, 0, textEndDuration).setDelay(totalDuration * Random.Range(0.8f, 0.75f)).setOnUpdate((float a) =>
            {
                t.Color = new Color(1, 1, 1, a);
            });
            LeanTween.rotateLocal(t.gameObject, Vector3.zero, totalDuration).setEase(LeanTweenType.easeOutQuart);
        }

        private void SpringWord(ExtendWord word)
        {
            float fadeoutDuration;
            float delay = 0f;

            int index = 0;
            List<MoveLeft> moveLefts = new List<MoveLeft>();

            if (word.Child.Count == 1)
            {
                foreach (LyricTextMeshElement ch in word.Child[0])
                {
                    SetWordSlideInMotion(ch, index, moveLefts, ch.Element.Duration * 0.8f, delay);
                    delay += ch.Element.Duration;
                    index++;
                }
            }
            else
            {
                foreach (LyricTextMeshElement line in word.Child)
                {
                    foreach (LyricTextMeshElement ch in line)
                    {
                        SetWordSlideInMotion(ch, index, moveLefts, line.Element.Duration * 0.8f, delay);
                        delay += ch.Element.Duration;
                    }
                    index++;
                }
            }

            fadeoutDuration = word.Duration;

            // Uses the next word's duration, which exists because SpringWord runs only for words
            // that are not last.
            float fadeOutDelay = _words[word.Index + 1].Duration * 0.3f;

            // Later characters start fading later and for less time, so all finish together at
            // word.Duration + fadeOutDelay. For example, with fadeOutDelay 0.6 and 3 characters:
            // durations 0.6, 0.4 and 0.2, with delays D, D + 0.2 and D + 0.4.
            float fadeOutBetween = fadeOutDelay / moveLefts.Count;
            float textFadeOutDelay = 0f;
            foreach (MoveLeft ch in moveLefts)
            {
                ch.FadeOut(fadeOutDelay - textFadeOutDelay, fadeoutDuration + textFadeOutDelay);
                textFadeOutDelay += fadeOutBetween;
            }

            fadeoutDuration = word.Duration;

            // At the word's end every character escapes left over 30% of the next word's duration.
            // Escaping also stops any remaining fade-in alpha updates.
            LeanTween.delayedCall(fadeoutDuration, () =>
            {
                foreach (MoveLeft ch in moveLefts)
                {
                    ch.Escape(_words[word.Index + 1].Duration * 0.3f);
                }
            });
            // The spring wave travels from the word's left edge to just past its right edge.
            StartSpringLine(word.Duration, word.Width / 2, -word.Width / 2);
        }

        private void SetWordSlideInMotion(LyricTextMeshElement ch, int childCount, List<MoveLeft> moveLefts, float duration, float delay)
        {
            MoveLeft move = ch.GetOrAddComponent<MoveLeft>();
            move.Init();
            moveLefts.Add(move);
            float fadeinDuration = duration;
            // Even indices start 300 above, odd ones 300 below. For a single-line word the index
            // counts characters, so they alternate; for multi-line words it counts lines.
            float distanceY = childCount % 2 == 0 ? 300f : -300f;

            LeanTween.delayedCall(ch.gameObject, delay, () =>
            {
                ch.transform.localPosition = new Vector3(ch.transform.localPosition.x, distanceY, 0);

                // Only index 0 gets the extra 45° spin-in.
                if (childCount == 0)
                {
                    ch.transform.localEulerAngles = new Vector3(0, 0, 45);
                    LeanTween.rotateZ(ch.gameObject, 0, fadeinDuration).setEase(LeanTweenType.easeOutExpo);
                }


                LeanTween.value(ch.gameObject, 0, 1, fadeinDuration).setOnUpdate((float a) =>
                {
                    if (moveLefts[ch.Element.Index].EnableUpdate)
                    {
                        ch.Color = new Color(1, 1, 1, a);
                    }
                }).setEase(LeanTweenType.easeOutSine);

                LeanTween.moveY(ch.gameObject, 0, fadeinDuration).setEase(LeanTweenType.easeOutExpo);
            });
        }


        private void StartSpringLine(float duration, float startx, float endx)
        {
            _maxAmpHeight = 500;
            _springLine.OffsetPeriod = 0;

            LeanTween.value(gameObject, endx, startx * 1.2f, duration).setOnUpdate((float v) =>
            {
                // Maps an x position to the line's offset point with the sign flipped: on a 1920
                // px screen, −480 gives 0.5.
                _springLine.OffsetPoint = v / -(Screen.width / 2f);
            });

            // The 400→0 envelope eases in with easeInBack, and the next tween reads it every
            // frame.
            LeanTween.value(gameObject, 400, 0, duration).setOnUpdate((float v) =>
            {
                _maxAmpHeight = v;
            }).setEase(LeanTweenType.easeInBack);
            // Sweeps 0 to 3π, i.e. one and a half sine cycles, with the peaks scaled by the
            // shrinking envelope.
            LeanTween.value(gameObject, 0, Mathf.PI * 3, duration).setOnUpdate((float v) =>
            {
                _springLine.AmpHeight = Mathf.Sin(v) * _maxAmpHeight;
            });
        }
    }
}
