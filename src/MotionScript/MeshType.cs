using LyricSpeaker.Core;

namespace LyricSpeaker.MotionScript
{
    /// <summary>
    /// Kinds of text mesh a TextMeshFacade can hold.
    /// </summary>
    public static class MeshType
    {
        // The whole lyric line (the root LyricTextMesh, not a word or a glyph).
        public const LyricElementType Lyric = LyricElementType.Line;
    }
}
