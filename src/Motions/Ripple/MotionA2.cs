/*
 * Places a phrase's words on alternating upper and lower rows, each inside a line circle that
 * grows in while the word flies in. Everything then drifts left each frame and fades out, and the
 * object destroys itself at the end of the phrase. Init lays out the words and their WordInCircle
 * boxes, creates two vibration circle sets and schedules the exit. Update then applies
 * _moveLeftSpeed to the text and word circles every frame. The exit tween changes _moveLeftSpeed,
 * so Update picks up the speed-up.
 */
using System.Collections.Generic;
using LyricSpeaker.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Ripple {
    /**
     * 一文字ずつ表示して、曲線が拡大していく
     */
    public class MotionA2 : BaseMotion {
        private LyricTextMesh        _text;
        private List<WordInCircle> _circles = new List<WordInCircle>();
        private AnimationCurveManager _animationCurve;

        private List<List<CircleFillDotMesh>> _vibrationCircles = new List<List<CircleFillDotMesh>>();
        private List<Vector3> _circleMoveSpeeds = new List<Vector3>();
        private List<ExtendWord>     _words;
        /// <summary>
        /// Per-frame x step shared by Update and the exit tween. A negative value moves left.
        /// </summary>
        private float _moveLeftSpeed;

        public override void Init(LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs) {
            // Unlike MotionA1, Duration here is not capped.
            Duration = text.Element.Next != null ? text.Element.Next.Start - text.Element.Start : text.Element.Duration;
            _words = extendTextMeshs.Words;

            _text = text;
            _text.gameObject.layer = gameObject.layer;
            _text.transform.SetParent(transform);
            _text.transform.localPosition = Vector3.zero;
            _text.Color = new Color( 1f, 1f, 1f, 0f );

            var width = 60f;
            var animationCurveObj = Instantiate( Resources.Load( "Motions/Ripple/AnimationCurve_FadeIn" ), Vector3.zero, Quaternion.identity ) as GameObject;
            _animationCurve = animationCurveObj.GetComponent<AnimationCurveManager>();
            _animationCurve.transform.SetParent( transform );

            var currentDuration = Duration;
            var delay = 0f;
            var dir = 1f;
            var allWidth = 0f;
            // Each word counts as 380 units whatever its text, so allWidth is 380 times the word
            // count.
            foreach (var word in _words) {
                allWidth += 380f;
            }

            // The first x is random between 0 and a quarter screen width minus half of allWidth.
            // For a 1920-wide screen and three words (1140), the upper end is -90, so the range
            // runs from 0 down to -90.
            var currentPos = Random.Range(0f, Screen.width / 4f - allWidth / 2f);
            // The per-frame step is chosen so that 60 frames per second over Duration cover half
            // of allWidth. Three words and Duration 6 give -570/6/60, about -1.58 per frame.
            _moveLeftSpeed = - (allWidth / 2f / Duration / 60f);

            foreach (var word in _words) {
                // currentDuration becomes the phrase time left after this word and is used to
                // stretch its fade-out.
                currentDuration -= word.Duration;
                // dir flips for each word, so words alternate between y 130 and -130 while x steps
                // right by 304.
                var pos = new Vector3(currentPos, 130f * dir, 0f);
                word.transform.localPosition = pos;
                // Each word gets a random 70..100% width scale, shared by its text layout and its
                // circle.
                var wordWidth = Random.Range(0.7f, 1f);
                word.UpdatePosition(pos, 380f * wordWidth, 350f * wordWidth, width, MultipleLineStyle.LeftCenterRight);
                var box = AddMotion(word, 380f * wordWidth);

                // The box stays at the motion's origin, and only its circle is moved onto the
                // word.
                box.Circle.transform.localPosition = pos;
                box.transform.localPosition = Vector3.zero;

                // For example, a 2-second word fades in over 1s, and fades out over 0.6s starting
                // 1.4s into its own time.
                var fadeInDuration = Mathf.Min(word.Duration * 0.5f, 1.5f);
                var fadeOutDuration = Mathf.Min(word.Duration * 0.3f, 3f);
                var fadeOutStart = word.Duration - fadeOutDuration;

                box.FadeIn(fadeInDuration, delay, pos);
                // The fade-out is pushed back by 30% of the phrase time left after this word, so
                // earlier words linger longer.
                box.FadeOut(fadeOutDuration, delay + fadeOutStart + currentDuration * 0.3f);
                _circles.Add(box);
                // Update overwrites this every frame with the current _moveLeftSpeed.
                box.Circle.MoveVec = new Vector3( _moveLeftSpeed, 0f, 0f );
                dir *= -1;
                currentPos += 304;
                delay += word.Duration;
            }

            // Same two-set layout as MotionA1, but each set's vector is a random 30..100% share of
            // the leftward speed.
            for (var i = 0; i < 2; i++) {
                var radius = Random.Range(-200f, 200f) + (i * Random.Range(300f, 600f));
                var distance = Random.Range(300f, 350f);
                distance = i == 0 ? -distance : distance;
                var vv = new Vector3(_moveLeftSpeed * Random.Range(0.3f, 1f), 0f, 0f);
                _circleMoveSpeeds.Add(vv);
                _vibrationCircles.Add(CircleMesh.CreateVibrationCircles(transform, Duration, radius, distance, vv));
            }

            // From 80% of Duration, the tween value (0 down to -5) is added every frame to
            // _moveLeftSpeed and to each vibration circle's MoveVec. Both speeds add up, so the
            // leftward drift speeds up.
            LeanTween.value(gameObject, 0f, -5f, Duration * 0.2f).setOnUpdate(v => {
                _moveLeftSpeed += v;
                var vv = new Vector3(v, 0f, 0f);
                foreach (var polyLines in _vibrationCircles) {
                    foreach (var polyLine in polyLines) {
                        polyLine.MoveVec += vv;
                    }
                }
            }).setDelay(Duration * 0.8f).setEase(LeanTweenType.easeInQuart);

            // The vibration circles fade out over 18% of Duration and reach zero just before the
            // object is destroyed at Duration.
            LeanTween.value(gameObject, 1f, 0f, Duration * 0.18f).setOnUpdate(v => {
                foreach (var polyLines in _vibrationCircles) {
                    foreach (var polyLine in polyLines) {
                        polyLine.Alpha = v;
                    }
                }
            }).setDelay(Duration * 0.8f).setEase(LeanTweenType.easeInSine);

            LeanTween.delayedCall(gameObject, Duration, () => {
                Destroy(gameObject);
            });
        }

        /// <summary>
        /// Creates a child holding a WordInCircle, which builds the word's circle at the given
        /// width.
        /// </summary>
        WordInCircle AddMotion(ExtendWord word, float width) {
            GameObject box = Constants.CreateGameObject( transform, "word in circle: " + word.name );
            var addMotion = box.AddComponent<WordInCircle>();
            addMotion.Init(word, _animationCurve, width);
            return addMotion;
        }

        /// <summary>
        /// Runs every frame, so the text and word circles move a fixed step per frame and cover
        /// more distance at higher frame rates.
        /// </summary>
        private void Update() {
            _text.transform.localPosition += new Vector3( _moveLeftSpeed, 0f, 0f );
            foreach (var circle in _circles) {
                circle.Circle.MoveVec = new Vector3( _moveLeftSpeed, 0f, 0f );
            }
        }
    }
}
