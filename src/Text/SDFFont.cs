/*
 * Reads an .lsf font file in two stages. The constructor finds the file by name, and LoadHeader
 * reads the metrics plus a table from character code to the file offset of each glyph record;
 * SDFFontCache keeps fonts in this header-only state. Load clones a cached header and runs
 * LoadBody, which parses only the requested characters into CharMap and Glyphs, the maps that
 * GetGlyph, GetKerningValue and GetWhitespaceWidth read.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LyricSpeaker.Core;
using log4net;

namespace LyricSpeaker.Text
{
  /// <summary>
  /// SDFFont data loaded from a font file.
  /// </summary>
  public class SDFFont
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(SDFFont));

    public int Version { get; private set; }
    public string FamilyName { get; private set; }
    public string StyleName { get; private set; }
    public int UnitsPerEM { get; private set; }
    public float Ascender { get; private set; }
    public float Descender { get; private set; }
    public float LineHeight { get; private set; }
    public int PixelSize { get; private set; }
    public int Padding { get; private set; }
    public Dictionary<uint, uint> CharMap { get; private set; }
    public Dictionary<uint, SDFGlyph> Glyphs { get; private set; }

    private string _fontPath;
    private uint[] _charBinaryMap;

    /// <summary>
    /// SDFFontLoader appends this character to every text it loads, so a glyph for it is requested
    /// with every subset.
    /// </summary>
    public static readonly char LAST_RESORT_CHAR = '?';
    public readonly int SUPPORTED_FORMAT = 2;

    public SDFFont() {}

    public SDFFont(string fontName)
    {
      string foundPath;
      if (!FindFont(fontName, out foundPath)) {
        throw new System.ArgumentException(string.Format("Font file doesn't exist. {0}", fontName));
      }
      _fontPath = foundPath;
    }

    public void LoadHeader()
    {
      using (var fs = new FileStream(_fontPath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
        using (var reader = new BinaryReader(fs)) {
          Version = reader.ReadInt32();
          if (Version != SUPPORTED_FORMAT) {
            throw new System.NotSupportedException(string.Format("Format {0} is not supported in this version. (File: {1})", Version, _fontPath));
          }

          FamilyName = reader.ReadString();
          StyleName = reader.ReadString();
          UnitsPerEM = reader.ReadUInt16();
          // Metrics are stored in font units and divided by UnitsPerEM into fractions of an em;
          // for example, a raw ascender of 880 with 1000 units per em gives 0.88.
          Ascender = (float)reader.ReadInt16() / UnitsPerEM;
          Descender = (float)reader.ReadInt16() / UnitsPerEM;
          LineHeight = (float)reader.ReadInt16() / UnitsPerEM;
          PixelSize = reader.ReadInt32();
          Padding = reader.ReadInt32();
          var count = reader.ReadInt32();
          // The table is indexed directly by character code and has 0xfffff slots. A slot left at
          // 0 means the file has no glyph for that code, and LoadBody relies on this.
          _charBinaryMap = new uint[0xfffff];
          for (int i = 0; i < count; i++) {
            var charCode = (uint)reader.ReadUInt64();
            _charBinaryMap[charCode] = reader.ReadUInt32();
          }

          log.InfoFormat("Header loaded: {0}", ToString());
        }
      }
    }

    private void LoadBody(char[] targetChars)
    {
      using (var fs = new FileStream(_fontPath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
        using (var reader = new BinaryReader(fs)) {
          var targetCharMap = new Dictionary<uint, uint>();

          // 対象即のみのディレクトリを作る
          for (int i = 0; i < targetChars.Length; i++) {
            // A char is at most 0xFFFF, so it always falls inside the table. targetChars should
            // hold each character once, because a repeated character with a nonzero offset makes
            // Add throw ArgumentException.
            var charAddress = _charBinaryMap[(uint)targetChars[i]];
            if (charAddress != 0) {
              targetCharMap.Add(targetChars[i], charAddress);
            }
          }

          var glyphMap = new Dictionary<uint, SDFGlyph>(); // key: glyphIndex, value: glyph
          var charMap = new Dictionary<uint, uint>(); // key: charCode, value: glyphIndex

          foreach (KeyValuePair<uint, uint> pair in targetCharMap) {
            var glyph = new SDFGlyph();
            fs.Seek(pair.Value, SeekOrigin.Begin);
            glyph.ParseBinary(reader);

            // Several characters can share one glyph index. The glyph parsed first is kept, and
            // later characters with that index only add their own entry to charMap.
            if (!glyphMap.ContainsKey(glyph.GlyphIndex)) {
              glyphMap.Add(glyph.GlyphIndex, glyph);
            }
            charMap.Add(pair.Key, glyph.GlyphIndex);
          }

          Glyphs = glyphMap;
          CharMap = charMap;
        }
      }
    }

    public static bool FindFont(string fontName, out string foundPath)
    {
      foundPath = null;
      var ext = fontName + ".lsf";
      foreach (string dirPath in Config.General.FontDirectoryPaths) {
        foreach (var path in Directory.GetFiles(dirPath, ext , SearchOption.AllDirectories)) {
          if (File.Exists(path)) {
            foundPath = path;
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Load font from file.
    /// </summary>
    public static SDFFont Load(string fontName, char[] targetChars)
    {
      // Returns null when no .lsf file for fontName is found. Errors from LoadHeader are not
      // caught and reach the caller.
      var font = SDFFontCache.GetFont(fontName);
      if (font == null) {
        return null;
      }

      // need clone to cache body data to the font later.
      font = font.Clone();
      font.LoadBody(targetChars);

      return font;
    }

    public float GetKerningValue(uint leftGlyphIndex, uint rightGlyphIndex)
    {
      SDFGlyph rightGlyph;
      // Kerning pairs are stored on the right glyph, keyed by the left glyph's index. A missing
      // glyph or pair gives 0; otherwise the value is scaled like the metrics, so -50 with 1000
      // units per em gives -0.05.
      if (!Glyphs.TryGetValue(rightGlyphIndex, out rightGlyph)) {
        return 0;
      }

      short kerningValue;
      if (!rightGlyph.Kernings.TryGetValue(leftGlyphIndex, out kerningValue)) {
        return 0;
      }

      return (float)kerningValue / UnitsPerEM;
    }

    public SDFGlyph GetGlyph(char c)
    {
      uint glyphIndex;
      if (!CharMap.TryGetValue(c, out glyphIndex)) {
        return null;
      }
      if (!Glyphs.ContainsKey(glyphIndex)) {
        return null;
      }
      return Glyphs[glyphIndex];
    }

    public float GetWhitespaceWidth()
    {
      var whitespace = GetGlyph(' ');
      if (whitespace == null) {
        return 0;
      }
      return whitespace.AdvanceX;
    }

    public SDFFont Clone()
    {
      // Copies the header and the offset table but not CharMap or Glyphs, so the clone starts
      // without glyphs and running LoadBody on it leaves the source font unchanged.
      return new SDFFont {
        Version = Version,
        FamilyName = FamilyName,
        StyleName = StyleName,
        UnitsPerEM = UnitsPerEM,
        Ascender = Ascender,
        Descender = Descender,
        LineHeight = LineHeight,
        PixelSize = PixelSize,
        Padding = Padding,
        _fontPath = _fontPath,
        _charBinaryMap = (uint[])_charBinaryMap.Clone()
      };
    }

    public void Destroy()
    {
      CharMap = null;
      Glyphs = null;
      _charBinaryMap = null;
    }

    public override string ToString()
    {
      return string.Format("FamilyName: {0}, StyleName: {1}, Ascender: {2}, Descender: {3}, LineHeight: {4}, PixelSize: {5}, Padding: {6}, Glyphs.Count: {7}",
        FamilyName, StyleName, Ascender, Descender, LineHeight, PixelSize, Padding, Glyphs == null ? 0 : Glyphs.Count);
    }
  }
}
