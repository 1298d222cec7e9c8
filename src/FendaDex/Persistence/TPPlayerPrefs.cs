/*
 * Static front for one shared TPPlayerPrefsStorage over TPPlayerPrefs.json in the persistent data
 * folder; every member goes through Instance.
 */
using System.IO;
using UnityEngine;

namespace FendaDex.Persistence
{
    public static class TPPlayerPrefs
    {
        private const string FILE_NAME = "TPPlayerPrefs.json";

        private static TPPlayerPrefsStorage instance;

        public static TPPlayerPrefsStorage Instance
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, FILE_NAME);
                // The storage is rebuilt, and so reloaded from disk, whenever the persistent data
                // path no longer matches the path it was made for.
                if (instance == null || instance.FilePath != path)
                {
                    instance = new TPPlayerPrefsStorage(path);
                }
                return instance;
            }
        }

        public static string FilePath
        {
            get { return Instance.FilePath; }
        }

        public static T Get<T>(string key)
        {
            return Instance.Get<T>(key);
        }

        public static T Get<T>(string key, T defaultValue)
        {
            return Instance.Get(key, defaultValue);
        }

        public static void Set<T>(string key, T value)
        {
            Instance.Set(key, value);
        }

        public static bool HasKey(string key)
        {
            return Instance.HasKey(key);
        }

        public static void DeleteValue(string key)
        {
            Instance.DeleteValue(key);
        }
    }
}
