// Stand-in for UnityEngine's Material and Shader (Unity is not part of this build): shaders by name, property values kept and read back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class Shader : Object {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, Shader> _byName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        // Any name gives a shader (one per name); a destroyed one is made anew.
        public static Shader Find(string name) {
            lock (_lock) {
                Shader shader;
                // Unity's Shader.Find returns null for a name that no loaded shader has. Here an
                // unknown name makes a new shader instead, so a missing shader never shows up as a
                // null result.
                if (!_byName.TryGetValue(name, out shader) || shader == null) {
                    shader = new Shader();
                    shader.name = name;
                    _byName[name] = shader;
                }
                return shader;
            }
        }

        // One stable id per property name for the whole run.
        public static int PropertyToID(string name) {
            lock (_lock) {
                int id;
                if (!_ids.TryGetValue(name, out id)) {
                    id = _ids.Count + 1;
                    _ids[name] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object {
        private const int GeometryQueue = 2000;

        private Shader _shader;
        private int _renderQueue = -1;
        private Dictionary<int, float> _floats = new Dictionary<int, float>();
        private Dictionary<int, Color> _vectors = new Dictionary<int, Color>();
        private Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        private Dictionary<int, Matrix4x4> _matrices = new Dictionary<int, Matrix4x4>();
        private Dictionary<int, float[]> _floatArrays = new Dictionary<int, float[]>();

        // Set by Renderer.material on the material it owns, so that it is not copied again.
        internal object InstanceOwner;

        public Material(Shader shader) {
            _shader = shader;
        }

        public Material(Material source) {
            name = source.name;
            _shader = source._shader;
            _renderQueue = source._renderQueue;
            _floats = new Dictionary<int, float>(source._floats);
            _vectors = new Dictionary<int, Color>(source._vectors);
            _textures = new Dictionary<int, Texture>(source._textures);
            _matrices = new Dictionary<int, Matrix4x4>(source._matrices);
            _floatArrays = new Dictionary<int, float[]>();
            foreach (var pair in source._floatArrays) {
                _floatArrays[pair.Key] = (float[])pair.Value.Clone();
            }
        }

        public Shader shader {
            get { return _shader; }
            set { _shader = value; }
        }

        // -1 means "the shader's queue"; the stand-in shaders all sit in the Geometry queue.
        public int renderQueue {
            get { return _renderQueue >= 0 ? _renderQueue : GeometryQueue; }
            set { _renderQueue = value; }
        }

        public Color color {
            // This always reads and writes _Color. Unity instead uses the shader property marked
            // [MainColor] when the shader has one.
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture {
            // This always reads and writes _MainTex. Unity instead uses the shader property marked
            // [MainTexture] when the shader has one.
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetFloat(string name, float value) {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value) {
            _floats[nameID] = value;
        }

        // Unset floats read 0.
        public float GetFloat(string name) {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID) {
            float value;
            return _floats.TryGetValue(nameID, out value) ? value : 0f;
        }

        // Integers share the float storage, as in Unity.
        public void SetInt(string name, int value) {
            SetFloat(name, value);
        }

        public void SetInt(int nameID, int value) {
            SetFloat(nameID, value);
        }

        public int GetInt(string name) {
            return (int)GetFloat(name);
        }

        public int GetInt(int nameID) {
            return (int)GetFloat(nameID);
        }

        public void SetColor(string name, Color value) {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value) {
            _vectors[nameID] = value;
        }

        // Unset colours read white, the usual shader default.
        public Color GetColor(string name) {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID) {
            Color value;
            return _vectors.TryGetValue(nameID, out value) ? value : Color.white;
        }

        // Vectors and colours share one storage, as in Unity.
        public void SetVector(string name, Vector4 value) {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value) {
            _vectors[nameID] = new Color(value.x, value.y, value.z, value.w);
        }

        public Vector4 GetVector(string name) {
            return GetVector(Shader.PropertyToID(name));
        }

        public Vector4 GetVector(int nameID) {
            Color value;
            return _vectors.TryGetValue(nameID, out value) ? new Vector4(value.r, value.g, value.b, value.a) : Vector4.zero;
        }

        public void SetTexture(string name, Texture value) {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value) {
            _textures[nameID] = value;
        }

        public Texture GetTexture(string name) {
            return GetTexture(Shader.PropertyToID(name));
        }

        public Texture GetTexture(int nameID) {
            Texture value;
            return _textures.TryGetValue(nameID, out value) ? value : null;
        }

        public void SetMatrix(string name, Matrix4x4 value) {
            SetMatrix(Shader.PropertyToID(name), value);
        }

        public void SetMatrix(int nameID, Matrix4x4 value) {
            _matrices[nameID] = value;
        }

        public Matrix4x4 GetMatrix(string name) {
            return GetMatrix(Shader.PropertyToID(name));
        }

        public Matrix4x4 GetMatrix(int nameID) {
            Matrix4x4 value;
            return _matrices.TryGetValue(nameID, out value) ? value : Matrix4x4.identity;
        }

        public void SetFloatArray(string name, float[] values) {
            SetFloatArray(Shader.PropertyToID(name), values);
        }

        public void SetFloatArray(int nameID, float[] values) {
            // Each call stores a copy of whatever length it is given. In Unity, the array length
            // is fixed the first time a property is set, and a later longer array is capped to
            // that length.
            _floatArrays[nameID] = (float[])values.Clone();
        }

        public float[] GetFloatArray(string name) {
            return GetFloatArray(Shader.PropertyToID(name));
        }

        public float[] GetFloatArray(int nameID) {
            float[] value;
            return _floatArrays.TryGetValue(nameID, out value) ? (float[])value.Clone() : null;
        }
    }
}
