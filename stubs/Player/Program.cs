// Stand-in for the Unity player (the host program): what the engine does at launch for this program's scene, a
// GameObject with MainController (its required components come with it), then the frame loop until Application.Quit.
// The command-line arguments reach MainController through Environment.GetCommandLineArgs.
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Player {
    public static class Program {
        public static void Main() {
            new GameObject("MainController").AddComponent<MainController>();
            EngineLoop.Run();
        }
    }
}
