// Stand-in for UnityEngine.AssetBundle and its requests (headless: a bundle's bytes are a zip of views and ScriptableObjects as JSON, built when first asked for, with "@path" naming an asset of the same bundle first).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }

        public Object[] allAssets { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundle : Object
    {
        internal readonly List<KeyValuePair<string, Object>> entries = new List<KeyValuePair<string, Object>>();
        internal readonly Dictionary<string, string> sources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal byte[] source;
        bool unloaded;

        internal AssetBundle()
        {
        }

        internal static AssetBundle FromBytes(byte[] bytes, string bundleName)
        {
            var bundle = new AssetBundle { name = bundleName ?? "", source = bytes };
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/")) continue;
                        using (var reader = new StreamReader(entry.Open(), Encoding.UTF8)) bundle.sources[entry.FullName] = reader.ReadToEnd();
                    }
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The AssetBundle '" + bundle.name + "' can't be loaded: its data is not an archive.");
                return null;
            }
            return bundle;
        }

        internal Object Build(string assetName, Type type)
        {
            var path = sources.Keys.FirstOrDefault(p => NameMatches(p, assetName) || string.Equals(StripExtension(p), assetName, StringComparison.OrdinalIgnoreCase));
            if (path == null) return null;
            var built = entries.FirstOrDefault(e => e.Key == path && (type == null || type.IsInstanceOfType(e.Value) || e.Value is GameObject)).Value;
            if (built != null) return built;
            JToken json = null;
            try { json = JToken.Parse(sources[path]); } catch (Exception) { }
            Object asset;
            if (json != null && ViewLoader.IsView(json)) asset = ViewLoader.BuildAsset((JObject)json, name + "/" + path, this);
            else if (json is JObject && ((type != null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) || json["$type"] != null))
            {
                var soType = json["$type"] != null ? Types.Find((string)json["$type"]) : type;
                if (soType == null || !typeof(ScriptableObject).IsAssignableFrom(soType)) return null;
                asset = ViewLoader.BuildScriptableObject((JObject)json, soType, name + "/" + path, this);
            }
            else asset = new TextAsset(sources[path]);
            asset.name = Path.GetFileNameWithoutExtension(path);
            entries.Add(new KeyValuePair<string, Object>(path, asset));
            return asset;
        }

        static string StripExtension(string path)
        {
            var dot = path.LastIndexOf('.');
            return dot > path.LastIndexOf('/') ? path.Substring(0, dot) : path;
        }

        #region Loading bundles
        public static AssetBundle LoadFromFile(string path)
        {
            return LoadFromFile(path, 0u, 0ul);
        }

        public static AssetBundle LoadFromFile(string path, uint crc)
        {
            return LoadFromFile(path, crc, 0ul);
        }

        /// <summary>
        /// crc and offset are ignored here, while Unity checks a nonzero CRC and starts reading at
        /// offset. Loading the same file twice also gives two bundles here, where Unity logs an
        /// error and returns null.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return FromBytes(File.ReadAllBytes(path), Path.GetFileName(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return Created(LoadFromFile(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc)
        {
            return Created(LoadFromFile(path, crc));
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return LoadFromMemory(binary, 0u);
        }

        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null || binary.Length == 0)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
            return FromBytes(binary, "");
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return Created(LoadFromMemory(binary));
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc)
        {
            return Created(LoadFromMemory(binary, crc));
        }

        /// <summary>
        /// The request is done at once with progress 1, where Unity completes it over later frames.
        /// </summary>
        static AssetBundleCreateRequest Created(AssetBundle bundle)
        {
            var request = new AssetBundleCreateRequest { assetBundle = bundle };
            request.progress = 1f;
            request.isDone = true;
            return request;
        }
        #endregion

        #region Assets
        IEnumerable<KeyValuePair<string, Object>> Matching(string assetName, Type type)
        {
            if (unloaded) return Enumerable.Empty<KeyValuePair<string, Object>>();
            return entries.Where(e => e.Value != null && (type == null || type.IsInstanceOfType(e.Value) || (e.Value is GameObject && typeof(Component).IsAssignableFrom(type))) && (assetName == null || NameMatches(e.Key, assetName)));
        }

        static bool NameMatches(string path, string assetName)
        {
            if (string.Equals(path, assetName, StringComparison.OrdinalIgnoreCase)) return true;
            var file = Path.GetFileName(path);
            if (string.Equals(file, assetName, StringComparison.OrdinalIgnoreCase)) return true;
            return string.Equals(Path.GetFileNameWithoutExtension(path), assetName, StringComparison.OrdinalIgnoreCase);
        }

        static Object Fit(Object asset, Type type)
        {
            var go = asset as GameObject;
            if (go != null && type != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return asset;
        }

        public bool Contains(string name)
        {
            return name != null && (Matching(name, null).Any() || (!unloaded && sources.Keys.Any(p => NameMatches(p, name))));
        }

        public string[] GetAllAssetNames()
        {
            return unloaded ? new string[0] : entries.Select(e => e.Key).Concat(sources.Keys).Select(k => k.ToLowerInvariant()).Distinct().ToArray();
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            if (!unloaded) Build(name, type);
            var found = Matching(name, type).Select(e => e.Value).FirstOrDefault();
            return found == null ? null : Fit(found, type);
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return LoadAssetAsync(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var asset = LoadAsset(name, type);
            return Loaded(asset, asset == null ? new Object[0] : new[] { asset });
        }

        public Object[] LoadAllAssets()
        {
            return LoadAllAssets(typeof(Object));
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return LoadAllAssets(typeof(T)).OfType<T>().ToArray();
        }

        public Object[] LoadAllAssets(Type type)
        {
            if (!unloaded)
            {
                foreach (var path in sources.Keys.ToArray()) Build(path, type);
            }
            return Matching(null, type).Select(e => Fit(e.Value, type)).Where(a => a != null).ToArray();
        }

        static AssetBundleRequest Loaded(Object asset, Object[] all)
        {
            var request = new AssetBundleRequest { asset = asset, allAssets = all };
            request.progress = 1f;
            request.isDone = true;
            return request;
        }

        /// <summary>
        /// The argument is ignored and no asset is destroyed. The bundle only stops finding and
        /// building assets, so loads return null and GetAllAssetNames is empty. Unity, given true,
        /// also destroys the objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
        }
        #endregion
    }
}
