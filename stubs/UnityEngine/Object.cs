// Stand-in for UnityEngine.Object (Unity is not part of this build): names, ids, "destroyed equals null", deferred Destroy and Instantiate by deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
    [Flags]
    public enum HideFlags {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object {
        private static int _nextId;

        private int _instanceId = Interlocked.Increment(ref _nextId);
        private string _name = "";
        internal bool _destroyed;

        public string name {
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() {
            return _name;
        }

        internal virtual void SetName(string value) {
            _name = value ?? "";
        }

        public int GetInstanceID() {
            return _instanceId;
        }

        public override string ToString() {
            return (object)this == null || _destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other) {
            if (other == null) {
                return this == null;
            }
            var o = other as Object;
            return (object)o != null && this == o;
        }

        public override int GetHashCode() {
            return _instanceId;
        }

        private static bool IsNull(Object o) {
            return (object)o == null || o._destroyed;
        }

        public static bool operator ==(Object a, Object b) {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public static implicit operator bool(Object o) {
            return !IsNull(o);
        }

        // Engine hook: called once when the object is really destroyed (after OnDisable/OnDestroy for components).
        internal virtual void EngineDestroy() {
        }

        // --- Destroy ---

        public static void Destroy(Object obj) {
            if (IsNull(obj)) {
                return;
            }
            EngineLoop.QueueDestroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) {
                return;
            }
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) {
            if (IsNull(obj)) {
                return;
            }
            EngineLoop.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
            // allowDestroyingAssets is ignored here, so assets are destroyed like any other
            // object. Unity refuses to destroy an asset, and logs an error, unless this argument
            // is true.
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
            // There is only one scene: nothing is unloaded.
        }

        // --- Find ---

        public static T FindObjectOfType<T>() where T : Object {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        // Like Unity: objects of active GameObjects only (and enabled behaviours).
        public static T[] FindObjectsOfType<T>() where T : Object {
            var result = new List<T>();
            foreach (var go in EngineLoop.SceneObjects()) {
                if (!go.activeInHierarchy) {
                    continue;
                }
                if (go is T) {
                    result.Add(go as T);
                    continue;
                }
                foreach (var c in go._components) {
                    var b = c as Behaviour;
                    if (c is T && !c._destroyed && ((object)b == null || b.enabled)) {
                        result.Add(c as T);
                    }
                }
            }
            return result.ToArray();
        }

        // --- Instantiate ---

        public static Object Instantiate(Object original) {
            return CloneObject(original, null, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return CloneObject(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Transform parent) {
            return CloneObject(original, parent, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)CloneObject(original, null, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            return (T)CloneObject(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            return (T)CloneObject(original, parent, false, default(Vector3), default(Quaternion));
        }

        private static Object CloneObject(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation) {
            if (IsNull(original)) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var component = original as Component;
            var go = original as GameObject ?? ((object)component != null ? component.gameObject : null);
            if ((object)go == null) {
                // An asset: by its copy constructor if it has one (Material), else field by field.
                var type = original.GetType();
                var copyConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { type }, null);
                Object copy;
                if (copyConstructor != null) {
                    copy = (Object)copyConstructor.Invoke(new object[] { original });
                } else {
                    copy = (Object)original.MemberwiseClone();
                    copy.ResetCopy();
                    CopyFields(copy, null);
                }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(go, map);
            root.name = go.name + "(Clone)";
            foreach (var pair in map) {
                if (pair.Value is Component && !(pair.Value is Transform)) {
                    CopyFields(pair.Value, map);
                }
            }
            var t = root.transform;
            if (parent != null) {
                t.SetParentRaw(parent);
            }
            if (placed) {
                t.position = position;
                t.rotation = rotation;
            } else if (parent == null) {
                // A copy keeps the original's place in the world.
                t.position = go.transform.position;
                t.rotation = go.transform.rotation;
                t.localScale = go.transform.lossyScale;
            }
            EngineLoop.AddToScene(root);
            if (root.activeInHierarchy) {
                GameObject.RunActivation(root);
            }
            return (object)component != null ? map[component] : root;
        }

        private void ResetCopy() {
            _instanceId = Interlocked.Increment(ref _nextId);
            _destroyed = false;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name, false);
            map[source] = copy;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy._activeSelf = source._activeSelf;
            copy.hideFlags = source.hideFlags;
            foreach (var c in source._components) {
                if (c._destroyed) {
                    continue;
                }
                Component cc;
                if (c is Transform) {
                    var t = (Transform)c;
                    var ct = copy.transform;
                    if (t is RectTransform && !(ct is RectTransform)) {
                        ct = copy.ReplaceTransform(typeof(RectTransform));
                    }
                    ct.CopyLocalFrom(t);
                    cc = ct;
                } else {
                    // MemberwiseClone carries every field over, including private fields that are
                    // not serialized. Unity's Instantiate copies only serialized fields, so
                    // non-serialized fields in its clone start from their initial values.
                    cc = (Component)c.MemberwiseClone();
                    cc.ResetCopy();
                    cc.ResetEngineState(copy);
                    copy._components.Add(cc);
                }
                map[c] = cc;
            }
            foreach (Transform child in source.transform) {
                if (child._destroyed || child.gameObject._destroyed) {
                    continue;
                }
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        // Copies arrays and collections held by the copy's own fields, and points references to objects of
        // the cloned hierarchy at their clones. The engine's own state (Object, Component, Behaviour) is left alone.
        private static void CopyFields(Object target, Dictionary<Object, Object> map) {
            // Every field of the user's own types is visited here, whatever its serialization
            // attributes. Unity's copy only considers serialized fields.
            for (var t = target.GetType(); t != typeof(Object); t = t.BaseType) {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) {
                    continue;
                }
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    var value = f.GetValue(target);
                    var copied = CopyValue(value, map);
                    if (!ReferenceEquals(copied, value)) {
                        f.SetValue(target, copied);
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map) {
            if (value == null) {
                return null;
            }
            var obj = value as Object;
            if ((object)obj != null) {
                Object mapped;
                return map != null && map.TryGetValue(obj, out mapped) ? mapped : value;
            }
            var array = value as Array;
            if (array != null) {
                var copy = (Array)array.Clone();
                if (map != null && !array.GetType().GetElementType().IsValueType) {
                    for (int i = 0; i < copy.Length; i++) {
                        var e = copy.GetValue(i) as Object;
                        Object mapped;
                        if ((object)e != null && map.TryGetValue(e, out mapped)) {
                            copy.SetValue(mapped, i);
                        }
                    }
                }
                return copy;
            }
            var type = value.GetType();
            if (type.IsGenericType && type.Namespace == "System.Collections.Generic"
                && (value is IList || value is IDictionary || type.GetGenericTypeDefinition() == typeof(HashSet<>))) {
                var list = value as IList;
                if (list != null && map != null) {
                    var copy = (IList)Activator.CreateInstance(type);
                    foreach (var e in list) {
                        var eo = e as Object;
                        Object mapped;
                        copy.Add((object)eo != null && map.TryGetValue(eo, out mapped) ? mapped : e);
                    }
                    return copy;
                }
                // Dictionaries and hash sets get a copy of their contents here. Unity does not
                // serialize these, so its clone keeps whatever the field initializer made.
                var ctor = type.GetConstructor(new[] { type.GetInterface("IDictionary`2") ?? type.GetInterface("IEnumerable`1") });
                if (ctor != null) {
                    return ctor.Invoke(new[] { value });
                }
            }
            // Any other reference is shared between the original and the copy here, for example an
            // instance of a [Serializable] class. Unity's Instantiate gives the copy its own
            // instance of such a class.
            return value;
        }
    }

    public class UnityException : Exception {
        public UnityException(string message) : base(message) {
        }
    }

    // Stand-in for UnityEngine.ScriptableObject: a data asset (loaded by Resources).
    public class ScriptableObject : Object {
    }
}
