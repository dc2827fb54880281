// The font tool: writes the placeholder fonts where the settings file's FontDirectoryPaths points (or into the
// directory given as the first argument).
using System;
using System.IO;
using LyricSpeaker.Core;

namespace LyricSpeaker.FontTool {
    public static class Program {
        public static int Main(string[] args) {
            string directory;
            if (args.Length > 0) {
                directory = args[0];
            } else {
                Config.Load(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "config", "mac.yaml"));
                directory = Config.General.FontDirectoryPaths[0];
            }
            var paths = PlaceholderFonts.WriteAll(directory);
            Console.WriteLine("{0} placeholder fonts written to {1}", paths.Count, directory);
            return 0;
        }
    }
}
