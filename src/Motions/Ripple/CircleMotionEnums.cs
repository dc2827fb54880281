/*
 * Two enums: one picks how a word split across several lines is arranged, the other how a single
 * line is aligned.
 */
namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// 複数行に分割した単語の並べ方 (ExtendWord.UpdatePosition)
    /// </summary>
    public enum MultipleLineStyle
    {
        LeftCenterRight,
        LeftRight,
        Left,
        Right,
        Center,
        OneLineCenter
    }

    /// <summary>
    /// 一行の揃え方
    /// </summary>
    public enum TextAlignType
    {
        Center,
        Left,
        Right
    }
}
