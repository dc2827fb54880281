/*
 * Labels Happy sub motions; HpyMotionB and HpyMotionC store B and C.
 */
namespace LyricSpeaker.Motions.Happy
{
    // サブモーションの種類 (WAIT は歌詞の無い間)
    public enum HpyMotionType
    {
        WAIT,
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I
    }
}
