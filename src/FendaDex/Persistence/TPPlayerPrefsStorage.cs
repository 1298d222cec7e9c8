/*
 * Preference storage kept as one JSON object in a file, with the parsed copy held in memory. Every
 * read goes through Values, which reloads when the file's write time or length differs from what
 * Load or Save last recorded, so edits made outside this instance are picked up. Set, and
 * DeleteValue when it removes a key, rewrite the whole file at once, converting values through
 * TPObjectSerializer's serializer.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendaDex.Persistence
{
    public class TPPlayerPrefsStorage : IPlayerPrefs
    {
        private const string READ_ERROR = "[TPPlayerPrefs] Could not read {0}: {1}";
        private const string CONVERT_ERROR = "[TPPlayerPrefs] Could not read key {0} as {1}: {2}";

        private readonly string filePath;
        private JObject values;
        private DateTime loadedWriteTime;
        /// <summary>
        /// -1 records that the file didn't exist at the last load or save.
        /// </summary>
        private long loadedLength;
        /// <summary>
        /// Set by an I/O failure while loading; Save does nothing until a later Load succeeds.
        /// </summary>
        private bool readFailed;

        /// <summary>
        /// Loads whatever exists, then writes "{}" when there was no file.
        /// </summary>
        public TPPlayerPrefsStorage(string filePath)
        {
            filePath.ThrowIfNullOrEmpty("filePath");
            this.filePath = filePath;
            Load();
            if (!File.Exists(filePath))
            {
                Save();
            }
        }

        public string FilePath
        {
            get { return filePath; }
        }

        #region IPlayerPrefs

        /// <summary>
        /// Falls back to defaultValue for an empty key, a missing key or a value that can't be
        /// converted to T.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            T value;
            return TryGet(key, out value) ? value : defaultValue;
        }

        public void Set<T>(string key, T value)
        {
            key.ThrowIfNullOrEmpty("key");
            // While readFailed blocks saving, this change lives only in memory.
            Values[key] = TPObjectSerializer.Instance.ToToken(value);
            Save();
        }

        #endregion

        public T Get<T>(string key)
        {
            return Get(key, default(T));
        }

        public bool TryGet<T>(string key, out T value)
        {
            value = default(T);
            JToken token;
            if (string.IsNullOrEmpty(key) || !Values.TryGetValue(key, out token))
            {
                return false;
            }

            try
            {
                value = TPObjectSerializer.Instance.FromToken<T>(token);
                return true;
            }
            catch (Exception exception)
            {
                FenleLix.LogError(string.Format(CONVERT_ERROR, key, typeof(T).Name, exception.Message));
                return false;
            }
        }

        public bool HasKey(string key)
        {
            return !string.IsNullOrEmpty(key) && Values.ContainsKey(key);
        }

        public void DeleteValue(string key)
        {
            if (HasKey(key))
            {
                Values.Remove(key);
                Save();
            }
        }

        #region File

        private JObject Values
        {
            get
            {
                if (FileChanged())
                {
                    Load();
                }
                return values;
            }
        }

        /// <summary>
        /// With the file gone, a change is reported only if the file existed when state was last
        /// recorded, so a deletion triggers one reload to an empty set. Otherwise a different write
        /// time or size means reload.
        /// </summary>
        private bool FileChanged()
        {
            FileInfo info = new FileInfo(filePath);
            if (!info.Exists)
            {
                return loadedLength >= 0;
            }
            return info.LastWriteTimeUtc != loadedWriteTime || info.Length != loadedLength;
        }

        /// <summary>
        /// Starts from an empty set and clears readFailed. Malformed JSON is logged, leaves the set
        /// empty and still records the file state, so a later Save overwrites the bad file. Any
        /// other error sets readFailed and returns without recording the state.
        /// </summary>
        private void Load()
        {
            values = new JObject();
            readFailed = false;
            FileInfo info = new FileInfo(filePath);
            if (!info.Exists)
            {
                loadedLength = -1;
                return;
            }

            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(filePath))))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    values = JToken.ReadFrom(reader) as JObject ?? new JObject();
                }
            }
            catch (JsonException exception)
            {
                FenleLix.LogError(string.Format(READ_ERROR, filePath, exception.Message));
            }
            catch (Exception exception)
            {
                FenleLix.LogError(string.Format(READ_ERROR, filePath, exception.Message));
                readFailed = true;
                return;
            }
            RememberFileState();
        }

        /// <summary>
        /// Creates the parent folder if needed. It records the new file state after writing, so
        /// this instance's own write isn't mistaken for an outside change.
        /// </summary>
        private void Save()
        {
            if (readFailed)
            {
                return;
            }
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText(filePath, values.ToString(Formatting.Indented));
            RememberFileState();
        }

        private void RememberFileState()
        {
            FileInfo info = new FileInfo(filePath);
            loadedWriteTime = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
            loadedLength = info.Exists ? info.Length : -1;
        }

        #endregion
    }
}
