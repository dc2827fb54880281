// Which motion plays a lyric: a built-in motion's name, or a motion script with its version, download URL and local folder.
using System;

namespace LyricSpeaker.Core {
    public class MotionInfo {
        public string TypeName { get; set; }
        public string Version { get; set; }
        public Uri Uri { get; set; }
        // Folder holding the motion script (main.lua); null until it is known.
        public string Directory { get; set; }

        public override string ToString() {
            return string.Format("[MotionInfo TypeName={0}, Version={1}, Uri={2}, Directory={3}]", TypeName, Version, Uri, Directory);
        }
    }
}
