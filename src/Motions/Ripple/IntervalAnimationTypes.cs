/*
 * Two enums: one names which intro or interlude animation plays, the other the screen quadrant
 * that randomly spread circles fade in from.
 */
namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// 前奏・間奏のアニメーションの種類 (IntervalAnimationManager)
    /// </summary>
    public enum IntervalAnimationTypes
    {
        IntroA1,
        IntroB,
        IntroC,
        IntroA2
    }

    /// <summary>
    /// RandomSpreadCircles が出現する画面の区域
    /// </summary>
    public enum FadeInRandomCircleArea
    {
        RightTop,
        RightBottom,
        LeftBottom,
        LeftTop
    }
}
