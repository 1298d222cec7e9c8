// Stand-in for UnityEngine.PlayerPrefs (headless engine stand-in): a JSON file in $GAME_DATA_DIR, written through.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : System.Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JToken> Values
        {
            get
            {
                var path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path)) ?? new Dictionary<string, JToken>()
                        : new Dictionary<string, JToken>();
                }
                return values;
            }
        }

        internal static void Reload()
        {
            values = null;
        }

        static void Set(string key, JToken value)
        {
            Values[key] = value;
            // Unity keeps a set value in memory until Save or until the application quits; this
            // stub rewrites the whole JSON file on every SetInt, SetFloat, SetString, DeleteKey
            // that removes a key, and DeleteAll.
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
        public static void SetFloat(string key, float value) { Set(key, new JValue(value)); }
        public static void SetString(string key, string value) { Set(key, new JValue(value)); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static string GetString(string key) { return GetString(key, ""); }

        public static int GetInt(string key, int defaultValue)
        {
            JToken v;
            if (!Values.TryGetValue(key, out v) || v.Type != JTokenType.Integer) return defaultValue;
            return v.Value<int>();
        }

        public static float GetFloat(string key, float defaultValue)
        {
            JToken v;
            if (!Values.TryGetValue(key, out v) || v.Type != JTokenType.Float) return defaultValue;
            return v.Value<float>();
        }

        public static string GetString(string key, string defaultValue)
        {
            JToken v;
            if (!Values.TryGetValue(key, out v) || v.Type != JTokenType.String) return defaultValue;
            return v.Value<string>();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            if (values == null) return;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
