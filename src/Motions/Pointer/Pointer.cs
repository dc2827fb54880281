/*
 * Drives a lyric motion in which lines appear one after another further to the right. Each
 * non-blank line from the sequencer is split into two or three text meshes and placed right of the
 * previous line. The text is revealed by sliding stencil masks and a pair of rectangular pointers,
 * decorated with pooled effect shapes, and followed by a camera tween. Init must run first, and
 * Update does nothing until the asynchronous font load has created the text pool. _lastBounds,
 * _isFront and _lastCameraTweenDuration carry layout and timing from one line or interlude to the
 * next. Between lines, Update periodically starts PlayInterlude, which sweeps the pointers across
 * empty boxes.
 */
using System.Collections;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;

namespace LyricSpeaker.Motions.Pointer
{
    public class Pointer : LyricLayer
    {
        /// <summary>
        /// This is the delay, in seconds, applied to the next pointer and mask tweens. Each
        /// AnimateCamera call resets it to a fraction of the camera tween, so the next reveal
        /// starts while the camera is still settling.
        /// </summary>
        float _lastCameraTweenDuration = 0.5f;

        private Core.Sequencer _sequencer;
        /// <summary>
        /// This is the area covered by the latest line, or the area moved by an interlude. The next
        /// line is anchored to it, so the layout keeps advancing to the right.
        /// </summary>
        private Bounds _lastBounds;
        private MaskPool _maskPool;
        private LyricTextPool _textPool;
        private EffectPool _effectPool;
        private ShapeRectPointer[] _pointers;
        /// <summary>
        /// This flag toggles after every line, so the two pointers take turns leading the first
        /// fragment.
        /// </summary>
        private bool _isFront;
        /// <summary>
        /// Set when a line ends with no close follower, and cleared when a non-blank line starts.
        /// While it is set, Update may start interludes.
        /// </summary>
        private bool _isInterlude;
        private float _lastInterludePing;
        private bool _hasBeat;

        [SerializeField] private PointerParams _params;

        public override void Init(LyricData data)
        {
            base.Init();

            Camera.clearFlags = CameraClearFlags.SolidColor;
            Camera.backgroundColor = Color.black;
            Camera.gameObject.AddComponent<Inverter>();

            _params = Resources.Load<PointerParams>(PointerParams.RESOURCE_PATH);

            // Reset
            _hasBeat = false;
            _isInterlude = true;

            _sequencer = new Core.Sequencer(data) { Offset = _params.sequencerOffset };
            data.ToUpper();
            var fonts = new System.Collections.Generic.Dictionary<string, CompositeFontOption[]>
            {
                { "ja", new[] { new CompositeFontOption { FontName = FontNames.A_OTF_RYUMIN_PRO_R_KL } } },
                { "*", new[] { new CompositeFontOption { FontName = FontNames.PRELUDE_MEDIUM } } }
            };
            // The atlas arrives asynchronously. OnDestroy nulls _sequencer, so an atlas that
            // arrives after destruction is destroyed here rather than handed to a pool that
            // nothing would dispose.
            SDFFontLoader.Load(fonts, data.AllText).Then(atlas =>
            {
                if (_sequencer == null) { atlas.Destroy(); return; }
                _sequencer.LineStart += OnLineStart;
                _sequencer.LineEnd += OnLineEnd;
                // The text pool takes ownership of the atlas. Its existence is the condition that
                // lets Update run.
                _textPool = new LyricTextPool(transform, atlas, data.Language == "ja");
            });

            // This starts as a full-screen box, so the first line is placed relative to it.
            _lastBounds = new Bounds(TargetScreenSize * 0.5f, TargetScreenSize);
            _maskPool = new MaskPool(this.transform);
            _effectPool = new EffectPool(this.transform);
            _pointers = new[]
            {
                ShapeRectPointer.Create(transform, Shape.WHITE),
                ShapeRectPointer.Create(transform, Shape.LIGHT_GRAY)
            };
            foreach (var p in _pointers)
            {
                // Each pointer starts between half a screen width and a full screen width to the
                // left of its parent, and 0.3 screen heights down.
                p.transform.Translate(Random.Range(-1f, -0.5f) * TargetScreenWidth, Random.Range(-0.3f, -0.3f) * TargetScreenHeight, 0);
            }
            Camera.transform.Translate(0, TargetScreenHeight * 0.5f, 0);
        }

