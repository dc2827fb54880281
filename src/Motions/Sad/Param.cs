using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
    /// <summary>
    ///   Sad.Param (Parameter) への近道。サブモーションから Param.EaseBasic のように、
    ///   または using static で EaseBasic のように使う。
    ///   Sad.OnDestroy で Parameter は破棄・再生成されるので、値は保持せず毎回 Sad.Param を読む。
    /// </summary>
    static class Param
    {
        /// <summary>
        /// Reads Sad.Param on every access, so it always returns the Parameter that is current
        /// after Sad.OnDestroy recreates it.
        /// </summary>
        public static AnimationCurve EaseBasic
        {
            get { return Sad.Param.EaseBasic; }
        }

        public static float[] LineDash
        {
            get { return Sad.Param.LineDash; }
        }

        public static Parameter.SpeakerUnit[] SpeakerUnits
        {
            get { return Sad.Param.SpeakerUnits; }
        }
    }
}
