// Polyline simplification (Douglas-Peucker).
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker {
    public static class Simplify {
        // The points that stay within `tolerance` of the original line: the first and last always, in their order.
        public static List<Vector3> DouglasPeuckerReduction(List<Vector3> points, float tolerance) {
            // With fewer than 3 points there is nothing between the ends to drop, so a copy is
            // returned. Null gives an empty list.
            if (points == null || points.Count < 3) {
                return points == null ? new List<Vector3>() : new List<Vector3>(points);
            }
            // Points are only marked here and collected afterwards, so the result keeps the input
            // order however the recursion splits.
            var keep = new bool[points.Count];
            keep[0] = true;
            keep[points.Count - 1] = true;
            Reduce(points, 0, points.Count - 1, tolerance, keep);

            var result = new List<Vector3>();
            for (var i = 0; i < points.Count; i++) {
                if (keep[i]) {
                    result.Add(points[i]);
                }
            }
            return result;
        }

        private static void Reduce(List<Vector3> points, int first, int last, float tolerance, bool[] keep) {
            var farthest = -1;
            var maxDistance = 0f;
            for (var i = first + 1; i < last; i++) {
                var distance = DistanceToLine(points[i], points[first], points[last]);
                if (distance > maxDistance) {
                    maxDistance = distance;
                    farthest = i;
                }
            }
            // farthest stays -1 when no point lies between first and last. A distance equal to
            // tolerance is dropped. For (0,0), (1,0.5), (2,0), the middle point is kept with
            // tolerance 0.4 and dropped with 0.5.
            if (farthest < 0 || maxDistance <= tolerance) {
                return;
            }
            keep[farthest] = true;
            // Both halves share the farthest point as an end, so each kept point splits the span
            // again.
            Reduce(points, first, farthest, tolerance, keep);
            Reduce(points, farthest, last, tolerance, keep);
        }

        // Distance from p to the line through a and b (to a itself when a == b).
        private static float DistanceToLine(Vector3 p, Vector3 a, Vector3 b) {
            var ab = b - a;
            var ap = p - a;
            var length = ab.magnitude;
            if (length == 0f) {
                return ap.magnitude;
            }
            // |ab × ap| = |ab||ap|sinθ, and dividing by |ab| gives the perpendicular distance to
            // the infinite line, not to the segment.
            return Vector3.Cross(ab, ap).magnitude / length;
        }
    }
}
