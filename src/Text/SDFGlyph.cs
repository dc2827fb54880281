/*
 * Holds one glyph's metrics, kerning pairs and raw bitmap as read by ParseBinary; the atlas copies
 * RawBitmap into its texture and uses BitmapRect for size and offsets.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Text
{
    public class SDFGlyph
    {
        public uint GlyphIndex { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public float BearingX { get; private set; }
        public float BearingY { get; private set; }
        public float AdvanceX { get; private set; }
        public Rect BitmapRect { get; private set; }
        public uint BitmapIndex { get; private set; }
        public byte[] RawBitmap { get; private set; }
        public Dictionary<uint, short> Kernings { get; private set; }
        public bool IsVisible => BitmapRect.width >= 1;

        /// <summary>
        /// Reads in a fixed order: the glyph index, then a kerning count and that many pairs of
        /// uint key and short value, then five floats. Next comes the bitmap rect as two signed and
        /// two unsigned 16-bit values, then width times height bitmap bytes; 12 x 16 gives 192. A
        /// repeated kerning key keeps its last value.
        /// </summary>
        public void ParseBinary(BinaryReader reader)
        {
            GlyphIndex = reader.ReadUInt32();
            int kerningCount = reader.ReadInt32();
            var kernings = new Dictionary<uint, short>();
            for (int k = 0; k < kerningCount; k++)
            {
                var key = reader.ReadUInt32();
                var value = reader.ReadInt16();
                kernings[key] = value;
            }
            Kernings = kernings;
            Width = reader.ReadSingle();
            Height = reader.ReadSingle();
            BearingX = reader.ReadSingle();
            BearingY = reader.ReadSingle();
            AdvanceX = reader.ReadSingle();
            BitmapRect = new Rect(
                reader.ReadInt16(),
                reader.ReadInt16(),
                reader.ReadUInt16(),
                reader.ReadUInt16()
            );
            int bitmapSize = (int)(BitmapRect.width * BitmapRect.height);
            RawBitmap = new byte[bitmapSize];
            reader.BaseStream.Read(RawBitmap, 0, bitmapSize);
        }

        public override string ToString()
        {
            return $"Width: {Width}, Height: {Height}, BearingX: {BearingX}, BearingY: {BearingY}, AdvanceX: {AdvanceX}, BitmapRect: {BitmapRect}";
        }

        public void Destroy()
        {
            Kernings = null;
        }
    }
}
