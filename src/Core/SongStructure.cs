// The song structure of a lyric file: beats and repeated segments (choruses).
namespace LyricSpeaker.Core {
    public class BeatInfo {
        // Seconds from the start of the song.
        public float Time { get; set; }
        public int CountsInBar { get; set; }
        // Position in the bar; Count % CountsInBar == 1 starts a bar.
        public int Count { get; set; }

        public override string ToString() {
            return string.Format("[BeatInfo Time={0}, Count={1}/{2}]", Time, Count, CountsInBar);
        }
    }

    public class SegmentInfo {
        public bool IsChorus { get; set; }
        public int Index { get; set; }
        // Seconds from the start of the song.
        public float Start { get; set; }
        public float End { get; set; }

        public override string ToString() {
            return string.Format("[SegmentInfo Index={0}, IsChorus={1}, Start={2}, End={3}]", Index, IsChorus, Start, End);
        }
    }
}
