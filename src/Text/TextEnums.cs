// Anchors, alignments and character classes used to build and lay out lyric text meshes.
namespace LyricSpeaker.Text {
    // The point of a text line's bounds placed at its origin (TopLeft is the default everywhere).
    public enum LyricTextMeshOrigin {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    /// <summary>
    /// Placement of each line about the origin; the track time uses Right so that its text ends at
    /// the screen's right margin.
    /// </summary>
    public enum HorizontalAlign {
        Left,
        Center,
        Right
    }

    // Baseline (the default) leaves the text on its baseline.
    public enum VerticalAlign {
        Baseline,
        Top,
        Middle,
        Bottom
    }

    // Selects a font option per character; Default (0) is the option for every class without its own.
    public enum CharType {
        Default,
        Alphabet,
        Number,
        Kana,
        Kanji,
        Other
    }
}
