// Listens to the microphone and publishes its spectrum per band (mean and peak levels) and loudness, every frame.
using System;
using UnityEngine;

namespace LyricSpeaker.Audio {
    public enum BandType {
        FourBand,
        FourBandVisual,
        EightBand,
        TenBand,
        TwentySixBand,
        ThirtyOneBand
    }

    [RequireComponent(typeof(AudioSource))]
    public class MicrophoneInput : MonoBehaviour {
        const int SPECTRUM_SIZE = 1024;
        const int OUTPUT_SIZE = 1024;
        const int SAMPLE_RATE = 48000;
        // How fast a peak level falls back, in level units per second.
        const float PEAK_FALL_SPEED = 0.08f;

        static readonly float[][] CENTER_FREQUENCIES = {
            new float[] { 125, 500, 1000, 2000 },
            new float[] { 250, 400, 600, 800 },
            new float[] { 63, 125, 500, 1000, 2000, 4000, 6000, 8000 },
            new float[] { 31.5f, 63, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 },
            new float[] { 25, 31.5f, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000,
                          1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 },
            new float[] { 20, 25, 31.5f, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000,
                          1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000 }
        };

        // A band spans center / w .. center * w: half an octave each side for octave bands, a sixth for third-octave bands.
        static readonly float[] HALF_BAND_WIDTHS = {
            1.414f, // 2^(1/2)
            1.260f, // 2^(1/3): the visual bands are closer together
            1.414f,
            1.414f,
            1.122f, // 2^(1/6)
            1.122f
        };

        static BandType _bandType = BandType.TenBand;

        public static int BPM { get; set; }

        // How fast the mean levels follow the input (per second); higher is more nervous.
        public static float Sensibility { get; set; } = 8f;

        public static float[] MeanLevels { get; private set; } = new float[CENTER_FREQUENCIES[(int)BandType.TenBand].Length];
        public static float[] PeakLevels { get; private set; } = new float[CENTER_FREQUENCIES[(int)BandType.TenBand].Length];

        // RMS of the input's last samples.
        public static float Loudness { get; private set; }

        // Changing it resizes the level arrays at once (zeros), so readers can index them in the same frame.
        public static BandType BandType {
            get { return _bandType; }
            set {
                if (value == _bandType) {
                    return;
                }
                _bandType = value;
                var count = CENTER_FREQUENCIES[(int)value].Length;
                MeanLevels = new float[count];
                PeakLevels = new float[count];
            }
        }

        AudioSource _source;
        readonly float[] _spectrum = new float[SPECTRUM_SIZE];
        readonly float[] _output = new float[OUTPUT_SIZE];

        void Awake() {
            _source = GetComponent<AudioSource>();
            _source.loop = true;
            _source.clip = Microphone.Start(null, true, 1, SAMPLE_RATE);
        }

        void Update() {
            // Recording starts a little after Microphone.Start: play once samples are there.
            if (_source.clip != null && !_source.isPlaying && Microphone.GetPosition(null) > 0) {
                _source.Play();
            }

            if (_source.isPlaying) {
                _source.GetSpectrumData(_spectrum, 0, FFTWindow.BlackmanHarris);
                _source.GetOutputData(_output, 0);
            } else {
                Array.Clear(_spectrum, 0, _spectrum.Length);
                Array.Clear(_output, 0, _output.Length);
            }

            UpdateLevels(Time.deltaTime);
            UpdateLoudness();
        }

        void OnDestroy() {
            Microphone.End(null);
            Array.Clear(MeanLevels, 0, MeanLevels.Length);
            Array.Clear(PeakLevels, 0, PeakLevels.Length);
            Loudness = 0f;
        }

        void UpdateLevels(float deltaTime) {
            var centers = CENTER_FREQUENCIES[(int)_bandType];
            var halfWidth = HALF_BAND_WIDTHS[(int)_bandType];
            // The spectrum's bins cover 0 Hz .. Nyquist evenly.
            var binWidth = SAMPLE_RATE * 0.5f / SPECTRUM_SIZE;
            var fall = PEAK_FALL_SPEED * deltaTime;
            var keep = Mathf.Exp(-Sensibility * deltaTime);

            for (var band = 0; band < centers.Length; band++) {
                var low = Mathf.Clamp(Mathf.FloorToInt(centers[band] / halfWidth / binWidth), 0, SPECTRUM_SIZE - 1);
                var high = Mathf.Clamp(Mathf.CeilToInt(centers[band] * halfWidth / binWidth), low, SPECTRUM_SIZE - 1);

                var level = 0f;
                for (var bin = low; bin <= high; bin++) {
                    level = Mathf.Max(level, _spectrum[bin]);
                }
                level = Mathf.Clamp01(level);

                PeakLevels[band] = Mathf.Max(PeakLevels[band] - fall, level);
                MeanLevels[band] = level - (level - MeanLevels[band]) * keep;
            }
        }

        void UpdateLoudness() {
            var sum = 0f;
            foreach (var sample in _output) {
                sum += sample * sample;
            }
            Loudness = Mathf.Sqrt(sum / OUTPUT_SIZE);
        }
    }
}
