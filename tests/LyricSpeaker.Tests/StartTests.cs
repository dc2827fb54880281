/*
 * Runs the whole program through RunningProgram and checks its behaviour from outside. Each test
 * first waits for the program's ready message. It then sends start, seek, stop, setting and
 * heartbeat messages over OSC, or presses keys. Results are read from live objects found by name
 * or type, from Unity settings, from the log file and from the engine loop's quit flag.
 */
using System.IO;
using System.Linq;
using LyricSpeaker.Audio;
using LyricSpeaker.Core;
using LyricSpeaker.MotionScript;
using LyricSpeaker.Net;
using LyricSpeaker.Text;
using LyricSpeaker.UI;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests {
    public class StartTests {

        /// <summary>
        /// Lines start at 1 s, 3 s and 8 s, and the file names the shout motion itself.
        /// </summary>
        static byte[] ThreeLines() {
            return TestLyrics.Pack(3, new object[] {
                TestLyrics.Line3("first line", 1000),
                TestLyrics.Line3("second line", 3000),
                TestLyrics.Line3("third line", 8000),
            }, motion: "shout");
        }

        [Fact]
        public void StartupTellsRekordboxItIsReadyAndShowsConnected() {
            using (var program = new RunningProgram()) {
                // Waits for a second heartbeat so that at least one heartbeat interval has passed.
                // By then "/ls/ready" must be the very first packet received.
                Assert.True(program.StepUntil(() => program.Addresses().Count(a => a == "/rb/heartbeat") >= 2, 5f));

                Assert.Equal("/ls/ready", program.Addresses().First());
                var heartbeat = program.Received.First(p => p.Address == "/rb/heartbeat");
                Assert.Equal(new object[] { "LyricSpeaker", 0 }, heartbeat.Data);
                Assert.Contains(RunningProgram.Live<SDFTextMesh>(),
                    t => t.Text == "Connected to “rekordbox”." && t.gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void ShoutScriptShowsEachLineFollowsTheClockAndStops() {
            using (var program = new RunningProgram()) {
                Assert.True(program.StepUntil(() => program.Addresses().Contains("/ls/ready"), 3f));
                program.Start("shout", ThreeLines(), 12000);

                Assert.True(program.StepUntil(() => RunningProgram.Shows("first line")));
                Assert.NotNull(RunningProgram.Live<ScriptingLyricLayer>().Single());

                // a seek past the second line skips it
                program.Send("/rb/current-time", 8200);
                // Set on any frame, so even a brief display of the skipped line fails the test.
                bool secondShown = false;
                Assert.True(program.StepUntil(() => {
                    secondShown |= RunningProgram.Shows("second line");
                    return RunningProgram.Shows("third line");
                }, 3f));
                Assert.False(secondShown);

                program.Send("/rb/stop");
                Assert.True(program.StepUntil(() => !RunningProgram.Live<ScriptingLyricLayer>().Any(), 3f));
            }
        }

        [Fact]
        public void VisualizerRunsWithoutALyricFileAndForAnUnknownType() {
            using (var program = new RunningProgram()) {
                Assert.True(program.StepUntil(() => program.Addresses().Contains("/ls/ready"), 3f));
                // The motion type and lyric path here are not usable, and the program still falls
                // back to the Inst1 visualizer.
                program.Send("/rb/start", "sad", "/nonexistent/lyric", 10000, 0);
                Assert.True(program.StepUntil(() => RunningProgram.Live<Motions.Inst1.Inst1>().Any(), 3f));

                var mesh = RunningProgram.Live<Motions.Inst1.Inst1>().Single().GetComponent<MeshFilter>().sharedMesh;
                program.Send("/rb/current-time", 500);
                program.Step(0.5f);
                // The vertex array is read before and after another half second, and the two
                // arrays must differ, which shows that the visualizer keeps updating once the time
                // is set.
                var before = mesh.vertices;
                program.Step(0.5f);
                Assert.NotEmpty(before);
                Assert.NotEqual(before, mesh.vertices);

                program.Start("no-such-motion", ThreeLines(), 10000);
                // A further heartbeat shows that the program kept running after the unknown motion
                // type. Only the existing visualizer remains, and no scripting layer is created.
                Assert.True(program.StepUntil(() => program.Addresses().Count(a => a == "/rb/heartbeat") >= 3, 3f));
                Assert.Single(RunningProgram.Live<Motions.Inst1.Inst1>());
                Assert.Empty(RunningProgram.Live<ScriptingLyricLayer>());
            }
        }

        [Fact]
        public void LimitedLyricsAreMaskedPastTheAllowedShare() {
            using (var program = new RunningProgram()) {
                Assert.True(program.StepUntil(() => program.Addresses().Contains("/ls/ready"), 3f));
                // 31 characters allow 5
                program.Start("shout", ThreeLines(), 12000, limited: true);

                // Only the first five characters survive, so the first line appears under the
                // masked name and never under its full text.
                Assert.True(program.StepUntil(() => RunningProgram.Shows("first****")));
                Assert.False(RunningProgram.Shows("first line"));
            }
        }

        [Fact]
        public void HeartbeatsKeepItAliveAndRekordboxSettingsApply() {
            using (var program = new RunningProgram()) {
                Assert.True(program.StepUntil(() => program.Addresses().Contains("/ls/ready"), 3f));
                program.Send("/rb/timescale", 0.5f);
                program.Send("/rb/fps", 100);
                program.Send("/rb/bpm", 128);
                Assert.True(program.StepUntil(() => MicrophoneInput.BPM == 128, 3f));
                Assert.Equal(0.5f, Time.timeScale);
                // Sending 100 leaves the target frame rate at 60, while 24 is applied.
                Assert.Equal(60, Application.targetFrameRate);
                program.Send("/rb/fps", 24);
                Assert.True(program.StepUntil(() => Application.targetFrameRate == 24, 3f));

                // Twelve heartbeats about one stepped second apart outlast the timeout without a
                // quit, because each one resets the wait.
                for (int i = 0; i < 12; i++) {
                    program.Send("/rb/heartbeat");
                    program.StepUntil(() => false, 1f);
                }
                Assert.False(EngineLoop.QuitRequested);

                // With no more heartbeats, stepping past the timeout plus a margin must request a
                // quit.
                program.Step(Config.General.HeartbeatTimeout + 1.5f);
                Assert.True(EngineLoop.QuitRequested);
            }
        }

        [Fact]
        public void KeysToggleDebugInfoDumpTheTreeSetTheOverrideAndQuit() {
            using (var program = new RunningProgram()) {
                Assert.True(program.StepUntil(() => UIManager.Instance != null && UIManager.Instance.DebugInfo != null, 3f));
                var debugInfo = UIManager.Instance.DebugInfo.gameObject;
                var shown = debugInfo.activeSelf;

                // Each key press is followed by one frame so that it is handled before the check.
                EngineLoop.PressKey("space");
                program.Step(RunningProgram.FRAME);
                Assert.NotEqual(shown, debugInfo.activeSelf);

                EngineLoop.PressKey("x");    // no meaning: nothing happens
                // Key 1 sets the override to depressed, and key 0 clears it to null.
                EngineLoop.PressKey("1");
                program.Step(RunningProgram.FRAME);
                Assert.Equal("depressed", LyricLoader.MotionScriptOverride.TypeName);
                EngineLoop.PressKey("0");
                program.Step(RunningProgram.FRAME);
                Assert.Null(LyricLoader.MotionScriptOverride);

                EngineLoop.PressKey("d");
                program.Step(RunningProgram.FRAME);
                // Key d dumps the object tree to the log. The override messages from keys 1 and 0
                // must also be in the log.
                var log = File.ReadAllText(RunningProgram.LogPath);
                Assert.Contains("Override motion type to", log);
                Assert.Contains("Disable overriding motion type", log);
                Assert.Contains("─✔StatusLayer", log);
                Assert.False(EngineLoop.QuitRequested);

                // Escape is the key that requests a quit, after all the other keys left the flag
                // unset.
                EngineLoop.PressKey("escape");
                program.Step(RunningProgram.FRAME);
                Assert.True(EngineLoop.QuitRequested);
            }
        }
    }
}
