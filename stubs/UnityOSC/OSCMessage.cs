// Stand-in for UnityOSC's OSCMessage (UnityOSC is not part of this build): an address and int32 ('i'), float32 ('f') and string ('s') arguments.
using System;
using System.Collections.Generic;

namespace UnityOSC {
    public sealed class OSCMessage : OSCPacket {
        public OSCMessage(string address) {
            if (string.IsNullOrEmpty(address) || address[0] != '/') {
                throw new ArgumentException("An OSC address starts with '/': " + address);
            }
            _address = address;
        }

        public OSCMessage(string address, object value) : this(address) {
            Append(value);
        }

        public override bool IsBundle() {
            return false;
        }

        public void Append(object value) {
            // Only int, float and string are accepted here; UnityOSC's OSCMessage also takes long,
            // double and byte[] arguments.
            if (!(value is int || value is float || value is string)) {
                throw new ArgumentException("OSC arguments here are int, float or string, not " + (value == null ? "null" : value.GetType().ToString()));
            }
            _data.Add(value);
        }

        public string TypeTag {
            get {
                var tags = new char[_data.Count + 1];
                tags[0] = ',';
                for (int i = 0; i < _data.Count; i++) {
                    tags[i + 1] = _data[i] is int ? 'i' : _data[i] is float ? 'f' : 's';
                }
                return new string(tags);
            }
        }

        public override byte[] Pack() {
            var bytes = new List<byte>();
            WriteString(bytes, _address);
            WriteString(bytes, TypeTag);
            foreach (var value in _data) {
                if (value is int i) {
                    WriteInt(bytes, i);
                }
                else if (value is float f) {
                    WriteInt(bytes, BitConverter.SingleToInt32Bits(f));
                }
                else {
                    WriteString(bytes, (string)value);
                }
            }
            return bytes.ToArray();
        }

        public override string ToString() {
            return _address + " " + string.Join(" ", _data);
        }
    }
}
