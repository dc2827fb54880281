// Stand-in for the program's font art: writes blank placeholder fonts in the .lsf format that SDFFont reads, one for
// every name in FontNames, with box metrics and empty bitmaps for ASCII, Latin-1, punctuation, kana and the CJK ideographs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LyricSpeaker.Text;

namespace LyricSpeaker.FontTool {
    /// <summary>
    /// Writes one blank font file, named with .lsf, for each distinct string held by the public
    /// static fields of FontNames. Write puts out the header and then skips 12 bytes per character,
    /// enough for a ulong code and a uint offset. It then writes the four shared glyph records and
    /// seeks back to fill in each character's entry with the offset of its kind's record, because
    /// those offsets are known only once the glyphs are written. Every bitmap is all zero bytes.
    /// </summary>
    public static class PlaceholderFonts {
        const int FORMAT = 2;
        const int UNITS_PER_EM = 1000;
        const int PIXEL_SIZE = 32;
        const int PADDING = 4;

        // One glyph record per kind of character: every character of a kind points to it.
        struct Box {
            public uint GlyphIndex;
            public float Width, Height, BearingX, BearingY, AdvanceX;
        }

        static readonly Box SPACE = new Box { GlyphIndex = 1, AdvanceX = 0.3f };
        static readonly Box WIDE_SPACE = new Box { GlyphIndex = 2, AdvanceX = 1.0f };
        static readonly Box NARROW = new Box { GlyphIndex = 3, Width = 0.5f, Height = 0.7f, BearingX = 0.05f, BearingY = 0.7f, AdvanceX = 0.6f };
        static readonly Box WIDE = new Box { GlyphIndex = 4, Width = 0.9f, Height = 0.9f, BearingX = 0.05f, BearingY = 0.8f, AdvanceX = 1.0f };

        public static IEnumerable<string> Names() {
            return typeof(FontNames).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (string)f.GetValue(null)).Distinct();
        }

        // Writes every font into the directory; returns the paths written.
        public static List<string> WriteAll(string directory) {
            Directory.CreateDirectory(directory);
            var paths = new List<string>();
            foreach (var name in Names()) {
                var path = Path.Combine(directory, name + ".lsf");
                Write(path, name);
                paths.Add(path);
            }
            return paths;
        }

        static Box KindOf(int c) {
            if (c == 0x20 || c == 0xA0) return SPACE;
            if (c == 0x3000) return WIDE_SPACE;
            if (c < 0x100) return NARROW;
            return WIDE;
        }

        static IEnumerable<int> Chars() {
            for (int c = 0x20; c < 0x7F; c++) yield return c;
            for (int c = 0xA0; c < 0x100; c++) yield return c;
            for (int c = 0x2010; c < 0x2028; c++) yield return c;   // general punctuation (dashes, quotes)
            for (int c = 0x3000; c < 0x3100; c++) yield return c;   // CJK punctuation, hiragana, katakana
            for (int c = 0x4E00; c < 0xA000; c++) yield return c;   // CJK ideographs
            for (int c = 0xFF01; c < 0xFF5F; c++) yield return c;   // full-width forms
        }

        static void Write(string path, string name) {
            var chars = Chars().ToList();
            var boxes = new[] { SPACE, WIDE_SPACE, NARROW, WIDE };
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(stream)) {
                writer.Write(FORMAT);
                writer.Write(name);
                writer.Write("Regular");
                writer.Write((ushort)UNITS_PER_EM);
                writer.Write((short)800);
                writer.Write((short)-200);
                writer.Write((short)1200);
                writer.Write(PIXEL_SIZE);
                writer.Write(PADDING);
                writer.Write(chars.Count);
                var entries = stream.Position;
                stream.Position += chars.Count * 12L;

                var offsets = new Dictionary<uint, uint>();
                foreach (var box in boxes) {
                    offsets[box.GlyphIndex] = (uint)stream.Position;
                    WriteGlyph(writer, box);
                }

                stream.Position = entries;
                foreach (var c in chars) {
                    writer.Write((ulong)c);
                    writer.Write(offsets[KindOf(c).GlyphIndex]);
                }
            }
        }

        static void WriteGlyph(BinaryWriter writer, Box box) {
            int width = (int)(box.Width * PIXEL_SIZE) + PADDING * 2;
            int height = (int)(box.Height * PIXEL_SIZE) + PADDING * 2;
            writer.Write(box.GlyphIndex);
            writer.Write(0);    // no kerning pairs
            writer.Write(box.Width);
            writer.Write(box.Height);
            writer.Write(box.BearingX);
            writer.Write(box.BearingY);
            writer.Write(box.AdvanceX);
            writer.Write((short)(box.BearingX * PIXEL_SIZE));
            writer.Write((short)(box.BearingY * PIXEL_SIZE));
            writer.Write((ushort)width);
            writer.Write((ushort)height);
            writer.Write(new byte[width * height]);
        }
    }
}
