namespace LyricSpeaker.Motions.Tilt
{
    // LineMotion の種類: 背景の雨 (BG) か、文字に付く線 (TYPO) か
    public enum LineType
    {
        /// <summary>
        /// BG lines respawn at a random place whenever their alpha reaches zero.
        /// </summary>
        BG,
        TYPO
    }
}
