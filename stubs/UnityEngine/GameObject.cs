// Stand-in for UnityEngine.GameObject (Unity is not part of this build): components, activation and the lifecycle calls they trigger.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum PrimitiveType {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _inScene;
        private Transform _transform;

        public GameObject() : this("New Game Object", true) {
        }

        public GameObject(string name) : this(name, true) {
        }

        public GameObject(string name, params Type[] components) : this(name, true) {
            foreach (var type in components) {
                AddComponent(type);
            }
        }

        // inScene false: a template (a loaded prefab), which gets no lifecycle calls until it is instantiated.
        internal GameObject(string name, bool inScene) {
            this.name = name;
            _transform = (Transform)Component.Create(typeof(Transform), this);
            _components.Add(_transform);
            if (inScene) {
                EngineLoop.AddToScene(this);
            }
        }

        public Transform transform {
            get { return _transform; }
        }

        public GameObject gameObject {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy {
            get { return _inScene && ActiveChain; }
        }

        // Active by its own flag and its ancestors', in the scene or not.
        internal bool ActiveChain {
            get {
                for (var t = _transform; (object)t != null; t = t._parent) {
                    if (!t.gameObject._activeSelf) {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value) {
            if (_activeSelf == value) {
                return;
            }
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after) {
                if (after) {
                    RunActivation(this);
                } else {
                    RunDeactivation(this);
                }
            }
        }

        // Awake (first time) and OnEnable for every component of a subtree that has just become active.
        internal static void RunActivation(GameObject go) {
            foreach (var c in go._components.ToArray()) {
                if (!go.activeInHierarchy) {
                    return;
                }
                if (!c._destroyed && (object)c._gameObject == go) {
                    c.EngineActivate();
                }
            }
            foreach (var child in go._transform._children.ToArray()) {
                if (child.gameObject._activeSelf && go.activeInHierarchy && (object)child._parent == go._transform) {
                    RunActivation(child.gameObject);
                }
            }
        }

        // OnDisable for every enabled component of a subtree that has just become inactive.
        internal static void RunDeactivation(GameObject go) {
            foreach (var c in go._components.ToArray()) {
                if (!c._destroyed && (object)c._gameObject == go) {
                    c.EngineDeactivate();
                }
            }
            foreach (var child in go._transform._children.ToArray()) {
                if (child.gameObject._activeSelf && (object)child._parent == go._transform) {
                    RunDeactivation(child.gameObject);
                }
            }
        }

        // --- Components ---

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType) {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType)) {
                throw new ArgumentException("AddComponent: " + componentType + " is not a Component type");
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                if (componentType.IsInstanceOfType(_transform)) {
                    return null;
                }
                return ReplaceTransform(componentType);
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 }) {
                    if (required != null && GetComponent(required) == null) {
                        AddComponent(required);
                    }
                }
            }
            var component = Component.Create(componentType, this);
            _components.Add(component);
            if (_inScene) {
                EngineLoop.Register(component);
                if (activeInHierarchy) {
                    component.EngineActivate();
                }
            }
            return component;
        }

        // A RectTransform takes the place of the plain Transform (children, parent and local values kept).
        internal Transform ReplaceTransform(Type type) {
            var old = _transform;
            var t = (Transform)Component.Create(type, this);
            t.CopyLocalFrom(old);
            t.hasChanged = old.hasChanged;
            var parent = old._parent;
            if ((object)parent != null) {
                parent._children[parent._children.IndexOf(old)] = t;
                t._parent = parent;
            }
            foreach (var child in old._children) {
                child._parent = t;
                t._children.Add(child);
            }
            old._children.Clear();
            old._parent = null;
            old._destroyed = true;
            _components[_components.IndexOf(old)] = t;
            _transform = t;
            return t;
        }

        public T GetComponent<T>() {
            foreach (var c in _components) {
                if (c is T) {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type) {
            foreach (var c in _components) {
                if (type.IsInstanceOfType(c)) {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() {
            var result = new List<T>();
            CollectComponents(result);
            return result.ToArray();
        }

        private void CollectComponents<T>(List<T> result) {
            foreach (var c in _components) {
                if (c is T) {
                    result.Add((T)(object)c);
                }
            }
        }

        public T GetComponentInChildren<T>() {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive) {
            if (!includeInactive && !ActiveChain) {
                return default(T);
            }
            var own = GetComponent<T>();
            if (own != null) {
                return own;
            }
            foreach (var child in _transform._children) {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive) {
            if (!includeInactive && !ActiveChain) {
                return;
            }
            CollectComponents(result);
            foreach (var child in _transform._children) {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        /// <summary>
        /// Every ancestor is searched here whether active or not, while Unity by default skips
        /// components on inactive GameObjects unless includeInactive is passed.
        /// </summary>
        public T GetComponentInParent<T>() {
            for (var t = _transform; (object)t != null; t = t._parent) {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) {
                    return found;
                }
            }
            return default(T);
        }

        // An active scene object by name, or by path from a root ("Root/Child").
        public static GameObject Find(string name) {
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var go in EngineLoop.SceneObjects()) {
                if (!go.activeInHierarchy || go.name != parts[0] || (parts.Length > 1 && (object)go._transform._parent != null)) {
                    continue;
                }
                if (parts.Length == 1) {
                    return go;
                }
                var found = go._transform.Find(parts[1]);
                if ((object)found != null && found.gameObject.activeInHierarchy) {
                    return found.gameObject;
                }
            }
            return null;
        }

        // --- Primitives ---

        // Quad: 1x1 in XY facing -Z. Plane: 10x10 in XZ facing +Y, 11x11 vertices. With MeshFilter, MeshRenderer
        // ("Standard" material) and MeshCollider.
        public static GameObject CreatePrimitive(PrimitiveType type) {
            var vertices = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            switch (type) {
                case PrimitiveType.Quad:
                    vertices.AddRange(new[] {
                        new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0),
                        new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0)
                    });
                    uv.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) });
                    triangles.AddRange(new[] { 0, 3, 1, 3, 0, 2 });
                    break;
                case PrimitiveType.Plane:
                    for (int j = 0; j <= 10; j++) {
                        for (int i = 0; i <= 10; i++) {
                            vertices.Add(new Vector3(i - 5f, 0, j - 5f));
                            uv.Add(new Vector2(i / 10f, j / 10f));
                        }
                    }
                    for (int j = 0; j < 10; j++) {
                        for (int i = 0; i < 10; i++) {
                            int a = j * 11 + i;
                            triangles.AddRange(new[] { a, a + 11, a + 1, a + 11, a + 12, a + 1 });
                        }
                    }
                    break;
                default:
                    // Sphere, Capsule, Cylinder and Cube throw here, while Unity builds a mesh for
                    // all six primitive types.
                    throw new NotSupportedException("CreatePrimitive: only Quad and Plane are available");
            }
            var mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }
    }
}
