// Stand-in for UnityEngine's AnimationCurve and Keyframe (Unity is not part of this build): cubic Hermite curves over keys, clamped outside them.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    [Serializable]
    public struct Keyframe {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent) {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
            tangentMode = 0;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        // Editor-only in Unity: kept, not used by Evaluate.
        public int tangentMode { get; set; }
    }

    [Serializable]
    public class AnimationCurve {
        private readonly List<Keyframe> _keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) {
            this.keys = keys;
        }

        public AnimationCurve() {
        }

        // A copy; setting sorts the keys by time.
        public Keyframe[] keys {
            get => _keys.ToArray();
            set {
                _keys.Clear();
                if (value != null) {
                    _keys.AddRange(value);
                    _keys.Sort((a, b) => a.time.CompareTo(b.time));
                }
            }
        }

        public int length => _keys.Count;

        public Keyframe this[int index] => _keys[index];

        // Index of the new key, or -1 when a key already sits at that time.
        public int AddKey(Keyframe key) {
            int i = 0;
            while (i < _keys.Count && _keys[i].time < key.time) {
                i++;
            }
            if (i < _keys.Count && _keys[i].time == key.time) {
                return -1;
            }
            _keys.Insert(i, key);
            return i;
        }

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        /// <summary>
        /// A key moved onto the time of another key is removed and not put back, and -1 is
        /// returned, in this stub; Unity instead puts the moved key back at its old time and
        /// returns its index.
        /// </summary>
        public int MoveKey(int index, Keyframe key) {
            _keys.RemoveAt(index);
            return AddKey(key);
        }

        public void RemoveKey(int index) {
            _keys.RemoveAt(index);
        }

        public float Evaluate(float time) {
            int n = _keys.Count;
            if (n == 0) {
                return 0f;
            }
            if (time <= _keys[0].time) {
                return _keys[0].value;
            }
            if (time >= _keys[n - 1].time) {
                return _keys[n - 1].value;
            }
            int i = 1;
            while (_keys[i].time < time) {
                i++;
            }
            var k0 = _keys[i - 1];
            var k1 = _keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) {
                return k1.value;
            }
            // An infinite tangent makes a step.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            if (timeStart == timeEnd) {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            if (timeStart == timeEnd) {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) {
            return Linear(timeStart, value, timeEnd, value);
        }
    }
}
