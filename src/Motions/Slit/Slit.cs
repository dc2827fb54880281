/*
 * Plays lyrics as slit-line motions. Init wires a Sequencer's line events to handlers and gives
 * the layer camera a black solid background, and loadFont builds an SDF atlas asynchronously. When
 * the atlas arrives, the callback builds the wipe prefab with one mirror camera per mesh renderer
 * and starts two looping white line animations. The shared _isWait flag decides how those lines
 * travel: between random screen points while waiting, or between marker objects in the wipe while
 * a lyric line plays. Each line start spawns a SlitMotion, and the wipe gets a new random pose
 * whenever that motion reports it has shown.
 */
using System;
using System.Collections.Generic;
using MathExt;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RSG;
using Spark;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Rendering;
using LyricSpeaker.Graphics;


using FontSettings = LyricSpeaker.Motions.MotionSettings.FontSettings;

namespace LyricSpeaker.Motions.Slit
{
    public class Slit : SlitBase
    {
        public override void Init(LyricData data)
        {
            base.Init(data);
            // loadFont must run after base.Init because it reads _data.AllText, which Init stores.
            base.loadFont();
        }
    }

    /// <summary>
    /// Holds the shared state: the sequencer, the font atlas, the wipe, and the per-id line
    /// objects.
    /// </summary>
    public class SlitBase : LyricLayer
    {
        protected LyricData _data;
        Sequencer _sequencer;

        public LyricData lyricData { get { return _data; } }

        public SDFFontSubsetAtlas atlas { get { return _atlas; } }
        protected SDFFontSubsetAtlas _atlas;

        public float tracking
        {
            get { return _tracking; }
        }
        private float _tracking;

        /// <summary>
        /// One reflection camera object per wipe mesh renderer; its Count before each Add numbers
        /// the next mirror, starting from 1.
        /// </summary>
        List<GameObject> _mirrorCamera = new List<GameObject>();
        /// <summary>
        /// Indexed by line id, each entry lists the SlitLineTg marker objects found in the wipe for
        /// that id; markers 0 and 1 are the path ends while a lyric line plays.
        /// </summary>
        protected List<List<GameObject>> _lineTg = new List<List<GameObject>>();
        protected List<GameObject> _line = new List<GameObject>();
        /// <summary>
        /// True while no lyric line is on screen; _StartWait reads it only at the start of each
        /// pass, so a change takes effect on the next pass.
        /// </summary>
        protected bool _isWait;

        private LyricElement _nowElement;
        private GameObject _wipe;

        public override void Init(LyricData data)
        {
            base.Init();

            _data = data;

            // Called before the sequencer and loadFont read the data.
            _data.ToUpper();
            _tracking = _data.Language == "ja" ? 0 : 0;


            // The sequencer raises the line, word and segment events handled below; Update drives
            // it each frame.
            _sequencer = new Sequencer(data);
            _sequencer.Offset = 1.25f;
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;
            _sequencer.WordStart += OnWordStart;
            _sequencer.WordEnd += OnWordEnd;
            _sequencer.SegmentStart += OnSegmentStart;
            _sequencer.SegmentEnd += OnSegmentEnd;

            // The main camera clears to black at depth -1, so the mirror cameras created in
            // _InitWipe, with depths from 1, render after it; an Inverter component is also
            // attached to it.
            Camera.clearFlags = CameraClearFlags.SolidColor;
            Camera.backgroundColor = Color.black;
            Camera.depth = -1;
            Camera.depthTextureMode = DepthTextureMode.Depth;
            Camera.gameObject.AddComponent<Inverter>();
        }

        private SDFTextMesh _test;

        public virtual void loadFont()
        {
            Dictionary<string, CompositeFontOption[]> fontOptions =
            new Dictionary<string, CompositeFontOption[]>();

            // Japanese text uses a composite font: A_OTF_GOTHIC_MB101_PRO_DB by default, with
            // VIBE_BOLD at its own scale and baseline shift for letters and for numbers.
            fontOptions.Add("ja", new CompositeFontOption[]
            {
                new CompositeFontOption()
                {
                    CharType = CharType.Default,
                    FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_DB,
                },
                new CompositeFontOption()
                {
                    CharType = CharType.Alphabet,
                    FontName = FontNames.VIBE_BOLD,
                    BaseScale = 1.05f,
                    BaseLine = -0.06f
                },
                new CompositeFontOption()
                {
                    CharType = CharType.Number,
                    FontName = FontNames.VIBE_BOLD,
                    BaseScale = 1.04f,
                    BaseLine = -0.04f
                }
            });

            fontOptions.Add("*", new CompositeFontOption[]
            {
                new CompositeFontOption()
                {
                    FontName = FontNames.VIBE_BOLD
                }
            });

            // The atlas arrives asynchronously; until then _atlas is null, so OnLineStart and
            // OnWordStart return early. The order inside matters: _InitWipe needs the atlas for
            // the mirror cameras, _InitWaitMotion needs the wipe's markers, and id 0 must be set
            // up before id 1 because both lists are filled with Insert at index id.
            SDFFontLoader.Load(fontOptions, _data.AllText).Then(
                (atlas) =>
            {
                _atlas = atlas;
                _InitWipe();
                _InitWaitMotion(0);
                _InitWaitMotion(1);
                _isWait = true;
                _StartWait(0);
                _StartWait(1);

            }
            );
        }

