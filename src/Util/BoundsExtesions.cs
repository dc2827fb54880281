using UnityEngine;
using LyricSpeaker.Text;

namespace LyricSpeaker.Util
{
    /// <summary>
    /// Some extesions for Bounds class
    /// </summary>
    public static class BoundsExtesions
    {
        /// <summary>
        /// Get Bound's left top point coordinate
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Vector3 TopLeft(this Bounds source)
        {
            // The z component comes from min (the near face), as in BottomRight.
            return new Vector3(source.min.x, source.max.y, source.min.z);
        }
        /// <summary>
        /// Get Bound's bottom right point coordinate
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Vector3 BottomRight(this Bounds source)
        {
            // Like TopLeft, z is taken from min rather than from center.
            return new Vector3(source.max.x, source.min.y, source.min.z);
        }
        /// <summary>
        /// Get specific origin point coordinate of the bounds.
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public static Vector3 GetOrigin(this Bounds bounds, LyricTextMeshOrigin origin)
        {
            // Results drop depth: the two-argument Vector3 constructor sets z to 0.
            switch (origin)
            {
                case LyricTextMeshOrigin.TopLeft: return new Vector3(bounds.min.x, bounds.max.y);
                case LyricTextMeshOrigin.Top: return new Vector3(bounds.center.x, bounds.max.y);
                case LyricTextMeshOrigin.TopRight: return new Vector3(bounds.max.x, bounds.max.y);
                case LyricTextMeshOrigin.Left: return new Vector3(bounds.min.x, bounds.center.y);
                case LyricTextMeshOrigin.Center: return new Vector3(bounds.center.x, bounds.center.y);
                case LyricTextMeshOrigin.Right: return new Vector3(bounds.max.x, bounds.center.y);
                case LyricTextMeshOrigin.BottomLeft: return new Vector3(bounds.min.x, bounds.min.y);
                case LyricTextMeshOrigin.Bottom: return new Vector3(bounds.center.x, bounds.min.y);
                case LyricTextMeshOrigin.BottomRight: return new Vector3(bounds.max.x, bounds.min.y);
                // Any unlisted origin value falls back to the top-left corner.
                default: return new Vector3(bounds.min.x, bounds.max.y);
            }
        }
        /// <summary>
        /// Calculate a new bounds that in different local space.
        /// e.g. A is one child of B and C is another. The bounds current in A's local space.
        /// This function will calculate which part of the bounds are in C's local space, and return the result.
        /// </summary>
        /// <param name="bounds">The bounds that needs calculating.</param>
        /// <param name="from">Where the <paramref name="bounds"/> currents in local space. e.g. A.</param>
        /// <param name="to">Which the new bounds is in local space. e.g. C.</param>
        /// <returns>A new bound in <paramref name="to"/>'s local space.</returns>
        public static Bounds TransformBounds(this Bounds bounds, Transform from, Transform to)
        {
            // Goes through world space: first from's local space to world, then world into to's
            // local space.
            return to.InverseTransformBounds(from.TransformBounds(bounds));
        }
        /// <summary>
        /// Calculate a new bounds that transformed from transform's local space to world space.
        /// <see cref="TransformBounds(UnityEngine.Bounds,UnityEngine.Transform,UnityEngine.Transform)"/>
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="bounds">The bounds should in local space.</param>
        /// <returns></returns>
        public static Bounds TransformBounds(this Transform transform, Bounds bounds)
        {
            // Only the min and max corners are mapped, and SetMinMax takes them as given. E.g.
            // local min (0,0,0) and max (1,1,1) under position (5,0,0) and scale 2 give min
            // (5,0,0) and max (7,2,2).
            Vector3 min = transform.TransformPoint(bounds.min);
            Vector3 max = transform.TransformPoint(bounds.max);
            // Every field set here is overwritten by SetMinMax.
            Bounds transformedBounds = new Bounds {};
            transformedBounds.SetMinMax(min, max);
            return transformedBounds;
        }
        /// <summary>
        /// This do a invert operation to <see cref="TransformBounds(UnityEngine.Transform,UnityEngine.Bounds)"/>
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="bounds">The bounds should in world space.</param>
        /// <returns></returns>
        public static Bounds InverseTransformBounds(this Transform transform, Bounds bounds)
        {
            // Mirrors TransformBounds: the same two corners, mapped with the inverse transform.
            Vector3 min = transform.InverseTransformPoint(bounds.min);
            Vector3 max = transform.InverseTransformPoint(bounds.max);
            Bounds transformedBounds = new Bounds {};
            transformedBounds.SetMinMax(min, max);
            return transformedBounds;
        }
    }
}
