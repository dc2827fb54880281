/*
 * Base lyric layer that drives text through interchangeable sub-motions. Init creates a Sequencer
 * with a 0.5 offset, hooks segment and line events, and loads the font. When the atlas arrives, it
 * puts the camera under a movable container, adds a disabled invert effect and creates the first
 * motion. Update advances the sequencer only after the atlas is ready and while not paused, and
 * wiggles the camera. Segment starts, and line starts after enough time since the last change,
 * swap the motion for a different type. Subclasses also get layout and camera helpers.
 */
using UnityEngine;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using System.Collections.Generic;

namespace LyricSpeaker.Motions.Relax
{
    public abstract class RelaxBase : LyricLayer
    {
        /// <summary>
        /// Camera pull-back distance: TweenLookAt backs off by this amount, and GetRelativePosition
        /// places points at 1.5 times it.
        /// </summary>
        const float CameraZ = 1000f;

        protected LyricData _data;
        protected Sequencer _sequencer;
        protected SDFFontSubsetAtlas _atlas;
        protected SubMotion _motion;

        /// <summary>
        /// Set by OnLineEnd and consumed by the next OnLineStart.
        /// </summary>
        bool _nextLineIsNewSection;

        ParticleSystem _particles;
        [Range (0, 3)]
        public float cameraWiggle = 1.5f;
        /// <summary>
        /// Starts at -10, so a first line ending at 5 s measures 15 s since the last change.
        /// </summary>
        float _lastMotionChanged = -10f;

        public LyricTextMesh Mesh { get; private set; }

        public UnityStandardAssets.ImageEffects.Invert InvertEffect { get; private set; }

        public Transform CameraContainer { get; private set; }

        public Camera Camera {
            get {
                return _camera;
            }
        }

        public override void Init (LyricData data)
        {
            base.Init ();

            _data = data;
            _sequencer = new Sequencer (data);
            _sequencer.Offset = 0.5f;

            _sequencer.SegmentStart += OnSegmentStart;
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;

            // The font is chosen by language and built from all lyric text, so every glyph is in
            // the atlas.
            SDFFontLoader.Load (IsJapanese ? FontNames.A_OTF_MIDASHI_GO_MB31_PRO_MB31 : FontNames.MO_CLEARTONE_SG_DEMIBOLD, _data.AllText).Then (atlas => {
                if (this == null) { atlas.Destroy (); return; } // the layer was removed before its font came
                _atlas = atlas;

                // Camera
                CameraContainer = new GameObject ("CameraContainer").transform;
                CameraContainer.parent = transform;

                _camera.transform.parent = CameraContainer;
                _camera.transform.localPosition = Vector3.zero;

                InvertEffect = _camera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Invert> ();
                InvertEffect.enabled = false;

                // With no motion yet, this creates MotionUp.
                NextMotion (false);
            });
        }

        void Start ()
        {
            InitParticle ();
        }

        void Update ()
        {
            // Nothing is sequenced until the font atlas has arrived.
            if (_sequencer == null || _atlas == null)
                return;

            if (!_pausing)
                _sequencer.Update ();

            // Wiggle camera
            var time = Time.time * 0.5f;
            // Each axis uses its own frequency and noise row, giving roughly ±0.5 scaled by
            // cameraWiggle degrees.
            var euler = new Vector3 (Mathf.PerlinNoise (time * 0.9f, 0.27f) - 0.5f, Mathf.PerlinNoise (time, 0.86f) - 0.5f, Mathf.PerlinNoise (time * 1.8f, 0.51f) - 0.5f);
            _camera.transform.localEulerAngles = euler * cameraWiggle;
        }

        public override void OnDestroy ()
        {   
            _data = null;

            // Requires Init to have run, since _sequencer is used unchecked.
            _sequencer.SegmentStart -= OnSegmentStart;
            _sequencer.LineStart -= OnLineStart;
            _sequencer.LineEnd -= OnLineEnd;

            _sequencer = null;
            if (_motion != null) _motion.Dispose ();
            _motion = null;

            if (_particles != null) Destroy (_particles.gameObject);
            _particles = null;

            if (Mesh != null) {
                Destroy (Mesh.gameObject);
                Mesh = null;
            }

            Destroy (InvertEffect);
            InvertEffect = null;

            CameraContainer = null;

            if (_atlas != null) _atlas.Destroy ();
            _atlas = null;

            base.OnDestroy ();
        }

        public override float CurrentTime {
            set {
                _sequencer.CurrentTime = value;
            }
        }

