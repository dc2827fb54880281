using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    // A built-in motion started through the program's start, as rekordbox starts it, on a song that reaches the
    // motions' branches: several lines, one-word and many-word lines, a chorus, beats, a Japanese line, a long gap.
    public sealed class MotionRun : IDisposable {
        public const int SONG_MS = 40000;

        public readonly RunningProgram Program;
        public readonly List<string> Errors = new List<string>();
        // Names of the text meshes' elements (lines, words, characters) seen active under the motion's layer.
        public readonly HashSet<string> Shown = new HashSet<string>();
        public LyricLayer Layer { get; private set; }
        public float SongTime { get; private set; }

        public static byte[] Song(string lang = "en") {
            return TestLyrics.Pack(3, new object[] {
                TestLyrics.Line3("Hello hello can you hear me", 2000),
                TestLyrics.Line3("Tonight", 6000, 200),
                TestLyrics.Line3("We sing along under the city lights", 8000),
                TestLyrics.Line3("and we dance", 12000),
                TestLyrics.Line3("夜空に 響く 歌声", 15000, 250),
                TestLyrics.Line3("Never let me go", 28000),
                TestLyrics.Line3("Goodbye", 33000, 200),
            }, TestLyrics.Structure(Enumerable.Range(1, 76).Select(i => i * 0.5).ToArray(), 4, (true, 750, 700), (false, 2700, 500)),
            lang: lang);
        }

        public MotionRun(string motion, int seed, byte[] lyric = null) {
            Program = new RunningProgram();
            // Subscribed before the program is stepped, so errors at its startup are collected
            // too.
            Application.logMessageReceived += OnLog;
            Assert.True(Program.StepUntil(() => Program.Addresses().Contains("/ls/ready"), 5f));
            // Seeded after the program is ready and before the motion starts, so the motion's
            // random draws follow the seed.
            UnityEngine.Random.InitState(seed);
            Program.Start(motion, lyric ?? Song(), SONG_MS);
            // Layer is set inside the condition, so it holds the first live LyricLayer once one
            // appears.
            Assert.True(Program.StepUntil(() => (Layer = RunningProgram.Live<LyricLayer>().FirstOrDefault()) != null, 5f));
        }

        void OnLog(string condition, string stackTrace, LogType type) {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) {
                Errors.Add(condition + "\n" + stackTrace);
            }
        }

        // Plays the song up to the time, sending rekordbox's clock each frame and its heartbeat each second. Fonts
        // load on a thread: frames of no time pass until they are in, so that the song does not run ahead of them.
        public void PlayUntil(float seconds) {
            while (SongTime < seconds) {
                // At most 2000 frames of no time, each after 1 ms of sleep.
                for (int i = 0; i < 2000 && RunningProgram.Live<SDFFontLoader>().Any(); i++) {
                    Thread.Sleep(1);
                    EngineLoop.Step(0);
                }
                // The heartbeat goes out on the frame that crosses a whole second, e.g. from 0.99
                // s to past 1.0 s.
                if ((int)(SongTime + RunningProgram.FRAME) > (int)SongTime) {
                    Program.Send("/rb/heartbeat");
                }
                SongTime += RunningProgram.FRAME;
                // The time is sent after it advances and before the frame is stepped, so the frame
                // sees the clock for its own time, cut to whole milliseconds.
                Program.Send("/rb/current-time", (int)(SongTime * 1000));
                EngineLoop.Step(RunningProgram.FRAME);
                foreach (var e in Elements()) {
                    Shown.Add(e.gameObject.name);
                }
            }
        }

        public IEnumerable<LyricTextMeshElement> Elements() {
            if (Layer == null) {
                return Enumerable.Empty<LyricTextMeshElement>();
            }
            return Layer.GetComponentsInChildren<LyricTextMeshElement>().Where(e => e.gameObject.activeInHierarchy);
        }

        // Stops the track; true when the motion's layer is gone.
        public bool Stop() {
            Program.Send("/rb/stop");
            // Layer compares equal to null through Unity's equality once its object is destroyed.
            return Program.StepUntil(() => Layer == null, 5f);
        }

        public void Dispose() {
            // Unsubscribed first, so logs from later runs do not land in this run's Errors.
            Application.logMessageReceived -= OnLog;
            Program.Dispose();
        }
    }
}
