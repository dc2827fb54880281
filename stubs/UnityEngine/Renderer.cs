// Stand-in for UnityEngine's Renderer, MeshRenderer, MeshFilter and TrailRenderer (Unity is not part of this build): materials and meshes as data; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine {
    public class Renderer : Component {
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        // Nothing is culled: every renderer counts as seen.
        public bool isVisible {
            get { return true; }
        }

        public Material sharedMaterial {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { SetSlot(0, value); }
        }

        public Material[] sharedMaterials {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The first access copies the shared material into one owned by this renderer (named "<name> (Instance)");
        // a material assigned here is used as this renderer's own.
        public Material material {
            get { return _materials.Length > 0 ? Instance(0) : null; }
            set {
                SetSlot(0, value);
                Own(value);
            }
        }

        public Material[] materials {
            get {
                var result = new Material[_materials.Length];
                for (int i = 0; i < result.Length; i++) {
                    result[i] = Instance(i);
                }
                return result;
            }
            set {
                sharedMaterials = value;
                foreach (var m in _materials) {
                    Own(m);
                }
            }
        }

        // World-space box around the MeshFilter's mesh (a point at the transform without one).
        public virtual Bounds bounds {
            get {
                var filter = GetComponent<MeshFilter>();
                var mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var local = mesh.bounds;
                Vector3 min = local.min, max = local.max;
                var result = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++) {
                    var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    result.Encapsulate(transform.TransformPoint(corner));
                }
                return result;
            }
        }

        private void SetSlot(int index, Material value) {
            var copy = new Material[System.Math.Max(_materials.Length, index + 1)];
            System.Array.Copy(_materials, copy, _materials.Length);
            copy[index] = value;
            _materials = copy;
        }

        private void Own(Material m) {
            if (m != null) {
                m.InstanceOwner = this;
            }
        }

        private Material Instance(int index) {
            var m = _materials[index];
            if (m == null) {
                return null;
            }
            if (!ReferenceEquals(m.InstanceOwner, this)) {
                var copy = new Material(m);
                copy.name = m.name + " (Instance)";
                copy.InstanceOwner = this;
                SetSlot(index, copy);
                m = copy;
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer {
    }

    /// <summary>
    /// Empty here, unlike Unity's, which has time, width and emitting settings and takes its bounds
    /// from the trail. This stub inherits the MeshFilter-based bounds instead.
    /// </summary>
    public class TrailRenderer : Renderer {
    }

    public sealed class MeshFilter : Component {
        private Mesh _mesh;

        public Mesh sharedMesh {
            get { return _mesh; }
            set { _mesh = value; }
        }

        // The first access copies the shared mesh into one owned by this filter (a new empty mesh when there is none);
        // a mesh assigned here is used as this filter's own.
        public Mesh mesh {
            get {
                if (_mesh == null) {
                    _mesh = new Mesh();
                    _mesh.InstanceOwner = this;
                } else if (!ReferenceEquals(_mesh.InstanceOwner, this)) {
                    _mesh = _mesh.Copy();
                    _mesh.InstanceOwner = this;
                }
                return _mesh;
            }
            set {
                _mesh = value;
                if (value != null) {
                    value.InstanceOwner = this;
                }
            }
        }
    }
}
