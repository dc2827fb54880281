// Stand-in for UnityEngine's audio (Unity is not part of this build): microphone (a WAV file or silence), clips, sources and listener as sample data.
using System;
using System.IO;

namespace UnityEngine {
    public enum FFTWindow {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5
    }

    public static class AudioSettings {
        // The mixer's rate (Unity's usual default); clips keep their own frequency.
        public static int outputSampleRate {
            get { return 48000; }
        }
    }

    public sealed class AudioClip : Object {
        private readonly int _samples;
        private readonly int _channels;
        private readonly int _frequency;
        private readonly Func<int, int, float> _sample;

        // sample(frame, channel) gives one value for a frame in 0..samples-1.
        internal AudioClip(string name, int samples, int channels, int frequency, Func<int, int, float> sample) {
            this.name = name;
            _samples = samples;
            _channels = channels;
            _frequency = frequency;
            _sample = sample;
        }

        // Frames per channel.
        public int samples {
            get { return _samples; }
        }

        public int channels {
            get { return _channels; }
        }

        public int frequency {
            get { return _frequency; }
        }

        public float length {
            get { return _frequency > 0 ? (float)_samples / _frequency : 0f; }
        }

        // Interleaved samples from frame offsetSamples on, wrapping round to the start of the clip.
        public bool GetData(float[] data, int offsetSamples) {
            if (_samples == 0) {
                return false;
            }
            for (int i = 0; i < data.Length; i++) {
                data[i] = Sample(offsetSamples + i / _channels, i % _channels);
            }
            return true;
        }

        internal float Sample(int frame, int channel) {
            frame %= _samples;
            if (frame < 0) {
                frame += _samples;
            }
            return _sample(frame, channel);
        }
    }

    // One device that "records" the WAV file named by LYRICSPEAKER_MICROPHONE_WAV (16-bit PCM, looped), else silence.
    public static class Microphone {
        private const string DeviceName = "Stand-in Microphone";
        private static Recording _recording;

        private sealed class Recording {
            public AudioClip Clip;
            public float StartTime;
            public bool Loop;
            public int Frequency;
            public int Length;
            public float[] Wav;
            public int WavRate;

            // Frames recorded so far (at most one clip length without loop).
            public long Written {
                get {
                    long written = (long)((Time.realtimeSinceStartup - StartTime) * Frequency);
                    return Loop ? written : Math.Min(written, Length);
                }
            }

            // The clip is a ring buffer: frame i holds the latest recorded frame a with a = i (mod length).
            public float Read(int frame) {
                long last = Written - 1 - frame;
                if (last < 0 || Wav.Length == 0) {
                    return 0f;
                }
                long recorded = frame + last / Length * Length;
                return Wav[recorded * WavRate / Frequency % Wav.Length];
            }
        }

        static Microphone() {
            EngineLoop.Resetting += () => _recording = null;
        }

        public static string[] devices {
            get { return new[] { DeviceName }; }
        }

        // Starts recording into a mono clip of lengthSec seconds; the position advances with Time.realtimeSinceStartup.
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) {
            if (!IsDevice(deviceName)) {
                Debug.LogError("Microphone.Start: unknown device " + deviceName);
                return null;
            }
            if (lengthSec <= 0 || frequency <= 0) {
                Debug.LogError("Microphone.Start: the length and the frequency must be positive");
                return null;
            }
            var recording = new Recording {
                StartTime = Time.realtimeSinceStartup,
                Loop = loop,
                Frequency = frequency,
                Length = lengthSec * frequency
            };
            recording.Wav = ReadWav(Environment.GetEnvironmentVariable("LYRICSPEAKER_MICROPHONE_WAV"), out recording.WavRate);
            recording.Clip = new AudioClip("Microphone", recording.Length, 1, frequency, (frame, channel) => recording.Read(frame));
            _recording = recording;
            return recording.Clip;
        }

