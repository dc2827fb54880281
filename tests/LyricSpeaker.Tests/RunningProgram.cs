/*
 * Starts the program the way its host does, on the engine's stepped clock, and stands in for the
 * controlling side of the OSC link. The server listens on the port the program sends to, and the
 * client sends to the port it listens on. Tests send commands with Send or Start, advance frames
 * with Step or StepUntil, and inspect what was received or which objects are live. The constructor
 * clears static state before it loads the config and creates MainController. Dispose resets the
 * loop, closes the server and resets log4net, so the next instance starts clean.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using LyricSpeaker.Core;
using LyricSpeaker.FontTool;
using LyricSpeaker.Rekordbox;
using UnityEngine;
using UnityOSC;

namespace LyricSpeaker.Tests {
    // The program as the host starts it (a GameObject with MainController, the engine's loop on a stepped clock),
    // with this test in rekordbox's place on the OSC ports of mac.yaml.
    public sealed class RunningProgram : IDisposable {
        /// <summary>
        /// One frame at 30 fps. Both Step and StepUntil advance the clock by exactly this much per
        /// frame.
        /// </summary>
        public const float FRAME = 1f / 30;

        /// <summary>
        /// A concurrent queue, so packets that the server's event enqueues can be read while the
        /// test is stepping.
        /// </summary>
        public readonly ConcurrentQueue<OSCPacket> Received = new ConcurrentQueue<OSCPacket>();
        public MainController Controller { get; private set; }

        readonly OSCServer _rekordbox;
        readonly OSCClient _client;

        public RunningProgram() {
            EngineLoop.Reset();
            // A launch starts with empty statics (Unity reloads the program's domain): the font header cache too.
            ((System.Collections.IDictionary)typeof(Text.SDFFontCache)
                .GetField("_cache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null)).Clear();
            Config.Load(Path.Combine(Application.streamingAssetsPath, "config", "mac.yaml"));
            var fonts = Config.General.FontDirectoryPaths[0];
            // Placeholder fonts are written when the folder is missing or holds fewer .lsf files
            // than there are placeholder names.
            if (!Directory.Exists(fonts) || Directory.GetFiles(fonts, "*.lsf").Length < PlaceholderFonts.Names().Count()) {
                PlaceholderFonts.WriteAll(fonts);
            }
            _rekordbox = new OSCServer(Config.Proxy.OSCSendPort);
            _rekordbox.PacketReceivedEvent += (s, packet) => Received.Enqueue(packet);
            _client = new OSCClient(IPAddress.Loopback, Config.Proxy.OSCReceivePort);
            // Adding MainController starts the program, so this has to come after the config, the
            // fonts and both OSC endpoints are ready.
            Controller = new GameObject("MainController").AddComponent<MainController>();
        }

        public static string LogPath {
            get {
                // The log sits in a Logs folder beside the parent of the first font directory, and
                // its file name ends with the configured screen name.
                return Path.Combine(Directory.GetParent(Config.General.FontDirectoryPaths[0]).FullName, "Logs", "LS-Unity-" + Config.General.ScreenName + ".log");
            }
        }

        public void Send(string address, params object[] args) {
            var message = new OSCMessage(address);
            foreach (var arg in args) {
                message.Append(arg);
            }
            _client.Send(message);
        }

        // Writes the lyric file as rekordbox does and starts it.
        public void Start(string motionType, byte[] lyric, int durationMs, bool limited = false) {
            // The process id in the file name keeps concurrent test processes from overwriting
            // each other's lyric file.
            var path = Path.Combine(Path.GetTempPath(), "lyric-speaker-test-" + Environment.ProcessId + ".lyric");
            File.WriteAllBytes(path, new Blowfish(LyricFile.KEY).Encrypt(lyric));
            // The arguments are the motion type, the encrypted file path, the duration in
            // milliseconds and the limited flag as 1 or 0.
            Send("/rb/start", motionType, path, durationMs, limited ? 1 : 0);
        }

        public void Step(float seconds) {
            // Frames are counted by accumulated float time, so 0.5 s comes to about 15 frames.
            for (float t = 0; t < seconds; t += FRAME) {
                EngineLoop.Step(FRAME);
            }
        }

        // Steps frames until the condition holds; a little real time passes each frame for OSC and font loading.
        public bool StepUntil(Func<bool> condition, float maxSeconds = 10f) {
            for (float t = 0; t < maxSeconds; t += FRAME) {
                // The condition is checked before each frame, and once more after the loop. A
                // condition that first holds after the last frame therefore still returns true.
                // The default of 10 s is about 300 frames.
                if (condition()) {
                    return true;
                }
                // The short real sleep lets OSC packets and background loading arrive. Step does
                // not sleep, so it suits only work that needs no real time.
                Thread.Sleep(2);
                EngineLoop.Step(FRAME);
            }
            return condition();
        }

        public List<string> Addresses() {
            return Received.Select(p => p.Address).ToList();
        }

        public static IEnumerable<T> Live<T>() where T : UnityEngine.Object {
            return UnityEngine.Object.FindObjectsOfType<T>();
        }

        public static bool Shows(string name) {
            // Needs an object with exactly this name that is active in the hierarchy, so a hidden
            // or renamed text does not count.
            return Live<GameObject>().Any(go => go.name == name && go.activeInHierarchy);
        }

        public void Dispose() {
            EngineLoop.Reset();
            // Closing the server frees the port for the next test's program.
            _rekordbox.Close();
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).ResetConfiguration();
        }
    }
}
