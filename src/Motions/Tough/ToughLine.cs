using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	public class ToughLine : Tough
	{
		protected override void OnLineStart(object sender, LyricEventArgs ev)
		{
			base.OnLineStart(sender, ev);

			var time = 0f;
			// Word n starts 0.2 s × n after the line. Example: the third word starts at 0.4 s.
			foreach (var word in ev.Element.Children) {
				this.DelayedOnWordStart(sender, word, time);
				time += 0.2f;
			}
		}

		private void DelayedOnWordStart(object sender, LyricElement word, float delay)
		{
			LeanTween.delayedCall(this.gameObject, delay, () => {
				this.OnWordStart(sender, new LyricEventArgs {
					Element = word
				});
			});
		}
	}
}
