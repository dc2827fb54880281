/*
 * Runs one lyric layer: a Sequencer walks the LyricData, and its line, word and segment events
 * choose and drive a single HpySubMotion at a time. Init hooks up the events, adds one camera just
 * below and one just above the layer camera, starts the wait motion and begins loading the SDF
 * font atlas asynchronously. The line-start and word-start handlers do nothing until that atlas
 * has arrived. At each lyric line start, _GetMotion either keeps the current motion or disposes it
 * and picks a new type from chorus state, background, line length and timing. Motions read
 * LineTime, WordTime and NextLineTime to size their tweens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Rendering;
using log4net;
using RSG;
using MoonSharp.Interpreter;

namespace LyricSpeaker.Motions.Happy
{
    /// <summary>
    /// The layer owns the sequencer, the two extra cameras, the font atlas and the current motion,
    /// and releases all of them in OnDestroy.
    /// </summary>
    public class Happy : LyricLayer
    {
        private LyricData _data = null;
        private Sequencer _sequencer = null;
        private SDFFontSubsetAtlas _atlas = null;

        // モーション
        private HpySubMotion _motion = null;
        /// <summary>
        /// Type last passed to _CreateMotion, WAIT included. _GetMotion uses it so the same type is
        /// not picked twice in a row, and WAIT makes every type eligible again.
        /// </summary>
        private HpyMotionType _nowMotionType = HpyMotionType.WAIT;
        private LyricElement _nowLineData = null;
        private LyricElement _nowWordData = null;
        private Camera _backObjCamera = null;
        /// <summary>
        /// When true, _GetMotion picks only H or I. Segment start sets it and segment end clears
        /// it. OnLineStart flips it after a long gap, and OnLineEnd clears it before the wait
        /// motion.
        /// </summary>
        private bool _IsChorus = false;
        /// <summary>
        /// Once a segment has started, OnLineStart no longer flips _IsChorus on gaps, because
        /// nothing in this class sets this back to false.
        /// </summary>
        private bool _IsCallSegment = false;  // サビのカラオケをやっているかどうか
        /// <summary>
        /// Publicly settable so motions can change it (HpyMotionA sets it to false); while true,
        /// _GetMotion skips A, F, C, G and B.
        /// </summary>
        private bool _IsBgBlack = false;  // 背景が黒かどうか

        private Camera _frontObjCamera = null;

        /// <summary>
        /// Letter spacing in thousandths of the font size; HpyMotionA divides by 1000 and
        /// multiplies by the glyph size.
        /// </summary>
        private float _tracking = 0;

        public LyricData lyricData { get { return _data; } }
        public SDFFontSubsetAtlas atlas { get { return _atlas; } }
        public HpyMotionType nowMotionType { get { return _nowMotionType; } }
        public LyricElement nowLine { get { return _nowLineData; } }
        public Camera backObjCamera { get { return _backObjCamera; } }
        /// <summary>
        /// Layer index for the back camera's culling mask; with ID 10 it is layer 9, so the mask is
        /// 1 &lt;&lt; 9 = 512.
        /// </summary>
        public int backObjID { get { return ID - 1; } }
        public bool IsBgBlack { get { return _IsBgBlack; } set { _IsBgBlack = value; } }
        public Camera frontObjCamera { get { return _frontObjCamera; } }
        /// <summary>
        /// With ID 10 this is layer 11, so the front camera's mask is 1 &lt;&lt; 11 = 2048.
        /// </summary>
        public int frontObjID { get { return ID + 1; } }
        public float tracking { get { return _tracking; } }

        public override void Init(LyricData data)
        {
            base.Init();
            _data = data;
            // For "ja" text: 0.16 × 1000 = 160, a gap of 8 units at glyph size 50; other languages
            // use 0.10 × 1000 = 100.
            _tracking = (_data.Language == "ja") ? HpyConf.fontSpace * 1000 : HpyConf.fontSpaceNoJa * 1000;
            _sequencer = new Sequencer(data);
            // Shifts when events fire by HpyConf.eventOffset; the value is read only here, so
            // later changes to it do not reach this sequencer.
            _sequencer.Offset = HpyConf.eventOffset;
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;
            _sequencer.WordStart += OnWordStart;
            _sequencer.WordEnd += OnWordEnd;
            _sequencer.SegmentStart += OnSegmentStart;
            _sequencer.SegmentEnd += OnSegmentEnd;
            _sequencer.Beat += OnBeat;

            _CreateBackObjCamera();
            _CreateFrontObjCamera();
            _SetWaitMotion();

            // The "ja" entry maps default, alphabet and number characters to separate fonts, with
            // per-font scale and baseline. The "*" entry holds a single font at 0.90 scale.
            var opts = new Dictionary<string, CompositeFontOption[]>
            {
                {
                    "ja", new CompositeFontOption[]
                    {
                        new CompositeFontOption() {
                            CharType = CharType.Default,
                            FontName = FontNames.A_OTF_FUTO_GO_B101_PRO_BOLD,
                        },
                        new CompositeFontOption() {
                            CharType = CharType.Alphabet,
                            FontName = FontNames.MOT_MO_CITRINE_PRO_MEDIUM,
                            BaseScale = 1.15f,
                        },
                        new CompositeFontOption() {
                            CharType = CharType.Number,
                            FontName = FontNames.MOT_MO_CITRINE_PRO_MEDIUM,
                            BaseScale = 1.06f,
                            BaseLine = -0.06f,
                        },
                    }
                },
                {
                    "*", new CompositeFontOption[]
                    {
                        new CompositeFontOption() {
                            FontName = FontNames.MOT_MO_CITRINE_PRO_MEDIUM,
                            BaseScale = 0.90f,
                        }
                    }
                }
            };
            // The atlas is subset to _data.AllText. Until the promise resolves, _atlas stays null,
            // so lines and words that start before then are skipped.
            SDFFontLoader.Load(opts, _data.AllText).Then((atlas) => {
                _atlas = atlas;
            });
        }

        /// <summary>
        /// Builds a camera that matches the layer camera's projection, HDR setting, render target
        /// and position. Depth-only clearing lets it draw over cameras that render before it
        /// without erasing their colour.
        /// </summary>
        private Camera _CreateCamera(int cullingMask, float depth, string name)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(this.gameObject.transform);
            var cam = obj.AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.Depth;
            cam.backgroundColor = Color.white;
            cam.cullingMask = cullingMask;
            cam.fieldOfView = this.Camera.fieldOfView;
            cam.nearClipPlane = this.Camera.nearClipPlane;
            cam.farClipPlane = this.Camera.farClipPlane;
            cam.depth = depth;
            cam.allowHDR = this.Camera.allowHDR;
            cam.targetTexture = this._camera.targetTexture;
            cam.transform.position = this.Camera.transform.position;
            return cam;
        }

        private void _CreateBackObjCamera()
        {
            // Depth one below the layer camera, so Unity renders it first and objects on the back
            // layer end up behind the layer's own content.
            _backObjCamera = _CreateCamera(1 << backObjID, this.Camera.depth - 1, "hpyBackCamera");
        }

        private void _CreateFrontObjCamera()
        {
            // Depth one above, so objects on the front layer are drawn over the layer's content.
            _frontObjCamera = _CreateCamera(1 << frontObjID, this.Camera.depth + 1, "hpyFrontCamera");
        }

        private void OnBeat(object sender, LyricEventArgs ev)
        {
        }

        /// <summary>
        /// Lines that HpyUtil.IsLyric rejects never become _nowLineData and never trigger a motion
        /// change.
        /// </summary>
        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            if (_atlas == null || !HpyUtil.IsLyric(ev.Element.Data))
            {
                return;
            }
            // Cancelling this GameObject's tweens drops any pending delayed switch to the wait
            // motion from OnLineEnd, so it cannot replace the motion for this new line.
            LeanTween.cancel(this.gameObject);
            _nowLineData = ev.Element;
            this.NextMotion(ev);

            // NextLineTime measures from this line's end to the next line's start: a 5 s gap is at
            // least waitTime (4 s), so the chorus flag flips.
            if (!_IsCallSegment && this.NextLineTime() >= HpyConf.waitTime)
            {
                _IsChorus = !_IsChorus;
            }
        }

        /// <summary>
        /// NextLineTime is taken from _nowLineData, the last lyric line started, which may differ
        /// from ev.Element when that element was skipped in OnLineStart.
        /// </summary>
        private void OnLineEnd(object sender, LyricEventArgs ev)
        {
            // The last line has no Next, so the display stays on its motion.
            if (ev.Element.Next != null)
            {
                // With a gap of 6 s or more, or an empty next line, a 0-to-1 tween lasting
                // defferedTime (2 s) switches to the wait motion when it finishes, unless
                // OnLineStart cancels it first.
                if (this.NextLineTime() >= HpyConf.waitTime2 || ev.Element.Next.Children.Length == 0)
                {
                    LeanTween.value(this.gameObject, 0, 1, HpyConf.defferedTime).setOnComplete(() =>
                    {
                        _SetWaitMotion();
                    });
                    _IsChorus = false;
                }
            }
        }

        private void OnWordStart(object sender, LyricEventArgs ev)
        {
            if (_atlas == null)
            {
                return;
            }

            // Stored for WordTime, so the motion below already sees this word's duration.
            _nowWordData = ev.Element;
            if (_motion != null)
            {
                _motion.OnWordStart(ev);
            }
        }

        private void OnWordEnd(object sender, LyricEventArgs ev)
        {
            if (_motion != null)
            {
                _motion.OnWordEnd(ev);
            }
        }

        private void OnSegmentStart(object sender, LyricEventArgs ev)
        {
            _IsCallSegment = true;
            _IsChorus = true;
        }

        private void OnSegmentEnd(object sender, LyricEventArgs ev)
        {
            _IsChorus = false;
        }

        /// <summary>
        /// Sequencer time stands still while _pausing is set, but the motion keeps receiving Update
        /// calls.
        /// </summary>
        private void Update()
        {
            if (_sequencer != null && !_pausing)
            {
                _sequencer.Update();
            }

            if (_motion != null)
            {
                _motion.Update();
            }
        }

        // 次のモーションに切り替える
        private void NextMotion(LyricEventArgs ev)
        {
            // 空白は除外
            if (ev.Element.Data == "" || ev.Element.Data == " ") return;

            // Either the current motion (still building its rows) or a newly created one;
            // StartAnimation runs on it in both cases.
            _motion = _GetMotion(ev);
            _motion.StartAnimation(ev);
        }

        private void _SetWaitMotion()
        {
            // Disposing first means the outgoing motion's objects and tweens are gone before the
            // wait motion starts; it gets a null event.
            _DisposeMotion();

            _motion = _CreateMotion(HpyMotionType.WAIT);
            _motion.StartAnimation(null);
        }

        private HpySubMotion _GetMotion(LyricEventArgs ev)
        {
            if (_motion != null)
            {
                if (_motion.type == HpyMotionType.A && _motion.num < 2) {
                    return _motion;
                } else if (_motion.type == HpyMotionType.E && _motion.num < 2) {
                    return _motion;
                } else if (_motion.type == HpyMotionType.H && _motion.num < 4) {
                    return _motion;
                } else if (_motion.type == HpyMotionType.I && _motion.num < 4) {
                    return _motion;
                }
                _DisposeMotion();
            }

            var lst = new List<HpyMotionType>() { };

            // サビ
            if (_IsChorus) {
                if (_nowMotionType != HpyMotionType.H) lst.Add(HpyMotionType.H);
                if (_nowMotionType != HpyMotionType.I) lst.Add(HpyMotionType.I);
                return _CreateMotion(HpyUtil.RandArr(lst));
            }

            // 2段構成でつながらない歌詞
            else if (
                _nowMotionType != HpyMotionType.A &&
                _data.Type == LyricType.CharacterSync &&
                !_IsBgBlack &&
                ev.Element.Children.Length == 2 &&
                HpyUtil.IsLyric(ev.Element.Children[0].Data) &&
                HpyUtil.IsLyric(ev.Element.Children[1].Data) &&
                ev.Element.Children[0].Data.Length >= 4 &&
                ev.Element.Children[1].Data.Length >= 4 &&
                ev.Element.Duration >= 2.0f
            )
            {
                // Example: a CharacterSync line of 2.5 s with two lyric children of 6 and 5
                // characters, on a light background, after a non-A motion.
                return _CreateMotion(HpyMotionType.A);
            }

            // 2小節でつながる歌詞
            else if (
                _nowMotionType != HpyMotionType.E &&
                HpyUtil.IsLyric(ev.Element.Data) &&
                ev.Element.Data.Length <= 40 &&
                ev.Element.Next != null &&
                HpyUtil.IsLyric(ev.Element.Next.Data) &&
                ev.Element.Next.Next != null &&
                ev.Element.Next.Data.Length <= ev.Element.Data.Length * 0.5f &&
                ev.Element.Next.Data.Length >= 5
            )
            {
                // Example: a 30-character line followed by a 12-character lyric line (at most 15
                // and at least 5) that itself has a successor.
                return _CreateMotion(HpyMotionType.E);
            }

            // 2段構成でかつ文字数26以下ならば出す
            else if (
                _nowMotionType != HpyMotionType.F &&
                !_IsBgBlack &&
                ev.Element.Children.Length >= 2 &&
                ev.Element.Data.Length <= 26 &&
                ev.Element.Duration >= 2.0f &&
                HpyUtil.Hit(2)
            )
            {
                // Needs a line of at most 26 characters with two or more children lasting 2 s or
                // more, plus HpyUtil.Hit(2).
                return _CreateMotion(HpyMotionType.F);
            }

            // C
            else if (
                _nowMotionType != HpyMotionType.C &&
                !_IsBgBlack &&
                ev.Element.Data.Length <= 16 &&
                ev.Element.Duration >= 2.0f
            )
            {
                return _CreateMotion(HpyMotionType.C);
            }
            // G
            else if (
                _nowMotionType != HpyMotionType.G &&
                !_IsBgBlack &&
                ev.Element.Duration >= 2.0f &&
                ev.Element.Data.Length <= 30
            )
            {
                return _CreateMotion(HpyMotionType.G);
            }

            // B
            else if (_nowMotionType != HpyMotionType.B && !_IsBgBlack && (ev.Element.Children.Length > 1 || ev.Element.Children[0].Data.Length >= 5))
            {
                return _CreateMotion(HpyMotionType.B);
            }

            // D
            lst.Add(HpyMotionType.D);
            // lst is filled only in the chorus branch, which returns, so here it holds D alone.
            return _CreateMotion(HpyUtil.RandArr(lst));
        }

        private HpySubMotion _CreateMotion(HpyMotionType t)
        {
            HpySubMotion result;
            switch (t) {
                case HpyMotionType.A: result = new HpyMotionA(this); break;
                case HpyMotionType.B: result = new HpyMotionB(this); break;
                case HpyMotionType.C: result = new HpyMotionC(this); break;
                case HpyMotionType.D: result = new HpyMotionD(this); break;
                case HpyMotionType.E: result = new HpyMotionE(this); break;
                case HpyMotionType.F: result = new HpyMotionF(this); break;
                case HpyMotionType.G: result = new HpyMotionG(this); break;
                case HpyMotionType.H: result = new HpyMotionH(this); break;
                case HpyMotionType.WAIT: result = new HpyMotionWait(this); break;
                default: result = new HpyMotionI(this); break;
            }
            _nowMotionType = t;
            return result;
        }

        // 行表示時間
        public float LineTime()
        {
            if (_nowLineData == null)
            {
                return 0f;
            }
            else if (_nowLineData.Next != null)
            {
                return _nowLineData.Next.Start - _nowLineData.Start;
            }
            return _nowLineData.Duration;
        }

        // 行表示時間
        public float LineTime2()
        {
            if (_nowLineData == null)
            {
                return 0f;
            }
            return _nowLineData.Duration;
        }

        // 行表示時間の上限アリバージョン
        public float LineTime3(float max = HpyConf.lineAddTimeMax)
        {
            if (_nowLineData == null)
            {
                return 0f;
            }
            float lineTime = this.LineTime();
            if (lineTime - _nowLineData.Duration >= max)
            {
                return _nowLineData.Duration + max;
            }
            return lineTime;
        }

        // 単語表示時間
        public float WordTime()
        {
            if (_nowWordData == null)
            {
                // Before any word has started, motions get HpyConf.defaultWordTime (0.5 s).
                return HpyConf.defaultWordTime;
            }
            return _nowWordData.Duration;
        }

        // 次の行が表示される時間
        public float NextLineTime()
        {
            if (_nowLineData == null || _nowLineData.Next == null)
            {
                return 0f;
            }
            // Negative when the next line starts before the current one ends; 0 with no current
            // line or no next line.
            return _nowLineData.Next.Start - _nowLineData.End;
        }

        private void _DisposeMotion()
        {
            if (_motion != null)
            {
                _motion.Dispose();
                _motion = null;
            }
        }

        public override void OnDestroy()
        {
            // Cancelling first stops the delayed wait callback from building a new motion during
            // teardown.
            LeanTween.cancel(this.gameObject);
            _DisposeMotion();

            if (_backObjCamera != null)
            {
                Destroy(_backObjCamera);
                _backObjCamera = null;
            }

            if (_frontObjCamera != null)
            {
                Destroy(_frontObjCamera);
                _frontObjCamera = null;
            }

            _data = null;

            // Detaching every handler keeps the sequencer from calling back into this destroyed
            // layer.
            if (_sequencer != null)
            {
                _sequencer.LineStart -= OnLineStart;
                _sequencer.LineEnd -= OnLineEnd;
                _sequencer.WordStart -= OnWordStart;
                _sequencer.WordEnd -= OnWordEnd;
                _sequencer.SegmentStart -= OnSegmentStart;
                _sequencer.SegmentEnd -= OnSegmentEnd;
                _sequencer.Beat -= OnBeat;
                _sequencer = null;
            }

            if (_atlas != null)
            {
                _atlas.Destroy();
                _atlas = null;
            }

            base.OnDestroy();
        }

        public override float CurrentTime
        {
            // Forwards a seek to the sequencer, which must already exist from Init.
            set { _sequencer.CurrentTime = value; }
        }
    }
}
