// Stand-in for MsgPack-Cli's Unpacking (MsgPack-Cli is not part of this build): decodes one msgpack value with the MessagePack package's reader.
using System;
using System.Buffers;
using System.Collections.Generic;
using MessagePack;

namespace MsgPack {
    public struct UnpackingResult<T> {
        public UnpackingResult(T value, int readCount) {
            Value = value;
            ReadCount = readCount;
        }

        public T Value { get; private set; }
        public int ReadCount { get; private set; }
    }

    public static class Unpacking {
        // Reads the first value of the buffer; bytes after it are left alone.
        public static UnpackingResult<MessagePackObject> UnpackObject(byte[] source) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            var reader = new MessagePackReader(new ReadOnlyMemory<byte>(source));
            var value = Read(ref reader);
            return new UnpackingResult<MessagePackObject>(value, (int)reader.Consumed);
        }

        private static MessagePackObject Read(ref MessagePackReader reader) {
            switch (reader.NextMessagePackType) {
                case MessagePackType.Nil:
                    reader.ReadNil();
                    return MessagePackObject.Nil;
                case MessagePackType.Boolean:
                    return new MessagePackObject(reader.ReadBoolean());
                case MessagePackType.Integer:
                    if (reader.NextCode == MessagePackCode.UInt64) {
                        ulong ul = reader.ReadUInt64();
                        return ul <= long.MaxValue ? new MessagePackObject((long)ul) : new MessagePackObject(ul);
                    }
                    return new MessagePackObject(reader.ReadInt64());
                case MessagePackType.Float:
                    if (reader.NextCode == MessagePackCode.Float32) {
                        return new MessagePackObject(reader.ReadSingle());
                    }
                    return new MessagePackObject(reader.ReadDouble());
                case MessagePackType.String:
                    return new MessagePackObject(reader.ReadString());
                case MessagePackType.Binary:
                    return new MessagePackObject(reader.ReadBytes().Value.ToArray());
                case MessagePackType.Array: {
                    int count = reader.ReadArrayHeader();
                    var list = new List<MessagePackObject>(count);
                    for (int i = 0; i < count; i++) {
                        list.Add(Read(ref reader));
                    }
                    return new MessagePackObject(list);
                }
                case MessagePackType.Map: {
                    int count = reader.ReadMapHeader();
                    var dict = new MessagePackObjectDictionary();
                    for (int i = 0; i < count; i++) {
                        var key = Read(ref reader);
                        dict[key] = Read(ref reader);
                    }
                    return new MessagePackObject(dict);
                }
                // The extension's type code is dropped and only its data bytes are kept, so the
                // value reads back as binary, whereas MsgPack-Cli unpacks an extension as a
                // MessagePackExtendedTypeObject that keeps the type code.
                case MessagePackType.Extension: {
                    var header = reader.ReadExtensionFormatHeader();
                    return new MessagePackObject(reader.ReadRaw(header.Length).ToArray());
                }
                default:
                    throw new MessagePackSerializationException("Unknown msgpack code " + reader.NextCode);
            }
        }
    }
}
