// Stand-in for UnityEngine's Gizmos (Unity is not part of this build): editor drawing, a no-op here.
namespace UnityEngine {
    public static class Gizmos {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Draws nothing, unlike Unity's Gizmos.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) {
        }
    }
}
