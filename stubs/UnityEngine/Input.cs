// Stand-in for UnityEngine.Input and KeyCode (Unity is not part of this build): keys are typed names, no keyboard.
// A name comes from EngineLoop.PressKey or, under EngineLoop.Run, a line of standard input; the key is down (and held)
// during the next frame and up the frame after.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine {
    public enum KeyCode {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304
    }

    public static class Input {
        private static readonly ConcurrentQueue<string> _typed = new ConcurrentQueue<string>();
        private static HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _up = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) {
            return _down.Contains(key);
        }

        public static bool GetKeyDown(string name) {
            KeyCode key;
            return TryParse(name, out key) && GetKeyDown(key);
        }

        public static bool GetKey(KeyCode key) {
            return _down.Contains(key);
        }

        public static bool GetKey(string name) {
            KeyCode key;
            return TryParse(name, out key) && GetKey(key);
        }

        public static bool GetKeyUp(KeyCode key) {
            return _up.Contains(key);
        }

        public static bool GetKeyUp(string name) {
            KeyCode key;
            return TryParse(name, out key) && GetKeyUp(key);
        }

        // Any thread.
        internal static void Type(string name) {
            _typed.Enqueue(name);
        }

        // Start of a frame: the keys typed since the last frame go down, last frame's keys go up.
        internal static void NextFrame() {
            var down = new HashSet<KeyCode>();
            string name;
            while (_typed.TryDequeue(out name)) {
                KeyCode key;
                if (TryParse(name, out key)) {
                    down.Add(key);
                } else {
                    Debug.LogWarning("Input: unknown key name '" + name + "'");
                }
            }
            _up = _down;
            _up.ExceptWith(down);
            _down = down;
        }

        internal static void Reset() {
            string name;
            while (_typed.TryDequeue(out name)) {
            }
            _down = new HashSet<KeyCode>();
            _up = new HashSet<KeyCode>();
        }

        // Unity's key names ("a", "1", "space", "escape", "return", "up", "left shift"...), any case; also KeyCode names.
        internal static bool TryParse(string name, out KeyCode key) {
            key = KeyCode.None;
            if (name == null) {
                return false;
            }
            var n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && ((n[0] >= 'a' && n[0] <= 'z') || (n[0] >= '0' && n[0] <= '9'))) {
                key = (KeyCode)n[0];
                return true;
            }
            switch (n) {
                case "esc":
                    key = KeyCode.Escape;
                    return true;
                case "enter":
                    key = KeyCode.Return;
                    return true;
                case "up":
                    key = KeyCode.UpArrow;
                    return true;
                case "down":
                    key = KeyCode.DownArrow;
                    return true;
                case "left":
                    key = KeyCode.LeftArrow;
                    return true;
                case "right":
                    key = KeyCode.RightArrow;
                    return true;
            }
            return Enum.TryParse(n.Replace(" ", ""), true, out key) && key != KeyCode.None && Enum.IsDefined(typeof(KeyCode), key);
        }
    }
}
