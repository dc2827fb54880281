/*
 * Drives one lyric layer. Init stores the lyric data (upper-casing non-Japanese text), builds a
 * Sequencer whose LineStart and LineEnd events spawn child objects, starts loading a font atlas,
 * adds a depth-only shape camera and starts an idle wait animation. Update advances the sequencer
 * only once the atlas has arrived. Each lyric line becomes a child with a Motion component, and
 * gaps or long lines bring WaitMotion children instead, gated by the shared _isWait flag. Children
 * report their start through _OnStartMotion so siblings can begin rotating, and OnDestroy tears
 * down children, handlers and the atlas.
 */
using UnityEngine;
using DG.Tweening;

using LyricSpeaker;
using LyricSpeaker.Rendering;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.UI;

namespace LyricSpeaker.Motions.RaiseLine
{
    public class RaiseLine : LyricSpeaker.Rendering.LyricLayer
    {
        LyricData _data;
        public LyricData lyricData { get { return _data; } }

        Sequencer _sequencer;
        public Sequencer sequencer { get { return _sequencer; } }

        SDFFontSubsetAtlas _atlas;
        public SDFFontSubsetAtlas atlas { get { return _atlas; } }

        float _tracking;
        public float tracking { get { return _tracking; } }

        /// <summary>
        /// Scales the sequencer Offset into the wait-motion stage-in duration: with Offset 5 this
        /// gives 11.5 seconds.
        /// </summary>
        float _waitMotionSpeed = 2.3f;
        /// <summary>
        /// Flips on every lyric line, so only every second Motion gets shapes, starting with the
        /// second.
        /// </summary>
        bool _isShape;
        /// <summary>
        /// The render layer just above this layer's ID; the shape camera culls everything else.
        /// </summary>
        int _shapeLayer;
        public int shapeLayer { get { return _shapeLayer; } }

        /// <summary>
        /// True while wait motions are running. Both start methods return early when it is set, and
        /// HideWaitMotion clears it.
        /// </summary>
        bool _isWait;
        /// <summary>
        /// Counts every WaitMotion ever created; nothing here decrements it.
        /// </summary>
        int _waitCnt;
        public int waitCnt { get { return _waitCnt; } }
        public float waitMotionSpeed { get { return _waitMotionSpeed; } }

        /// <summary>
        /// Only forwards the time; line events are raised later from Update through
        /// _sequencer.Update.
        /// </summary>
        public override float CurrentTime
        {
            set
            {
                _sequencer.CurrentTime = value;
            }
        }

        public override void Init(LyricData data)
        {
            base.Init();

            _data = data;

            if (_data.Language != "ja")
            {
                _data.ToUpper();
            }

            // Offset is set to 5 here and then reused as the base duration for every wait-motion
            // timing in this class.
            _sequencer = new Sequencer(data);
            _sequencer.Offset = 5f;
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;

            // Letter spacing for the text: 100 for Japanese, 50 otherwise.
            _tracking = _data.Language == "ja" ? 100f : 50f;
            _shapeLayer = ID + 1;
            _SetUpFont();
            _SetShapeCamera();

            // Starts the idle animation so something plays before the first lyric line.
            StartWaitMotion2();
        }

        void OnLineStart(object sender, LyricEventArgs ev)
        {
            // Blank elements, and any element arriving before the atlas exists, get no Motion. If
            // the element lasts at least Offset seconds, the wait animation starts instead: for
            // example a blank element from 12 to 20 seconds lasts 8 ≥ 5.
            if (_atlas == null || !Utils.IsLyric(ev.Element.Data))
            {
                if (ev.Element.End - ev.Element.Start >= _sequencer.Offset)
                {
                    StartWaitMotion2();
                }
                return;
            }

            // A real lyric line replaces any running wait animation.
            if (_isWait)
            {
                HideWaitMotion();
            }

            var go = new GameObject("motion" + ev.Element.Data);
            go.transform.SetParent(transform);
            go.layer = this.ID;
            var motion = go.AddComponent<Motion>();
            // Subscribed before StartMotion so that a start event raised from inside it still
            // reaches the handler.
            motion.OnStartMotion += _OnStartMotion; // rotation controle

            motion.StartMotion(this, ev.Element);
            go.AddComponent<AutoDispose>();

            if (_isShape)
            {
                motion.SetShapes();
            }

            _isShape = !_isShape;

            // A line of 10 seconds or more, or a gap of 10 seconds or more before the next line,
            // queues wait motions 2 seconds later. For example, a line from 30 to 34 with the next
            // starting at 46 has a 12-second gap.
            var time = ev.Element.End - ev.Element.Start;
            var limit = 10f;

            if (time >= limit || IntervalTime(ev.Element) >= limit)
            {
                motion.isNextWait = true;
                StartWaitMotion(2f);
            }
        }

