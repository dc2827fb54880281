// Part of the rekordbox stand-in: turns a lyric JSON file (the structure of the msgpack that Lyric speaker reads,
// {"result": {...}}) into the encrypted lyric file that rekordbox hands over with /rb/start.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace LyricSpeaker.Rekordbox {
    public static class LyricFile {
        // The key that MainController decrypts lyric files with.
        public const string KEY = "BLOWFISH_KEY_PLACEHOLDER";

        public static byte[] Encrypt(string json) {
            using (var doc = JsonDocument.Parse(json)) {
                var packed = MessagePack.MessagePackSerializer.Serialize<object>(ToObject(doc.RootElement));
                return new Blowfish(KEY).Encrypt(packed);
            }
        }

        public static void Write(string jsonPath, string lyricPath) {
            File.WriteAllBytes(lyricPath, Encrypt(File.ReadAllText(jsonPath)));
        }

        static object ToObject(JsonElement e) {
            switch (e.ValueKind) {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
