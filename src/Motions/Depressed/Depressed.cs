using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;
using Random = UnityEngine.Random;
using Screen = LyricSpeaker.Graphics.Screen;

namespace LyricSpeaker.Motions.Depressed
{
    public class Depressed : LyricLayer
    {
        public static readonly float SCREEN_WIDTH = Screen.width;
        public static readonly float SCREEN_HEIGHT = Screen.height;
        public static readonly float CameraZ = 1000f;

        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;

        private SubMotion _motion;
        private Type _lastMotion;

        private UnityStandardAssets.ImageEffects.Invert _invertEffect;
        private ParticleSystem _particles;
        private Transform _cameraTransform;
        private ShapeRenderer _interlude;
        private bool _charecterAnimation;
        private bool _isChorus;

        public ParticleSystem Particles
        {
            get
            {
                return _particles;
            }
        }

        public Transform CameraTransform
        {
            get
            {
                return _cameraTransform;
            }
        }

        public ShapeRenderer Interlude
        {
            get
            {
                return _interlude;
            }
        }

        public bool CharecterAnimation
        {
            get
            {
                return _charecterAnimation;
            }
        }

        public override void Init(LyricData data)
        {
            base.Init();

            _data = data;
            _sequencer = new Sequencer(data);
            _sequencer.Offset = 0.3f;
            _sequencer.SegmentStart += OnSegmentStart;
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;
            _sequencer.WordStart += OnWordStart;
            _sequencer.CharacterStart += OnCharacterStart;
            _sequencer.Beat += OnBeat;

            var fonts = new Dictionary<string, CompositeFontOption[]>();
            fonts.Add("ja", new[] {new CompositeFontOption() { FontName = FontNames.A_OTF_A1_MINCHO_STD_BOLD }});
            fonts.Add("*", new [] {new CompositeFontOption() { FontName = FontNames.PIETRO_TEXT_REGULAR }});
            SDFFontLoader.Load(fonts, _data.AllText).Then((atlas) =>
            {
                _atlas = atlas;
            });

            _charecterAnimation = data.Language == "ja";

            _cameraTransform = _camera.transform;
            _invertEffect = _camera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Invert>();
            _invertEffect.enabled = false;
        }

        void Start ()
		{
            InitParticle();
            InitInterlude();
            NextMotion(false, true);
        }

        void Update ()
        {
            if (_sequencer == null || _atlas == null || _pausing)
            {
                return;
            }
            _sequencer.Update();
        }

        public override void OnDestroy()
        {
            _data = null;
            _sequencer.SegmentStart -= OnSegmentStart;
            _sequencer.LineStart -= OnLineStart;
            _sequencer.LineEnd -= OnLineEnd;
            _sequencer.WordStart -= OnWordStart;
            _sequencer.CharacterStart -= OnCharacterStart;
            _sequencer.Beat -= OnBeat;
            _sequencer = null;
            
            if (_motion != null) _motion.Dispose();
            _motion = null;

            _invertEffect = null;
            _particles = null;
            _interlude = null;
            if (_atlas != null) _atlas.Destroy();
            _atlas = null;

            base.OnDestroy();
        }

        public override float CurrentTime {
            set {
                _sequencer.CurrentTime = value;
            }
        }

        private void OnSegmentStart(object sender, LyricEventArgs ev)
        {
            _isChorus = ev.Segment.IsChorus;
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            if (String.IsNullOrEmpty(ev.Element.Data.Trim()))
            {
                return;
            }

            NextMotion(_isChorus, false, ev.Element);
            _motion.OnLineStart(ev.Element, _atlas);
        }

        private void OnLineEnd(object sender, LyricEventArgs ev)
        {
            if (ev.Element.Next == null || ev.Element.Next.Start - ev.Element.End > 5f || ev.Element.Next.Children.Length == 0)
            {
                if (_motion is MotionInterlude)
                {
                    return;
                }
                _isChorus = !_isChorus;
                StopCoroutine(NextMotion(0.15f, _isChorus, true, null));
                StartCoroutine(NextMotion(0.15f, _isChorus, true, null));
            }
        }

        private void OnWordStart(object sender, LyricEventArgs ev)
        {
            _motion.OnWordStart(ev.Element);
        }

        private void OnCharacterStart(object sender, LyricEventArgs ev)
        {
            _motion.OnCharacterStart(ev.Element);
        }

