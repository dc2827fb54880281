// setTimeout/setInterval for the program and Lua scripts, on game time (Time.time), run by a hidden driver each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker {
    public static class Timer {
        class Entry {
            public float Due;
            public float Interval;
            public bool Repeat;
            public Action Callback;
        }

        class Driver : MonoBehaviour {
            void Update() {
                Tick();
            }
        }

        static readonly Dictionary<int, Entry> _entries = new Dictionary<int, Entry>();
        static int _lastId;
        static Driver _driver;

        static Timer() {
            EngineLoop.Resetting += Clear;
        }

        public static int SetTimeout(float seconds, Action callback) {
            return Add(seconds, callback, false);
        }

        public static int SetInterval(float seconds, Action callback) {
            return Add(seconds, callback, true);
        }

        // Unknown ids (and -1, "no timer") are ignored.
        public static void ClearTimeout(int id) {
            _entries.Remove(id);
        }

        public static void ClearInterval(int id) {
            _entries.Remove(id);
        }

        static int Add(float seconds, Action callback, bool repeat) {
            if (_driver == null) {
                var go = new GameObject("Timer");
                go.hideFlags = HideFlags.HideAndDontSave;
                _driver = go.AddComponent<Driver>();
            }
            var id = ++_lastId;
            _entries.Add(id, new Entry { Due = Time.time + seconds, Interval = seconds, Repeat = repeat, Callback = callback });
            return id;
        }

        // Each due timer fires at most once a frame; timers set during the tick wait for the next frame.
        static void Tick() {
            var now = Time.time;
            var due = new List<int>();
            foreach (var kv in _entries) {
                if (kv.Value.Due <= now) {
                    due.Add(kv.Key);
                }
            }
            due.Sort();

            foreach (var id in due) {
                Entry entry;
                if (!_entries.TryGetValue(id, out entry)) {
                    continue;   // cleared by an earlier callback
                }
                if (entry.Repeat) {
                    // Missed turns are skipped, not made up.
                    entry.Due += entry.Interval;
                    if (entry.Due <= now) {
                        entry.Due = now + entry.Interval;
                    }
                } else {
                    _entries.Remove(id);
                }
                try {
                    entry.Callback();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        static void Clear() {
            _entries.Clear();
            _driver = null;
        }
    }
}