        void OnLineEnd(object sender, LyricEventArgs ev)
        {
            // After the last line ends, the idle animation resumes unless it is already running.
            if (!_isWait && ev.Element.Next == null)
            {
                StartWaitMotion2();
            }
        }

        /// <summary>
        /// Spawns four wait motions staggered by quarters of the stage-in time. With Offset 5 the
        /// time is 11.5, so the delays are offset plus 0, 2.875, 5.75 and 8.625; only the first one
        /// is flagged as first.
        /// </summary>
        void StartWaitMotion(float offset = 0f)
        {
            if (_isWait)
            {
                return;
            }
            _isWait = true;

            var time = _sequencer.Offset * _waitMotionSpeed;
            SetWaitMotion(offset + time * 0, true);
            SetWaitMotion(offset + time * 0.25f);
            SetWaitMotion(offset + time * 0.50f);
            SetWaitMotion(offset + time * 0.75f);
        }

        /// <summary>
        /// Spawns two wait motions half a stage-in apart, at 0 and 5.75 seconds with the defaults.
        /// </summary>
        void StartWaitMotion2()
        {
            if (_isWait)
            {
                return;
            }
            _isWait = true;

            var time = _sequencer.Offset * _waitMotionSpeed;
            SetWaitMotion(time * 0, true);
            SetWaitMotion(time * 0.5f);
        }

        /// <summary>
        /// Clears the flag first, so the stage-out handler stops chaining new wait motions, then
        /// asks each WaitMotion child to hide.
        /// </summary>
        void HideWaitMotion()
        {
            _isWait = false;
            foreach (Transform t in transform)
            {
                var obj = t.gameObject;
                var wait = obj.GetComponent<WaitMotion>();
                if (wait != null)
                {
                    wait.Hide();
                }
            }
        }

        /// <summary>
        /// Once _isWait is cleared, this does nothing, which ends the self-renewing loop driven by
        /// _OnStageOut.
        /// </summary>
        void SetWaitMotion(float offset = 0f, bool isFirst = false)
        {
            if (!_isWait)
            {
                return;
            }

            var go = new GameObject("wait motion");
            go.transform.SetParent(transform);
            go.transform.localPosition = new Vector3();
            go.layer = this.ID;
            var motion = go.AddComponent<WaitMotion>();
            motion.OnStartMotion += _OnStartMotion;
            // When a wait motion finishes rising, a replacement with no delay is spawned, keeping
            // the loop going while waiting.
            motion.OnStageOut += _OnStageOut;
            motion.StartMotion(this, offset, isFirst);
            go.AddComponent<AutoDispose>();

            ++_waitCnt;
        }

        void _OnStageOut(BaseMotion m)
        {
            SetWaitMotion();
        }

        /// <summary>
        /// Broadcasts a rotation start to siblings. A wait motion starting after waiting has
        /// stopped is ignored. The first wait motion rotates every BaseMotion child, but passes
        /// false for lyric ones. Later wait motions reach only WaitMotion children. A lyric Motion
        /// reaches only Motion children while waiting, and every BaseMotion child otherwise.
        /// </summary>
        void _OnStartMotion(BaseMotion m)
        {
            if (!_isWait && m.isWait)
            {
                return;
            }

            foreach (Transform t in transform)
            {
                var obj = t.gameObject;

                bool isRot = true;
                BaseMotion mo = null;
                if (m.isWait && _isWait)
                {
                    if (m.isFirst)
                    {
                        mo = obj.GetComponent<BaseMotion>();
                        if (mo != null && !mo.isWait)
                        {
                            isRot = false;
                        }
                    }
                    else
                    {
                        mo = obj.GetComponent<WaitMotion>();
                    }
                }
                if (!m.isWait)
                {
                    if (_isWait)
                    {
                        mo = obj.GetComponent<Motion>();
                    }
                    else
                    {
                        mo = obj.GetComponent<BaseMotion>();
                    }
                }
                if (mo != null)
                {
                    mo.StartRotation(m, isRot);
                }
            }
        }