        public override void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            if (_sequencer != null)
            {
                _sequencer.LineStart -= OnLineStart;
                _sequencer.LineEnd -= OnLineEnd;
                // Nulling the sequencer is also what makes a font callback that arrives late
                // discard its atlas.
                _sequencer = null;
            }
            if (_maskPool != null)
            {
                _maskPool.Dispose();
                _maskPool = null;
            }
            if (_textPool != null)
            {
                _textPool.Dispose();
                _textPool = null;
            }
            if (_effectPool != null)
            {
                _effectPool.Dispose();
                _effectPool = null;
            }
            if (_params != null)
            {
                Resources.UnloadAsset(_params);
                _params = null;
            }

            base.OnDestroy();
        }

        private void Update()
        {
            // _pausing also suspends the sequencer, so no line events fire while it is set.
            if (_textPool == null || _pausing)
            {
                return;
            }

            _sequencer.Update();

            if (!LeanTween.isTweening(Camera.gameObject))
            {
                // With no camera tween running, the camera drifts right by cameraBaseMove screen
                // widths per second. For example, 0.03 × 1920 gives 57.6 units per second.
                Camera.transform.Translate(_params.cameraBaseMove * TargetScreenWidth * Time.deltaTime, 0, 0);
            }

            if (_isInterlude && !_hasBeat)
            {
                // Frames divisible by 43 or 59 give an irregular rhythm. The time check limits
                // pings to one per interludeDuration seconds, which is 1.6 by default.
                bool b1 = Time.frameCount % 43 == 0 || Time.frameCount % 59 == 0;
                bool b2 = Time.time - _lastInterludePing > _params.interludeDuration;
                if (b1 && b2)
                {
                    _lastInterludePing = Time.time;
                    StartCoroutine(PlayInterlude());
                }
            }
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            // Whitespace-only lines are ignored entirely and do not end an interlude.
            if (string.IsNullOrEmpty(ev.Element.Data.Trim()))
            {
                return;
            }

            _isInterlude = false;
            StartCoroutine(_OnLineStart(ev.Element));
        }

        private void OnLineEnd(object sender, LyricEventArgs ev)
        {
            // An interlude begins when there is no next line, when the next line starts more than
            // 6 after this one ends, or when the next line has no children.
            if (ev.Element.Next == null || ev.Element.Next.Start - ev.Element.End > 6 || ev.Element.Next.Children.Length == 0)
            {
                _isInterlude = true;
            }
        }

        private void OnBeat(object sender, LyricEventArgs ev)
        {
            _hasBeat = true;
            Debug.LogWarningFormat("{0}", ev.Beat);
            if (ev.Beat.Count % 2 == 0)
            {
                StartCoroutine(PlayInterlude());
            }
        }

        public override float CurrentTime
        {
            // This requires Init to have created the sequencer; after OnDestroy the sequencer is
            // null.
            set { _sequencer.CurrentTime = value; }
        }

