// The kinds of lyric data and of the events the Sequencer fires from them.
namespace LyricSpeaker.Core {
    // Cast from the "type" number of the lyric file.
    public enum LyricType {
        Text = 1,
        LineSync = 2,
        CharacterSync = 3
    }

    // The order breaks ties between beat and segment events at the same time (Sequencer).
    public enum LyricEventType {
        SegmentStart,
        SegmentEnd,
        LineStart,
        LineEnd,
        WordStart,
        WordEnd,
        CharacterStart,
        CharacterEnd,
        Beat
    }
}