        /// <summary>
        /// Counts lyric Motion children not yet shown; children without Motion are skipped.
        /// </summary>
        public int NoShowedLineNum()
        {
            int num = 0;
            foreach (Transform t in transform)
            {
                var obj = t.gameObject;
                var motion = obj.GetComponent<Motion>();
                if (motion != null && !motion.isShowed)
                {
                    ++num;
                }
            }
            return num;
        }

        /// <summary>
        /// Counts WaitMotion children not yet shown; WaitMotion uses this to pick its starting
        /// rotation.
        /// </summary>
        public int NoShowedWaitNum()
        {
            int num = 0;
            foreach (Transform t in transform)
            {
                var obj = t.gameObject;
                var motion = obj.GetComponent<WaitMotion>();
                if (motion != null && !motion.isShowed)
                {
                    ++num;
                }
            }
            return num;
        }

        void Update()
        {
            if (_sequencer != null && _atlas != null) // lines that start before the font is in wait for it
            {
                _sequencer.Update();
            }
        }

        /// <summary>
        /// Gap from this element's end to the next one's start, clamped to 0 when they overlap, and
        /// 0 for the last element.
        /// </summary>
        float IntervalTime(LyricSpeaker.Core.LyricElement el)
        {
            if (el.Next != null)
            {
                return Mathf.Max(0, el.Next.Start - el.End);
            }
            return 0f;
        }

        /// <summary>
        /// Orthographic size is half the 1080-unit virtual height, so one world unit matches the
        /// Utils.ScreenSize units. The negative near plane keeps objects on both sides of the
        /// camera visible. It clears depth only and sits one depth below the layer's Camera, so it
        /// renders first.
        /// </summary>
        void _SetShapeCamera()
        {
            var go = new GameObject("SolsanexLineA ShapeOrthographicCamera");
            go.transform.SetParent(transform);
            var cam = go.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = Utils.ScreenSize().height * 0.5f;
            cam.nearClipPlane = -Utils.ScreenSize().height;
            cam.clearFlags = CameraClearFlags.Depth; // only depth
            cam.backgroundColor = Color.white;
            cam.cullingMask = 1 << this._shapeLayer;
            cam.depth = Camera.depth - 1;
            cam.allowHDR = Camera.allowHDR;
        }

        /// <summary>
        /// Picks the font by language and loads it only for the characters in AllText. The atlas is
        /// assigned asynchronously, and until then Update does not tick the sequencer.
        /// </summary>
        void _SetUpFont()
        {
            SDFFontLoader.Load(_data.Language == "ja" ? new CompositeFontOption[] {
				new CompositeFontOption() {
					CharType = CharType.Default,
					FontName = FontNames.A_OTF_RYUMIN_PRO_L_KL,
				},
			} : new CompositeFontOption[] {
				new CompositeFontOption() {
					FontName = FontNames.PRELUDE_MEDIUM,
					BaseScale = 1.0f,
				},
			}
            , _data.AllText).Then(atlas =>
            {
                _atlas = atlas;
            });
        }

        /// <summary>
        /// Children are destroyed and handlers detached before the atlas is released, and base
        /// cleanup runs last.
        /// </summary>
        public override void OnDestroy()
        {
            foreach (Transform t in transform)
            {
                var obj = t.gameObject;
                Destroy(obj);
            }
            _data = null;
            if (_sequencer != null)
            {
                _sequencer.LineStart -= OnLineStart;
                _sequencer.LineEnd -= OnLineEnd;
                _sequencer = null;
            }
            if (_atlas != null)
            {
                _atlas.Destroy();
                _atlas = null;
            }
            base.OnDestroy();
        }
    }
}