        private IEnumerator _OnLineStart(LyricElement lineElement)
        {
            var toNextTime = lineElement.DurationUntilNextLine();
            var meshes = new System.Collections.Generic.List<LyricTextMesh>();

            // Lines with six or more child elements are split into three meshes; for example, 4
            // children give 2 meshes.
            var splitCount = lineElement.Children.Length >= 6 ? 3 : 2;
            foreach (var e in lineElement.SplitElement(splitCount, false))
            {
                var mesh = _textPool.Rent(e);
                meshes.Add(mesh);
            }

            // The new anchor is 1.1 screen widths to the right of the previous area's top-left,
            // with up to 5% of the screen height of random vertical jitter.
            var deltaOffset = new Vector3(TargetScreenWidth * 1.1f, TargetScreenHeight * Random.Range(-0.05f, 0.05f));
            var anchor = _lastBounds.TopLeft() + deltaOffset;
            // _lastBounds is replaced before the effects and the camera use it, so both target the
            // new line.
            _lastBounds = LayoutMeshes(meshes, anchor);

            // Pointers and masks follow the visible glyph bounds of each mesh. AnimateTexts
            // returns the time at which each mesh's mask begins to slide away.
            var bounds = meshes.Select(mesh => mesh.transform.TransformBounds(mesh.VisibleGlyphBounds)).ToArray();
            var toAppearTime = AnimateTexts(bounds, toNextTime);
            for (var i = 0; i < meshes.Count; i++)
            {
                var mesh = meshes[i];
                // The leftward drift grows with the time until the next line and saturates at 30.
                // For example, a value of 15 gives 0.5 × 0.15–0.4 × 1920, which is 144–384 units.
                // The drift runs for the whole toNextTime after the mesh appears.
                var rx = Mathf.InverseLerp(0, 30, toNextTime) * Random.Range(0.15f, 0.4f) * TargetScreenWidth;
                LeanTween.moveLocalX(
                    mesh.gameObject,
                    mesh.transform.localPosition.x - rx,
                    toNextTime
                ).setDelay(toAppearTime[i]);
            }

            var effects = AnimateEffects(_lastBounds, toNextTime);
            _lastCameraTweenDuration = AnimateCamera(_lastBounds, toNextTime);
            _isFront = !_isFront;

            // Meshes are destroyed and effects returned only after the line's time plus the new
            // camera lead have passed.
            yield return new WaitForSeconds(toNextTime + _lastCameraTweenDuration);
            foreach (var mesh in meshes)
            {
                _textPool.Return(mesh);
            }

            foreach (var effect in effects)
            {
                _effectPool.Return(effect);
            }
        }

        private IEnumerator PlayInterlude(float duration = 3f)
        {
            var size = TargetScreenSize;
            // Only the centre moves, by about one screen width, while the size stays. The next
            // line is then anchored after the interlude.
            var anchor = _lastBounds.center + new Vector3(TargetScreenWidth, TargetScreenHeight * Random.Range(-0.05f, 0.05f));
            _lastBounds.center = anchor;

            var bounds = new Bounds[2];
            for (var i = 0; i < bounds.Length; i++)
            {
                // Each box is offset by -0.3 to 0.2 screen widths and -0.4 to 0.4 screen heights,
                // then given a random depth between -100 and 100. Its size is 30–70% of the width
                // and 5–25% of the height.
                var o = Vector3.Scale(GetRandomPoint(-0.3f, 0.2f, -0.4f, 0.4f, 5f, 10), size);
                o.z = Random.Range(-100, 100);
                var s = Vector3.Scale(GetRandomPoint(0.3f, 0.7f, 0.05f, 0.25f, 0, 0), size);
                bounds[i] = new Bounds(anchor + o, s);
            }
            // No masks are used here, so only the pointers sweep, and the returned delays are all
            // zero.
            AnimateTexts(bounds, duration, false);

            // Effects are placed around a flat strip 80% of the screen wide at the anchor.
            var b = new Bounds(anchor, new Vector3(size.x * 0.8f, 1, 0));
            var effects = AnimateEffects(b, duration);
            _lastCameraTweenDuration = AnimateCamera(_lastBounds, duration);

            yield return new WaitForSeconds(duration + _lastCameraTweenDuration);

            foreach (var effect in effects)
            {
                _effectPool.Return(effect);
            }
        }

        private float[] AnimateTexts(Bounds[] bounds, float duration, bool useMask = true)
        {
            return AnimateTexts(_pointers, bounds, _isFront, _lastCameraTweenDuration, duration, _params, useMask ? _maskPool : null);
        }

