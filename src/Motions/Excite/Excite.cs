/*
 * Shows lyrics line by line. Each line is a LineGroup placed relative to the previous one, and the
 * camera flies from one line to the next. Init merges and uppercases the lyrics, hooks the
 * Sequencer's line and word events, and loads the font atlas asynchronously. When the atlas
 * arrives, the first group is built. Update advances the Sequencer only after that, so no event
 * reaches OnLineStart or OnWordStart before the atlas exists. A MotionBlender on the camera tweens
 * from the previous group's motion reference to the new one's.
 */
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Excite
{
    public class Excite : LyricLayer
    {
        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;
        private LineGroup _currentLine;
        private bool _firstLine = true;
        private bool _zooming;
        private float _lastZoomChange;
        private bool _zoomByInterval = true;
        private MotionBlender _blender;
        public override float CurrentTime { set => _sequencer.CurrentTime = value; }

        public override void Init(LyricData data)
        {
            base.Init();
            _data = data;
            // Folds a line into the previous one when the helper accepts the pair or when the two
            // start less than 2 apart, so a rapid run of short lines becomes one group.
            _data.CombineLines((prev, next) => LyricData.IsLowerOrConjunctions(prev, next) || next.Start - prev.Start < 2, true);
            _data.ToUpper();
            // Without segments, zoom flips on a timer in OnLineStart; with segments, each line's
            // chorus flag picks its zoom.
            _zoomByInterval = _data.Segments == null;
            _sequencer = new Sequencer(_data);
            _sequencer.Offset = 2;
            _sequencer.LineStart += OnLineStart;
            _sequencer.WordStart += OnWordStart;
            SDFFontLoader.Load(FontNames.A_OTF_GOTHIC_MB101_PRO_B, _data.AllText)
                .Then(atlas =>
                {
                    // If OnDestroy ran before loading finished, it has nulled _sequencer, so the
                    // atlas is released at once instead of kept.
                    if (_sequencer == null) { atlas.Destroy(); return; }
                    _atlas = atlas;
                    OnLineStart(this, new LyricEventArgs { Element = _data.Lines.First() });
                });
            _camera.fieldOfView = 15;
            // The blender is added to the camera object, so the camera itself follows the blended
            // transform.
            _blender = _camera.gameObject.AddComponent<MotionBlender>();
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            // The atlas callback already built the first group with no previous line, so the
            // Sequencer's first LineStart only starts that group's vertical motion.
            if (_firstLine && _currentLine != null)
            {
                _currentLine.OnLineStart();
                _firstLine = false;
                return;
            }
            var element = ev.Element;
            var go = NewGameObject(element.Data);
            go.transform.position = Vector3.zero;

            var prevLine = _currentLine;
            _currentLine = go.AddComponent<LineGroup>();
            // The first group has nothing to blend from, so both blender ends point at its
            // reference and the camera sits on it.
            if (prevLine == null)
            {
                _currentLine.Init(_atlas, ev.Element, 1000f);
                _blender.Previous = _blender.Next = _currentLine.MotionReference;
                _blender.Alpha = 0f;
                return;
            }
            // Gap between the previous line's end and this line's start; it picks the placement
            // and the blend timing.
            var elapsed = element.Start - prevLine.Element.End;
            var pos = Vector3.zero;
            var rot = Vector3.zero;
            // A short gap stacks the new group below the previous one. With elapsed 0.5, x is 0
            // and y is -(height+50). With elapsed 1.0 and widths 800 and 600, x is ±(700+200)*0.3
            // = ±270 and y is -(height+300).
            if (elapsed < 3)
            {
                _currentLine.Init(_atlas, ev.Element, (_zoomByInterval ? _zooming : ev.Element.IsChorus) ? 600f : 1000f);
                float x = 0f;
                if (elapsed > 0.7f)
                {
                    x = (prevLine.Width + _currentLine.Width) * 0.5f + 200f;
                    if (UnityEngine.Random.value < 0.5f) x *= -1;
                    if (elapsed < 1.4f) x *= 0.3f;
                }
                pos.Set(x, -(prevLine.Height + (elapsed < 1 ? 50 : 300)), 0f);
            }
            else
            {
                // The zoom state flips only on long-gap lines, and only if more than 10 has passed
                // since the last flip.
                if (element.Start - _lastZoomChange > 10f)
                {
                    _zooming = !_zooming;
                    _lastZoomChange = element.Start;
                }
                _currentLine.Init(_atlas, ev.Element, (_zoomByInterval ? _zooming : ev.Element.IsChorus) ? 600f : 1000f);
                // A long gap puts the new group 300 past one side edge, 200 lower and 1000 back,
                // turned ±90° to face that side.
                if (UnityEngine.Random.value < 0.5f)
                {
                    pos.Set(prevLine.Width * 0.5f + 300f, -(prevLine.Height + 200f), -1000f);
                    rot.Set(0f, 90f, 0f);
                }
                else
                {
                    pos.Set(-(prevLine.Width * 0.5f + 300f), -(prevLine.Height + 200f), -1000f);
                    rot.Set(0f, -90f, 0f);
                }
            }
            // Offsets are applied in the previous group's local space, and its rotation is added,
            // so the layout chains from line to line.
            _currentLine.transform.position = prevLine.transform.TransformPoint(pos);
            _currentLine.transform.localEulerAngles = prevLine.transform.localEulerAngles + rot;
            _currentLine.OnLineStart();
            // Duration is the gap clamped to [1.5, 2], and the delay is 2 minus that, so the
            // camera always arrives 2 after the line starts. A gap of 0.5 gives a 0.5 delay and a
            // 1.5 blend; a gap of 2.5 gives no delay and a 2 blend.
            float duration = Mathf.Min(2, Mathf.Max(1.5f, elapsed));
            LeanTween.delayedCall(gameObject, 2 - duration, () =>
            {
                // Close has its own 2 delay before fading, so the old group stays visible while
                // the camera leaves it.
                prevLine.Close();
                _blender.Previous = prevLine.MotionReference;
                _blender.Next = _currentLine.MotionReference;
                _blender.Alpha = 0f;
                LeanTween.value(_currentLine.gameObject, 0f, 1f, duration)
                    .setEase(LeanTweenType.easeInOutCubic)
                    .setOnUpdate(v => _blender.Alpha = v);
            });
        }

        private void OnWordStart(object sender, LyricEventArgs ev)
        {
            // Word events that arrive before any group exists are dropped.
            if (_currentLine == null) return;
            _currentLine.OnWordStart(ev.Element);
        }

        void Update()
        {
            if (_sequencer == null || _atlas == null) return;
            if (!_pausing)
                _sequencer.Update();
        }

        public override void OnDestroy()
        {
            // Tweens on this object and on every child, including each LineGroup, are cancelled so
            // no callback reaches the fields nulled below.
            LeanTween.cancel(gameObject);
            foreach(var tr in GetComponentsInChildren<Transform>())
                LeanTween.cancel(tr.gameObject);

            _data = null;
            _sequencer.LineStart -= OnLineStart;
            _sequencer.WordStart -= OnWordStart;
            _sequencer = null;
            if (_atlas != null) _atlas.Destroy();
            _atlas = null;
            _currentLine = null;
            base.OnDestroy();
        }
    }
}
