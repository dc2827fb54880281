// One node of a lyric's timed text tree (line → words → characters), as LyricData unpacks it and the motions animate it.
namespace LyricSpeaker.Core {
    public enum LyricElementType {
        Line,
        Word,
        Character
    }

    public class LyricElement {
        public LyricElementType Type { get; set; }

        // Position among the parent's children (among the lines for a line).
        public int Index { get; set; }

        // Seconds from the start of the song.
        public float Start { get; set; }
        public float End { get; set; }
        public float Duration { get { return End - Start; } }

        public string Data { get; set; }

        public LyricElement Previous { get; set; }
        public LyricElement Next { get; set; }
        public LyricElement Parent { get; set; }

        // Words of a line, characters of a word; null where the lyric has none (plain text lines, characters).
        public LyricElement[] Children { get; set; }

        public bool IsChorus { get; set; }

        public void ToUpper() {
            if (Data != null) {
                Data = Data.ToUpperInvariant();
            }
            if (Children != null) {
                foreach (var child in Children) {
                    child.ToUpper();
                }
            }
        }

        public void ToLower() {
            if (Data != null) {
                Data = Data.ToLowerInvariant();
            }
            if (Children != null) {
                foreach (var child in Children) {
                    child.ToLower();
                }
            }
        }

        public override string ToString() {
            return string.Format("[LyricElement Type={0}, Index={1}, Start={2}, End={3}, Data=\"{4}\"]", Type, Index, Start, End, Data);
        }
    }
}
