/*
 * Renders a string as a mesh with one textured quad per character, using the glyphs, UVs and
 * metrics of an SDFFontSubsetAtlas. Property setters store a value and flag the mesh as stale, and
 * Update then calls BuildMesh. BuildMesh lays glyphs along a cursor with kerning, tracking, scale
 * and shear, and LayoutVertices shifts the result for the chosen alignment and refreshes Bounds.
 * The static Build methods create a GameObject with a MeshFilter and a shadow-free MeshRenderer.
 * The atlas must have run BuildTexture, since setting Atlas copies its material.
 */
using System;
using UnityEngine;
using LyricSpeaker.Graphics;
using UnityEngine.Rendering;
using log4net;

namespace LyricSpeaker.Text
{
    public class SDFTextMesh : MonoBehaviour
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SDFTextMesh));

        /// <summary>
        /// When true, destroying this component also destroys the atlas; the asynchronous Build
        /// sets it because that atlas is made for this mesh alone.
        /// </summary>
        protected bool _destroyAtlas;
        protected SDFFontSubsetAtlas _atlas;
        protected Material _material;

        protected Color _color = Color.black;
        protected string _text = "";
        protected float _size = 1.0f;
        protected float _lineHeight = 1.0f;
        protected float _shearing;
        protected float _maxWidth;
        protected float _tracking;
        protected HorizontalAlign _horizontalAlign;
        protected VerticalAlign _verticalAlign;
        /// <summary>
        /// For each character, the first vertex index of its quad, or -1 for a newline;
        /// UpdateBounds uses it to skip unused vertex slots.
        /// </summary>
        protected int[] _vertexIndex;

        protected Mesh _mesh;
        protected MeshFilter _meshFilter;
        protected bool _needsUpdateMesh;

        /// <summary>
        /// Per recorded line, the cursor x after its last glyph and the last vertex index of that
        /// line; center alignment reads both.
        /// </summary>
        protected float[] _lineWidth;
        protected int[] _lineVertexCount;

        public static void Build(string fontName, string charsUsedInThisMesh, Action<SDFTextMesh> callback)
        {
            Build(new CompositeFontOption[] { new CompositeFontOption { FontName = fontName } },
                charsUsedInThisMesh, callback);
        }

        public static void Build(CompositeFontOption[] options, string charsUsedInThisMesh, Action<SDFTextMesh> callback)
        {
            var go = new GameObject("SDFTextMesh");
            go.AddComponent<MeshFilter>();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            // The component is only added once the atlas has loaded, so the callback receives a
            // ready mesh and the GameObject has no SDFTextMesh before then.
            SDFFontLoader.Load(options, charsUsedInThisMesh)
            .Then(atlas =>
            {
                var mesh = go.AddComponent<SDFTextMesh>();
                mesh._destroyAtlas = true;
                mesh.Atlas = atlas;
                callback.Invoke(mesh);
            });
        }

        public static SDFTextMesh Build(SDFFontSubsetAtlas atlas)
        {
            var go = new GameObject("SDFTextMesh");
            go.AddComponent<MeshFilter>();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            // DestroyAtlas stays false here, so the caller keeps ownership of the atlas.
            var mesh = go.AddComponent<SDFTextMesh>();
            mesh.Atlas = atlas;
            return mesh;
        }

        public bool DestroyAtlas
        {
            get { return _destroyAtlas; }
            set { _destroyAtlas = value; }
        }

        public SDFFontSubsetAtlas Atlas
        {
            get { return _atlas; }
            set
            {
                _atlas = value;
                // Each assignment copies the atlas material for this mesh alone and needs a
                // MeshRenderer on the same GameObject.
                _material = _atlas.Material;
                GetComponent<MeshRenderer>().sharedMaterial = _material;
                _needsUpdateMesh = true;
            }
        }

        public Material SharedMaterial
        {
            get { return _material; }
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                _needsUpdateMesh = true;
            }
        }

        public int Mask
        {
            get { return SharedMaterial.GetMask(); }
            set { SharedMaterial.SetMask(value); }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                // A null value is accepted; BuildMesh treats it as empty.
                if (!string.Equals(_text, value))
                {
                    _text = value;
                    _needsUpdateMesh = true;
                }
            }
        }

        public float Size
        {
            get { return _size; }
            set
            {
                if (!_size.Equals(value))
                {
                    _size = value;
                    _needsUpdateMesh = true;
                }
            }
        }

        public float LineHeight
        {
            get { return _lineHeight; }
            set
            {
                if (!_lineHeight.Equals(value))
                {
                    _lineHeight = value;
                    _needsUpdateMesh = true;
                }
            }
        }

        public float Shearing
        {
            get { return _shearing; }
            set
            {
                if (!_shearing.Equals(value))
                {
                    _shearing = value;
                    _needsUpdateMesh = true;
                }
            }
        }

        public float MaxWidth
        {
            get { return _maxWidth; }
        }

        public float Tracking
        {
            get { return _tracking; }
            set
            {
                if (!_tracking.Equals(value))
                {
                    _tracking = value;
                    _needsUpdateMesh = true;
                }
            }
        }

        public HorizontalAlign HorizontalAlign
        {
            get { return _horizontalAlign; }
            set
            {
                if (_horizontalAlign != value)
                {
                    _horizontalAlign = value;
                    _needsUpdateMesh = true;
                }
            }
        }

        public VerticalAlign VerticalAlign
        {
            get { return _verticalAlign; }
            set
            {
                if (_verticalAlign != value)
                {
                    _verticalAlign = value;
                    _needsUpdateMesh = true;
                }
            }
        }

        public Bounds Bounds { get; protected set; }

        /// <summary>
        /// AddComponent runs Awake immediately on an active GameObject, so the mesh exists before
        /// the Build methods set Atlas.
        /// </summary>
        private void Awake()
        {
            _mesh = new Mesh();
        }

        /// <summary>
        /// Rebuilds at most once per frame, however many properties changed.
        /// </summary>
        private void Update()
        {
            if (_needsUpdateMesh)
            {
                BuildMesh();
            }
        }

        /// <summary>
        /// The material is always this mesh's own copy, so it is destroyed; the atlas is destroyed
        /// only when owned.
        /// </summary>
        private void OnDestroy()
        {
            if (_destroyAtlas)
            {
                _atlas.Destroy();
                _atlas = null;
            }

            Destroy(_material);
            _material = null;

            Destroy(_mesh);
            _mesh = null;

            _meshFilter = null;
        }

        public void BuildMesh()
        {
            var chars = (_text ?? "").ToCharArray();
            int charLength = chars.Length;
            // One entry per newline-separated segment, so the per-line arrays are large enough
            // even though blank lines are not recorded below.
            int lineLength = (_text ?? "").Split('\n').Length;
            _vertexIndex = new int[charLength];
            _lineWidth = new float[lineLength];
            _lineVertexCount = new int[lineLength];
            // Sized for every character, newlines included. A newline fills no quad and does not
            // advance vi, so the unused tail slots stay zero and their triangles all repeat vertex
            // 0 and draw nothing.
            var vertices = new Vector3[charLength * 4];
            var colors = new Color[charLength * 4];
            var uv = new Vector2[charLength * 4];
            var triangles = new int[charLength * 6];

            var cursor = new Vector3(0f, 0f, 0.0f);

            _maxWidth = 0f;

            uint prevGlyphIndex = 0;
            int prevFontId = 0;
            int lineCount = 0;
            int vi = 0;
            int  ti = 0;
            // _shearing is an angle in radians; its tangent is the x shift per unit of height.
            float shearing = Mathf.Tan(_shearing);
            // Layout glyphs.
            for (int i = 0; i < charLength; ++i)
            {
                _vertexIndex[i] = -1;
                // A newline always moves down one scaled line, but the line is only recorded, and
                // lineCount advanced, if it held glyphs; its last vertex index is vi - 1, so for
                // "ab\ncd" the first line ends at vertex 7.
                if (chars[i] == '\n')
                {
                    cursor.y -= _lineHeight * _atlas.LineHeight * _size;
                    if (!cursor.x.Equals(0f))
                    {
                        _maxWidth = Mathf.Max(_maxWidth, cursor.x);
                        _lineWidth[lineCount] = cursor.x;
                        _lineVertexCount[lineCount] = vi - 1;
                        lineCount++;
                        cursor.x = 0f;
                    }
                    continue;
                }
                
                int usedFontOptionId;
                uint charGlyphIndex;
                SDFGlyph glyph;
                UnityEngine.Rect uvRect;
                GetGlyphForElement(chars[i], out usedFontOptionId, out charGlyphIndex, out glyph, out uvRect);
                // A character with no glyph is drawn with the glyph of SDFFont.LAST_RESORT_CHAR
                // instead.
                if (glyph == null)
                {
                    // 表示するグリフが見つからなかった場合の対策.
                    GetGlyphForElement(SDFFont.LAST_RESORT_CHAR, out usedFontOptionId, out charGlyphIndex, out glyph, out uvRect);
                }
                var usedElement = _atlas.FontOptions[usedFontOptionId];
                // Element フォントに対するグリフなので、使用フォントIDを取得.
                int usedFontID = usedElement.FontID;
                var usedFont = _atlas.Fonts[usedFontID];
                float baseScaleSize = _size * usedElement.BaseScale;
                // 使用したグリフのインデックスを記録 (UVs を対応づけるため).
                _vertexIndex[i] = vi;

                // Kerning is only applied between consecutive glyphs from the same loaded font.
                if (usedFontID == prevFontId)
                {
                    float kerningFixed = usedFont.GetKerningValue(prevGlyphIndex, charGlyphIndex);
                    cursor.x += kerningFixed * _size;
                }

                prevFontId = usedFontID;
                prevGlyphIndex = charGlyphIndex;

                // 実際のグリフの幅と高さを求める.
                float fixedWidth = glyph.Width * baseScaleSize;
                // Bitmap offsets are in pixels; dividing by PixelSize puts them in the units of
                // the glyph metrics before scaling.
                float left = cursor.x + (glyph.BitmapRect.x / usedFont.PixelSize) * baseScaleSize;
                float right = left + fixedWidth * usedElement.HorizontalScale;

                float fixedHeight = glyph.Height * baseScaleSize;
                float baseLine = fixedHeight * usedElement.BaseLine;
                // The extra fixedHeight * (VerticalScale - 1) on top cancels out in bottom, so
                // vertical scale stretches the quad upward from a fixed bottom; with fixedHeight 1
                // and VerticalScale 1.5, top rises by 0.5 and bottom stays put.
                float top = (glyph.BitmapRect.y / usedFont.PixelSize) * baseScaleSize + baseLine + (fixedHeight * (usedElement.VerticalScale - 1));
                float bottom = top - (fixedHeight * usedElement.VerticalScale);

                // Shear is computed before cursor.y is added, so it grows with height above each
                // line's own baseline and every line leans the same way.
                float topShearing = shearing * top;
                float bottomShearing = shearing * bottom;

                top += cursor.y;
                bottom += cursor.y;
                // Create vertices.
                vertices[vi] = new Vector3(left + topShearing, top);
                // Vertices run top-left, top-right, bottom-left, bottom-right; the triangles below
                // use 0,1,2 and 2,1,3 of these.
                vertices[vi + 1] = new Vector3(right + topShearing, top);
                vertices[vi + 2] = new Vector3(left + bottomShearing, bottom);
                vertices[vi + 3] = new Vector3(right + bottomShearing, bottom);

                for (int vii = 0; vii < 4; ++vii)
                {
                    colors[vi + vii] = _color;
                }

                // Create UVR.
                uv[vi] = new Vector2(uvRect.xMin, uvRect.yMin);
                // Top vertices take uvRect.yMin, the atlas row where the glyph's first bitmap row
                // was copied.
                uv[vi + 1] = new Vector2(uvRect.xMax, uvRect.yMin);
                uv[vi + 2] = new Vector2(uvRect.xMin, uvRect.yMax);
                uv[vi + 3] = new Vector2(uvRect.xMax, uvRect.yMax);

                // Create triangles.
                triangles[ti] = vi;
                triangles[ti + 1] = vi + 1;
                triangles[ti + 2] = vi + 2;
                triangles[ti + 3] = vi + 2;
                triangles[ti + 4] = vi + 1;
                triangles[ti + 5] = vi + 3;

                // Add tracking.
                float tracking = _tracking / usedFont.UnitsPerEM;
                // Tracking is in font units, so dividing by UnitsPerEM puts it in the units of
                // AdvanceX; _maxWidth subtracts it again so a width ignores the tracking after the
                // last glyph.
                cursor.x += (glyph.AdvanceX + tracking) * baseScaleSize * usedElement.HorizontalScale;
                _maxWidth = Mathf.Max(_maxWidth, cursor.x - tracking * baseScaleSize * usedElement.HorizontalScale);
                // Rewritten after each glyph, so it ends as the cursor x after the line's last
                // glyph.
                _lineWidth[lineCount] = cursor.x;

                vi += 4;
                ti += 6;
            }
            // The last line's bound is the full vertex count, so center alignment assigns every
            // remaining vertex to it.
            _lineVertexCount[lineCount] = vertices.Length;
            if (vertices.Length != 0)
            {
                LayoutVertices(vertices);
            }

            _mesh.Clear();
            _mesh.vertices = vertices;
            _mesh.colors = colors;
            _mesh.uv = uv;
            _mesh.triangles = triangles;
            // Hints to the engine that this mesh is rebuilt often.
            _mesh.MarkDynamic();

            _mesh.RecalculateBounds();

            if (_meshFilter == null)
            {
                _meshFilter = GetComponent<MeshFilter>();
            }
            _meshFilter.sharedMesh = _mesh;
            _needsUpdateMesh = false;
        }

        /// <summary>
        /// Reads only the quads of laid-out characters, so the zero-filled unused slots cannot pull
        /// the bounds toward the origin; the first quad's first vertex sets the center of an empty
        /// box and the rest are encapsulated.
        /// </summary>
        protected virtual void UpdateBounds(Vector3[] vertices)
        {
            Bounds bounds = new Bounds();
            bool isFirst = true;

            for (int charIndex = 0; charIndex < _vertexIndex.Length; charIndex++)
            {
                int vertIndex = _vertexIndex[charIndex];
                if (vertIndex >= 0)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                        bounds.center = vertices[vertIndex];
                    }
                    else
                    {
                        bounds.Encapsulate(vertices[vertIndex]);
                    }

                    bounds.Encapsulate(vertices[vertIndex + 1]);
                    bounds.Encapsulate(vertices[vertIndex + 2]);
                    bounds.Encapsulate(vertices[vertIndex + 3]);
                }
            }

            Bounds = bounds;
        }

        /// <summary>
        /// Expects layout output where the first line starts at x 0 with its baseline at y 0.
        /// </summary>
        protected virtual void LayoutVertices(Vector3[] vertices)
        {
            UpdateBounds(vertices);

            float xOffset = 0.0f;
            float yOffset = 0.0f;

            // Calculate horizontal offset.
            switch (_horizontalAlign)
            {
                case HorizontalAlign.Center:
                    int j = 0;
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        if (i > _lineVertexCount[j])
                        {
                            j++;
                        }
                        vertices[i].x -= _lineWidth[j] * 0.5f;
                    }
                    UpdateBounds(vertices);
                    break;
                case HorizontalAlign.Right:
                    // Moves the whole block left by the widest line, so that line ends at x 0 and
                    // shorter lines keep their left edges aligned with it.
                    xOffset = -_maxWidth;
                    break;
                case HorizontalAlign.Left:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Calculate vertical offset.
            switch (_verticalAlign)
            {
                case VerticalAlign.Top:
                    {
                        // Uses the bounds after horizontal alignment: Top puts the highest vertex
                        // at y 0, Middle the bounds center, Bottom the lowest, and Baseline keeps
                        // the first baseline at 0.
                        yOffset = -Bounds.max.y;
                        break;
                    }
                case VerticalAlign.Middle:
                    {
                        yOffset = -Bounds.center.y;
                        break;
                    }
                case VerticalAlign.Bottom:
                    {
                        yOffset = -Bounds.min.y;
                        break;
                    }
                case VerticalAlign.Baseline:
                    {
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }


            // Bounds are already current when nothing moves.
            if (xOffset.Equals(0.0f) && yOffset.Equals(0.0f)) return;
            for (int i = 0; i < vertices.Length; ++i)
            {
                vertices[i].x += xOffset;
                vertices[i].y += yOffset;
            }

            UpdateBounds(vertices);
        }

        /// <summary>
        /// Goes from character to option, option to font, font to glyph index, then glyph, then UV
        /// rect. Each failed step logs a warning and returns early, leaving glyph null, except a
        /// missing UV rect, which keeps the glyph with a zero rect.
        /// </summary>
        private void GetGlyphForElement(char code, out int fontOptionId, out uint glyphIndex, out SDFGlyph glyph, out Rect uvRect)
        {
            glyphIndex = 0;
            glyph = null;
            uvRect = default(Rect);
            // 文字に対するフォントを取得.
            if (!_atlas.CharFontOptionMap.TryGetValue(code, out fontOptionId))
            {
                log.WarnFormat("font option id of char '{0}'(0x{1:X2}) not found", code, (int)code);
                return;
            }
            var fontElement = _atlas.FontOptions[fontOptionId];
            int fontID = fontElement.FontID;
            var font = _atlas.Fonts[fontID];
            if (!font.CharMap.TryGetValue(code, out glyphIndex))
            {
                log.WarnFormat("glyph index of char '{0}'(0x{1:X2}) not found", code, (int)code);
                return;
            }
            if (!font.Glyphs.TryGetValue(glyphIndex, out glyph))
            {
                log.WarnFormat("glyph {0} not found. (char {1})", glyphIndex, code);
                return;
            }
            if (!_atlas.UVs[fontID].TryGetValue(glyphIndex, out uvRect))
            {
                log.WarnFormat("uvr not found. (glyph index {0}, char {1}, fontId {2}.)", glyphIndex, code, fontID);
            }
        }
    }
}
