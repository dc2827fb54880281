// Stand-in for UnityEngine.JsonUtility (Unity is not part of this build): JSON of an object's public and [SerializeField] fields (no properties), by System.Text.Json.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine {
    public static class JsonUtility {
        private static readonly JsonSerializerOptions _options = CreateOptions();

        public static T FromJson<T>(string json) {
            return JsonSerializer.Deserialize<T>(json, _options);
        }

        public static string ToJson(object obj) {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), _options);
        }

        private static JsonSerializerOptions CreateOptions() {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info => {
                if (info.Kind != JsonTypeInfoKind.Object) {
                    return;
                }
                for (int i = info.Properties.Count - 1; i >= 0; i--) {
                    if (info.Properties[i].AttributeProvider is PropertyInfo) {
                        info.Properties.RemoveAt(i);
                    }
                }
                for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType) {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (f.IsDefined(typeof(SerializeField), false)) {
                            var field = f;
                            var property = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                            property.Get = field.GetValue;
                            property.Set = field.SetValue;
                            info.Properties.Add(property);
                        }
                    }
                }
            });
            // Any class-typed field is written and read here, and so is a public field marked
            // [NonSerialized]. Unity's JsonUtility skips both: it only serializes field types
            // marked [Serializable] and drops [NonSerialized] fields.
            return new JsonSerializerOptions { IncludeFields = true, TypeInfoResolver = resolver };
        }
    }
}
