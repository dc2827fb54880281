/*
 * Drives a lyric display. Init uppercases the lyric data, wires a Sequencer to the line callbacks,
 * sets up the camera and starts loading a font atlas for all lyric text. Nothing is drawn until
 * that load finishes. The load callback creates one long-lived wait-motion child. After that, each
 * lyric line that starts spawns its own self-disposing HoverMotion child. The shared flag _isWait
 * and the current line _nowElement decide when the wait motion is restarted between or after
 * lines. Update advances the sequencer and swings the camera on a slow looping path.
 */
using System;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Hover {
    public class Hover : Rendering.LyricLayer {

        /// <summary>
        /// Holds the uppercased lyric data and stays null until Init runs.
        /// </summary>
        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;
        private float _tracking;
        /// <summary>
        /// True while the wait motion is the one expected to be showing; it is set when the wait
        /// starts and cleared when a lyric line begins.
        /// </summary>
        private bool _isWait;
        /// <summary>
        /// Phase of the camera swing; it grows by 0.1 per frame, so the swing speed depends on the
        /// frame rate.
        /// </summary>
        private float _angle;
        /// <summary>
        /// Serial number passed to each new HoverMotion; the first line gets 1, then 2, and so on.
        /// </summary>
        private int _motionCnt = 1;

        private GameObject _wait;

        public LyricData lyricData => _data;

        public Sequencer sequencer => _sequencer;

        public SDFFontSubsetAtlas atlas => _atlas;

        public float tracking => _tracking;

        public bool isWait => _isWait;

        public int motionCnt {
            get => _motionCnt;
            set => _motionCnt = value;
        }

        /// <summary>
        /// Margin taken off each screen edge by SetDebugArea.
        /// </summary>
        public float edgeOffset = 112.0f;

        /// <summary>
        /// Most recent lyric line accepted by OnLineStart; NextLineTime measures the gap after it.
        /// </summary>
        private LyricElement _nowElement  = null;

        public override void Init(LyricData data) {
            base.Init();

            _data = data;
            _data.ToUpper();

            // Japanese text gets twice the tracking of other languages: 50 instead of 25.
            _tracking = _data.Language == "ja" ? 50f : 25f;
            _sequencer = new Sequencer(data);

            _sequencer.Offset = 3f;
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;
            _sequencer.WordStart += OnWordStart;
            _sequencer.WordEnd += OnWordEnd;
            _sequencer.SegmentStart += OnSegmentStart;
            _sequencer.SegmentEnd += OnSegmentEnd;

            Camera.clearFlags = CameraClearFlags.SolidColor;
            Camera.backgroundColor = Color.black;
            Camera.depth = -1;
            Camera.depthTextureMode = DepthTextureMode.Depth;
            Camera.gameObject.AddComponent<Inverter>();

            // Fonts keyed by language code. Japanese mixes a default font with a 1.1x, slightly
            // lowered font for letters and digits. The "*" entry lists one font with no char type.
            var options = new Dictionary<string, CompositeFontOption[]> {
                {
                    "ja", new[] {
                        new CompositeFontOption {
                            CharType = CharType.Default,
                            FontName = FontNames.A_OTF_FUTO_GO_B101_PRO_BOLD
                        },
                        new CompositeFontOption {
                            CharType = CharType.Alphabet,
                            FontName = FontNames.PRELUDE_MEDIUM,
                            BaseScale = 1.1f,
                            BaseLine = -0.01f
                        },
                        new CompositeFontOption {
                            CharType = CharType.Number,
                            FontName = FontNames.PRELUDE_MEDIUM,
                            BaseScale = 1.1f,
                            BaseLine = -0.01f
                        }
                    }
                },

                {
                    "*", new[] {
                        new CompositeFontOption {
                            FontName = FontNames.VIBE_BOLD
                        }
                    }
                }
            };

            // The atlas loads asynchronously. Until this callback runs, _atlas is null, so
            // OnLineStart drops every line.
            SDFFontLoader.Load(options, _data.AllText).Then((atlas) => {
                _atlas = atlas;

                _isWait = true;
                _wait = new GameObject("wait motion");
                _wait.transform.SetParent(transform);
                _wait.layer = _id;
                // The auto-dispose component cancels tweens and frees materials when this object
                // is destroyed.
                _wait.AddComponent<HoverAutoDispose>();

                var behavior = _wait.AddComponent<HoverWait>();
                behavior.SetupMotion(this);
                behavior.StartMotion(0);
            });
        }

        private void OnLineStart(object sender, LyricEventArgs ev) {
            // Ignores lines that arrive before the atlas exists and lines that HoverUtils does not
            // class as lyrics.
            if (_atlas == null || HoverUtils.IsLyric(ev.Element.Data) == false) return;

            _isWait = false;
            _nowElement = ev.Element;


                // Every accepted line gets its own child object. The Data text goes into the
                // object's name.
                var motion = new GameObject("motion" + ev.Element.Data);
                motion.transform.SetParent(transform);
                motion.layer = _id;
                motion.AddComponent<HoverAutoDispose>();

                var behavior = motion.AddComponent<HoverMotion>();
                behavior.StartMotion(this, ev.Element, _motionCnt);
                _motionCnt++;

            //1Lineの時はwait動作入れない、中間に4秒以上待機時間入った場合の中間動作としてwait動作を入れる,本文終了5秒後後にもう一度Waitで終了
            if ((!_isWait && ev.Element.Next == null) || (!_isWait && NextLineTime() > 4.0f) ||
                (!_isWait && ev.Element.Next != null && ev.Element.Next.Duration <= 0.0f)) {
                // _isWait was cleared above, so this runs when the line is the last one, when the
                // gap to the next line exceeds 4 s, or when the next line has no positive
                // duration. The wait is delayed by duration × 1.2 + 5 s. For example, a 10 s line
                // gives 17 s.
                _isWait = true;
                _wait.GetComponent<HoverWait>().StartMotion(ev.Element.Duration*1.2f+5f);
            }
        }

        private void OnLineEnd(object sender, LyricEventArgs ev) {
        }

        private void OnWordStart(object sender, LyricEventArgs ev) {
        }

        private void OnWordEnd(object sender, LyricEventArgs ev) {
        }

        private void OnSegmentStart(object sender, LyricEventArgs ev) {
        }

        private void OnSegmentEnd(object sender, LyricEventArgs ev) {
        }

        /// <summary>
        /// _pausing comes from the base layer; while it is set, lyric timing stops but the camera
        /// keeps moving.
        /// </summary>
        private void Update() {
            if (_sequencer != null && _pausing == false)
                _sequencer.Update();

            // The x and y positions use different rates (0.72 and 0.89), radius 7, and keep z. At
            // angle 1.0 the camera sits at about (4.62, 4.46).
            var rad = _angle;
            var r = 7.0f;
            Camera.transform.localPosition = new Vector3(
                Mathf.Sin(rad * 0.72f) * r,
                Mathf.Cos(rad * 0.88f) * r,
                Camera.transform.localPosition.z);
            _angle += 0.1f;
        }

        /// <summary>
        /// Seconds from the end of the current line to the start of the next. For example, an end
        /// at 12.0 and a next start at 17.5 give 5.5. It returns 0 when there is no current line or
        /// no next line.
        /// </summary>
        public float NextLineTime() {
            if (_nowElement == null || _nowElement.Next == null) return 0.0f;
            return _nowElement.Next.Start - _nowElement.End;
        }

        /// <summary>
        /// Destroys the children first, then unhooks the same six handlers Init attached, and frees
        /// the atlas before the base cleanup.
        /// </summary>
        public override void OnDestroy() {
            foreach (Transform child in transform) {
                Destroy(child.gameObject);
            }


            _data = null;
            _nowElement = null;

            if (_sequencer != null) {
                _sequencer.LineStart -= OnLineStart;
                _sequencer.LineEnd -= OnLineEnd;
                _sequencer.WordStart -= OnWordStart;
                _sequencer.WordEnd -= OnWordEnd;
                _sequencer.SegmentStart -= OnSegmentStart;
                _sequencer.SegmentEnd -= OnSegmentEnd;
                _sequencer = null;
            }

            if (_atlas != null) {
                _atlas.Destroy();
                _atlas = null;
            }

            if (_wait != null) {
                Destroy(_wait);
                _wait = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// A Unity plane primitive is 10 units wide, hence the 0.1 scale. For example, on a
        /// 1920×1080 screen with a 112 margin the plane becomes 1696×856, scale (169.6, 1, 85.6).
        /// It is rotated -90° on x to stand upright.
        /// </summary>
        private void SetDebugArea() {
            var debug = GameObject.CreatePrimitive(PrimitiveType.Plane);
            debug.layer = _id;
            debug.transform.SetParent(transform);
            debug.AddComponent<HoverAutoDispose>();
            var rect = HoverUtils.ScreenSize();
            rect.width -= edgeOffset * 2;
            rect.height -= edgeOffset * 2.0f;
            debug.transform.localScale = new Vector3(rect.width * 0.1f, 1f, rect.height * 0.1f);
            debug.transform.localEulerAngles = new Vector3(-90, 0f, 0f);
            debug.transform.localPosition = new Vector3(0, 0f, 0.1f);
        }

        /// <summary>
        /// Forwards seeking to the sequencer, so it needs Init to have created _sequencer first.
        /// </summary>
        public override float CurrentTime {
            set => _sequencer.CurrentTime = value;
        }
    }
}
