// Stand-in for UnityOSC's OSCPacket (UnityOSC is not part of this build): an OSC 1.0 packet and its big-endian wire format.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityOSC {
    public abstract class OSCPacket {
        protected string _address;
        protected List<object> _data = new List<object>();

        public string Address {
            get { return _address; }
        }

        public List<object> Data {
            get { return _data; }
        }

        // The sender of a received packet (null for packets made here).
        public IPEndPoint From { get; set; }

        public abstract bool IsBundle();

        public abstract byte[] Pack();

        // Bundles ("#bundle") are not read: only messages are.
        public static OSCPacket Unpack(byte[] data) {
            int offset = 0;
            string address = ReadString(data, ref offset);
            // UnityOSC's OSCPacket.Unpack reads a packet that starts with '#' as an OSCBundle
            // instead of throwing.
            if (address == "#bundle") {
                throw new NotSupportedException("OSC bundles are not read");
            }
            var message = new OSCMessage(address);
            if (offset >= data.Length) {
                return message;
            }
            string tags = ReadString(data, ref offset);
            if (!tags.StartsWith(",")) {
                throw new FormatException("OSC type tags must start with ',': " + tags);
            }
            for (int i = 1; i < tags.Length; i++) {
                switch (tags[i]) {
                    case 'i':
                        message.Append(ReadInt(data, ref offset));
                        break;
                    case 'f':
                        message.Append(BitConverter.Int32BitsToSingle(ReadInt(data, ref offset)));
                        break;
                    case 's':
                        message.Append(ReadString(data, ref offset));
                        break;
                    default:
                        throw new NotSupportedException("OSC type tag '" + tags[i] + "' is not read");
                }
            }
            return message;
        }

        private static int ReadInt(byte[] data, ref int offset) {
            if (offset + 4 > data.Length) {
                throw new FormatException("OSC packet ends inside an int32/float32");
            }
            int value = (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
            offset += 4;
            return value;
        }

        private static string ReadString(byte[] data, ref int offset) {
            int end = Array.IndexOf(data, (byte)0, offset);
            if (end < 0) {
                throw new FormatException("OSC string is not null-terminated");
            }
            string s = Encoding.UTF8.GetString(data, offset, end - offset);
            offset = Padded(end + 1);
            return s;
        }

        protected static void WriteInt(List<byte> bytes, int value) {
            bytes.Add((byte)(value >> 24));
            bytes.Add((byte)(value >> 16));
            bytes.Add((byte)(value >> 8));
            bytes.Add((byte)value);
        }

        // UTF-8 bytes, a null terminator, then nulls up to a multiple of 4 bytes.
        protected static void WriteString(List<byte> bytes, string s) {
            bytes.AddRange(Encoding.UTF8.GetBytes(s));
            int end = Padded(bytes.Count + 1);
            while (bytes.Count < end) {
                bytes.Add(0);
            }
        }

        private static int Padded(int length) {
            return (length + 3) & ~3;
        }
    }
}
