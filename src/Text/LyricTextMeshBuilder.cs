/*
 * Builds one Unity Mesh for a lyric element and keeps it in sync with a three-level object tree:
 * the mesh object, one object per child of the element, and one object per character below each of
 * those. Build works in two passes: BuildVertices first lays out every character's quad, UVs and
 * bounds on a single row, then creates the child and character objects. Each character stores its
 * quad relative to its own transform. Afterwards callers move or recolour those objects, and
 * LateUpdate copies changed transforms and colours back into the mesh. This works because both
 * passes and UpdateMesh visit characters in the same order, four vertices each. UpdateBounds
 * re-anchors each child at its visible bounds and caches the bounds Layout reads.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

using log4net;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;

namespace LyricSpeaker.Text
{
    /// <summary>
    /// Settings passed to Build. These defaults set Size to 100, while Create defaults it to 1.
    /// </summary>
    public class LyricTextMeshBuildOptions
    {
        public SDFFontSubsetAtlas FontAtlas { get; set; }
        public float Size { get; set; }
        public LyricTextMeshOrigin Origin { get; set; }
        public float Tracking { get; set; }

        public LyricTextMeshBuildOptions()
        {
            FontAtlas = null;
            Size = 100;
            Origin = LyricTextMeshOrigin.TopLeft;
            Tracking = 0;
        }
    }

    /// <summary>
    /// Root of the tree. Indexing it yields child elements, and indexing those yields characters,
    /// both in the element's Children order.
    /// </summary>
    public class LyricTextMesh : LyricTextMeshElement
    {
        protected LyricTextMeshBuildOptions _buildOptions;

        protected MeshRenderer _renderer;
        protected Mesh _mesh;
        /// <summary>
        /// Creates a GameObject named after the element text, with a MeshFilter and a MeshRenderer
        /// whose shadows and probes are off, then adds this component and builds. Build fetches
        /// both of those components, so they must already be present.
        /// </summary>
        public static LyricTextMesh Create(LyricElement element, SDFFontSubsetAtlas fontAtlas, float size = 1, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft, float tracking = 0)
        {
            GameObject obj = new GameObject(element.Data);
            obj.AddComponent<MeshFilter>();
            var renderer = obj.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            var mesh = obj.AddComponent<LyricTextMesh>();
            mesh.Build(element, new LyricTextMeshBuildOptions() { FontAtlas = fontAtlas, Size = size, Origin = origin, Tracking = tracking });
            return mesh;
        }

        public SDFFontSubsetAtlas FontAtlas { get { return _buildOptions.FontAtlas; } }
        public float Size { get { return _buildOptions.Size; } }
        public LyricTextMeshOrigin Origin { get { return _buildOptions.Origin; } }
        public float Tracking { get { return _buildOptions.Tracking; } }

        public Material SharedMaterial { get { return _renderer.sharedMaterial; } set { _renderer.sharedMaterial = value; } }
        public int Mask { get { return SharedMaterial.GetMask(); } set { SharedMaterial.SetMask(value); } }

        /// <summary>
        /// Running in LateUpdate means moves and colour changes made during the frame's Update
        /// calls are applied before rendering.
        /// </summary>
        private void LateUpdate()
        {
            UpdateMesh();
        }

        /// <summary>
        /// Element and the options must be set before BuildVertices, which reads both.
        /// </summary>
        public void Build(LyricElement element, LyricTextMeshBuildOptions options)
        {
            Element = element;
            _buildOptions = options;
            List<Vector3> vertices;
            List<Color> colors;
            List<Vector2> uv;
            List<int> triangles;
            BuildVertices(out vertices, out colors, out uv, out triangles);
            _mesh = new Mesh();
            _mesh.vertices = vertices.ToArray();
            _mesh.colors = colors.ToArray();
            _mesh.uv = uv.ToArray();
            _mesh.triangles = triangles.ToArray();
            // Marks the mesh as frequently updated, since UpdateMesh rewrites vertices and
            // colours.
            _mesh.MarkDynamic();
            _mesh.RecalculateBounds();
            GetComponent<MeshFilter>().sharedMesh = _mesh;
            _renderer = GetComponent<MeshRenderer>();
            // The renderer uses the atlas's material itself until Clone asks for a copy.
            _renderer.sharedMaterial = _buildOptions.FontAtlas.Material;
        }

        /// <summary>
        /// Instantiate copies the object tree. The copy's line colours and each glyph's element,
        /// vertices, bounds and colour are then set from this mesh. Vertex arrays are copied, so
        /// editing one mesh's glyphs does not reach the other. The options object is shared.
        /// </summary>
        public LyricTextMesh Clone(bool cloneMaterial = false)
        {
            GameObject obj = Instantiate(gameObject);
            obj.transform.SetParent(transform.parent);
            var clone = obj.GetComponent<LyricTextMesh>();
            clone._buildOptions = _buildOptions;
            for (int i = 0; i < ChildCount; ++i)
            {
                var line = this[i];
                clone[i].Color = line.Color;
                for (int j = 0; j < line.ChildCount; ++j)
                {
                    var glyph = line[j];
                    var cloneGlyph = clone[i][j];
                    cloneGlyph.Element = glyph.Element;
                    cloneGlyph.Vertices = (Vector3[])glyph.Vertices.Clone();
                    cloneGlyph.GlyphBounds = glyph.GlyphBounds;
                    cloneGlyph.MeshBounds = glyph.MeshBounds;
                    cloneGlyph.Color = glyph.Color;
                }
            }
            // Reading MeshFilter.mesh gives the copy its own mesh instance instead of one shared
            // with this object.
            clone._mesh = clone.GetComponent<MeshFilter>().mesh;
            clone._renderer = clone.GetComponent<MeshRenderer>();
            if (cloneMaterial)
            {
                // With cloneMaterial the copy gets its own material, so changing it leaves the
                // original alone.
                clone._renderer.sharedMaterial = Instantiate(clone._renderer.sharedMaterial);
            }
            clone.UpdateBounds();
            return clone;
        }

        /// <summary>
        /// First pass: for each character of each child, appends four vertices, four UVs, four
        /// colours and two bounds, so entry n belongs to the n-th character overall. The second
        /// pass creates the objects that own those entries.
        /// </summary>
        private void BuildVertices(out List<Vector3> vertices, out List<Color> colors, out List<Vector2> uv, out List<int> triangles)
        {
            // Capacities are only size hints, so a different real count just reallocates.
            var charCount = Element.Data.Length;
            vertices = new List<Vector3>(charCount * 4);
            uv = new List<Vector2>(charCount * 4);
            colors = new List<Color>(charCount * 4);
            triangles = new List<int>(charCount * 6);

            var visibleGlyphBounds = new List<Bounds>(charCount);
            var glyphBounds = new List<Bounds>(charCount);

            var fonts = _buildOptions.FontAtlas.Fonts;
            var fontOptions = _buildOptions.FontAtlas.FontOptions;
            var charFontOptionMap = _buildOptions.FontAtlas.CharFontOptionMap;

            var ascender = _buildOptions.FontAtlas.Ascender * _buildOptions.Size;
            var descender = _buildOptions.FontAtlas.Descender * _buildOptions.Size;
            // The pen starts one ascender below zero so the row's top is at y = 0. It only moves
            // in x, across all children, so all text lands on one row until Layout moves the
            // objects.
            var currentPos = new Vector3(0, -ascender, 0);
            var prevChar = (uint)0;
            var prevFontId = 0;
            for (int i = 0; i < Element.Children.Length; ++i)
            {
                var line = Element.Children[i];
                for (int j = 0; j < line.Children.Length; ++j)
                {
                    var charElement = line.Children[j];
                    uint glyphIndex;
                    SDFGlyph glyph;
                    Rect uvRect;
                    // Only the first UTF-16 char of each character element is looked up.
                    uint code = charElement.Data[0];
                    GetGlyphForElement(code, out glyphIndex, out glyph, out uvRect);
                    if (glyph == null)
                    {
                        code = SDFFont.LAST_RESORT_CHAR;
                        GetGlyphForElement(code, out glyphIndex, out glyph, out uvRect);
                    }

                    float baseLine = 0;
                    var lineAscender = ascender;
                    var lineDescender = descender;

                    var startPos = currentPos;
                    Bounds visibleBounds = new Bounds();
                    if (glyph != null)
                    {
                        int fontOptionId;
                        if (!charFontOptionMap.TryGetValue(code, out fontOptionId))
                        {
                            log.WarnFormat("font option id of char '{0}'(0x{1:X2}) not found", charElement.Data[0], (int)charElement.Data[0]);
                            continue;
                        }
                        var fontOption = fontOptions[fontOptionId];
                        var fontId = fontOptions[fontOptionId].FontID;
                        var font = fonts[fontId];

                        var op_scale = _buildOptions.Size * fontOption.BaseScale;
                        lineAscender = font.Ascender * _buildOptions.Size * fontOption.BaseScale * fontOption.VerticalScale;
                        lineDescender = font.Descender * _buildOptions.Size * fontOption.BaseScale * fontOption.VerticalScale;
                        // Kerning applies only between consecutive glyphs of the same font, and it
                        // is scaled by Size alone, not by the option's base or horizontal scale.
                        if (prevFontId == fontId)
                        {
                            var kerning = font.GetKerningValue(prevChar, glyphIndex);
                            currentPos.x += kerning * _buildOptions.Size;
                        }
                        startPos = currentPos;
                        // Trims the padding from both sides of the bitmap and converts pixels to
                        // layout units through PixelSize. For example, a 40-pixel bitmap with
                        // padding 4, PixelSize 32, Size 100 and BaseScale 1 gives (40 - 8) / 32 *
                        // 100 = 100.
                        var charWidth = (glyph.BitmapRect.width - (font.Padding * 2)) / font.PixelSize * op_scale;
                        var charHeight = (glyph.BitmapRect.height - (font.Padding * 2)) / font.PixelSize * op_scale;
                        baseLine = charHeight * fontOption.BaseLine;
                        var left = currentPos.x + glyph.BitmapRect.x / font.PixelSize * op_scale;
                        var right = left + charWidth * fontOption.HorizontalScale;
                        // Vertical scale grows the quad upward. Since bottom = top - charHeight *
                        // VerticalScale, the bottom works out to the unscaled bottom edge and only
                        // the top moves. Horizontal scale grows rightward from left.
                        var top = currentPos.y + glyph.BitmapRect.y / font.PixelSize * op_scale + baseLine + charHeight * (fontOption.VerticalScale - 1);
                        var bottom = top - charHeight * fontOption.VerticalScale;

                        // Vertex order is top-left, top-right, bottom-left, bottom-right. The UVs
                        // and triangles below follow that order.
                        vertices.Add(new Vector3(left,  top));
                        vertices.Add(new Vector3(right, top));
                        vertices.Add(new Vector3(left,  bottom));
                        vertices.Add(new Vector3(right, bottom));

                        visibleBounds.center = vertices[vertices.Count - 4];
                        for (int k = vertices.Count - 3; k < vertices.Count; ++k)
                        {
                            visibleBounds.Encapsulate(vertices[k]);
                        }

                        uv.Add(new Vector2(uvRect.xMin, uvRect.yMin));
                        uv.Add(new Vector2(uvRect.xMax, uvRect.yMin));
                        uv.Add(new Vector2(uvRect.xMin, uvRect.yMax));
                        uv.Add(new Vector2(uvRect.xMax, uvRect.yMax));

                        var squad = vertices.Count - 4;
                        // The two triangles are (0,1,2) and (2,1,3) of the quad.
                        triangles.Add(squad); triangles.Add(squad + 1); triangles.Add(squad + 2);
                        triangles.Add(squad + 2); triangles.Add(squad + 1); triangles.Add(squad + 3);

                        prevChar = glyphIndex;
                        prevFontId = fontId;

                        // Tracking is divided by UnitsPerEM and added to AdvanceX before the
                        // shared scaling. For example, tracking 50 with 1000 units per em adds
                        // 0.05.
                        var tracking = Tracking / font.UnitsPerEM;
                        currentPos.x += (glyph.AdvanceX + tracking) * op_scale * fontOption.HorizontalScale;
                    }
                    else
                    {
                        // Without a glyph the character still gets four collapsed vertices and no
                        // triangles. Nothing is drawn, but vertex indices stay aligned with
                        // characters.
                        for (int k = 0; k < 4; ++k)
                        {
                            vertices.Add(currentPos);
                            uv.Add(Vector2.zero);
                        }
                    }
                    // Every character starts black; later colours arrive through UpdateMesh.
                    colors.Add(Color.black);
                    colors.Add(Color.black);
                    colors.Add(Color.black);
                    colors.Add(Color.black);

                    visibleGlyphBounds.Add(visibleBounds);

                    // This is the layout box: horizontally from the pen after kerning to the pen
                    // after the advance, vertically from the font's descender to its ascender,
                    // shifted by the baseline. Unlike the visible bounds, it includes tracking.
                    var tmpBounds = new Bounds();
                    tmpBounds.min = startPos + new Vector3(0, lineDescender + baseLine, 0);
                    tmpBounds.max = currentPos + new Vector3(0, lineAscender + baseLine, 0);
                    glyphBounds.Add(tmpBounds);
                }
            }

            // Glyph and Element
            int index = 0;
            // Second pass. index keeps counting characters across children, so it addresses the
            // same entries as the first pass.
            for (int i = 0; i < Element.Children.Length; ++i)
            {
                var lineElement = Element.Children[i];

                GameObject line = new GameObject(lineElement.Data);
                line.transform.parent = transform;

                line.AddComponent<LyricTextMeshElement>().Element = lineElement;

                // Each child object starts at its first character's origin point; UpdateBounds
                // later moves it to its visible bounds.
                line.transform.position = glyphBounds[index].GetOrigin(_buildOptions.Origin);

                for (int j = 0; j < lineElement.Children.Length; ++j)
                {
                    var charElement = lineElement.Children[j];

                    GameObject obj = new GameObject(charElement.Data)
                    {
                        transform = { parent = line.transform }
                    };
                    var glyph = obj.AddComponent<LyricTextMeshElement>();

                    glyph.Element = charElement;
                    glyph.Vertices = new Vector3[4];
                    var gBounds = glyphBounds[index];
                    // The character object sits at its layout box's origin point, and its quad and
                    // bounds are stored relative to that point. Moving the object therefore moves
                    // the quad.
                    var offset = gBounds.GetOrigin(_buildOptions.Origin);
                    obj.transform.position = offset;
                    for (int k = 0; k < 4; k++)
                    {
                        glyph.Vertices[k] = vertices[index * 4 + k] - offset;
                    }
                    gBounds.center -= offset;
                    glyph.GlyphBounds = gBounds;

                    var vgBounds = visibleGlyphBounds[index];
                    vgBounds.center -= offset;
                    glyph.MeshBounds = vgBounds;

                    ++index;
                }
            }
            UpdateBounds();
        }

        /// <summary>
        /// Resolves a character through the atlas: character to font option, option to font, the
        /// font's char map to a glyph index, the per-font UV table to a UV rect, and the glyph
        /// table to the glyph. Any failed step logs a warning and returns with glyph still null,
        /// which the caller treats as missing.
        /// </summary>
        void GetGlyphForElement(uint code, out uint glyphIndex, out SDFGlyph glyph, out Rect uvRect)
        {
            glyphIndex = 0;
            glyph = null;
            uvRect = new Rect();

            int fontOptionIndex;
            if (!_buildOptions.FontAtlas.CharFontOptionMap.TryGetValue(code, out fontOptionIndex))
            {
                log.WarnFormat("Font option ID of char '{0}'(0x{1:X2}) not found", code, code);
                return;
            }
            var fontId = _buildOptions.FontAtlas.FontOptions[fontOptionIndex].FontID;
            if (!_buildOptions.FontAtlas.Fonts[fontId].CharMap.TryGetValue(code, out glyphIndex))
            {
                log.WarnFormat("Glyph index of char '{0}'(0x{1:X2}) not found", code, code);
                return;
            }
            Dictionary<uint, Rect> uvs;
            if (!_buildOptions.FontAtlas.UVs.TryGetValue(fontId, out uvs))
            {
                log.WarnFormat("There is no uv rect dict");
                return;
            }
            if (!uvs.TryGetValue(glyphIndex, out uvRect))
            {
                log.WarnFormat("UV rect {0} not found", glyphIndex);
                return;
            }
            if (!_buildOptions.FontAtlas.Fonts[fontId].Glyphs.TryGetValue(glyphIndex, out glyph))
            {
                log.WarnFormat("Glyph {0} not found", glyphIndex);
            }
        }

        /// <summary>
        /// Characters whose own or parent transform changed get their four vertices recomputed. The
        /// stored quad is mapped from the character's space through world space into the mesh's
        /// space. Colour flags are handled the same way. Arrays are written back only when
        /// something changed.
        /// </summary>
        private void UpdateMesh()
        {
            Vector3[] vertices = _mesh.vertices;
            bool verticesChanged = false;
            Color[] colors = _mesh.colors;
            bool colorsChanged = false;

            int index = 0;
            for (int i = 0; i < ChildCount; ++i)
            {
                var line = this[i];
                for (int j = 0; j < line.ChildCount; ++j)
                {
                    var glyph = line[j];
                    if (line.transform.hasChanged || glyph.transform.hasChanged)
                    {
                        var r_mat = transform.worldToLocalMatrix * glyph.transform.localToWorldMatrix;
                        var idx = index * 4;
                        var elementVertices = glyph.Vertices;
                        for (int k = 0; k < 4; ++k)
                        {
                            vertices[idx + k] = r_mat.MultiplyPoint(elementVertices[k]);
                        }
                        verticesChanged = true;
                    }
                    // Flags are cleared every frame, so only later changes trigger work.
                    glyph.transform.hasChanged = false;

                    if (glyph.HasColorChanged)
                    {
                        var idx = index * 4;
                        var color = glyph.Color;
                        for(int k = 0; k<4; ++k)
                        {
                            colors[idx + k] = color;
                        }
                        colorsChanged = true;
                    }
                    glyph.HasColorChanged = false;

                    ++index;
                }
                // The line's flag is cleared only after all its characters are checked, because a
                // line move must rewrite each of them.
                line.transform.hasChanged = false;
                line.HasColorChanged = false;
            }
            if (verticesChanged)
            {
                _mesh.vertices = vertices;
                // Keeps the mesh bounds in step with the moved vertices.
                _mesh.RecalculateBounds();
            }
            if (colorsChanged)
            {
                _mesh.colors = colors;
            }
        }

        /// <summary>
        /// For each child, takes the union of its characters' bounds in the child's space. It then
        /// moves the child to the point of its visible bounds chosen by Origin and moves the
        /// characters back by the same amount. The child's bounds are then carried into the mesh's
        /// space and combined into the mesh's own three bounds. With no children, the bounds stay
        /// zero-sized at the origin.
        /// </summary>
        public void UpdateBounds()
        {
            var zero = Vector3.zero;
            Bounds bounds = new Bounds();
            Bounds visibleBounds = new Bounds();
            Bounds visibleMeshBounds = new Bounds();
            for (int i = 0; i < ChildCount; ++i)
            {
                LyricTextMeshElement line = this[i];
                Bounds glyphBounds = new Bounds();
                Bounds visibleLineBounds = new Bounds();
                Bounds visibleLineMeshBounds = new Bounds();
                for (int j = 0; j < line.ChildCount; ++j)
                {
                    LyricTextMeshElement glyph = line[j];
                    var glyphGlyphBounds = glyph.GlyphBounds.TransformBounds(glyph.transform, line.transform);
                    var glyphMeshBounds = glyph.MeshBounds.TransformBounds(glyph.transform, line.transform);
                    // The first character seeds all three unions even if it is whitespace; later
                    // whitespace counts only toward GlyphBounds.
                    if (j == 0)
                    {
                        glyphBounds = glyphGlyphBounds;
                        visibleLineBounds = glyphGlyphBounds;
                        visibleLineMeshBounds = glyphMeshBounds;
                    }
                    else
                    {
                        glyphBounds.Encapsulate(glyphGlyphBounds);

                        if (!WhiteSpace.IsMatch(glyph.Element.Data))
                        {
                            visibleLineBounds.Encapsulate(glyphGlyphBounds);
                            visibleLineMeshBounds.Encapsulate(glyphMeshBounds);
                        }
                    }
                }

                // For example, TopLeft with visible bounds whose top-left is at (5, -2) moves the
                // child by (5, -2) and each of its characters by (-5, 2).
                zero = visibleLineBounds.GetOrigin(_buildOptions.Origin);

                // Update the position of text line
                line.transform.localPosition += zero;

                // Bounds of text line doesn't count for the origin of text line
                // So we need to aline it to zero
                glyphBounds.center -= zero;
                visibleLineBounds.center -= zero;

                // The glyphs are children of the text line, so we should align them too
                for (int j = 0; j < line.ChildCount; ++j)
                {
                    // These position changes set hasChanged, so the next LateUpdate rewrites the
                    // affected vertices.
                    line[j].transform.localPosition -= zero;
                }

                visibleLineMeshBounds.center -= zero;
                line.GlyphBounds = glyphBounds;
                line.VisibleGlyphBounds = visibleLineBounds;
                line.MeshBounds = visibleLineMeshBounds;

                glyphBounds = glyphBounds.TransformBounds(line.transform, transform);
                visibleLineBounds = visibleLineBounds.TransformBounds(line.transform, transform);
                visibleLineMeshBounds = visibleLineMeshBounds.TransformBounds(line.transform, transform);
                
                if(i == 0)
                {
                    bounds = glyphBounds;
                    visibleBounds = visibleLineBounds;
                    visibleMeshBounds = visibleLineMeshBounds;
                }
                else
                {
                    bounds.Encapsulate(glyphBounds);
                    visibleBounds.Encapsulate(visibleLineBounds);
                    visibleMeshBounds.Encapsulate(visibleLineMeshBounds);
                }
            }
            GlyphBounds = bounds;
            VisibleGlyphBounds = visibleBounds;
            MeshBounds = visibleMeshBounds;
        }

        /// <summary>
        /// Releases the renderer's material, the renderer and the mesh that Build or Clone
        /// assigned.
        /// </summary>
        public void OnDestroy()
        {
            Destroy(_renderer.sharedMaterial);
            Destroy(_renderer);
            _renderer = null;
            Destroy(_mesh);
            _mesh = null;
        }

        static readonly ILog log = LogManager.GetLogger(typeof(LyricTextMesh));
        /// <summary>
        /// Matches any whitespace character; used to keep spaces out of the visible bounds.
        /// </summary>
        private static readonly Regex WhiteSpace = new Regex(@"\s");
    }
}
