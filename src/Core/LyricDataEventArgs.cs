/*
 * Carries one sequencer event: its type and time, plus the lyric element for line, word and
 * character events, or beat or segment data; ToString shows Type, Time and Element only.
 */
using System;

namespace LyricSpeaker.Core {
    public class LyricEventArgs : EventArgs {
        public LyricEventType Type { get; internal set; }
        public float Time { get; internal set; }
        public LyricElement Element { get; internal set; }
        public BeatInfo Beat { get; internal set; }
        public SegmentInfo Segment { get; internal set; }
        public override string ToString() {
            return string.Format("[LyricEvent Type={0}, Time={1}, Element={2}]", Type, Time, Element);
        }
    }
}
