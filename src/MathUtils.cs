// Small maths helpers shared by the motions and the Lua bridge.
using UnityEngine;

namespace LyricSpeaker {
    // Not static: the Lua bridge registers it as a userdata type.
    public class MathUtils {
        // Maps v from [inMin, inMax] to [outMin, outMax]; with clamp the result stays inside the output range
        // (so -Infinity gives outMin).
        public static float Map(float v, float inMin, float inMax, float outMin, float outMax, bool clamp = false) {
            // Equal inMin and inMax divide by zero. Example: Map(5, 0, 10, 100, 200) gives t 0.5
            // and 150.
            var t = (v - inMin) / (inMax - inMin);
            if (clamp) {
                if (t < 0f) {
                    t = 0f;
                } else if (t > 1f) {
                    t = 1f;
                }
            }
            return outMin + (outMax - outMin) * t;
        }

        // Where the line through a0 and a1 crosses the line through b0 and b1, both seen from above
        // (x and z only); y is 0. Parallel lines give no finite point.
        public static Vector3 IntersectOnXZPlane(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1) {
            var ax = a1.x - a0.x;
            var az = a1.z - a0.z;
            var bx = b1.x - b0.x;
            var bz = b1.z - b0.z;
            var denominator = ax * bz - az * bx;
            // t is the position along line a: 0 at a0, 1 at a1.
            var t = ((b0.x - a0.x) * bz - (b0.z - a0.z) * bx) / denominator;
            return new Vector3(a0.x + ax * t, 0f, a0.z + az * t);
        }
    }

    public static class ComponentExtensions {
        // The component of type T on the same GameObject, added first if there is none.
        public static T GetOrAddComponent<T>(this Component component) where T : Component {
            var found = component.GetComponent<T>();
            // Unity's overloaded comparison also treats a destroyed component as missing, so one
            // is added in its place.
            if (found != null) {
                return found;
            }
            return component.gameObject.AddComponent<T>();
        }
    }
}
