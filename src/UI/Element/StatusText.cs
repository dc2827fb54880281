/*
 * Creates up to two centred black status lines as SDF text meshes, each clipped by its own stencil
 * id (1 for the first line, 2 for the second) against a backing quad that carries the same id.
 * Create and CreateMulti load the font atlas asynchronously and return components through a
 * callback. Build then sizes and parents the text, hides it and builds the backing quad, and
 * Replace swaps the text and refits that quad. Show slides the text up into place and can start a
 * repeating blink driven from Update. Hide slides it down and destroys it, and OnDestroy frees the
 * text object, quad mesh, material and quad object.
 */
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using UnityEngine;
using UnityEngine.Rendering;
using System;
using UnityEngine.UI;

namespace LyricSpeaker.UI.Element
{
    /// <summary>
    /// Same shape as NotificationTextCreateOption: font options, the text, and the LoadText passed
    /// to the atlas loader.
    /// </summary>
    class StatusTextCreateOption
    {
        public CompositeFontOption[] FontOption {get; set;}

        private string _text = ""; 
        public  string Text
        {
            get => _text;
            set => _text = value;
        }

        private string _loadText = "";
        public  string LoadText
        {
            get => _loadText;
            set => _loadText = value;
        }
    }

    class StatusText : MonoBehaviour
    {
        /// <summary>
        /// Requires exactly two options and throws UnityException otherwise. The first line gets
        /// stencil id 1 and the second id 2, so each is masked only by its own backing quad. The
        /// callback fires once, after both loads, with null for a line whose text is empty.
        /// </summary>
        public static void CreateMulti(NotificationTextCreateOption[] options, Action<StatusText[]> callback)
        {
            var length = 2;
            if (options.Length != length)
            {
                throw new UnityException($"options.Length {options.Length}. It's not match to {length}");
            }

            var lines = new StatusText[length];

            Create(options[0], 1, (text1) => {
                Create(options[1], 2, (text2) => {
                    lines[0] = text1;
                    lines[1] = text2;
                    callback(lines);
                });
            });
        }
        public static void Create(NotificationTextCreateOption option, int stencilId, Action<StatusText> callback)
        {
            // Empty text creates nothing, but the callback is still called with null.
            if (option.Text == "")
            {
                callback(null);
                return;
            }

            var go = new GameObject("StatusText");
            go.AddComponent<MeshFilter>();
            
            var textRenderer = go.AddComponent<MeshRenderer>();
            textRenderer.shadowCastingMode = ShadowCastingMode.Off;
            textRenderer.receiveShadows = false;
            textRenderer.lightProbeUsage = LightProbeUsage.Off;
            textRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            
            SDFFontLoader.Load(option.FontOption, option.LoadText)
                         .Then(atlas => {
                             var textMesh = go.AddComponent<SDFTextMesh>();
                             textMesh.DestroyAtlas = true;
                             textMesh.Atlas = atlas;
                             textMesh.gameObject.layer = 5;
                             // The text draws only where the stencil value equals stencilId, the
                             // id Build later gives the backing quad's material.
                             textMesh.SharedMaterial.SetFloat ("_Stencil",      stencilId);
                             textMesh.SharedMaterial.SetFloat ("_StencilComp", (int) CompareFunction.Equal);
                             textMesh.Color = Color.black;
                             textMesh.Text = option.Text;
                             textMesh.HorizontalAlign = HorizontalAlign.Center;

                             var statusText = go.AddComponent<StatusText>();
                             statusText._textMesh = textMesh;
                             // Stored before the callback so Build, which the caller runs next,
                             // can give the backing quad the same id.
                             statusText.StencilId = stencilId;
                             callback(statusText);
                         });
        }

        SDFTextMesh _textMesh;
        GameObject _stencilBack;
        ShapeMeshBuilder _stencilBackMesh;
        Material _stencilBackMaterial;
        GameObject _parent;
        bool _alert;
        float _alertStartTime;
        float _preAlertTime;
        const float _stencilBackWidthScale = 1.2f;

        public string Text
        {
            get { return _textMesh.Text; }
            set { _textMesh.Text = value; }
        }

        public float Width
        {
            get { return _textMesh.Bounds.size.x; }
        }

        public float Height
        {
            // Computed from line metrics rather than bounds: line spacing times atlas line height
            // times size times the number of '\n'-separated lines, e.g. 1 × 1.2 × 40 × 2 lines =
            // 96.
            get { return _textMesh.LineHeight * _textMesh.Atlas.LineHeight * _textMesh.Size * Text.Split('\n').Length; }
        }

