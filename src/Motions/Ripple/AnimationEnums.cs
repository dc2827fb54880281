/*
 * Shared Ripple enumerations: four screen quadrants, six start keys (four corners and two side
 * centres), two circle sizes and two axes for arranging circles.
 */
namespace LyricSpeaker.Motions.Ripple
{
    /// <summary>
    /// 円が出現する画面の区域 (BaseCircle.InitRandomPosition)
    /// </summary>
    public enum RandomStartPosArea
    {
        RightTop,
        RightBottom,
        LeftBottom,
        LeftTop
    }

    /// <summary>
    /// 整列した円の開始位置のキー
    /// </summary>
    public enum STARTPOS_KEY
    {
        LEFTUP,
        LEFTDOWN,
        RIGHTUP,
        RIGHTDOWN,
        LEFTCENTER,
        RIGHTCENTER
    }

    /// <summary>
    /// 一列に並べる円の大きさ
    /// </summary>
    public enum AligneLineType
    {
        LARGE,
        SMALL
    }

    /// <summary>
    /// 円を並べる向き
    /// </summary>
    public enum RECT_DIRECTION
    {
        HORIZONTAL,
        VERTICAL
    }
}
