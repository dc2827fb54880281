// Stand-in for UnityEngine's Random (Unity is not part of this build): a seeded xorshift128 generator with Unity's ranges.
using System;

namespace UnityEngine {
    public sealed class Random {
        private static uint _s0;
        private static uint _s1;
        private static uint _s2;
        private static uint _s3;

        static Random() {
            InitState(Environment.TickCount);
        }

        private Random() {
        }

        public static void InitState(int seed) {
            // Spread the seed over the four words, as a multiplicative recurrence.
            _s0 = (uint)seed;
            _s1 = _s0 * 1812433253u + 1u;
            _s2 = _s1 * 1812433253u + 1u;
            _s3 = _s2 * 1812433253u + 1u;
        }

        private static uint NextUInt() {
            uint t = _s0 ^ (_s0 << 11);
            _s0 = _s1;
            _s1 = _s2;
            _s2 = _s3;
            _s3 = _s3 ^ (_s3 >> 19) ^ t ^ (t >> 8);
            return _s3;
        }

        // In [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        // In [min, max]; min may be greater than max.
        public static float Range(float minInclusive, float maxInclusive) {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        // In [min, max); when min > max, in (max, min]; min when they are equal.
        public static int Range(int minInclusive, int maxExclusive) {
            if (minInclusive < maxExclusive) {
                uint span = (uint)(maxExclusive - minInclusive);
                return (int)(minInclusive + NextUInt() % span);
            }
            if (minInclusive > maxExclusive) {
                uint span = (uint)(minInclusive - maxExclusive);
                return (int)(minInclusive - NextUInt() % span);
            }
            return minInclusive;
        }

        public static Vector2 insideUnitCircle {
            get {
                float angle = Range(0f, Mathf.PI * 2f);
                float r = (float)Math.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere {
            get {
                float z = Range(-1f, 1f);
                float angle = Range(0f, Mathf.PI * 2f);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r, z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        // Uniformly distributed rotation.
        public static Quaternion rotation {
            get {
                float u1 = value;
                float u2 = Range(0f, Mathf.PI * 2f);
                float u3 = Range(0f, Mathf.PI * 2f);
                float a = (float)Math.Sqrt(1f - u1);
                float b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }
    }
}