        public float OverflowWidth
        {
            // No box width is subtracted here, so this is the full text width.
            get { return _textMesh.Bounds.size.x; } 
        }
        
        public int StencilId {get; set;}

        private float _vMargin;
        private float _offsetY;

        void Update()
        {
            if (_alert && _textMesh.Text != null)
            {
                // Counts from the last step of Show's slide-in tween, which keeps resetting
                // _alertStartTime.
                var alertTime = Time.time - _alertStartTime;
                // A blink starts when alertTime crosses into a new whole second while
                // (alertTime/2) mod 2 is at least 1, which holds for 2 ≤ t < 4, 6 ≤ t < 8 and so
                // on. Blinks therefore begin at 2 s and 3 s, then at 6 s and 7 s: two per
                // four-second cycle.
                if ((alertTime / 2.0f) % 2.0f >= 1.0f && (int) _preAlertTime < (int) alertTime)
                {
                    LeanTween
                    .value(
                        gameObject,
                        0.0f,
                        1.0f,
                        0.8f
                    )
                    .setEase(LeanTweenType.linear)
                    .setOnUpdate(
                        (float value) =>
                        {
                            // Each blink lasts 0.8 s: over the first 0.4 of the tween alpha falls
                            // from 1 to 0.2, and the second branch brings it back up to full
                            // opacity by the end.
                            if (value < 0.4f)
                            {
                                var opacity = value * 2;
                                _textMesh.Color = new Color(0f, 0f, 0f, 1 - opacity);
                            }
                            else
                            {
                                var opacity = (value - 0.5f) * 2;
                                _textMesh.Color = new Color(0f, 0f, 0f, opacity);
                            }
                        }
                    );
                }
                // Remembering this frame's time lets the whole-second test above fire once per
                // second rather than on every frame.
                _preAlertTime = alertTime;
            }
        }

        void OnDestroy()
        {
            // The text mesh shares this component's GameObject; the backing quad was parented to
            // the parent object separately, so it, its mesh and its material are destroyed
            // explicitly.
            Destroy(_textMesh.gameObject);
            _textMesh = null;

            Destroy(_stencilBackMesh.Mesh);
            _stencilBackMesh = null;

            Destroy(_stencilBackMaterial);
            _stencilBackMaterial = null;
            
            Destroy(_stencilBack);
            _stencilBack = null;

        }
        /// <summary>
        /// Must run before Replace, Show and Hide. Places the text below the parent's origin by one
        /// line: line height 1, atlas line height 1.2, size 40, margin 8 and offset 0 give y = -56.
        /// The text is then hidden until Show.
        /// </summary>
        public void Build(float size, float vMargin, float tracking, GameObject parent, float offsetY = 0f)
        {
            _vMargin = vMargin;
            _offsetY = offsetY;
            _parent = parent;
            _textMesh.Color = new Color(0f, 0f, 0f, 1);
            _textMesh.LineHeight = 1f;
            _textMesh.Size = size;
            _textMesh.Tracking = tracking;
            _textMesh.BuildMesh();
            _textMesh.transform.SetParent(_parent.transform, false);
            _textMesh.transform.localPosition = new Vector3(0,
                                                            -(_textMesh.LineHeight *
                                                              _textMesh.Atlas.LineHeight *
                                                              _textMesh.Size             +
                                                              _vMargin                   +
                                                              _offsetY),
                                                            0);
            _textMesh.gameObject.SetActive(false);

            // StencilPanel
            _stencilBack = new GameObject("StencilBack");
            _stencilBack.layer = 5;
            var stencilBackTransform = _stencilBack.AddComponent<RectTransform>();
            // The backing quad takes the text's position, and its rectangle is built from the
            // text's bounds so it covers exactly the text area.
            stencilBackTransform.localPosition   = _textMesh.transform.localPosition;
            stencilBackTransform.pivot           = new Vector2(0.5f,               0.5f);
            stencilBackTransform.anchorMin       = new Vector2(0.5f,               0.5f);
            stencilBackTransform.anchorMax       = new Vector2(0.5f,               0.5f);

            _stencilBackMesh = new ShapeMeshBuilder(null);
            _stencilBackMesh.Rectangle(_textMesh.Bounds.min.x, _textMesh.Bounds.min.y, _textMesh.Bounds.size.x,
                                       _textMesh.Bounds.size.y);
            _stencilBackMesh.Update();
            
            var stencilMesh                = _stencilBack.AddComponent<MeshFilter>();
            stencilMesh.sharedMesh         = _stencilBackMesh.Mesh;
            _stencilBackMaterial           = new Material(Shader.Find("Lyric Speaker/Alpha Mask"));
            // The quad's colour has zero alpha. It carries the stencil id the text compares
            // against, and render queue 1000, Unity's Background queue, makes it draw before the
            // text.
            _stencilBackMaterial.SetColor(  "_Color",        new Color(1, 1, 1, 0));
            _stencilBackMaterial.SetFloat(  "_ColorMask",   (int) ColorWriteMask.All);
            _stencilBackMaterial.SetFloat(  "_Stencil",      StencilId);
            _stencilBackMaterial.renderQueue = 1000;
            MeshRenderer stencilRenderer   = _stencilBack.AddComponent<MeshRenderer>();
            stencilRenderer.sharedMaterial         = _stencilBackMaterial;
            stencilRenderer.shadowCastingMode = ShadowCastingMode.Off;
            stencilRenderer.receiveShadows = false;
            stencilRenderer.lightProbeUsage = LightProbeUsage.Off;
            stencilRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            _stencilBack.transform.SetParent(_parent.transform, false);
        }

