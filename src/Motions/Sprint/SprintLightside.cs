/*
 * Sprint variant whose Init calls the parameterless base Init, then Build with inverted true,
 * which turns NoiseMesh.Inverted on for the noise mesh.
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
    /// <summary>
    /// 単語ごとに画面が切り替わるモード
    /// </summary>
    public class SprintLightside : Sprint {

		public override void Init(LyricData data) {
            base.Init();
            Build(data, true);
		}
    }
}
