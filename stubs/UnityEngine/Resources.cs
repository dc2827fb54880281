// Stand-in for UnityEngine.Resources (Unity is not part of this build): assets are JSON files read by reflection.
//
// An asset at path P is the file {AppContext.BaseDirectory}/Resources/P.json (the build copies src/Resources/ there).
// Load returns null when the file is missing; a loaded asset is cached by path and shared by every Load.
//
// A prefab (a GameObject, the default when there is no "type" key or it is "GameObject"):
//   { "name": "Icosahedron",            optional, default: the last part of P
//     "layer": 0, "tag": "Untagged", "active": true,   optional
//     "components": [ { "type": "MeshFilter", "sharedMesh": { ... } }, ... ],
//     "children": [ { another GameObject }, ... ] }
// A component's "type" is a type name, simple or full (namespace.Name, Outer+Nested), searched in every loaded
// assembly (program types too). The Transform is already there: { "type": "Transform", "localPosition": {...} }
// sets it ("RectTransform" replaces it). A component that [RequireComponent] already added is reused by an entry of
// its exact type. Every other key of an entry names a field or property (any access, exact name first, then
// ignoring case) and is set by reflection from its value, in file order (so "vertices" before "triangles"):
//   number / bool / string      -> numeric types, bool, string; enums by name ("Overlay", "A, B") or number
//   [ ... ]                     -> arrays and List<T>
//   { "x": 1, "y": 2, "z": 0 }  -> a struct or class: the constructor whose parameter names are all among the keys
//                                  (the one with most parameters) is used, the other keys are set as members;
//                                  so Color {"r","g","b"} gets a = 1, Keyframe {"time","value","inTangent","outTangent"},
//                                  AnimationCurve {"keys": [Keyframe...]}
//   a UnityEngine.Object field:
//     "Lyric Speaker/Color"     -> for a Shader: Shader.Find(name); for any other asset type: Resources.Load(that path)
//     { ... }                   -> an inline asset of the field's type or of its "type" key, built like a struct:
//                                  Mesh {"vertices": [{x,y,z}...], "triangles": [...], "uv": [...]} (bounds are
//                                  recalculated unless given), Material {"shader": "Lyric Speaker/Color",
//                                  "color": {...}, "_Width": 2, "_Tint": {r,g,b,a}, "_MainTex": "Textures/T"}
//                                  (keys starting with '_' that are not members: SetFloat / SetColor / SetTexture),
//                                  Texture2D {"width": 4, "height": 4}
//     { "ref": "Child/Sub" }    -> an object of the same prefab, by path from its root ("" = the root): the GameObject,
//                                  its Transform, or its component of the field's type (not inside arrays)
// Any other asset (Material, Mesh, Texture2D, a ScriptableObject such as PointerParams) is one object of the inline
// form above with a "type" key: { "type": "Material", "shader": "Lyric Speaker/Color", "color": {...} }.
// A prefab is a template: not in the scene, so it gets no Awake/Update and is not found by FindObjectsOfType, until
// it is Instantiate'd.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    public static class Resources {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static Object Load(string path) {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object {
            return (T)Load(path, typeof(T));
        }

        // A prefab also answers for its root's components (Load<SomeComponent>).
        public static Object Load(string path, Type systemTypeInstance) {
            Object asset;
            if (!_cache.TryGetValue(path, out asset) || asset == null) {
                asset = Read(path);
                if (asset == null) {
                    return null;
                }
                _cache[path] = asset;
            }
            if (systemTypeInstance.IsInstanceOfType(asset)) {
                return asset;
            }
            var go = asset as GameObject;
            if ((object)go != null && typeof(Component).IsAssignableFrom(systemTypeInstance)) {
                return go.GetComponent(systemTypeInstance);
            }
            return null;
        }

        // Forgets the cached copy: the next Load reads the file again.
        public static void UnloadAsset(Object assetToUnload) {
            foreach (var pair in new List<KeyValuePair<string, Object>>(_cache)) {
                if (ReferenceEquals(pair.Value, assetToUnload)) {
                    _cache.Remove(pair.Key);
                }
            }
        }

        // Nothing to free: assets are plain managed objects.
        public static void UnloadUnusedAssets() {
        }

        internal static void ClearCache() {
            _cache.Clear();
        }

        private static Object Read(string path) {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) {
                return null;
            }
            try {
                var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
                using (var doc = JsonDocument.Parse(File.ReadAllText(file), options)) {
                    var json = doc.RootElement;
                    var loader = new Loader();
                    var defaultName = path.Substring(path.LastIndexOf('/') + 1);
                    JsonElement typeKey;
                    Object asset;
                    if (!json.TryGetProperty("type", out typeKey) || typeKey.GetString() == "GameObject") {
                        var go = loader.BuildGameObject(json, defaultName, null);
                        loader.Root = go;
                        asset = go;
                    } else {
                        asset = (Object)loader.Build(json, typeof(Object));
                        if (!json.TryGetProperty("name", out typeKey)) {
                            asset.name = defaultName;
                        }
                    }
                    foreach (var fixup in loader.Fixups) {
                        fixup();
                    }
                    return asset;
                }
            } catch (Exception e) {
                Debug.LogError("Resources.Load(\"" + path + "\"): " + file + ": " + e.Message);
                return null;
            }
        }

        // A type by full or simple name, in every loaded assembly.
        internal static Type FindType(string name) {
            Type found;
            if (_types.TryGetValue(name, out found)) {
                return found;
            }
            var candidates = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                var assemblyName = assembly.GetName().Name;
                if (assembly.IsDynamic || assemblyName.StartsWith("System.") || assemblyName.StartsWith("Microsoft.")) {
                    continue;
                }
                Type[] types;
                try {
                    types = assembly.GetTypes();
                } catch (ReflectionTypeLoadException e) {
                    types = e.Types;
                }
                foreach (var t in types) {
                    if (t == null) {
                        continue;
                    }
                    if (t.FullName == name) {
                        found = t;
                        break;
                    }
                    if (t.Name == name) {
                        candidates.Add(t);
                    }
                }
                if (found != null) {
                    break;
                }
            }
            if (found == null) {
                if (candidates.Count > 1) {
                    var assets = candidates.FindAll(t => typeof(Object).IsAssignableFrom(t));
                    if (assets.Count > 0) {
                        candidates = assets;
                    }
                }
                if (candidates.Count != 1) {
                    throw new ArgumentException(candidates.Count == 0
                        ? "no type named '" + name + "'"
                        : "type name '" + name + "' is ambiguous: write its full name");
                }
                found = candidates[0];
            }
            _types[name] = found;
            return found;
        }

        private sealed class Loader {
            public GameObject Root;
            public readonly List<Action> Fixups = new List<Action>();

            public GameObject BuildGameObject(JsonElement json, string defaultName, Transform parent) {
                JsonElement value;
                var go = new GameObject(json.TryGetProperty("name", out value) ? value.GetString() : defaultName, false);
                if (json.TryGetProperty("layer", out value)) {
                    go.layer = value.GetInt32();
                }
                if (json.TryGetProperty("tag", out value)) {
                    go.tag = value.GetString();
                }
                if (json.TryGetProperty("active", out value)) {
                    go._activeSelf = value.GetBoolean();
                }
                if ((object)parent != null) {
                    go.transform.SetParentRaw(parent);
                }
                if (json.TryGetProperty("components", out value)) {
                    var claimed = new List<Component>();
                    foreach (var entry in value.EnumerateArray()) {
                        var type = FindType(entry.GetProperty("type").GetString());
                        var component = go._components.Find(c => c.GetType() == type && !claimed.Contains(c))
                            ?? go.AddComponent(type);
                        claimed.Add(component);
                        SetMembers(component, entry);
                    }
                }
                if (json.TryGetProperty("children", out value)) {
                    foreach (var child in value.EnumerateArray()) {
                        BuildGameObject(child, "GameObject", go.transform);
                    }
                }
                return go;
            }

            // A value of the given type from JSON.
            public object Build(JsonElement json, Type type) {
                switch (json.ValueKind) {
                    case JsonValueKind.Null:
                        return type.IsValueType ? Activator.CreateInstance(type) : null;
                    case JsonValueKind.String:
                        return FromString(json.GetString(), type);
                    case JsonValueKind.Number:
                        if (type.IsEnum) {
                            return Enum.ToObject(type, json.GetInt64());
                        }
                        return Convert.ChangeType(json.GetDouble(), type == typeof(object) ? typeof(double) : type, CultureInfo.InvariantCulture);
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        return json.GetBoolean();
                    case JsonValueKind.Array:
                        return BuildList(json, type);
                    default:
                        return BuildObject(json, type);
                }
            }

            private object FromString(string s, Type type) {
                if (type == typeof(string) || type == typeof(object)) {
                    return s;
                }
                if (type.IsEnum) {
                    return Enum.Parse(type, s, true);
                }
                if (typeof(Shader).IsAssignableFrom(type)) {
                    return Shader.Find(s);
                }
                if (typeof(Object).IsAssignableFrom(type)) {
                    return Load(s, type);
                }
                throw new FormatException("a string cannot be a " + type.Name);
            }

            private object BuildList(JsonElement json, Type type) {
                if (type.IsArray) {
                    var elementType = type.GetElementType();
                    var array = Array.CreateInstance(elementType, json.GetArrayLength());
                    int i = 0;
                    foreach (var item in json.EnumerateArray()) {
                        array.SetValue(Build(item, elementType), i++);
                    }
                    return array;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                    var elementType = type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in json.EnumerateArray()) {
                        list.Add(Build(item, elementType));
                    }
                    return list;
                }
                throw new FormatException("an array cannot be a " + type.Name);
            }

            // A struct, a class or an inline asset: constructor by parameter names, then members.
            private object BuildObject(JsonElement json, Type type) {
                JsonElement typeKey;
                if (json.TryGetProperty("type", out typeKey)) {
                    var named = FindType(typeKey.GetString());
                    if (!type.IsAssignableFrom(named)) {
                        throw new FormatException(named.Name + " is not a " + type.Name);
                    }
                    type = named;
                }
                if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) {
                    throw new FormatException("a " + type.Name + " must be a { \"ref\": path } inside a prefab");
                }
                var keys = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in json.EnumerateObject()) {
                    if (p.Name != "type") {
                        keys[p.Name] = p.Value;
                    }
                }
                ConstructorInfo best = null;
                foreach (var c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    var ps = c.GetParameters();
                    if ((best == null || ps.Length > best.GetParameters().Length) && Array.TrueForAll(ps, p => keys.ContainsKey(p.Name))) {
                        best = c;
                    }
                }
                object target;
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (best != null) {
                    var ps = best.GetParameters();
                    var args = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++) {
                        args[i] = Build(keys[ps[i].Name], ps[i].ParameterType);
                        used.Add(ps[i].Name);
                    }
                    target = best.Invoke(args);
                } else if (type.IsValueType) {
                    target = Activator.CreateInstance(type);
                } else {
                    throw new FormatException(type.Name + " has no constructor matching the keys");
                }
                foreach (var p in json.EnumerateObject()) {
                    if (p.Name != "type" && !used.Contains(p.Name)) {
                        SetMember(target, p.Name, p.Value);
                    }
                }
                var mesh = target as Mesh;
                if ((object)mesh != null && !keys.ContainsKey("bounds")) {
                    mesh.RecalculateBounds();
                }
                return target;
            }

            public void SetMembers(object target, JsonElement json) {
                foreach (var p in json.EnumerateObject()) {
                    if (p.Name != "type") {
                        SetMember(target, p.Name, p.Value);
                    }
                }
            }

            private void SetMember(object target, string name, JsonElement json) {
                var member = FindMember(target.GetType(), name);
                if (member == null) {
                    var material = target as Material;
                    if ((object)material != null && name.StartsWith("_")) {
                        SetMaterialProperty(material, name, json);
                        return;
                    }
                    throw new FormatException(target.GetType().Name + " has no field or property '" + name + "'");
                }
                var field = member as FieldInfo;
                var type = field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
                JsonElement path;
                if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty("ref", out path) && typeof(Object).IsAssignableFrom(type)) {
                    var refPath = path.GetString();
                    Fixups.Add(() => Assign(target, member, Resolve(refPath, type)));
                    return;
                }
                Assign(target, member, Build(json, type));
            }

            private static void Assign(object target, MemberInfo member, object value) {
                var field = member as FieldInfo;
                if (field != null) {
                    field.SetValue(target, value);
                } else {
                    ((PropertyInfo)member).SetValue(target, value);
                }
            }

            private Object Resolve(string path, Type type) {
                var t = Root.transform.Find(path);
                if ((object)t == null) {
                    throw new FormatException("no object at \"" + path + "\" in the prefab");
                }
                if (type.IsInstanceOfType(t.gameObject)) {
                    return t.gameObject;
                }
                return t.GetComponent(type);
            }

            private void SetMaterialProperty(Material material, string name, JsonElement json) {
                switch (json.ValueKind) {
                    case JsonValueKind.Number:
                        material.SetFloat(name, json.GetSingle());
                        break;
                    case JsonValueKind.String:
                        material.SetTexture(name, Load<Texture>(json.GetString()));
                        break;
                    default:
                        material.SetColor(name, (Color)Build(json, typeof(Color)));
                        break;
                }
            }

            // A settable property or a field, on the type or its bases: exact name first, then ignoring case.
            private static MemberInfo FindMember(Type type, string name) {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase }) {
                    for (var t = type; t != null && t != typeof(object); t = t.BaseType) {
                        foreach (var p in t.GetProperties(flags)) {
                            if (p.CanWrite && p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name, comparison)) {
                                return p;
                            }
                        }
                        foreach (var f in t.GetFields(flags)) {
                            if (string.Equals(f.Name, name, comparison)) {
                                return f;
                            }
                        }
                    }
                }
                return null;
            }
        }
    }
}
