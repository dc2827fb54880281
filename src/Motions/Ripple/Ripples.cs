/*
 * Runs the ripple lyric scene. Init sets up a black, inverted camera, the interval ripple manager
 * and a camera shake, then starts loading fonts. Sequencer handlers are attached only after the
 * fonts load, and Update returns early until then. Each line start fades the interval ripples,
 * builds the text mesh and word splits, picks a random motion type constrained by word count and
 * recent history, matches the camera shake to it, and attaches the motion to a new parent. Word
 * starts mark the interval as ended.
 */
using System;
using System.Collections.Generic;
using LyricSpeaker.Audio;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class Ripples : LyricLayer
    {
        /// <summary>
        /// The last three chosen motion types at most, oldest first, used to block a third repeat.
        /// </summary>
        List<Type> _animationTypeRecod = new List<Type>();
        Type _pastMotionType;
        LyricData _data;
        Sequencer _sequencer;
        SDFFontSubsetAtlas _atlas;

        BaseMotion _currentLine;
        AnimationManager _animationManager;
        IntervalAnimationManager _intervalAnimationManager;

        /// <summary>
        /// Time before the first lyric line starts, given to the interval manager as its first
        /// interval length.
        /// </summary>
        float _prelude;

        public CameraShake CameraShake;
        ExtendTextMeshs _extendTextMeshs;

        public override void Init(LyricData data)
        {
            base.Init();

            Camera.clearFlags = CameraClearFlags.SolidColor;
            Camera.backgroundColor = Color.black;
            Camera.gameObject.AddComponent<Inverter>();

            GameObject animationmP = new GameObject();
            _animationManager = animationmP.AddComponent<AnimationManager>();
            _animationManager.gameObject.layer = this.gameObject.layer;
            _animationManager.transform.SetParent(transform);
            _animationManager.Init();


            _intervalAnimationManager = animationmP.AddComponent<IntervalAnimationManager>();
            _intervalAnimationManager.Init(_animationManager);

            _data = data;
            // Empty lines are removed before Lines[0] is read, so the prelude is the start of the
            // first non-empty line.
            _data.RemoveEmptyLines();
            _prelude = data.Lines[0].Start;

            _sequencer = new Sequencer(_data);
            _sequencer.Offset = 0.1f;

            var dict = new Dictionary<string, CompositeFontOption[]>()
            {
                {
                    "ja",new CompositeFontOption[]{
                        new CompositeFontOption(){FontName = FontNames.A_OTF_REIMIN_PRO_R},
                    }
                },
                {
                    "*",new CompositeFontOption[]{
                        new CompositeFontOption(){FontName = FontNames.CS_SERIF_BANNER_M},
                    }
                }
            };

            SDFFontLoader.Load(dict, _data.AllText).Then(OnFontLoaded);

            // The first interval spans the prelude, and this call starts the first intro
            // immediately instead of waiting for Update.
            _intervalAnimationManager.setIntervalDuration(_prelude);
            _intervalAnimationManager.StartAnimation();

            var cameraTarget = new GameObject();
            cameraTarget.name = "camera LookAt";
            cameraTarget.transform.SetParent(this.transform);

            // The look-at target is a child of this layer, so the shake offsets are local to it.
            CameraShake = _camera.gameObject.AddComponent<CameraShake>();
            CameraShake.Init(cameraTarget.transform);

            _extendTextMeshs = Constants.CreateGameObject(this.transform, "ExtendTextMeshs").AddComponent<ExtendTextMeshs>();
        }

        void OnFontLoaded(SDFFontSubsetAtlas atlas)
        {
            _atlas = atlas;
            // Attaching handlers only here means no line can start before the atlas exists.
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;
            _sequencer.WordStart += OnWordStart;
        }

        /// <summary>
        /// MotionD is listed twice, so it is twice as likely as any other type. Remove takes out
        /// one entry per call, so removing MotionD once leaves it possible at normal weight.
        /// </summary>
        private Type GetRandomAnimationType(List<Type> removeTypes)
        {
            var types = new List<Type>();
            types.Add(typeof(MotionA1));
            types.Add(typeof(MotionA2));
            types.Add(typeof(MotionB));
            types.Add(typeof(MotionC));
            types.Add(typeof(MotionD));
            types.Add(typeof(MotionD));
            types.Add(typeof(MotionE1));
            types.Add(typeof(MotionE2));

            foreach (var removeType in removeTypes)
            {
                types.Remove(removeType);
            }
            return types[UnityEngine.Random.Range(0, types.Count)];
        }

        void OnLineStart(object sender, LyricEventArgs ev)
        {
            _intervalAnimationManager.FadeOut(Mathf.Clamp(ev.Element.Duration * 0.08f, 0.5f, 0.8f));

            GameObject parent = new GameObject(ev.Element.Data);
            parent.layer = ID;
            parent.transform.SetParent(transform, false);

            var lyricMesh = LyricTextMesh.Create(ev.Element, _atlas, 200f, LyricTextMeshOrigin.Center, 0f);

            foreach (Transform child in _extendTextMeshs.transform)
            {
                Destroy(child.gameObject);
            }

            _extendTextMeshs.Init(lyricMesh, 0.8f, _data.Language);

            var removeTypes = new List<Type>();

            // MotionA1 is kept only when the word count is divisible by 2, 3 or 5; for example, 7
            // or 11 words exclude it.
            if (_extendTextMeshs.Words.Count % 2 != 0 && _extendTextMeshs.Words.Count % 3 != 0 && _extendTextMeshs.Words.Count % 5 != 0)
            {
                removeTypes.Add(typeof(MotionA1));
            }

            // Once three types are recorded, if the last two match, the last type is excluded so
            // it cannot run a third time in a row.
            if (_animationTypeRecod.Count > 2 && _animationTypeRecod[1] == _animationTypeRecod[2])
            {
                removeTypes.Add(_pastMotionType);
            }

            // A single word leaves MotionB and one entry of MotionD, because MotionD's second
            // listing survives the single removal.
            if (_extendTextMeshs.Words.Count == 1)
            {
                removeTypes.Add(typeof(MotionA1));
                removeTypes.Add(typeof(MotionA2));
                removeTypes.Add(typeof(MotionD));
                removeTypes.Add(typeof(MotionC));
                removeTypes.Add(typeof(MotionE1));
                removeTypes.Add(typeof(MotionE2));
            }

            // MotionC is allowed only when SplitByDuration(1.5f) returns exactly two groups and
            // the previous line was not MotionC.
            var extendWords = _extendTextMeshs.SplitByDuration(1.5f);

            if (_pastMotionType == typeof(MotionC) || extendWords.Count != 2)
            {
                removeTypes.Add(typeof(MotionC));
            }


            var type = GetRandomAnimationType(removeTypes);

            // MotionD, MotionE1 and MotionE2 ramp the shake up and the other types ramp it down.
            // The ramp takes 10% of the line's duration, at most 0.5 s.
            if (type == typeof(MotionD) || type == typeof(MotionE1) || type == typeof(MotionE2))
            {
                CameraShake.EnableCameraShake(Mathf.Min(ev.Element.Duration * 0.1f, 0.5f));
            }
            else
            {
                CameraShake.DisableCameraShake(Mathf.Min(ev.Element.Duration * 0.1f, 0.5f));
            }

            // Every type except MotionC gets a second SplitByDuration call with 0.8 before the
            // motion is initialised with _extendTextMeshs.
            if (type != typeof(MotionC))
            {
                _extendTextMeshs.SplitByDuration(0.8f);
            }

            // AddComponent with the chosen Type creates the motion on the new parent, and Init
            // hands it the mesh, the shared AnimationManager and the words.
            var script = parent.AddComponent(type) as BaseMotion;

            script.Init(lyricMesh, _animationManager, _extendTextMeshs);
            _currentLine = script;

            _animationTypeRecod.Add(type);

            // Dropping the oldest entry keeps the history at three types.
            if (_animationTypeRecod.Count > 3)
            {
                _animationTypeRecod.RemoveAt(0);
            }

            _pastMotionType = type;
        }


        void OnWordStart(object sender, LyricEventArgs ev)
        {
            _intervalAnimationManager.FadeOut(0.5f);
            // Marking the interval as ended stops IntervalAnimationManager's Update from starting
            // new intros.
            _intervalAnimationManager.IsEndInterval = true;
            if (_currentLine != null)
                _currentLine.OnWordStart(ev.Element);
        }

        void OnLineEnd(object sender, LyricEventArgs ev)
        {
        }

        public void Update()
        {
            if (_atlas == null)
                return;

            if (!_pausing)
            {
                if (_currentLine != null)
                {
                    // While not paused, microphone loudness goes to the active motion each frame
                    // before the sequencer advances.
                    _currentLine.SetLevel(MicrophoneInput.Loudness);
                }
                _sequencer.Update();
            }
        }

        /// <summary>
        /// Setting CurrentTime seeks the sequencer.
        /// </summary>
        public override float CurrentTime
        {
            set { _sequencer.CurrentTime = value; }
        }
    }
}
