/*
 * Two tilt directions for a lyric line: raised on the left or raised on the right.
 */
namespace LyricSpeaker.Motions.Tilt
{
    // 行の傾き (BaseMotion.LEFTUP_TILT_ANGLE / RIGHTUP_TILT_ANGLE)
    public enum TiltType
    {
        LEFTUP,
        RIGHTUP
    }
}
