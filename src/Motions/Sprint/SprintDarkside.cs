/*
 * Sprint variant whose Init calls the parameterless base Init, then Build with inverted false,
 * leaving NoiseMesh.Inverted off.
 */
using Stateless;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Rendering;
using LyricSpeaker.Graphics;
using RSG;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Sprint {
    public class SprintDarkside : Sprint {

		public override void Init(LyricData data) {
            base.Init();
            Build(data, false);
		}
    }
}