        /// <summary>
        /// Collects the wipe's SlitLineTg markers tagged with this id and creates an inactive white
        /// line from the SlitLine prefab, stored at index id in _lineTg and _line. Requires
        /// _InitWipe to have run.
        /// </summary>
        protected void _InitWaitMotion(int id)
        {
            List<GameObject> listLineTg = new List<GameObject>();
            var lineTgs = _wipe.GetComponentsInChildren<SlitLineTg>();

            for (int i = 0; i < lineTgs.Length; i++)
            {
                if (lineTgs[i].id == id)
                {
                    listLineTg.Add(lineTgs[i].gameObject);
                }
            }

            var prefab = Resources.Load<GameObject>("Motions/Slit/SlitLine");
            var line = (GameObject)GameObject.Instantiate(prefab);
            line.transform.SetParent(transform);
            line.AddComponent<SlitAutoDispose>();

            // Moves the line and all its children to this layer's _id layer.
            line.layer = _id;
            var lineTransforms = line.GetComponentsInChildren<Transform>();
            foreach (var t in lineTransforms)
            {
                t.gameObject.layer = line.layer;
            }

            var lineMeshRenderers = line.GetComponentsInChildren<MeshRenderer>();
            {
                var mat = new Material(Shader.Find("Lyric Speaker/Color"));
                mat.SetColor("_Color", Color.white);
                lineMeshRenderers[0].material = mat;

                // Insert at index id throws unless the list already holds at least id entries, so
                // ids must be set up in the order 0, 1.
                _lineTg.Insert(id, listLineTg);
                _line.Insert(id, line);
                line.SetActive(false);

            };

        }
        /// <summary>
        /// Runs one pass of line id and schedules the next pass from its completion callback, so
        /// each id loops until its tweens are cancelled or its object is destroyed.
        /// </summary>
        protected void _StartWait(int id = 0)
        {


            Vector3 start = new Vector3();
            Vector3 end = new Vector3();
            // While waiting, both ends are random points inside the screen rect centred on the
            // origin, at z 10.
            if (_isWait)
            {
                Rect screen = SlitUtils.ScreenSize();
                start = new Vector3(UnityEngine.Random.Range(-screen.width * 0.5f, screen.width * 0.5f), UnityEngine.Random.Range(-screen.height * 0.5f, screen.height * 0.5f), 10.0f);
                end = new Vector3(UnityEngine.Random.Range(-screen.width * 0.5f, screen.width * 0.5f), UnityEngine.Random.Range(-screen.height * 0.5f, screen.height * 0.5f), 10.0f);
            }
            else
            {
                // While a line plays, the path runs between the first two markers for this id, in
                // a direction chosen by SlitUtils.Hit(2).
                if (SlitUtils.Hit(2))
                {
                    start = _lineTg[id][0].transform.position;
                    end = _lineTg[id][1].transform.position;
                }
                else
                {
                    start = _lineTg[id][1].transform.position;
                    end = _lineTg[id][0].transform.position;
                }

            }

            var line = _line[id];

            line.transform.localPosition = new Vector3(start.x, start.y, 0);

            // Each pass lasts 1 to 2 seconds after a random pause of 0 to 5 seconds; for example,
            // TIME 1.5 and stopTime 3 finish about 4.5 s after the call.
            float TIME = UnityEngine.Random.Range(1.0f, 2.0f);
            float stopTime = UnityEngine.Random.Range(0.0f, 5.0f);

            // Over the same duration the inner child grows along z from 0 to 1 while the line
            // itself shrinks along z from 1 to 0.
            var inner = line.transform.Find("Inner").gameObject;
            inner.transform.localScale = new Vector3(1.0f, 1.0f, 0.0f);
            LeanTween.scaleZ(inner, 1.0f, TIME * 1.0f).setEase(LeanTweenType.easeInOutExpo).setDelay(stopTime);

            line.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            LeanTween.scaleZ(line, 0.0f, TIME * 1.0f).setEase(LeanTweenType.easeInOutExpo).setDelay(stopTime);

            // Fades the line's first renderer from transparent to opaque white during the first
            // half of the pass.
            LeanTween.value(line, 0.0f, 1.0f, TIME * 0.5f).setEase(LeanTweenType.easeInOutExpo).setOnUpdate((float val) =>
            {
                float v = Mathf.Sin(Mathf.Deg2Rad * (val * 180.0f));
                v = val;
                line.GetComponentsInChildren<MeshRenderer>(true)[0].material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, v));
            }).setDelay(stopTime);

