// Stand-in for MsgPack-Cli's MessagePackObject (MsgPack-Cli is not part of this build): one decoded msgpack value.
using System;
using System.Collections.Generic;
using System.Text;

namespace MsgPack {
    public struct MessagePackObject : IEquatable<MessagePackObject> {
        public static readonly MessagePackObject Nil = default(MessagePackObject);

        // null, bool, long, ulong, float, double, string, byte[], IList<MessagePackObject> or MessagePackObjectDictionary.
        private readonly object _value;

        internal MessagePackObject(object value) {
            _value = value;
        }

        public bool IsNil {
            get { return _value == null; }
        }

        public static MessagePackObject FromObject(object value) {
            switch (value) {
                case null:
                    return Nil;
                case MessagePackObject mpo:
                    return mpo;
                case bool _:
                case long _:
                case ulong _:
                case float _:
                case double _:
                case string _:
                case byte[] _:
                case MessagePackObjectDictionary _:
                    return new MessagePackObject(value);
                case sbyte _:
                case short _:
                case int _:
                    return new MessagePackObject(Convert.ToInt64(value));
                case byte _:
                case ushort _:
                case uint _:
                    return new MessagePackObject((long)Convert.ToUInt64(value));
                case IList<MessagePackObject> list:
                    return new MessagePackObject(list);
                default:
                    throw new ArgumentException("Cannot make a MessagePackObject of " + value.GetType());
            }
        }

        /// <summary>
        /// Only string and int convert implicitly in this stub, whereas MsgPack-Cli's
        /// MessagePackObject also has implicit conversions from the other primitive types and from
        /// byte[].
        /// </summary>
        public static implicit operator MessagePackObject(string value) {
            return new MessagePackObject(value);
        }

        public static implicit operator MessagePackObject(int value) {
            return new MessagePackObject((long)value);
        }

        public string AsString() {
            switch (_value) {
                case null:
                    return null;
                case string s:
                    return s;
                case byte[] bytes:
                    return Encoding.UTF8.GetString(bytes);
                default:
                    throw Mismatch("string");
            }
        }

        public int AsInt32() {
            switch (_value) {
                case long l:
                    return checked((int)l);
                case ulong ul:
                    return checked((int)ul);
                default:
                    throw Mismatch("Int32");
            }
        }

        public float AsSingle() {
            switch (_value) {
                case float f:
                    return f;
                case double d:
                    return (float)d;
                case long l:
                    return l;
                case ulong ul:
                    return ul;
                default:
                    throw Mismatch("Single");
            }
        }

        public bool AsBoolean() {
            if (_value is bool b) {
                return b;
            }
            throw Mismatch("Boolean");
        }

        public IList<MessagePackObject> AsList() {
            if (_value is IList<MessagePackObject> list) {
                return list;
            }
            throw Mismatch("array");
        }

        public MessagePackObjectDictionary AsDictionary() {
            if (_value is MessagePackObjectDictionary dict) {
                return dict;
            }
            throw Mismatch("map");
        }

        private InvalidOperationException Mismatch(string wanted) {
            return new InvalidOperationException(string.Format("Do not convert {0} MessagePackObject to {1}.",
                _value == null ? "nil" : _value.GetType().Name, wanted));
        }

        // Numbers are equal by value whatever their width; strings by content.
        public bool Equals(MessagePackObject other) {
            if (_value == null || other._value == null) {
                return _value == null && other._value == null;
            }
            if (IsInteger(_value) && IsInteger(other._value)) {
                return ToDecimal(_value) == ToDecimal(other._value);
            }
            if (IsReal(_value) && IsReal(other._value)) {
                return Convert.ToDouble(_value) == Convert.ToDouble(other._value);
            }
            return _value.Equals(other._value);
        }

        public override bool Equals(object obj) {
            return obj is MessagePackObject other && Equals(other);
        }

        public override int GetHashCode() {
            if (_value == null) {
                return 0;
            }
            if (IsInteger(_value)) {
                return ToDecimal(_value).GetHashCode();
            }
            if (IsReal(_value)) {
                return Convert.ToDouble(_value).GetHashCode();
            }
            return _value.GetHashCode();
        }

        public static bool operator ==(MessagePackObject a, MessagePackObject b) {
            return a.Equals(b);
        }

        public static bool operator !=(MessagePackObject a, MessagePackObject b) {
            return !a.Equals(b);
        }

        private static bool IsInteger(object v) {
            return v is long || v is ulong;
        }

        private static bool IsReal(object v) {
            return v is float || v is double;
        }

        private static decimal ToDecimal(object v) {
            return v is ulong ul ? (decimal)ul : (decimal)(long)v;
        }

        public override string ToString() {
            switch (_value) {
                case null:
                    return "null";
                case string s:
                    return "\"" + s + "\"";
                case bool b:
                    return b ? "true" : "false";
                case IList<MessagePackObject> list: {
                    var parts = new string[list.Count];
                    for (int i = 0; i < list.Count; i++) {
                        parts[i] = list[i].ToString();
                    }
                    return "[" + string.Join(", ", parts) + "]";
                }
                default:
                    return Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
