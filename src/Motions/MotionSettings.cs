namespace LyricSpeaker.Motions
{
    /// <summary>
    /// モーションの設定 (Slit / SlitMincho が名前だけ参照する)
    /// </summary>
    public static class MotionSettings
    {
        /// <summary>
        /// フォントの設定 (中身は使われていない)
        /// </summary>
        public class FontSettings
        {
        }
    }
}
