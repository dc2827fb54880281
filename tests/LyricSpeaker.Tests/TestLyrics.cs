using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using MsgPack;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LyricSpeaker.Tests {
    // Builds lyric files in the msgpack layout that the program reads ({"result": {...}}).
    public static class TestLyrics {

        // A character-synced line: words split at spaces, each character lasting charMs.
        public static Dictionary<string, object> Line3(string text, int startMs, int charMs = 100) {
            // The events are a flat list: "L", 0; per word "W", pos, length, start; per character
            // "C", pos, start, "c", end; then "w", end and finally "l", end. Times are ms from the
            // line start. For example, "Hi you" at 100 ms gives Hi 0-200, you 300-600, line end
            // 700.
            var events = new List<object>();
            int t = 0, pos = 0;
            events.AddRange(new object[] { "L", 0 });
            foreach (var word in text.Split(' ')) {
                events.AddRange(new object[] { "W", pos, word.Length, t });
                for (int i = 0; i < word.Length; i++) {
                    events.AddRange(new object[] { "C", pos + i, t, "c", t + charMs });
                    t += charMs;
                }
                events.AddRange(new object[] { "w", t });
                // Positions index into text, skipping the one space between words.
                pos += word.Length + 1;
                // Each word is followed by a gap of one character length, including the last word,
                // so "l" comes charMs after the last "w".
                t += charMs;
            }
            events.AddRange(new object[] { "l", t });
            return new Dictionary<string, object> { { "start", startMs }, { "text", text }, { "events", events } };
        }

        // A line-synced line: words without timing of their own.
        public static Dictionary<string, object> Line2(string text, int startMs, int durationMs) {
            // Every word, and the line, ends at durationMs, with no character events.
            var events = new List<object> { "L", 0 };
            int pos = 0;
            foreach (var word in text.Split(' ')) {
                events.AddRange(new object[] { "W", pos, word.Length, "w", durationMs });
                pos += word.Length + 1;
            }
            events.AddRange(new object[] { "l", durationMs });
            return new Dictionary<string, object> { { "start", startMs }, { "text", text }, { "events", events } };
        }

        public static Dictionary<string, object> Structure(double[] beats, int countsInBar, params (bool chorus, int startCs, int lengthCs)[] segments) {
            // Each beat is [seconds, 0, countsInBar, count 1..countsInBar], all inside one outer
            // list. Null beats give a null entry.
            var beatList = (beats ?? new double[0]).Select((b, i) => (object)new object[] { b, 0, countsInBar, i % countsInBar + 1 }).ToList();
            // Segment start and length are in centiseconds, with a single start per segment.
            var segmentList = segments.Select((s, i) => (object)new Dictionary<string, object> {
                { "chorus", s.chorus }, { "index", i }, { "segment_length", s.lengthCs }, { "start_frames", new object[] { s.startCs } },
            }).ToList();
            return new Dictionary<string, object> {
                { "beats", beats == null ? null : new object[] { beatList } },
                { "repetitive_segment", segments.Length == 0 ? null : segmentList },
            };
        }

        public static byte[] Pack(int type, IEnumerable<object> lines, Dictionary<string, object> structure = null, string motion = "sad", string lang = "en") {
            var result = new Dictionary<string, object> {
                { "artist", "Artist" }, { "title", "Title" }, { "album", "Album" }, { "duration", 60000 },
                { "lyrics", new Dictionary<string, object> { { "type", type }, { "lang", lang }, { "lines", lines.ToList() } } },
                { "structure", structure },
                { "motion_script", new object[] { new Dictionary<string, object> { { "type", motion }, { "version", "1" }, { "url", "https://example.invalid/" + motion + ".zip" } } } },
            };
            // The program reads everything under the "result" key.
            return MessagePack.MessagePackSerializer.Serialize<object>(new Dictionary<string, object> { { "result", result } });
        }

        // As MainController reads a decrypted lyric file.
        public static LyricData Parse(byte[] bytes) {
            var response = Unpacking.UnpackObject(bytes).Value.AsDictionary()[MessagePackObject.FromObject("result")];
            return LyricData.FromMessagePackObject(response.AsDictionary());
        }
    }
}
