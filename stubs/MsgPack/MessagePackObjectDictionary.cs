// Stand-in for MsgPack-Cli's MessagePackObjectDictionary (MsgPack-Cli is not part of this build): a decoded msgpack map.
using System.Collections.Generic;

namespace MsgPack {
    public class MessagePackObjectDictionary {
        private readonly Dictionary<MessagePackObject, MessagePackObject> _entries = new Dictionary<MessagePackObject, MessagePackObject>();

        // A missing key throws KeyNotFoundException; a string converts to a key implicitly.
        public MessagePackObject this[MessagePackObject key] {
            get { return _entries[key]; }
            set { _entries[key] = value; }
        }

        public int Count {
            get { return _entries.Count; }
        }

        public bool ContainsKey(MessagePackObject key) {
            return _entries.ContainsKey(key);
        }

        public override string ToString() {
            var parts = new List<string>();
            foreach (var pair in _entries) {
                parts.Add(pair.Key + ": " + pair.Value);
            }
            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
