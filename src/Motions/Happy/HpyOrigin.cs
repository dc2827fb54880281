/*
 * Reference points; HpyMotionB and HpyMotionC use CENTER, LEFT and RIGHT.
 */
namespace LyricSpeaker.Motions.Happy
{
    // コンテナやシェイプの基準点
    public enum HpyOrigin
    {
        CENTER,
        TOP_LEFT,
        TOP_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_RIGHT,
        TOP,
        BOTTOM,
        LEFT,
        RIGHT
    }
}
