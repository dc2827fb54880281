// Stand-in for UnityEngine.Application (Unity is not part of this build): quit flag for the loop, frame rate setting, folders, log event.
using System;
using System.IO;

namespace UnityEngine {
    public static class Application {
        internal static volatile bool _quitRequested;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Every Debug message (and every exception the loop catches) is passed here.
        public static event LogCallback logMessageReceived;

        // Ends EngineLoop.Run after the current frame.
        public static void Quit() {
            _quitRequested = true;
        }

        public static bool isPlaying {
            get { return true; }
        }

        public static bool isEditor {
            get { return false; }
        }

        // Frames per second for EngineLoop.Run; 60 when <= 0.
        public static int targetFrameRate { get; set; } = -1;

        public static string dataPath {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static string streamingAssetsPath {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        // A folder under the user's data folder ($XDG_DATA_HOME or ~/.local/share), created on demand.
        public static string persistentDataPath {
            get {
                var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(root)) {
                    root = Path.GetTempPath();
                }
                var path = Path.Combine(root, "LyricSpeaker");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) {
            var handler = logMessageReceived;
            if (handler != null) {
                handler(condition, stackTrace, type);
            }
        }

        internal static void Reset() {
            _quitRequested = false;
            targetFrameRate = -1;
        }
    }
}
