/*
 * Scales its object with microphone input, after switching MicrophoneInput to eight bands on
 * enable. Each frame it sums the first and last band peaks and normalises against the highest sum
 * seen.
 */
using LyricSpeaker.Audio;
using UnityEngine;

namespace LyricSpeaker.Motions.Relax
{
    class BeatPartice : MonoBehaviour
    {
        float _max;
        float _gain;

        public float scale = 1.2f;

        void OnEnable ()
        {
            MicrophoneInput.BandType = BandType.EightBand;
        }

        void Update ()
        {
            if (MicrophoneInput.BandType != BandType.EightBand)
                return;
            var level = MicrophoneInput.PeakLevels [0] + MicrophoneInput.PeakLevels [7];
            _max = Mathf.Max (_max, level);

            // t runs from 1 to 1 + scale. Rises apply at once, while falls close 20% of the gap
            // per frame: gain 2 and t 1 give 1.8.
            var t = 1 + (Mathf.InverseLerp (0, _max, level) * scale);

            if (t > _gain)
                _gain = t;
            else
                _gain += (t - _gain) * 0.2f;

            transform.localScale = Vector3.one * _gain;
        }

        public static BeatPartice Create (ParticleSystem particle)
        {
            return particle.GetOrAddComponent<BeatPartice> ();
        }
    }
}
