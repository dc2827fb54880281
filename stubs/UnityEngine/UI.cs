// Stand-in for UnityEngine.UI's RawImage and UnityEngine's CanvasRenderer (Unity is not part of this build): what they show, as data; nothing is drawn.
namespace UnityEngine {
    public sealed class CanvasRenderer : Component {
        private Material[] _materials = new Material[0];

        // What it was given to show (Unity keeps them for drawing; there is no getter in Unity's API).
        internal Mesh Mesh { get; private set; }

        internal Texture Texture { get; private set; }

        public int materialCount {
            get { return _materials.Length; }
            set {
                var copy = new Material[Mathf.Max(0, value)];
                System.Array.Copy(_materials, copy, Mathf.Min(copy.Length, _materials.Length));
                _materials = copy;
            }
        }

        // Sets the first material and the texture drawn with it.
        public void SetMaterial(Material material, Texture texture) {
            if (_materials.Length == 0) {
                materialCount = 1;
            }
            _materials[0] = material;
            Texture = texture;
        }

        public Material GetMaterial(int index) {
            return index >= 0 && index < _materials.Length ? _materials[index] : null;
        }

        public void SetMesh(Mesh mesh) {
            Mesh = mesh;
        }

        // Forgets the mesh it was given.
        public void Clear() {
            Mesh = null;
        }
    }
}

namespace UnityEngine.UI {
    public class RawImage : MonoBehaviour {
        private static Material _defaultMaterial;
        private Material _material;

        public Texture texture { get; set; }

        public Color color { get; set; } = Color.white;

        // Without a material of its own it uses the UI's default material, shared by every graphic.
        public Material material {
            get {
                if (_material != null) {
                    return _material;
                }
                if (_defaultMaterial == null) {
                    _defaultMaterial = new Material(Shader.Find("UI/Default"));
                    _defaultMaterial.name = "Default UI Material";
                }
                return _defaultMaterial;
            }
            set { _material = value; }
        }
    }
}
