/*
 * Serializes objects to and from JSON with one shared, preconfigured Newtonsoft serializer, and
 * uses it to keep a key-value store in a single JSON object file in the persistent data folder.
 * SerializeAndSave and LoadAndDeserialize read the whole file through ReadRoot, and saving
 * rewrites it through WriteRoot. ToToken and FromToken give TPPlayerPrefsStorage the same
 * serializer, so both stores share naming rules and settings.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace FendaDex.Persistence
{
    public class TPObjectSerializer : ITPObjectSerializer
    {
        private const string FILE_NAME = "TPObjectSerializer.json";
        private const string LOAD_ERROR = "[TPObjectSerializer] Could not load key {0}: {1}";
        private const string READ_ERROR = "[TPObjectSerializer] Could not read {0}: {1}";

        private static TPObjectSerializer instance;

        private readonly JsonSerializer serializer;

        public static TPObjectSerializer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TPObjectSerializer();
                }
                return instance;
            }
        }

        public TPObjectSerializer()
        {
            serializer = JsonSerializer.Create(CreateSettings());
        }

        /// <summary>
        /// Reading this property writes "{}" to the file when it doesn't exist yet, so callers get
        /// the path of an existing file.
        /// </summary>
        public string FilePath
        {
            get
            {
                string path = GetFilePath();
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, "{}");
                }
                return path;
            }
        }

        #region Persistence

        /// <summary>
        /// Read-modify-write of the whole file: the current object is read, one key is replaced and
        /// everything is written back. When ReadRoot returns null because the file exists but
        /// couldn't be read, the save is dropped rather than writing a file that would hold only
        /// this key.
        /// </summary>
        public void SerializeAndSave(string key, object obj)
        {
            key.ThrowIfNullOrEmpty("key");

            JObject root = ReadRoot();
            if (root == null)
            {
                return;
            }
            root[key] = ToToken(obj);
            WriteRoot(root);
        }

        /// <summary>
        /// A missing key, a JSON null or a failed conversion all end in CreateEmpty&lt;T&gt;, so a
        /// class with a parameterless constructor comes back as a fresh instance rather than null.
        /// Conversion failures are also logged.
        /// </summary>
        public T LoadAndDeserialize<T>(string key)
        {
            key.ThrowIfNullOrEmpty("key");

            JToken token;
            JObject root = ReadRoot();
            if (root != null && root.TryGetValue(key, out token) && token.Type != JTokenType.Null)
            {
                try
                {
                    return token.ToObject<T>(serializer);
                }
                catch (Exception exception)
                {
                    FenleLix.LogError(string.Format(LOAD_ERROR, key, exception.Message));
                }
            }
            return CreateEmpty<T>();
        }

        #endregion

        #region Json

        public string SerializeToJson(object obj)
        {
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Null or empty text gives default(T). The reader leaves date-like strings as strings, so
        /// they reach the target type unchanged.
        /// </summary>
        public T DeserializeFromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }

            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return serializer.Deserialize<T>(reader);
            }
        }

        internal JToken ToToken(object obj)
        {
            return obj == null ? JValue.CreateNull() : JToken.FromObject(obj, serializer);
        }

        internal T FromToken<T>(JToken token)
        {
            return token.ToObject<T>(serializer);
        }

        #endregion

        #region Helpers

        private static string GetFilePath()
        {
            return Path.Combine(Application.persistentDataPath, FILE_NAME);
        }

        /// <summary>
        /// A missing file, or a document whose top level isn't an object, gives an empty object.
        /// Malformed JSON is logged and also gives an empty object, so the next save replaces the
        /// file. Any other failure, such as an I/O error, is logged and gives null, which
        /// SerializeAndSave treats as unreadable.
        /// </summary>
        private JObject ReadRoot()
        {
            string path = GetFilePath();
            if (!File.Exists(path))
            {
                return new JObject();
            }

            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(path))))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    JObject root = JToken.ReadFrom(reader) as JObject;
                    return root ?? new JObject();
                }
            }
            catch (JsonException exception)
            {
                FenleLix.LogError(string.Format(READ_ERROR, path, exception.Message));
                return new JObject();
            }
            catch (Exception exception)
            {
                FenleLix.LogError(string.Format(READ_ERROR, path, exception.Message));
                return null;
            }
        }

        private static void WriteRoot(JObject root)
        {
            File.WriteAllText(GetFilePath(), root.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Builds the fallback for a missing value. Value types, string, abstract types and
        /// interfaces get default(T), so int gives 0 and string gives null. A class with a
        /// parameterless constructor, public or not, gets a new instance, so List&lt;int&gt; gives
        /// an empty list, and other classes get null.
        /// </summary>
        private static T CreateEmpty<T>()
        {
            Type type = typeof(T);
            if (type.IsValueType || type == typeof(string) || type.IsAbstract || type.IsInterface)
            {
                return default(T);
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return default(T);
            }
            return (T)Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// Self-referencing members are skipped instead of throwing, and strings aren't parsed as
        /// dates. DateTime values keep their kind, nulls are written out, and JSON members with no
        /// matching property are ignored. Output is compact, and enums are written as their names.
        /// </summary>
        private static JsonSerializerSettings CreateSettings()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ContractResolver = new TPSerializeNameContractResolver(),
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                NullValueHandling = NullValueHandling.Include,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Formatting = Formatting.None
            };
            settings.Converters.Add(new StringEnumConverter());
            return settings;
        }

        #endregion

        private class TPSerializeNameContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                TPSerializeNameAttribute serializeName = member.GetCustomAttribute<TPSerializeNameAttribute>(true);
                if (serializeName != null && !string.IsNullOrEmpty(serializeName.Name))
                {
                    property.PropertyName = serializeName.Name;
                }
                // Members whose type derives from UnityEngine.Object, and computed properties, are
                // left out of the JSON entirely.
                if (IsUnityObject(property.PropertyType) || IsComputedProperty(member))
                {
                    property.Ignored = true;
                }
                return property;
            }

            /// <summary>
            /// A property with no setter, public or private, and no compiler-generated backing
            /// field counts as computed. So int Total { get { return a + b; } } is skipped, while
            /// the auto property int Id { get; } has &lt;Id&gt;k__BackingField and is serialized.
            /// Fields return false.
            /// </summary>
            private static bool IsComputedProperty(MemberInfo member)
            {
                PropertyInfo propertyInfo = member as PropertyInfo;
                if (propertyInfo == null || propertyInfo.GetSetMethod(true) != null)
                {
                    return false;
                }

                string backingFieldName = "<" + propertyInfo.Name + ">k__BackingField";
                return propertyInfo.DeclaringType.GetField(backingFieldName, BindingFlags.Instance | BindingFlags.NonPublic) == null;
            }

            private static bool IsUnityObject(Type type)
            {
                return type != null && typeof(UnityEngine.Object).IsAssignableFrom(type);
            }
        }
    }
}
