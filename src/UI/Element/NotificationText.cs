/*
 * Creates and animates single-line notification texts drawn as SDF text meshes with MeshRenderers,
 * masked by stencil reference 1 with an Equal test. Create, or CreateMulti for exactly three
 * lines, loads a font atlas asynchronously and hands the ready component back through a callback.
 * The caller then runs Build to size, parent and hide the text, and BuildWithBoxWidth to shift it
 * left by the box width and add gradation quads if it is wider than the box. Show slides the text
 * in and fades it up, then scrolls overflowing text sideways and widens the start gradation. Hide
 * destroys it after a delay, and OnDestroy frees the objects, materials and meshes made along the
 * way.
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
    /// Settings for one line: the font options and text to show, plus LoadText, which is passed
    /// with the font options to the atlas loader.
    /// </summary>
    class NotificationTextCreateOption
    {
        public CompositeFontOption[] FontOption              { get; set; }

        private string _text =     "";
        public  string Text
        {
            get => _text;
            set => _text = value;
        }

        private string _loadText = "";
        public string LoadText
        {
            get => _loadText;
            set => _loadText = value;
        }
    }

    class NotificationText : MonoBehaviour
    {
        /// <summary>
        /// Requires exactly three options and throws UnityException otherwise. The three Create
        /// calls are nested so they run one after another, and the callback fires once, after the
        /// third, with results in option order; an entry is null when its option's text is empty.
        /// </summary>
        public static void CreateMulti(NotificationTextCreateOption[] options, Action<NotificationText[]> callback)
        {
            var length = 3;
            if (options.Length != length)
            {
                throw new UnityException($"options.Length {options.Length}. It's not match to {length}");
            }

            var lines = new NotificationText[length];

            Create(options[0], (text1) => {
                Create(options[1], (text2) => {
                    Create(options[2], (text3) => {
                        lines[0] = text1;
                        lines[1] = text2;
                        lines[2] = text3;
                        callback(lines);
                    });
                });
            });
        }
        public static void Create(NotificationTextCreateOption option, Action<NotificationText> callback)
        {
            // An empty text produces no object, but the callback is still called with null so
            // callers such as CreateMulti carry on.
            if (option.Text == "")
            {
                callback(null);
                return;
            }

            // The component is only added once the font atlas has loaded; until then the
            // GameObject holds just the mesh filter and a renderer with shadows and probes turned
            // off.
            var go = new GameObject("NotificationText");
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
                             // Stencil reference 1 with an Equal comparison limits the text to
                             // pixels whose stencil value is 1, the same test the gradation
                             // materials use.
                             textMesh.SharedMaterial.SetFloat ("_Stencil",      1f);
                             textMesh.SharedMaterial.SetFloat ("_StencilComp", (int) CompareFunction.Equal);
                             textMesh.Color = Color.white;
                             textMesh.Text = option.Text;

                             // This component sits on the same GameObject as the text mesh, so
                             // moving or destroying the text mesh's object moves or destroys it
                             // too.
                             var notificationText = go.AddComponent<NotificationText>();
                             notificationText._textMesh = textMesh;
                             callback(notificationText);
                         });
        }

        SDFTextMesh _textMesh;
        /// <summary>
        /// Width in local units of each gradation quad; the end gradation is also offset 128 units
        /// to the left, matching this width.
        /// </summary>
        private const float _textureWidth = 128f;
        GameObject _startTextGradation;
        GameObject _endTextGradation;
        GameObject _parent; 
        Material _startGradationMaterial;
        Material _endGradationMaterial;
        ShapeMeshBuilder _startGradationMesh;
        ShapeMeshBuilder _endGradationMesh;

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
            // Adds the vertical margin given to Build on top of the text bounds.
            get { return _textMesh.Bounds.size.y + _vMargin; }
        }

        private float _boxWidth;
        /// <summary>
        /// Positive when the text is wider than the box set by BuildWithBoxWidth; before that call
        /// the box width is 0 and this equals the full text width.
        /// </summary>
        public float OverflowWidth
        {
            get { return _textMesh.Bounds.size.x - _boxWidth; }
        }

        private float _vMargin;

        private float _offsetY;

        void OnDestroy()
        {
            // This is the notification's own GameObject; the gradation objects were parented to
            // the parent object separately, so they are destroyed explicitly below.
            Destroy(_textMesh.gameObject);
            _textMesh = null;

            if (_startTextGradation != null)
            {
                Destroy(_startTextGradation.gameObject);
                _startTextGradation = null;
            }
            if (_endTextGradation != null)
            {
                Destroy(_endTextGradation.gameObject);
                _endTextGradation = null;
            }

            Destroy(_startGradationMaterial);
            _startGradationMaterial = null;

            Destroy(_endGradationMaterial);
            _endGradationMaterial = null;

            if (_startGradationMesh != null)
            {
                Destroy(_startGradationMesh.Mesh);
                _startGradationMesh = null;
            }
            if (_endGradationMesh != null)
            {
                Destroy(_endGradationMesh.Mesh);
                _endGradationMesh = null;
            }
        }
        /// <summary>
        /// Must run before BuildWithBoxWidth and Show, which rely on the parent, margin and offset
        /// stored here. Alpha starts at 0 so the text stays invisible until Show fades it in, and
        /// opacity sets the grey level. Since the text mesh shares this GameObject, SetParent moves
        /// the whole notification under parent. The text is placed below the parent's origin by
        /// ascender times size plus margin and offset: ascender 0.8, size 40, vMargin 10 and offset
        /// 0 give y = -42.
        /// </summary>
        public void Build(float size, float opacity, float vMargin, GameObject parent, float offsetY = 0f)
        {
            _vMargin = vMargin;
            _offsetY = offsetY;
            _parent = parent;
            _textMesh.Color = new Color(opacity, opacity, opacity, 0);
            _textMesh.LineHeight = 1f;
            _textMesh.Size = size;
            _textMesh.Tracking = 20f;
            _textMesh.BuildMesh();
            _textMesh.transform.SetParent(_parent.transform, false);
            _textMesh.transform.localPosition = new Vector3(0,
                                                            -(_textMesh.Atlas.Ascender * _textMesh.Size +
                                                              _vMargin                 +
                                                              _offsetY),
                                                            0);
            _textMesh.gameObject.SetActive(false);
        }

        public void BuildWithBoxWidth(float boxWidth, float hMargin)
        {
            _boxWidth = boxWidth;
            // Shifts the text left by the box width plus the horizontal margin, keeping the y set
            // by Build.
            _textMesh.transform.localPosition = new Vector3(-(boxWidth + hMargin),
                                                            _textMesh.transform.localPosition.y,
                                                            _textMesh.transform.localPosition.z);
            // Gradation quads are only built when the text overflows the box; otherwise both stay
            // null and OnDestroy skips them.
            var overflowWidth = OverflowWidth;
            
            // Gradation Rect
            if (overflowWidth > 0)
            {
                // StartTextGradation
                _startTextGradation = new GameObject("StartTextGradation");
                _startTextGradation.layer = 5;
                var startTransform = _startTextGradation.AddComponent<RectTransform>();
                // The start gradation sits just below the text line (1.1 times its height plus
                // margin and offset) at x 0, pivoted on its top-right corner. Its x scale is 0, so
                // it has no width until Show grows it.
                startTransform.localPosition = new Vector3(0,
                                                           -(_textMesh.Bounds.size.y * 1.1f +
                                                             _vMargin * 1.0f                +
                                                             _offsetY),
                                                           0);
                startTransform.pivot = new Vector2(1.0f, 1.0f);
                startTransform.anchorMin = new Vector2(0, 1);
                startTransform.anchorMax = new Vector2(0, 1);
                startTransform.localScale = new Vector3(0, 1.2f, 1);
                
                _startGradationMesh = new ShapeMeshBuilder(null);
                // Both quads are 128 wide and as tall as the text bounds, and their transforms
                // stretch them a further 1.2 times vertically.
                _startGradationMesh.Rectangle(0, 0, _textureWidth, _textMesh.Bounds.size.y);
                _startGradationMesh.Update();
                
                var startMeshFilter = _startTextGradation.AddComponent<MeshFilter>();
                startMeshFilter.sharedMesh = _startGradationMesh.Mesh;
                _startGradationMaterial = new Material(Shader.Find("Lyric Speaker/UI/Notification Gradation"));
                _startGradationMaterial.SetTexture("_MainTex", Resources.Load<Texture>("UI/LineStartGradation"));
                _startGradationMaterial.SetFloat ("_Stencil",      1f);
                _startGradationMaterial.SetFloat ("_StencilComp", (int) CompareFunction.Equal);
                // Render queue 3100 is later than Unity's Transparent queue of 3000, so the
                // gradation draws after objects in the default transparent queue.
                _startGradationMaterial.renderQueue = 3100;
                MeshRenderer startTextRenderer = _startTextGradation.AddComponent<MeshRenderer>();
                startTextRenderer.sharedMaterial = _startGradationMaterial;
                startTextRenderer.shadowCastingMode = ShadowCastingMode.Off;
                startTextRenderer.receiveShadows = false;
                startTextRenderer.lightProbeUsage = LightProbeUsage.Off;
                startTextRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

                // Parented to the same parent as the text rather than to the text, so the
                // scrolling in Show does not move it.
                _startTextGradation.transform.SetParent(_parent.transform, false);

                // EndTextGradation
                _endTextGradation = new GameObject("EndTextGradation");
                _endTextGradation.layer = 5;
                var endTransform = _endTextGradation.AddComponent<RectTransform>();
                // Uses the same vertical placement but sits 128 units left of its anchor at full x
                // scale, so the end gradation is visible from the start.
                endTransform.localPosition = new Vector3(-128f,
                                                         -(_textMesh.Bounds.size.y * 1.1f +
                                                           _vMargin                 +
                                                           _offsetY),
                                                         0);
                endTransform.pivot = new Vector2(1.0f, 1.0f);
                endTransform.anchorMin = new Vector2(1, 1);
                endTransform.anchorMax = new Vector2(1, 1);
                endTransform.localScale = new Vector3(1.0f, 1.2f, 1);
                
                _endGradationMesh = new ShapeMeshBuilder(null);
                _endGradationMesh.Rectangle(0, 0, _textureWidth, _textMesh.Bounds.size.y);
                _endGradationMesh.Update();
                var endMeshFilter = _endTextGradation.AddComponent<MeshFilter>();
                endMeshFilter.sharedMesh = _endGradationMesh.Mesh;
                _endGradationMaterial = new Material(Shader.Find("Lyric Speaker/UI/Notification Gradation"));
                _endGradationMaterial.SetTexture("_MainTex", Resources.Load<Texture>("UI/LineEndGradation"));
                _endGradationMaterial.SetFloat(  "_Stencil",      1f);
                _endGradationMaterial.SetFloat(  "_StencilComp", (int) CompareFunction.Equal);
                _endGradationMaterial.renderQueue = 3100;
                MeshRenderer endTextRenderer = _endTextGradation.AddComponent<MeshRenderer>();
                endTextRenderer.sharedMaterial = _endGradationMaterial;
                endTextRenderer.shadowCastingMode = ShadowCastingMode.Off;
                endTextRenderer.receiveShadows = false;
                endTextRenderer.lightProbeUsage = LightProbeUsage.Off;
                endTextRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

                _endTextGradation.transform.SetParent(_parent.transform, false);
            }
        }

        /// <summary>
        /// Call after Build and BuildWithBoxWidth. The first tween runs 0 to 1 over duration with
        /// ease-out: the text starts 20 units above the y from Build and settles there while its
        /// alpha rises from 0 to 1, so at value 0.5 it is 10 units high at half alpha.
        /// </summary>
        public void Show(float duration, float overflowScrollDuration, float overflowScrollWidth)
        {
            _textMesh.gameObject.SetActive(true);
            float preY = _textMesh.transform.localPosition.y;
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
                    _textMesh.transform.localPosition = new Vector3(
                        _textMesh.transform.localPosition.x,
                        preY + (1.0f - value) * 20,
                        _textMesh.transform.localPosition.z
                    );

                    Color color = _textMesh.Color;
                    color.a = value;
                    _textMesh.Color = color;
                }
            );

            // Text that fits the box needs no scroll and no gradation change.
            if (OverflowWidth <= 0)
            {
                return;
            }

            // スクロール
            float preX = _textMesh.transform.localPosition.x;
            // After a fixed 2 second delay the text moves left linearly by overflowScrollWidth,
            // starting from the x set by BuildWithBoxWidth and taking overflowScrollDuration.
            LeanTween
            .value(
                gameObject,
                0,
                overflowScrollWidth,
                overflowScrollDuration
            )
            .setDelay(2f)
            .setEase(LeanTweenType.linear)
            .setOnUpdate(
                (float value) =>
                {
                    _textMesh.transform.localPosition = new Vector3(
                        preX - value,
                        _textMesh.transform.localPosition.y,
                        _textMesh.transform.localPosition.z
                    );
                }
            );

            // Starting together with the scroll, the start gradation's x scale grows from 0 to
            // 0.782 over one second. It exists here only if BuildWithBoxWidth saw the same
            // positive overflow that passed the check above.
            LeanTween
            .value(
                gameObject,
                0,
                1,
                1f
            )
            .setDelay(2f)
            .setEase(LeanTweenType.linear)
            .setOnUpdate(
                (float value) =>
                {
                    _startTextGradation.transform.localScale = new Vector3(
                        value * 0.782f,
                        _startTextGradation.transform.localScale.y,
                        _startTextGradation.transform.localScale.z
                    );
                }
            );
        }

        /// <summary>
        /// The tween changes nothing on update; it only waits duration seconds before destroying
        /// this GameObject, which runs OnDestroy and frees the gradations, materials and meshes.
        /// </summary>
        public void Hide(float duration)
        {
            LeanTween
            .value(
                gameObject,
                0.0f,
                1.0f,
                duration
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