            // A copy of the end point, which the line faces each frame while it moves.
            Vector3 end2 = new Vector3(end.x, end.y, end.z);
            // The move's completion hides the line and starts the next pass. Its start shows the
            // line again, which is hidden since _InitWaitMotion or since the end of the last pass.
            LeanTween.move(line, end, TIME).setEase(LeanTweenType.easeInOutExpo).setDelay(0.0f)
                .setOnUpdate((Vector3 val) =>
                {
                    line.transform.LookAt(end2);
                })
                .setOnComplete(() =>
                {
                    line.SetActive(false);
                    _StartWait(id);
                })
                .setOnStart(() =>
                {
                    line.SetActive(true);
                })
                .setDelay(stopTime);


        }

        /// <summary>
        /// Ignored until the font atlas exists. Otherwise it leaves wait mode, remembers the line
        /// for NextLineTime and hands the line to a new self-disposing SlitMotion child.
        /// </summary>
        void OnLineStart(object sender, LyricEventArgs ev)
        {
            if (_atlas == null) return;

            _isWait = false;

            var line = ev.Element;
            _nowElement = line;

            var go = new GameObject("motion" + ev.Element.Data);
            go.transform.SetParent(transform);
            go.layer = _id;
            go.AddComponent<SlitAutoDispose>();

            var motion = go.AddComponent<SlitMotion>();

            motion.OnShowedMotion += _OnShowedMotion;
            motion.StartMotion(this, ev.Element);
        }

        /// <summary>
        /// Each time a line's motion reports it has shown, the wipe gets a new random pose.
        /// </summary>
        private void _OnShowedMotion(SlitMotion m)
        {
            _ResetWipe();
        }

        /// <summary>
        /// Returns to wait mode after the last line, or when the gap from the current line's end to
        /// the next line's start is over 2 seconds; for example, an end at 10.0 and a next start at
        /// 13.5 give 3.5, so waiting resumes.
        /// </summary>
        void OnLineEnd(object sender, LyricEventArgs ev)
        {
            if (
                (_isWait == false) && (ev.Element.Next == null) || (_isWait == false) && (NextLineTime() > 2.0f))
            {
                _isWait = true;
            }
        }

        void OnWordStart(object sender, LyricEventArgs ev)
        {
            if (_atlas == null) return;
        }

        void OnWordEnd(object sender, LyricEventArgs ev)
        {

        }

        void OnSegmentStart(object sender, LyricEventArgs ev)
        {

        }

        void OnSegmentEnd(object sender, LyricEventArgs ev)
        {

        }


        /// <summary>
        /// Advances the sequencer, which fires the handlers above, unless paused; does nothing
        /// before Init.
        /// </summary>
        public void Update()
        {
            if (_sequencer != null && !_pausing)
                _sequencer.Update();
        }

        /// <summary>
        /// Places the wipe prefab 20 units deep under this layer and gives each of its mesh
        /// renderers a SlitMirror material and its own reflection camera.
        /// </summary>
        protected void _InitWipe()
        {
            _wipe =
               (GameObject)GameObject.Instantiate(
                   Resources.Load<GameObject>("Motions/Slit/SlitWipe")
                   );
            _wipe.AddComponent<SlitAutoDispose>();
            _wipe.layer = _id;

            _wipe.transform.SetParent(transform);
            _wipe.transform.localPosition = new Vector3(0.0f, 0.0f, 20.0f);
            _wipe.transform.localEulerAngles = new Vector3(0, 0, 0);
            float scale = 1.0f;
            _wipe.transform.localScale = new Vector3(scale, scale, 1);

            var wipeTransforms = _wipe.GetComponentsInChildren<Transform>();
            foreach (var t in wipeTransforms)
            {
                t.gameObject.layer = _wipe.layer;
            }


            var wipeMeshRenderers = _wipe.GetComponentsInChildren<MeshRenderer>();
            {
                for (int i = 0; i < wipeMeshRenderers.Length; i++)
                {
                    var mirrorPlane = wipeMeshRenderers[i].transform.gameObject;
                    var renderer = mirrorPlane.GetComponent<MeshRenderer>();
                    renderer.material = new Material(Shader.Find("Custom/SlitMirror"));
                    // Mirrors are numbered from 1: the first renderer gets _ID 1, camera depth 1
                    // and shader "Unlit/SlitReflected 1", the second gets 2, and so on.
                    renderer.material.SetInt("_ID", _mirrorCamera.Count + 1);
                    renderer.material.SetColor("_Color", Color.white);

                    var reflectionCameraGameObj = new GameObject();
                    reflectionCameraGameObj.transform.SetParent(this.gameObject.transform);
                    reflectionCameraGameObj.AddComponent<SlitAutoDispose>();

                    var reflectionCamera = reflectionCameraGameObj.AddComponent<Camera>();
                    // Copies the main camera's view settings and target but clears nothing, so it
                    // draws over what the lower-depth cameras rendered.
                    reflectionCamera.clearFlags = CameraClearFlags.Nothing;
                    reflectionCamera.cullingMask = Camera.cullingMask;
                    reflectionCamera.depth = _mirrorCamera.Count + 1;
                    reflectionCamera.fieldOfView = Camera.fieldOfView;
                    reflectionCamera.nearClipPlane = Camera.nearClipPlane;
                    reflectionCamera.farClipPlane = Camera.farClipPlane;
                    reflectionCamera.allowHDR = Camera.allowHDR;
                    reflectionCamera.targetTexture = Camera.targetTexture;

                    var mirrorController = reflectionCameraGameObj.AddComponent<SlitMirrorCamera>();
                    mirrorController.mainCamera = (Camera).gameObject;
                    mirrorController.mirrorPlane = mirrorPlane;
                    mirrorController.reflectedShader = Shader.Find("Unlit/SlitReflected " + (i + 1));
                    mirrorController.id = _mirrorCamera.Count + 1;
                    mirrorController.fontTexture = _atlas.Atlas;

                    _mirrorCamera.Add(reflectionCameraGameObj);
                }

                _ResetWipe();
            }
        }

        /// <summary>
        /// Random roll within ±60 degrees and x, y within ±100, keeping the depth set in _InitWipe.
        /// </summary>
        void _ResetWipe()
        {
            _wipe.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-60.0f, 60.0f));
            float rangeX = 100;
            float rangeY = 100;
            _wipe.transform.localPosition = new Vector3(UnityEngine.Random.Range(-rangeX, rangeX), UnityEngine.Random.Range(-rangeY, rangeY), _wipe.transform.localPosition.z);
        }

        /// <summary>
        /// Seconds from the current line's end to the next line's start, or 0 when there is no
        /// current or next line; 0 never passes the 2-second test in OnLineEnd.
        /// </summary>
        public float NextLineTime()
        {
            if (_nowElement == null) return 0;

            if (_nowElement.Next == null) return 0;


            var now = _nowElement.End;
            var next = _nowElement.Next.Start;

            return next - now;
        }

        /// <summary>
        /// Destroys the child objects, the wipe and the atlas, and unhooks the sequencer handlers
        /// before the base teardown.
        /// </summary>
        public override void OnDestroy()
        {
            foreach (Transform tr in this.transform)
            {
                UnityEngine.Object.Destroy(tr.gameObject);
            }
            _nowElement = null;
            if (_wipe != null)
            {
                UnityEngine.Object.Destroy(_wipe);
                _wipe = null;
            }

            _data = null;

            if (_sequencer != null)
            {
                _sequencer.LineStart -= OnLineStart;
                _sequencer.LineEnd -= OnLineEnd;
                _sequencer.WordStart -= OnWordStart;
                _sequencer.WordEnd -= OnWordEnd;
                _sequencer.SegmentStart -= OnSegmentStart;
                _sequencer.SegmentEnd -= OnSegmentEnd;
                _sequencer = null;
            }

            if (_atlas != null)
            {
                _atlas.Destroy();
                _atlas = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Forwards seeks to the sequencer, which exists only after Init.
        /// </summary>
        public override float CurrentTime
        {
            set
            {
                _sequencer.CurrentTime = value;
            }
        }
    }
}