        public static float[] AnimateTexts(ShapeRectPointer[] pointers, Bounds[] bounds, bool isFront, float lastTweenCuration, float duration, PointerParams param, MaskPool maskPool = null)
        {
            // With three boxes, the pointers skip box 0 or box 1 (the integer range excludes 2),
            // so the two pointers cover the other two boxes. Any other count gives -1, and every
            // box gets a pointer.
            var overlapIndex = bounds.Length == 3 ? Random.Range(0, 2) : -1;
            // For example, a duration of 1 gives a 0.3 s sweep and a 0.2 s stagger. A duration of
            // 10 gives 0.4 s and 0.2 s.
            var durationPointerMove = Mathf.Min(0.4f, duration * 0.3f);
            var durationStaggerDelay = Mathf.Min(duration * 0.2f, 0.2f);
            var extendMaskSize = new Vector3(1.05f, 1.05f, 1);
            var pointerIndex = 0;

            var toAppear = new float[bounds.Length];
            for (int i = 0; i < bounds.Length; i++)
            {
                var b = bounds[i];
                // For example, box 2 with a 0.2 stagger and a 0.35 lead starts at 0.75 s.
                var t = durationStaggerDelay * i + lastTweenCuration;

                if (maskPool != null)
                {
                    var mask = maskPool.Rent();
                    var maskTransform = mask.transform;
                    maskTransform.localPosition = b.TopLeft();
                    // The mask is 5% larger than the box. After t, it slides right by the box
                    // width, uncovering the text, and returns itself to the pool when the slide
                    // completes. toAppear is filled only when masks are used.
                    maskTransform.localScale = Vector3.Scale(b.size, extendMaskSize);
                    LeanTween.moveLocal(maskTransform.gameObject, maskTransform.localPosition + new Vector3(b.size.x, 0, 0), durationPointerMove)
                        .setEase(param.pointerMoveEase)
                        .setDelay(t)
                        .setOnComplete(() =>
                        {
                            maskPool.Return(mask);
                        });

                    toAppear[i] = t;
                }

                if (overlapIndex < 0 || i != overlapIndex)
                {
                    // isFront decides which pointer takes the first covered box; after that, the
                    // pointers alternate.
                    var p = pointers[(isFront ? pointerIndex : pointerIndex + 1) % 2];
                    var pointerGameObject = p.gameObject;

                    p.baseXMove = Random.Range(2f, 6f);
                    // During the lead time t, the pointer travels to the box's min corner and
                    // scales to the box height. It then sweeps to 5% past the bottom-right in step
                    // with the mask.
                    LeanTween.moveLocal(pointerGameObject, b.min, t).setEase(param.pointerPreEase);
                    LeanTween.scale(pointerGameObject, UnityEngine.Vector3.one * b.size.y, t).setEase(param.pointerPreEase);

                    var v = b.BottomRight() + (Vector3.right * b.size.x) * 0.05f;
                    LeanTween.moveLocal(pointerGameObject, v, durationPointerMove).setEase(param.pointerMoveEase).setDelay(t);

                    // The value tween only serves as a timer. Its length works out to
                    // lastTweenCuration minus switchDuration, because the stagger term cancels, so
                    // every pointer switches at the same moment. The timer is at least 0.05 s; for
                    // example, 0.35 − 0.4 is clamped to 0.05.
                    LeanTween.value(pointerGameObject, 0, 1, Mathf.Max(t - param.switchDuration - durationStaggerDelay * i, 0.05f))
                        .setOnComplete(() =>
                        {
                            // A destroyed pointer compares equal to null in Unity, so no switch
                            // runs on it.
                            if (p == null)
                            {
                                return;
                            }
                            p.Switch(Mathf.Min(param.switchDuration, duration * 0.5f));
                        });

                    pointerIndex++;
                }
            }

            return toAppear;
        }

        private Shape[] AnimateEffects(Bounds bounds, float duration)
        {
            return AnimateEffects(gameObject, _effectPool, bounds, TargetScreenSize, duration);
        }

        public static Shape[] AnimateEffects(GameObject go, EffectPool pool, Bounds bounds, Vector3 screenSize, float duration)
        {
            var size = bounds.size;
            var target = screenSize;
            // No effects are placed when the area exceeds 70% of the screen in both width and
            // height.
            if (size.x > target.x * 0.7f && size.y > target.y * 0.7f)
            {
                return new Shape[0];
            }

            // The integer range excludes its upper bound, so this creates one or two shapes.
            var shapes = new Shape[UnityEngine.Random.Range(1, 3)];
            // This is half the vertical space left around the area, minus 150, taken as an
            // absolute value. For example, a screen 1080 high and an area 400 high give |340 −
            // 150| = 190.
            var overlapMinDist = Mathf.Abs((target.y - size.y) * 0.5f - 150);
            // One candidate sits above the area, leftward from its max corner, and the other below
            // it, rightward from its min corner. The shuffle means a single shape may land on
            // either side.
            var pos = new[]
            {
                bounds.max + new Vector3(-Random.value * size.x, Random.value * overlapMinDist, Random.Range(10, 200)),
                bounds.min + new Vector3(Random.value * size.x, -Random.value * overlapMinDist, Random.Range(10, 200))
            };
            pos.Shuffle();
            var initialSizes = new[]
            {
                UnityEngine.Random.Range(50f, 150),
                UnityEngine.Random.Range(50f, 150)
            };

            for (int i = 0; i < shapes.Length; i++)
            {
                var shape = pool.Rent();
                shape.transform.localPosition = pos[i];
                shape.transform.localScale = UnityEngine.Vector3.one * initialSizes[i];

                // The timer is bound to go, not to the shape, so cancelling go's tweens also stops
                // the pending Switch.
                LeanTween.value(go, 0, 1, UnityEngine.Random.Range(duration * 0.2f, duration * 0.8f))
                    .setOnComplete(() =>
                    {
                        shape.Switch(0.4f);
                    });
                shapes[i] = shape;
            }
            return shapes;
        }