        public static void End(string deviceName) {
            if (IsDevice(deviceName)) {
                _recording = null;
            }
        }

        public static bool IsRecording(string deviceName) {
            return IsDevice(deviceName) && _recording != null && (_recording.Loop || _recording.Written < _recording.Length);
        }

        // The frame the recording writes next, in 0..length-1.
        public static int GetPosition(string deviceName) {
            if (!IsDevice(deviceName) || _recording == null || _recording.Length == 0) {
                return 0;
            }
            return (int)(_recording.Written % _recording.Length);
        }

        private static bool IsDevice(string deviceName) {
            return string.IsNullOrEmpty(deviceName) || deviceName == DeviceName;
        }

        // A 16-bit PCM WAV file mixed down to mono; silence (an empty array) without one.
        private static float[] ReadWav(string path, out int rate) {
            rate = 1;
            if (string.IsNullOrEmpty(path)) {
                return new float[0];
            }
            try {
                using (var reader = new BinaryReader(File.OpenRead(path))) {
                    if (new string(reader.ReadChars(4)) != "RIFF") {
                        throw new InvalidDataException("not a RIFF file");
                    }
                    reader.ReadInt32();
                    if (new string(reader.ReadChars(4)) != "WAVE") {
                        throw new InvalidDataException("not a WAVE file");
                    }
                    int channels = 0, bits = 0;
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length) {
                        var id = new string(reader.ReadChars(4));
                        int size = reader.ReadInt32();
                        long next = reader.BaseStream.Position + size + (size & 1);
                        if (id == "fmt ") {
                            int format = reader.ReadInt16();
                            channels = reader.ReadInt16();
                            rate = reader.ReadInt32();
                            reader.ReadInt32();
                            reader.ReadInt16();
                            bits = reader.ReadInt16();
                            if (format != 1 || bits != 16 || channels < 1 || rate < 1) {
                                throw new InvalidDataException("only 16-bit PCM is read");
                            }
                        } else if (id == "data") {
                            if (channels == 0) {
                                throw new InvalidDataException("data before fmt");
                            }
                            var bytes = reader.ReadBytes(size);
                            var mono = new float[bytes.Length / (2 * channels)];
                            for (int i = 0; i < mono.Length; i++) {
                                float sum = 0f;
                                for (int c = 0; c < channels; c++) {
                                    sum += BitConverter.ToInt16(bytes, (i * channels + c) * 2) / 32768f;
                                }
                                mono[i] = sum / channels;
                            }
                            return mono;
                        }
                        reader.BaseStream.Position = next;
                    }
                    throw new InvalidDataException("no data chunk");
                }
            } catch (Exception e) {
                Debug.LogError("Microphone: cannot read " + path + ": " + e.Message);
                rate = 1;
                return new float[0];
            }
        }
    }

    public sealed class AudioSource : Behaviour {
        private bool _playing;
        private float _startTime;
        private int _startSample;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool mute { get; set; }

        /// <summary>
        /// Any value is stored and used as the gain in this stub, whereas Unity clamps a source's
        /// volume to 0..1.
        /// </summary>
        public float volume { get; set; } = 1f;

        // Playback advances with Time.realtimeSinceStartup at the clip's frequency.
        public void Play() {
            if (clip == null) {
                return;
            }
            if (_playing) {
                _startSample = 0;
            }
            _startTime = Time.realtimeSinceStartup;
            _playing = true;
        }

        public void Stop() {
            _playing = false;
            _startSample = 0;
        }

        public bool isPlaying {
            get { return _playing && clip != null && (loop || _startSample + Played < clip.samples); }
        }

        public int timeSamples {
            get {
                if (clip == null || clip.samples == 0) {
                    return 0;
                }
                if (!_playing) {
                    return _startSample;
                }
                long position = _startSample + Played;
                return (int)(loop ? position % clip.samples : Math.Min(position, clip.samples - 1));
            }
            set {
                _startSample = value;
                _startTime = Time.realtimeSinceStartup;
            }
        }

        private long Played {
            get { return (long)((Time.realtimeSinceStartup - _startTime) * clip.frequency); }
        }

        // The last samples.Length samples played on one channel, after volume and mute.
        public void GetOutputData(float[] samples, int channel) {
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || mute || channel < 0 || channel >= clip.channels) {
                return;
            }
            AddOutput(samples, channel, volume);
        }

        // Magnitudes of the first samples.Length bins of the windowed FFT of the last 2 * samples.Length samples played.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) {
            var output = new float[samples.Length * 2];
            GetOutputData(output, channel);
            Spectrum.Compute(output, samples, window);
        }

        // Adds gain times the last output.Length samples of the clip's channel (mono clips feed every channel).
        internal void AddOutput(float[] output, int channel, float gain) {
            long played = Played;
            int n = output.Length;
            int c = Math.Min(channel, clip.channels - 1);
            for (int k = 0; k < n; k++) {
                long back = n - k;
                if (back > played) {
                    continue;
                }
                long frame = _startSample + played - back;
                if (!loop && frame >= clip.samples) {
                    continue;
                }
                output[k] += clip.Sample((int)(frame % clip.samples), c) * gain;
            }
        }
    }

    public sealed class AudioListener : Behaviour {
        public static float volume { get; set; } = 1f;

        // The mix of every playing, enabled, unmuted source.
        public static void GetOutputData(float[] samples, int channel) {
            Array.Clear(samples, 0, samples.Length);
            foreach (var source in FindObjectsOfType<AudioSource>()) {
                if (source.isPlaying && !source.mute) {
                    source.AddOutput(samples, channel, source.volume * volume);
                }
            }
        }

        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) {
            var output = new float[samples.Length * 2];
            GetOutputData(output, channel);
            Spectrum.Compute(output, samples, window);
        }
    }

    internal static class Spectrum {
        // Windowed radix-2 FFT of the signal; spectrum[k] = |X[k]| / sum(window), so a sine of amplitude A on a bin reads about A / 2.
        public static void Compute(float[] signal, float[] spectrum, FFTWindow window) {
            int n = signal.Length;
            if (spectrum.Length < 64 || spectrum.Length > 8192 || (spectrum.Length & (spectrum.Length - 1)) != 0) {
                Debug.LogError("Length of the spectrum data array must be a power of 2 between 64 and 8192.");
                return;
            }
            var re = new double[n];
            var im = new double[n];
            double windowSum = 0;
            for (int i = 0; i < n; i++) {
                double w = Window(window, i, n);
                windowSum += w;
                re[i] = signal[i] * w;
            }
            Transform(re, im);
            for (int k = 0; k < spectrum.Length; k++) {
                spectrum[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / windowSum);
            }
        }

        private static double Window(FFTWindow window, int i, int n) {
            double x = 2 * Math.PI * i / (n - 1);
            switch (window) {
                case FFTWindow.Triangle: return 1 - Math.Abs(2.0 * i / (n - 1) - 1);
                case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(x);
                case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(x);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                default: return 1;
            }
        }

        // In-place iterative Cooley-Tukey FFT; the length is a power of 2.
        private static void Transform(double[] re, double[] im) {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++) {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) {
                    j ^= bit;
                }
                j |= bit;
                if (i < j) {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1) {
                double angle = -2 * Math.PI / len;
                double wr = Math.Cos(angle), wi = Math.Sin(angle);
                for (int start = 0; start < n; start += len) {
                    double cr = 1, ci = 0;
                    for (int k = 0; k < len / 2; k++) {
                        int a = start + k, b = a + len / 2;
                        double br = re[b] * cr - im[b] * ci;
                        double bi = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - br;
                        im[b] = im[a] - bi;
                        re[a] += br;
                        im[a] += bi;
                        double nr = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = nr;
                    }
                }
            }
        }
    }
}
