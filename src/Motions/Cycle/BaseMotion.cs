/*
 * Base for the per-line motions. Init stores the language flag and the time until the next line
 * starts. ClampedDuration stays equal to that time until a subclass lowers it. OnWordStart and
 * SetLevel do nothing here.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Cycle
{
    /// 一行分のモーションの基底。Cycle が行ごとのコンテナに AddComponent して Init を呼ぶ
    public class BaseMotion : MonoBehaviour
    {
        // 次の行までの時間
        public float Duration { get; protected set; }

        // モーションが実際に動く時間（各モーションが上限を決める）
        public float ClampedDuration { get; protected set; }

        public bool IsLangJa { get; set; }

        public virtual void Init(LyricElement line, SDFFontSubsetAtlas font, bool isLangJa = true)
        {
            IsLangJa = isLangJa;
            // For example, a line starting at 12 s followed by one at 15.5 s gives 3.5. The last
            // line uses its own duration.
            Duration = line.Next != null ? line.Next.Start - line.Start : line.Duration;
            ClampedDuration = Duration;
        }

        public virtual void OnWordStart(LyricElement word)
        {
        }

        public virtual void SetLevel(float level)
        {
        }
    }
}
