// Stand-in for UnityEngine's Collider types and Rigidbody (Unity is not part of this build): shapes and world bounds as data; no simulation.
namespace UnityEngine {
    public class Collider : Component {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        // The world-space box around the shape; empty when the collider is disabled or its GameObject inactive.
        public Bounds bounds {
            get {
                if (!enabled || !gameObject.activeInHierarchy) {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                return WorldBounds();
            }
        }

        internal virtual Bounds WorldBounds() {
            return new Bounds(transform.position, Vector3.zero);
        }

        // The box around a local box's eight corners after the transform.
        internal Bounds TransformBox(Vector3 center, Vector3 size) {
            var half = size * 0.5f;
            var result = new Bounds(transform.TransformPoint(center - half), Vector3.zero);
            for (int i = 1; i < 8; i++) {
                var corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
                result.Encapsulate(transform.TransformPoint(center + corner));
            }
            return result;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds() {
            return TransformBox(center, size);
        }
    }

    public class SphereCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;

        public float radius { get; set; } = 0.5f;

        // The sphere grows with the largest axis of the world scale.
        internal override Bounds WorldBounds() {
            var s = transform.lossyScale;
            float r = Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }

    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }

        internal override Bounds WorldBounds() {
            return sharedMesh == null ? base.WorldBounds() : TransformBox(sharedMesh.bounds.center, sharedMesh.bounds.size);
        }
    }

    /// <summary>
    /// Only the two flags are kept and nothing moves. In Unity, a non-kinematic body that uses
    /// gravity falls under the physics simulation.
    /// </summary>
    public class Rigidbody : Component {
        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }
    }
}
