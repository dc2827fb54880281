/*
 * Builds one glyph atlas for a fixed set of characters drawn from one or more fonts. Either
 * constructor runs LoadFonts. It loads each distinct font file once and picks a font option for
 * every distinct character by its character class, falling back to a default font. It then packs
 * the needed glyph bitmaps into a texture and records a UV rect for each glyph. The pixels stay in
 * a byte array until BuildTexture uploads them and creates the shared material, so BuildTexture
 * must run before Material or CreateMaterial are used. Lookups go from a character to an option
 * index (CharFontOptionMap), from the option to a loaded-font index (FontID), then by font index
 * and glyph index into UVs.
 */
using log4net;
using LyricSpeaker.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Text
{
    public class SDFFontSubsetAtlas
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SDFFontSubsetAtlas));

        public Texture2D Atlas { get; private set; }
        public Material SharedMaterial { get; private set; }
        /// <summary>
        /// Returns a new copy of SharedMaterial on every read, so each caller owns its copy and
        /// must destroy it; SharedMaterial is only set once BuildTexture has run.
        /// </summary>
        public Material Material => new Material(SharedMaterial);
        private int _textureWidth;
        private int _textureHeight;
        private byte[] _textureData;
        /// <summary>
        /// Keyed first by index into Fonts, then by glyph index within that font; each value is the
        /// glyph's area in the atlas, padding trimmed, in 0..1 texture coordinates.
        /// </summary>
        public Dictionary<int, Dictionary<uint, Rect>> UVs { get; private set; }
        /// <summary>
        /// Maps each distinct input character to an index into FontOptions, not directly to a font.
        /// </summary>
        public Dictionary<uint, int> CharFontOptionMap { get; private set; }
        public List<CompositeFontOption> FontOptions { get; private set; }
        public List<SDFFont> Fonts { get; private set; }
        /// <summary>
        /// Taken from whichever loaded font has the tallest ascender-to-descender span after its
        /// option's vertical and base scales; Ascender and Descender come from that same font.
        /// </summary>
        public float LineHeight { get; private set; }
        public float Ascender { get; private set; }
        public float Descender { get; private set; }

        public SDFFontSubsetAtlas(string fontName, string text)
        {
            var options = new List<CompositeFontOption> { new CompositeFontOption { FontName = fontName } };
            LoadFonts(options, text);
        }

        public SDFFontSubsetAtlas(CompositeFontOption[] options, string text)
        {
            LoadFonts(new List<CompositeFontOption>(options), text);
        }

        /// <summary>
        /// Fills every public table and the pending texture bytes. fontOptions is changed in place,
        /// gaining a default option and possibly a system-font option, and becomes FontOptions.
        /// </summary>
        private void LoadFonts(List<CompositeFontOption> fontOptions, string text)
        {
            string systemFontPath = FontNames.A_OTF_FUTO_GO_B101_PRO_BOLD;
            var defaultFontOption = new CompositeFontOption
            {
                CharType = CharType.Default,
                FontName = systemFontPath,
            };
            // Guarantees a Default option exists, so characters whose class matches no option
            // still have a font.
            if (!fontOptions.Exists(x => x.CharType == CharType.Default))
            {
                fontOptions.Add(defaultFontOption);
            }
            // Only distinct characters are handled, so each is mapped and measured once; the same
            // array is passed to every font load.
            var chars = text.ToCharArray().Distinct().ToArray();

            log.DebugFormat("Num distinct chars: {0}", chars.Length);
            // ロードするフォントのキャッシュ.
            var chachedFonts = new List<SDFFont>();
            var numFontOptions = fontOptions.Count;
            for (int fontOptionId = 0; fontOptionId < numFontOptions; fontOptionId++)
            {
                // Searches only the options before this one for the same font name, so the first
                // option naming a file loads it and later ones reuse its FontID; options A, B, A
                // get FontIDs 0, 1, 0.
                int id = fontOptions.FindIndex(0, fontOptionId,
                    x => x.FontName == fontOptions[fontOptionId].FontName);
                if (id < 0)
                {
                    var font = SDFFont.Load(fontOptions[fontOptionId].FontName, chars);
                    // A font that fails to load is skipped, and its option keeps whatever FontID
                    // it already held.
                    if (font == null) continue;
                    chachedFonts.Add(font);
                    id = chachedFonts.Count - 1;
                    log.DebugFormat("load font -> font id:{0}  font path:{1}",
                        id, fontOptions[fontOptionId].FontName);
                }
                else
                {
                    id = fontOptions[id].FontID;
                    log.DebugFormat("cache font -> font id:{0}  font path:{1}",
                        id, fontOptions[fontOptionId].FontName);
                }
                var opt = fontOptions[fontOptionId];
                opt.FontID = id;
                fontOptions[fontOptionId] = opt;
            }

            var fontInfo = new Dictionary<int, List<uint>>();
            var glyphRects = new List<GlyphRect>();
            var map = new Dictionary<uint, int>();
            int defaultCharTypeOptionID = fontOptions.FindIndex(x => x.CharType == CharType.Default);
            // 必要なフォントを調べる.
            for (int i = 0; i < chars.Length; ++i)
            {
                // 使用フォント.
                int usedFontOptionId = fontOptions.FindIndex(x => x.CharType == getStringType(chars[i]));
                usedFontOptionId = usedFontOptionId < 0 ? defaultCharTypeOptionID : usedFontOptionId;
                int usedFontId = fontOptions[usedFontOptionId].FontID;
                // 使用フォントに文字が存在するか.
                bool isExist = chachedFonts[usedFontId].CharMap.TryGetValue(chars[i], out uint glyphIndex);
                // なければシステムフォントに変更.
                if (!isExist)
                {
                    // システムフォントがロードされているか.
                    int systemFontId = fontOptions.FindIndex(x => x.FontName == systemFontPath);
                    // されていなければ、ロードする.
                    int id;
                    // When the chosen font lacks the character, the option using the system font
                    // path is used instead, with one appended and loaded if no option uses that
                    // path yet. The character switches to that option even if the system font also
                    // lacks it; then isExist stays false and no atlas rect is added.
                    if (systemFontId < 0)
                    {
                        var sysFont = SDFFont.Load(systemFontPath, chars);
                        fontOptions.Add(defaultFontOption);
                        chachedFonts.Add(sysFont);
                        systemFontId = fontOptions.Count - 1;
                        var tmpFont = fontOptions[systemFontId];
                        tmpFont.FontID = chachedFonts.Count - 1;
                        fontOptions[systemFontId] = tmpFont;
                        id = fontOptions[systemFontId].FontID;
                    }
                    else
                    {
                        id = fontOptions[systemFontId].FontID;
                    }
                    isExist = chachedFonts[id].CharMap.TryGetValue(chars[i], out glyphIndex);
                    usedFontOptionId = systemFontId;
                    usedFontId = fontOptions[usedFontOptionId].FontID;
                }
                // 文字コード->フォームセット.
                // フォームセットがシステム用になっていた場合更新されます.
                map.Add(chars[i], usedFontOptionId);
                // Characters with no glyph in their final font are still mapped but get no rect,
                // so SDFTextMesh's glyph lookup fails for them.
                if (isExist)
                {
                    // キャラクターの集合に存在しない場合.
                    if (!fontInfo.ContainsKey(usedFontId) || !fontInfo[usedFontId].Contains(glyphIndex))
                    {
                        if (!fontInfo.ContainsKey(usedFontId))
                        {
                            fontInfo[usedFontId] = new List<uint>();
                        }
                        // 追加.
                        fontInfo[usedFontId].Add(glyphIndex);
                        // Only the size matters here; the packer assigns the position.
                        var rect = chachedFonts[usedFontId].Glyphs[glyphIndex].BitmapRect;
                        glyphRects.Add(new GlyphRect
                        {
                            glyphIndex = glyphIndex,
                            fontOptionId = usedFontOptionId,
                            fontId = fontOptions[usedFontOptionId].FontID,
                            x = 0, y = 0,
                            width = (int)rect.width, height = (int)rect.height
                        });
                    }
                }
            }
            // Walks loaded fonts, not options; for each font the first option with that FontID
            // supplies the scales. Ascender 0.8, descender -0.2 and scales 1 and 1.2 give height
            // 1.2, ascender 0.96 and descender -0.24.
            int fontOptionLength = chachedFonts.Count;
            float lineHeightLimit = 0.0f;
            float ascender = 0;
            float descender = 0;
            for (int fontId = 0; fontId < fontOptionLength; fontId++)
            {
                int fontOptionId = fontOptions.FindIndex(x => x.FontID == fontId);
                float height = (chachedFonts[fontId].Ascender - chachedFonts[fontId].Descender)
                             * fontOptions[fontOptionId].VerticalScale * fontOptions[fontOptionId].BaseScale;
                if (lineHeightLimit < height)
                {
                    lineHeightLimit = height;
                    ascender = chachedFonts[fontId].Ascender * fontOptions[fontOptionId].VerticalScale * fontOptions[fontOptionId].BaseScale;
                    descender = chachedFonts[fontId].Descender * fontOptions[fontOptionId].VerticalScale * fontOptions[fontOptionId].BaseScale;
                }
            }
            this.Ascender = ascender;
            this.Descender = descender;
            this.LineHeight = lineHeightLimit;
            this.Fonts = chachedFonts;
            this.CharFontOptionMap = map;
            this.FontOptions = fontOptions;

            log.DebugFormat("Num glyphs: {0}", fontInfo.Sum(kv => kv.Value.Count));

            // Tries 1024x1024, 2048x1024, 2048x2048, 4096x2048, then 4096x4096, doubling width
            // when square and height otherwise. It stops at the first size where every rect was
            // placed. If none fits, packedRects keeps the last attempt's partial list and only
            // those glyphs are copied.
            int textureWidth = 1024;
            int textureHeight = 1024;
            List<RectPacker.IRect> packedRects = null;

            while (textureWidth <= 4096 && textureHeight <= 4096)
            {
                var packer = new RectPacker(textureWidth, textureHeight, 2000);

                for (int i = 0; i < glyphRects.Count; i++)
                {
                    packer.AddRect(glyphRects[i]);
                }

                packer.Compile();

                packedRects = packer.PackedRectList;

                if (packedRects.Count == glyphRects.Count)
                {
                    break;
                }

                if (textureWidth == textureHeight)
                {
                    textureWidth *= 2;
                }
                else
                {
                    textureHeight *= 2;
                }
            }

            // One byte per texel, matching the Alpha8 format used in BuildTexture; every texel
            // starts at the same fixed value before glyphs are copied in.
            var texData = new byte[textureWidth * textureHeight];
            for (int i = 0; i < texData.Length; i++)
            {
                texData[i] = 64;
            }

            var uvs = new Dictionary<int, Dictionary<uint, Rect>>();

            for (int i = 0; i < packedRects.Count; i++)
            {
                // The cast relies on the packer returning the GlyphRect values that were added,
                // now carrying their assigned x and y.
                var rect = (GlyphRect)packedRects[i];
                var glyph = chachedFonts[rect.fontId].Glyphs[rect.glyphIndex];
                // The bitmap is stored as width bytes per row and copied row by row. For a rect at
                // x 10, y 5 in a 1024-wide texture, row 2 starts at (5 + 2) * 1024 + 10 = 7178.
                for (int row = 0; row < glyph.BitmapRect.height; ++row)
                {
                    int glyphStart = row * (int)glyph.BitmapRect.width;
                    int texStart = ((rect.y + row) * textureWidth) + rect.x;
                    Buffer.BlockCopy(glyph.RawBitmap, glyphStart, texData, texStart, (int)glyph.BitmapRect.width);
                }

                // Insets the rect by the font's padding on every side; x 100 with padding 4 in a
                // 1024-wide atlas gives 104 / 1024.
                var uvRect = new Rect
                {
                    x = (float)(rect.x + chachedFonts[rect.fontId].Padding) / textureWidth,
                    y = (float)(rect.y + chachedFonts[rect.fontId].Padding) / textureHeight,
                    width = (float)(rect.width - chachedFonts[rect.fontId].Padding * 2f) / textureWidth,
                    height = (float)(rect.height - chachedFonts[rect.fontId].Padding * 2f) / textureHeight,
                };

                if (!uvs.ContainsKey(rect.fontId))
                {
                    uvs[rect.fontId] = new Dictionary<uint, Rect>();
                }
                // Add would throw on a repeated glyph index, which the per-font check above rules
                // out.
                uvs[rect.fontId].Add(rect.glyphIndex, uvRect);
            }

            this.UVs = uvs;

            _textureWidth = textureWidth;
            _textureHeight = textureHeight;
            _textureData = texData;
        }

        /// <summary>
        /// Uploads the bytes as an unmipped, clamped, point-sampled Alpha8 texture, then creates
        /// SharedMaterial from it. The byte array is released afterwards, so the pixels then live
        /// only in Atlas.
        /// </summary>
        public void BuildTexture()
        {
            var tex = new Texture2D(_textureWidth, _textureHeight, TextureFormat.Alpha8, mipChain: false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Point;
            tex.LoadRawTextureData(_textureData);
            tex.Apply();
            Atlas = tex;
            _textureData = null;

            SharedMaterial = CreateMaterial(Shader.Find("Lyric Speaker/SDF (Alpha)"));
        }

        /// <summary>
        /// Passes the atlas pixel size as _Width and _Height; Atlas must already exist.
        /// </summary>
        public Material CreateMaterial(Shader shader)
        {
            var material = new Material(shader) { mainTexture = Atlas };
            material.SetFloat("_Width", Atlas.width);
            material.SetFloat("_Height", Atlas.height);
            return material;
        }

        /// <summary>
        /// Copies handed out through Material are not destroyed here; they belong to their callers.
        /// </summary>
        public void Destroy()
        {
            UnityEngine.Object.Destroy(Atlas);
            Atlas = null;
            UnityEngine.Object.Destroy(SharedMaterial);
            SharedMaterial = null;
            UVs = null;
            CharFontOptionMap = null;
            FontOptions = null;
            Fonts = null;
        }

        /// <summary>
        /// Carries the font and glyph indices through the packer so each placed rect can be traced
        /// back to its bitmap.
        /// </summary>
        private struct GlyphRect : RectPacker.IRect
        {
            public uint glyphIndex { get; set; }
            public int fontOptionId { get; set; }
            public int fontId { get; set; }
            public int x { get; set; }
            public int y { get; set; }
            public int width { get; set; }
            public int height { get; set; }
        }

        /// <summary>
        /// The checks run in order and the first match wins. Any non-digit up to U+00FF is
        /// Alphabet, then come the Kanji ranges, then any char.IsDigit character, then the Kana
        /// ranges; everything else is Other.
        /// </summary>
        public static CharType getStringType(char c)
        {
            CharType result;
            if (IsAlphabet(c))
            {
                result = CharType.Alphabet;
            }
            else if (IsKanji(c))
            {
                result = CharType.Kanji;
            }
            else if (char.IsDigit(c))
            {
                result = CharType.Number;
            }
            else if (IsKana(c))
            {
                result = CharType.Kana;
            }
            else
            {
                result = CharType.Other;
            }
            return result;
        }

        /// <summary>
        /// Space, punctuation and Latin-1 letters all count, since below U+0100 only digits are
        /// excluded.
        /// </summary>
        public static bool IsAlphabet(char c)
        {
            return !char.IsDigit(c) && c <= '\u00ff';
        }

        public static bool IsKana(char c)
        {
            return ('\u3041' <= c && c <= '\u309f')
            || '\u30fc' == c || '\u30a0' == c
            || ('\u30a0' <= c && c <= '\u30ff')
            || ('\u31f0' <= c && c <= '\u31ff')
            || ('\u3099' <= c && c <= '\u309c')
            || ('\uff65' <= c && c <= '\uff9f');
        }

        public static bool IsKanji(char c)
        {
            return ('\u4e00' <= c && c <= '\u9fcf')
            || ('\uf900' <= c && c <= '\ufaff')
            || ('\u3400' <= c && c <= '\u4dbf');
        }

    }
}