        /// <summary>
        /// Rebuilds the text mesh, repositions it with the margin and offset stored by Build, and
        /// refits the backing quad to the new bounds so the stencil area follows the new text.
        /// </summary>
        public void Replace(string text, float offsetY = 0f)
        {
            _textMesh.Text = text;
            _textMesh.BuildMesh();
            _textMesh.transform.localPosition = new Vector3(0,
                                                            -(_textMesh.LineHeight *
                                                              _textMesh.Atlas.LineHeight *
                                                              _textMesh.Size             +
                                                              _vMargin                   +
                                                              _offsetY),
                                                            0);

            var stencilTransform = _stencilBack.GetComponent<RectTransform>();
            stencilTransform.localPosition = _textMesh.transform.localPosition;
            stencilTransform.pivot         = new Vector2(0.5f,                 0.5f);
            stencilTransform.anchorMin     = new Vector2(0.5f,                 0.5f);
            stencilTransform.anchorMax     = new Vector2(0.5f,                 0.5f);

            _stencilBackMesh.Clear();
            _stencilBackMesh.Rectangle(_textMesh.Bounds.min.x,
                                       _textMesh.Bounds.min.y,
                                       _textMesh.Bounds.size.x,
                                       _textMesh.Bounds.size.y);
            _stencilBackMesh.Update();
            
            var stencilMesh        = _stencilBack.GetComponent<MeshFilter>();
            stencilMesh.sharedMesh = _stencilBackMesh.Mesh;
        }

        /// <summary>
        /// The text first drops by its own height and is then tweened back up to its Build position
        /// with ease-out. With height 50 it starts 50 units below and is 25 below at tween value
        /// 0.5.
        /// </summary>
        public void Show(float duration, bool alert = false)
        {
            _alert = alert;
            var moveY = _textMesh.Bounds.size.y;
            float preY = _textMesh.transform.localPosition.y;
            _textMesh.transform.localPosition = new Vector3(
                _textMesh.transform.localPosition.x,
                preY - moveY,
                _textMesh.transform.localPosition.z
            );
            _textMesh.gameObject.SetActive(true);
            LeanTween
            .value(
                gameObject,
                0.0f,
                1.0f,
                duration
            )
            .setEase(LeanTweenType.easeOutCubic)
            .setOnUpdate(
                (float value) =>
                {
                    // Reset on every tween step, so the alert timing in Update starts from the
                    // final step of the slide-in.
                    _alertStartTime = Time.time;
                    _textMesh.transform.localPosition = new Vector3(
                        _textMesh.transform.localPosition.x,
                        (preY - moveY) + value * moveY,
                        _textMesh.transform.localPosition.z
                    );
                }
            );
        }
        
        /// <summary>
        /// Slides the text down by 1.4 times its height (70 units for height 50) with ease-in-out,
        /// then destroys the GameObject, which runs OnDestroy.
        /// </summary>
        public void Hide(float duration)
        {
            var moveY = _textMesh.Bounds.size.y;
            float preY = _textMesh.transform.localPosition.y;
            LeanTween
            .value(
                gameObject,
                0.0f,
                1.0f,
                duration
            )
            .setEase(LeanTweenType.easeInOutCubic)
            .setOnUpdate(
                (float value) =>
                {
                    _textMesh.transform.localPosition = new Vector3(
                        _textMesh.transform.localPosition.x,
                        preY - value * moveY * 1.4f,
                        _textMesh.transform.localPosition.z
                    );
                }
            )
            .setOnComplete(
                () =>
                {
                    Destroy(gameObject);
                }
            );
        }
    }
}
