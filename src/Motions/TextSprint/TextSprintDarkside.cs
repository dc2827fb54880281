/*
 * Initialises the base TextSprint layer, then builds it from the lyric data, passing false to
 * Build.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.TextSprint
{
	public class TextSprintDarkside : TextSprint
	{
		public override void Init(LyricData data)
		{
			base.Init();
			Build(data, false);
		}
	}
}
