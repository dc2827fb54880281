/*
 * Holds tuning values for the Happy motions: letter spacing, event offset, gap thresholds, the
 * delay before the wait motion, the default word time and the cap on extra line time.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
    public class HpyConf
    {
        /// <summary>
        /// Happy.Init multiplies this by 1000 to get tracking for "ja" lyrics; fontSpaceNoJa does
        /// the same for others.
        /// </summary>
        public const float fontSpace = 0.16f / 1.0f;
        public const float fontSpaceNoJa = 0.10f / 1.0f;
        public const float markerBaseWidth = 30f;

        // 線のスピードで歌詞のイベントが変化するので調整
        public static float eventOffset = 0.5f;

        // 歌詞と歌詞の間が何秒あいた時にwaitモーションにするかどうか
        public const float waitTime = 4.0f;
        // 歌詞と歌詞の間が何秒あいた時にwaitモーションに入る前に歌詞を消す
        public const float waitTime2 = 6.0f;
        // 何秒遅らせて消すか
        public const float defferedTime = 2.0f;

        // 行中の単語デフォルトの秒数
        public const float defaultWordTime = 0.5f;

        // 行時間の上限
        public const float lineAddTimeMax = 2.0f;
    }
}
