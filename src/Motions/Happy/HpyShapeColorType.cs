/*
 * Vertex colour choices; HpyMotionB uses WHITE and GRD_TOP_BOTTOM, HpyMotionC WHITE and BLACK.
 */
namespace LyricSpeaker.Motions.Happy
{
    // シェイプの頂点カラー (GRD_* はグラデーションの向き)
    enum HpyShapeColorType
    {
        GRD_TOP_BOTTOM,
        GRD_BOTTOM_TOP,
        GRD_TOP_RIGHT,
        GRD_TOP_LEFT,
        GRD_BOTTOM_LEFT,
        GRD_BOTTOM_RIGHT,
        BLACK,
        WHITE
    }
}