        public LyricType LyricType {
            get {
                return _data.Type;
            }
        }

        public bool IsJapanese {
            get {
                return _data.Language == "ja";
            }
        }

        void OnSegmentStart (object sender, LyricEventArgs ev)
        {
            NextMotion (ev.Segment.IsChorus);
        }

        protected virtual void OnLineStart (object sender, LyricEventArgs ev)
        {
            if (_nextLineIsNewSection)
                NextMotion ();

            // Each line gets a new top-left mesh on this layer's id layer, which is handed to the
            // current motion.
            Mesh = LyricTextMesh.Create (ev.Element, _atlas, 100f, LyricTextMeshOrigin.TopLeft);
            Mesh.gameObject.layer = _id;
            Mesh.transform.SetParent (transform);

            _motion.OnLineStart (ev.Element, Mesh);
        }

        void OnLineEnd (object sender, LyricEventArgs ev)
        {
            var time = ev.Time - _lastMotionChanged;

            // After the last line, or before a gap over 3 s, a change needs more than 10 s since
            // the last one; otherwise it needs more than 20 s.
            if (ev.Element.Next == null || ev.Element.Next.Start - ev.Element.End > 3f) {
                if (time > 10f) {
                    _nextLineIsNewSection = true;
                    _lastMotionChanged = ev.Time;
                }
            } else {
                if (time > 20f) {
                    _nextLineIsNewSection = true;
                    _lastMotionChanged = ev.Time;
                }
            }

        }

        void InitParticle ()
        {
            // The particles are parented to the camera and pushed forward by their shape's z
            // scale.
            var go = (GameObject)Instantiate (Resources.Load<GameObject> ("Motions/Relax/Particles"));
            go.layer = _id;
            _particles = go.GetComponent<ParticleSystem> ();
            _particles.transform.SetParent (_camera.transform);
            _particles.transform.localPosition = Vector3.forward * _particles.shape.scale.z;

            // リアルタイム入力からパーティクルの大きさを調整するためだけのコンポーネントだよ。
            BeatPartice.Create (_particles);
        }

        void NextMotion (bool isChorus = false)
        {
            _nextLineIsNewSection = false;

            // The first call creates MotionUp without disposing anything.
            if (_motion == null) {
                _motion = new MotionUp (this);
                return;
            }

            var type = _motion.GetType ();

            _motion.Dispose ();
            _motion = null;

            var collection = new List<System.Type> ();
            collection.Add (typeof(Motion2D));
            collection.Add (typeof(Motion3D));
            if (!isChorus)
                collection.Add (typeof(MotionUp));

            // Removes the current type so the motion always changes. For example, Motion2D during
            // a chorus leaves only Motion3D; two types minus one leaves the list non-empty.
            collection.Remove (type);

            var t = collection [Random.Range (0, collection.Count)];

            if (t == typeof(MotionUp))
                _motion = new MotionUp (this);
            else if (t == typeof(Motion2D))
                _motion = new Motion2D (this);
            else
                _motion = new Motion3D (this);
        }

        public Vector3 LayoutTile (LyricTextMesh mesh)
        {
            // Packs with Layout.PackIntoRect and justifies at 1.2 times the font's
            // ascender-to-descender height; the visible glyph size is returned when packing yields
            // no lines.
            var lines = Layout.PackIntoRect (mesh, 2.5f, HorizontalAlign.Left, float.NaN);

            if (lines == null || lines.Length == 0)
                return mesh.VisibleGlyphBounds.size;

            var lineHeight = (_atlas.Ascender - _atlas.Descender) * mesh.Size;
            return Layout.JustifyAndResize (mesh, lines, lineHeight * 1.2f);
        }

        public void TweenLookAt (Transform lookAt, Vector3 offset, Quaternion rot, float duration)
        {
            // The offset is pushed back by CameraZ and turned by rot; a zero offset with identity
            // rot puts the container 1000 units behind lookAt.
            offset.z -= CameraZ;

            var to = lookAt.position + (rot * offset);
            var go = CameraContainer.gameObject;
            LeanTween.moveLocal (go, to, duration).setEase (LeanTweenType.easeInOutCirc);
            LeanTween.rotateLocal (go, rot.eulerAngles, duration).setEase (LeanTweenType.easeInOutCirc);
        }

        public Vector3 GetRelativePosition(Vector3 p)
        {
            // p is in viewport coordinates, and its z becomes the distance in front of the camera.
            p.z += CameraZ * 1.5f;

            // Convert to world point;
            return _camera.ViewportToWorldPoint (p);
        }
    }
}
