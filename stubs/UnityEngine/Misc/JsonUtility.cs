// Stand-in for UnityEngine.JsonUtility (headless: Unity's field rules - public or [SerializeField], no properties, no dictionaries - through Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            FloatParseHandling = FloatParseHandling.Double
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsEnum || obj is Array || obj is System.Collections.IList) return "{}";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            // Only MonoBehaviour and ScriptableObject types are refused here, while Unity also
            // refuses abstract types and every other UnityEngine.Object subclass.
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // For empty json this stub gives a default instance to value types, while Unity
            // returns null before checking the type.
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            // A null target throws here even when json is empty, while Unity returns on empty json
            // first.
            if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (!objectType.IsAbstract && !objectType.IsInterface) contract.DefaultCreator = () => SerializedFields.NewInstance(objectType);
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var result = new List<JsonProperty>();
                foreach (var field in Fields(type))
                {
                    var property = CreateProperty(field, MemberSerialization.Fields);
                    property.Readable = true;
                    property.Writable = true;
                    property.Ignored = false;
                    result.Add(property);
                }
                return result;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            static IEnumerable<FieldInfo> Fields(Type type)
            {
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                        if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                        if (!Serializable(f.FieldType, 0)) continue;
                        yield return f;
                    }
                }
            }

            static bool Serializable(Type t, int depth)
            {
                if (depth > 1) return false;
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
                if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), depth + 1);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], depth + 1);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
                if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition) return false;
                if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
                return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
            }
        }
    }
}