        private float AnimateCamera(Bounds bounds, float duration)
        {
            return AnimateCamera(Camera, bounds, duration, _params);
        }

        public static float AnimateCamera(Camera camera, Bounds bounds, float duration, PointerParams param)
        {
            // Any running camera tween is dropped, so the latest target wins. Update's drift is
            // paused while this tween runs.
            LeanTween.cancel(camera.gameObject);

            var o = camera.transform.localPosition;
            var p = bounds.center;
            p.z = o.z;
            // For example, a cameraDuration of 1 with a duration of 1 gives 0.6 s.
            var durationP = Mathf.Min(param.cameraDuration, duration * 0.6f);
            LeanTween.moveLocal(camera.gameObject, p, durationP).setEase(param.cameraEase);
            // Callers wait only this share of the tween; for example, 0.6 × 0.35 gives 0.21 s
            // before the next reveal.
            return durationP * param.cameraAlmostEndRate;
        }

        private Bounds LayoutMeshes(System.Collections.Generic.List<LyricTextMesh> meshes, Vector3 anchor)
        {
            var target = TargetScreenSize;
            // A zero-size box at the anchor means the result always includes the anchor point.
            var bounds = new Bounds(anchor, Vector3.zero);

            int count = meshes.Count;
            for (var i = 0; i < count; i++)
            {
                var mesh = meshes[i];
                var t = mesh.transform;
                t.localScale = Vector3.one * GetScaleByAspect(mesh, 0.7f, 0.2f);
                // Fragments step right and down; three fragments on a 1920×1080 screen land at
                // (0,0), (96,-216) and (192,-432) from the anchor.
                t.localPosition = anchor + new Vector3((float)i / count * target.x * 0.15f, (float)-i / count * target.y * 0.6f, 0);
                bounds.Encapsulate(t.TransformBounds(mesh.MeshBounds));
            }

            return bounds;
        }

        private Vector3 TargetScreenSize
        {
            get { return new Vector3(TargetScreenWidth, TargetScreenHeight); }
        }

        private float TargetScreenWidth
        {
            // The height is fixed at 1080 units, and the width follows the camera aspect; 16:9
            // gives 1920.
            get { return Camera.aspect * 1080; }
        }

        private float TargetScreenHeight
        {
            get { return 1080; }
        }

        protected float GetScaleByAspect(Text.LyricTextMeshElement mesh, float width, float height)
        {
            // A fragment with no visible glyphs gets scale 0, which hides it and avoids dividing
            // by a zero width.
            if (mesh.VisibleGlyphBounds.size.x <= 0)
            {
                return 0;
            }
            var w = (TargetScreenWidth / mesh.VisibleWidth) * width;
            var h = (TargetScreenHeight / mesh.VisibleHeight) * height;
            // The text may fill at most a width fraction or a height fraction of the screen,
            // whichever is tighter. For example, a 500×100 mesh gives min(2.688, 2.16) = 2.16.
            return Mathf.Min(w, h);
        }

        public static Vector3 GetRandomPoint(float minX, float maxX, float minY, float maxY, float minZ = 0f, float maxZ = 0f)
        {
            var x = Random.Range(minX, maxX);
            var y = Random.Range(minY, maxY);
            var z = Random.Range(minZ, maxZ);
            return new Vector3(x, y, z);
        }
    }
}
