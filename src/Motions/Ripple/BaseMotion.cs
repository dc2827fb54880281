/*
 * Base component for the ripple motions. Subclasses set Duration during Init and may override the
 * word-start and level hooks, which do nothing here. TypeName reports the runtime class name.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple {
    public class BaseMotion : MonoBehaviour {
        /// <summary>
        /// 文字表示時間
        /// </summary>
        public float                Duration    { get; protected set; }                      // 表示時間
        public string               TypeName    => GetType().Name;

        public virtual void Init( LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs = null ) {}
        public virtual void OnWordStart( LyricElement el ) {}
        public virtual void SetLevel( float level ) {}
    }
}
