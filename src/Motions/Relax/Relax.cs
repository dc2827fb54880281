/*
 * Forwards lyric timing to the current sub-motion: Relax passes each word as it starts. RelaxLine
 * also passes every word of a line when the line starts, after the base handler has created the
 * line mesh.
 */
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Motions.Relax
{
    public class Relax : RelaxBase
    {
        public override void Init (LyricData data)
        {
            base.Init (data);

            _sequencer.WordStart += OnWordStart;
        }

        public override void OnDestroy ()
        {
            _sequencer.WordStart -= OnWordStart;

            base.OnDestroy ();
        }

        void OnWordStart (object sender, LyricEventArgs ev)
        {
            _motion.OnWordStart (ev.Element);
        }
    }

    public class RelaxLine : Relax
    {
        protected override void OnLineStart (object sender, LyricEventArgs ev)
        {
            base.OnLineStart (sender, ev);

            foreach (var child in ev.Element.Children)
                _motion.OnWordStart (child);
        }
    }
}
