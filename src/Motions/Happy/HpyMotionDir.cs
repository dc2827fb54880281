/*
 * Four entry directions for characters.
 */
namespace LyricSpeaker.Motions.Happy
{
    // 文字が入ってくる方向
    public enum HpyMotionDir
    {
        TOP,
        BOTTOM,
        LEFT,
        RIGHT
    }
}