        private void OnBeat(object sender, LyricEventArgs ev)
        {
            _motion.OnBeat(ev.Beat);
        }

        private void InitParticle()
        {
            var gameobj = GameObject.Instantiate(Resources.Load<GameObject>("Motions/Depressed/Particles"));
            gameobj.layer = _id;
            _particles = gameobj.GetComponent<ParticleSystem>();
            _particles.transform.SetParent(_camera.transform);
            _particles.transform.localPosition = Vector3.forward * _particles.shape.scale.z;
            gameobj.SetActive(false);
        }

        private void InitInterlude()
        {
            var gameobj = GameObject.Instantiate(Resources.Load<GameObject>("Motions/Depressed/Interlude"));
            gameobj.layer = _id;
            gameobj.transform.SetParent(_cameraTransform);
            gameobj.transform.localPosition = Vector3.forward * MotionInterlude.SPHERE_Z;
            _interlude = gameobj.AddComponent<ShapeRenderer>();
        }

        private IEnumerator NextMotion(float delay, bool isChorus = false, bool interlude = false, LyricElement element = null)
        {
            yield return new WaitForSeconds(delay);
            NextMotion(isChorus, interlude, element);
        }

        private void NextMotion(bool isChorus = false, bool interlude = false, LyricElement element = null)
        {
            var directions = new[] {Vector2.right, Vector2.left, Vector2.up, Vector2.down};
            var direction = directions[Random.Range(0, directions.Length)];

            if (_motion != null)
            {
                _motion.Dispose(direction);
                _motion = null;
            }

            if (interlude)
            {
                _motion = new MotionInterlude();
            }
            else if (isChorus)
            {
                _motion = new MotionChorus();
            }
            else
            {
                var candidates = new List<Type>();

                if (element.Children.Length <= 1)
                {
                    candidates.Add(typeof(Motion1A));
                    candidates.Add(typeof(Motion1B));
                    candidates.Add(typeof(Motion1C));
                }
                else if (element.Children.Length <= 2)
                {
                    candidates.Add(typeof(Motion1A));
                    candidates.Add(typeof(Motion1B));
                    candidates.Add(typeof(Motion1C));
                    candidates.Add(typeof(Motion2A));
                    candidates.Add(typeof(Motion2B));
                    candidates.Add(typeof(Motion2C));
                }
                else
                {
                    candidates.Add(typeof(Motion2A));
                    candidates.Add(typeof(Motion2B));
                    candidates.Add(typeof(Motion2C));
                    candidates.Add(typeof(Motion3A));
                    candidates.Add(typeof(Motion3B));
                }

                if (candidates.Count > 1)
                {
                    candidates.Remove(_lastMotion);
                }

                var type = candidates[Random.Range(0, candidates.Count)];
                _lastMotion = type;
                _motion = (SubMotion) Activator.CreateInstance(type);
            }
            
            _motion.Init(this, direction);
        }

        public void TweenLookAt(Vector3 lookAt, Quaternion rot, float duration, LeanTweenType easing = LeanTweenType.easeInOutCirc)
        {
            var pos = lookAt;
            var rotation = rot.eulerAngles;
            
            var gameobj = _cameraTransform.gameObject;

            LeanTween.cancel(gameobj);
            var ltPos = LeanTween.moveLocal(gameobj, pos, duration).setEase(easing);
            var ltRot = LeanTween.rotateLocal(gameobj, rotation, duration).setEase(easing);

            switch (easing)
            {
                case LeanTweenType.easeInBack:
                case LeanTweenType.easeOutBack:
                case LeanTweenType.easeInOutBack:
                {
                    ltPos.setOvershoot(0.4f).setPeriod(0.5f);
                    ltRot.setOvershoot(0.4f).setPeriod(0.5f);
                    break;
                }
            }
        }
        
        public void TweenLookAt(Vector3 lookAt, Quaternion rot, float duration, AnimationCurve curve)
        {
            var pos = lookAt;
            var rotation = rot.eulerAngles;
            
            var gameobj = _cameraTransform.gameObject;

            LeanTween.cancel(gameobj);
            LeanTween.moveLocal(gameobj, pos, duration).setEase(curve);
            LeanTween.rotateLocal(gameobj, rotation, duration).setEase(curve);
        }
    }
}
