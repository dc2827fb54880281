/*
 * Lays out a line's words as a vertical stack and keeps them alive for the line's time.
 */
using System.Collections.Generic;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple
{
    public class TestMotion : BaseMotion
    {
        private LyricTextMesh _text; //文字列を保持しているGameObject
        private CircleFillDotMesh filldotCircle;
        private ExtendTextMeshs _extendTextMeshs;
        private List<ExtendWord> _words;
        public override void Init(LyricTextMesh text, AnimationManager animationManager, ExtendTextMeshs extendTextMeshs)
        {
            _words = extendTextMeshs.Words;
            _text = text;
            _text.gameObject.layer = this.gameObject.layer;
            _text.Color = Color.white;
            _text.transform.SetParent(transform);
            // Line time runs to the next line's start, or uses the final line's own duration.
            Duration = text.Element.Next != null ? text.Element.Next.Start - text.Element.Start : text.Element.Duration;

            var position = 400f;

            // Word rows start 400 units up and step down 250 each: 400, 150 and −100 for three
            // words.
            foreach (var w in _words)
            {
                w.UpdatePosition(new Vector3(0f, position, 0f), 400f, 200f, 60f, MultipleLineStyle.LeftCenterRight);
                position -= 250f;
            }
            // The object is destroyed once that line time has passed.
            LeanTween.delayedCall(gameObject, Duration, (() => { Destroy(gameObject); }));
        }
    }

}
