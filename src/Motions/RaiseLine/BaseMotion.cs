/*
 * Animates one lyric line rising up the screen. StartMotion builds a centred text mesh under this
 * object and gives each glyph a Words motion. It then tweens the object from below the screen to
 * above it, fades the text in and out, and destroys the object when the fade-out ends.
 * StartRotation later turns the object in 90-degree steps around Y and re-tweens the depth of each
 * glyph and shape, cancelling their earlier tweens first. SetShapes must follow StartMotion,
 * because MakeShape reads _parent.shapeLayer. OnDestroy disposes the shapes and drops all
 * handlers.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
    public class BaseMotion : MonoBehaviour
    {
        public delegate void MotionCallBack (BaseMotion m);

        /// <summary>
        /// Raised by a delayed timer tween; _isShowed becomes true only when a handler is attached
        /// at that moment.
        /// </summary>
        public event MotionCallBack OnStartMotion;

        /// <summary>
        /// _eStageOut raises this and destroys the object only when a handler is attached.
        /// </summary>
        public event MotionCallBack OnStageOut;

        public LyricElement el {
            get {
                return _el;
            }
        }

        public bool isFirst {
            get {
                return _isFirst;
            }
        }

        public bool isShowed {
            get {
                return _isShowed;
            }
            set {
                _isShowed = value;
            }
        }
        /// <summary>
        /// Must be set before StartMotion to take effect; there it forces speedRandom back to 1.
        /// </summary>
        public bool isNextWait {
            get {
                return _isNextWait;
            } set {
                _isNextWait = value;
            }
        }

        /// <summary>
        /// When true, _GetRot returns _rot as is instead of clamping it to -90 or above.
        /// </summary>
        public bool isWait {
            get {
                return _isWait;
            }
        }

        protected RaiseLine _parent;
        protected LyricElement _el;

        protected bool _isFirst;
        protected bool _isHide;
        protected bool _isShowed;
        protected bool _isStart;
        protected bool _isNextWait;
        protected bool _isWait;

        /// <summary>
        /// Current whole-object rotation tween, cancelled before a new one starts.
        /// </summary>
        LTDescr _rotLTD;

        protected LyricTextMesh _line;
        /// <summary>
        /// Target Y angle in degrees. It starts at -90 times the number of lines not yet shown and
        /// moves by 90 on each StartRotation call.
        /// </summary>
        protected float _rot;
        protected float _rotateMotionTime;
        protected List<Shape> _shapes;

        public virtual void StartMotion (RaiseLine parent, LyricElement el)
        {
            _parent = parent;
            _el = el;

            _SetRotMotionTime ();

            var line = LyricTextMesh.Create (el, _parent.atlas, 100f, LyricTextMeshOrigin.Center, _parent.tracking);
            _line = line;

            // Elements with 40 or more characters are broken with Layout.BreakToLines and centred;
            // isSplit is passed on to each glyph's Words.
            var limitNum = 40;

            var isSplit = false;
            if (el.Data.Length >= limitNum) {
                var lines = Layout.BreakToLines (line, 2, 150);
                Layout.Align (line, lines, HorizontalAlign.Center);
                isSplit = true;
            }

            line.transform.SetParent (transform);
            line.gameObject.layer = gameObject.layer;
            Utils.SetColor (line, Color.black);

            // Fits the text to 70-90% of screen width, capped at 2. For example, width 1000,
            // factor 0.8 and line width 200 give 4, which is capped to 2. The next line shifts the
            // text left by half its scaled width.
            var scale = Mathf.Min (2f, Utils.ScreenSize ().width * Random.Range (0.7f, 0.9f) / line.Width);
            line.transform.localScale = new Vector3 (scale, scale, scale);
            line.transform.localPosition = new Vector3 (-line.Width * scale * 0.5f, 0f, 0f);

            // Order matters: short elements of 1 s or less force .5, then isNextWait overrides
            // everything back to 1.
            var speedRandom = Utils.Hit (4) ? .75f : 1f;

            if (el.Duration <= 1f)
                speedRandom = .5f;

            if (_isNextWait)
                speedRandom = 1f;
            
            float lifeTime;
            if (el.Next == null) {
                lifeTime = el.Duration;
            } else {
                lifeTime = el.Next.Start - el.Start;
            }
            var offset = _parent.sequencer.Offset;
            // Worked example: offset 2 and speedRandom .75 give a word start of 1.625 and a rise
            // time of 3.45. The rise and fade-in are then delayed by 3.45 × .25 ≈ 0.86 s.
            var moveWordStart = offset - 0.5f * speedRandom;
            var speed = offset * 2.3f * speedRandom;
            // One random extra delay, up to _rotateMotionTime, shared by every glyph of this line.
            var m = Random.Range (0f, _rotateMotionTime);

            foreach (var w in line) {
                var element = (Component)w;
                element.gameObject.AddComponent<AutoDispose> ();
                element.gameObject.AddComponent<Words> ().SetUpMotion (moveWordStart + m, isSplit);
            }

            // Used only as a timer: its start, after moveWordStart, raises OnStartMotion.
            LeanTween.value (gameObject, 0f, 1f, 1f).setDelay (moveWordStart).setOnStart (() => {
                if (OnStartMotion != null) {
                    _isShowed = true;
                    OnStartMotion (this);
                }
            });

            // Starts 1.1 screen heights below and moves linearly to one screen height above over
            // speed seconds.
            transform.localPosition = new Vector3 (0, -Utils.ScreenSize ().height * 1.1f, 0f);
            LeanTween.moveLocalY (gameObject, Utils.ScreenSize ().height, speed).setEase (LeanTweenType.linear).setDelay (speed * (1 - speedRandom));

            LeanTween.value (line.gameObject, 0f, 1f, 1f).setOnUpdate ((float val) => {
                line.Alpha = val;
            }).setDelay (speed * (1 - speedRandom));

            // The fade-out starts 0.5 s before the rise ends and lasts 0.5 s, so the object is
            // destroyed just as the rise finishes.
            var destroyTime = speed - 0.5f;
            LeanTween.value (line.gameObject, 1f, 0f, 0.5f).setDelay(destroyTime + speed * (1 - speedRandom)).setOnUpdate ((float val) => {
                line.Alpha = val;
            }).setOnComplete (() => {
                Destroy (gameObject);
            });

            var a = _parent.NoShowedLineNum ();
            // For example, two unshown lines give -180, which _GetRot clamps to -90 unless _isWait
            // is set.
            _rot = -90 * a;

            transform.rotation = Quaternion.Euler (new Vector3 (0, _GetRot (), 0));
        }

        protected void _SetRotMotionTime ()
        {
            // Three quarters of the duration, clamped to 0.4-2 s: a 0.4 s element gives 0.4, and 4
            // s gives 2.
            if (_el != null)
                _rotateMotionTime = Mathf.Clamp (_el.Duration * .75f, 0.4f, 2f);
            else
                _rotateMotionTime = 2f;
        }

        protected float _GetRot ()
        {
            if (_isWait)
                return _rot;

            return Mathf.Max (_rot, -90);
        }

        /// <summary>
        /// Same timer as in StartMotion, with a caller-chosen delay.
        /// </summary>
        protected void _SetStartCallBack (float delay = 0f)
        {
            LeanTween.value (gameObject, 0f, 1f, 1f).setDelay (delay).setOnStart (() => {
                if (OnStartMotion != null) {
                    _isShowed = true;
                    OnStartMotion (this);
                }
            });
        }

        protected virtual void _eStageOut ()
        {
            if (OnStageOut != null) {
                OnStageOut (this);
                Destroy (gameObject);
            }
        }

        public void StartRotation (BaseMotion m, bool isLeft = true)
        {
            // Left turns add 90 and take the duration from the element; right turns subtract 90
            // and always take 2 s.
            if (isLeft) {
                _rot += 90f;
                _SetRotMotionTime ();
            } else {
                _rot -= 90f;
                _rotateMotionTime = 2;
            }

            if (_line != null) {
                foreach (var w in _line) {
                    var element = ((Component)w);
                    var words = element.GetComponent<Words> ();

                    // Cancels the glyph's pending depth and rotation tweens so the new ones do not
                    // fight them.
                    if (words.zId != null)
                        LeanTween.cancel (element.gameObject, words.zId.uniqueId);

                    if (words.rotId != null)
                        LeanTween.cancel (element.gameObject, words.rotId.uniqueId);

                    // When |_rot| is a multiple of 180, glyphs flatten to z 0. Otherwise they
                    // return to their start depth; for example, -90 gives 90 % 180 = 90, which
                    // selects startPos.z.
                    var toZ = Mathf.Abs (_rot) % 180 == 0 ? 0f : words.startPos.z;

                    words.zId = LeanTween.moveLocalZ (element.gameObject, toZ, _rotateMotionTime).setEase (LeanTweenType.easeInOutExpo);

                    // Only at exactly 0 are glyph rotations tweened back to zero; at other angles
                    // isMoveRot is set and the rotation is left to Words.
                    if (_rot == 0f) {
                        words.isMoveRot = false;
                        words.rotId = LeanTween.rotateLocal (element.gameObject, Vector3.zero, _rotateMotionTime).setEase (LeanTweenType.easeInOutExpo);
                    } else {
                        words.isMoveRot = true;
                    }
                }
            }

            if (_shapes != null) {
                foreach (Shape s in _shapes) {
                    // Shapes follow the same rule but flatten to a small random depth of 0-0.1.
                    float toZ = Mathf.Abs (_rot) % 180 == 0 ? Random.Range (0f, 0.1f) : s.startPos.z;
                    s.SetRotAnimation (toZ, _rotateMotionTime, _rot);

                    RiseMotion rm = s.tg.GetComponent<RiseMotion> ();
                    if (rm != null)
                        rm.isUpdate = true;                   
                }
            }
            
            if (_rotLTD != null)
                LeanTween.cancel (gameObject, _rotLTD.uniqueId);

            _rotLTD = LeanTween.rotate (gameObject, new Vector3 (0, _GetRot (), 0), _rotateMotionTime).setEase (LeanTweenType.easeInOutExpo);
        }

        public void SetShapes ()
        {
            _shapes = new List<Shape> ();

            var size = Utils.ScreenSize ();

            // One scale is shared by all shapes; the integer Random.Range excludes its maximum, so
            // 2-5 shapes are made.
            var scale = Random.Range (3f, 8f);
            int num = Random.Range (2, 6);
            for (int i = 0; i < num; i++) {
                var obj = MakeShape (scale);
                Vector3 pos;

                // When Utils.Hit(5) is true, the shape goes to a top or bottom band and is made
                // opaque black. Otherwise it lands anywhere on screen, within ±2 screen heights of
                // depth.
                if (Utils.Hit (5)) {
                    pos = _GetBlackPos ();

                    var mr = obj.GetComponent<MeshRenderer> ();
                    mr.material.SetColor ("_Color", new Color (0, 0, 0, 1));

                } else {
                    pos = new Vector3 (
                        Random.Range (-size.width * .5f, size.width * .5f),
                        Random.Range (-size.height * .5f, size.height * .5f),
                        Random.Range (-size.height * 2f, size.height * 2f)
                    );
                }
                
                obj.AddComponent<RiseMotion> ();

                obj.transform.localPosition = pos;

                var s = new Shape (obj);

                _shapes.Add (s);
            }
        }

        protected GameObject MakeShape (float scale = 5f, bool isBlack = false)
        {
            // The collider is removed and AutoDispose is added, so the material is freed and
            // tweens are cancelled on destroy. The -90° X turn stands the horizontal plane up into
            // XY.
            GameObject p = GameObject.CreatePrimitive (PrimitiveType.Plane);
            Destroy (p.GetComponent<MeshCollider> ());
            p.AddComponent<AutoDispose> ();

            p.transform.SetParent (transform);
            p.transform.localPosition = new Vector3 (0f, 0f, 0f);
            p.transform.localRotation = Quaternion.Euler (new Vector3 (-90, 0, 0));

            p.transform.localScale = new Vector3 (scale, scale, scale);
            p.layer = _parent.shapeLayer;

            var m = new Material (Shader.Find ("Transparent/Diffuse"));
            // isBlack gives .9 alpha; otherwise alpha is random in .05-.5.
            var alpha = (isBlack ? .9f : Random.Range (0.05f, .5f));
            m.SetColor ("_Color", new Color (0f, 0f, 0f, alpha));
            p.GetComponent<MeshRenderer> ().material = m;
            return p;
        }

        protected bool _ContainPoint (Rect size, Vector3 p)
        {
            // The rectangle is centred on the origin; y bounds are exclusive and x bounds
            // inclusive.
            return p.y < size.height * .5f && p.y > -size.height * .5f && p.x >= -size.width * .5f && p.x <= size.width * .5f;
        }
           
        protected Vector3 _GetBlackPos ()
        {
            var size = Utils.ScreenSize ();
            Vector3 pos = new Vector3 (Random.Range (-size.width * .5f, size.width * .5f), 0f, Random.Range (-size.height * 2f, size.height * 2f));
            // Picks the bottom band (-50% to -30% of height) or the top band (30% to 50%),
            // avoiding the middle where the text rises.
            if (Utils.Hit (2)) {
                pos.y = Random.Range (-size.height * .5f, -size.height * .3f);
            } else {
                pos.y = Random.Range (size.height * .3f, size.height * .5f);
            }
            return pos;
        }

        /// <summary>
        /// Disposes the shapes and clears both events so no handler outlives this object.
        /// </summary>
        void OnDestroy ()
        {
            _parent = null;

            _el = null;
            _rotLTD = null;

            if (_shapes != null) {
                foreach (Shape s in _shapes) {
                    s.Dispose ();
                }
                _shapes = null;
            }

            OnStartMotion = null;
            OnStageOut = null;
        }
    }
}
