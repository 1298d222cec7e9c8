// Stand-in for UnityEngine.Resources (headless engine stand-in): views, ScriptableObjects and text from data/Resources, blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly string[] extensions = { ".json", ".txt", ".csv", ".bytes" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static string Folder { get { return Path.Combine(DataFolder.Root, "Resources"); } }

        internal static void ClearCache()
        {
            cache.Clear();
        }

        static string FindFile(string path)
        {
            foreach (var ext in extensions)
            {
                var f = Path.Combine(Folder, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var file = FindFile(path);
            if (file == null) return Placeholder(path, systemTypeInstance);
            return LoadFile(file, path, systemTypeInstance);
        }

        static Object LoadFile(string file, string path, Type type)
        {
            string key = path + "|" + file;
            Object cached;
            if (cache.TryGetValue(key, out cached) && !(cached is TextAsset && typeof(ScriptableObject).IsAssignableFrom(type)))
            {
                return Fit(cached, type);
            }
            Object asset;
            var assetName = Path.GetFileNameWithoutExtension(file);
            if (file.EndsWith(".json"))
            {
                var text = File.ReadAllText(file);
                JToken json = null;
                try { json = JToken.Parse(text); } catch (Exception) { }
                if (json != null && ViewLoader.IsView(json))
                {
                    asset = ViewLoader.BuildAsset((JObject)json, path);
                }
                else if (json is JObject && (typeof(ScriptableObject).IsAssignableFrom(type) || json["$type"] != null))
                {
                    var soType = type;
                    if (json["$type"] != null) soType = Types.Find((string)json["$type"]) ?? type;
                    if (!typeof(ScriptableObject).IsAssignableFrom(soType) || soType.IsAbstract)
                    {
                        Debug.LogError("Resources: " + path + " is not a " + type.Name);
                        return null;
                    }
                    asset = ViewLoader.BuildScriptableObject((JObject)json, soType, path);
                }
                else
                {
                    asset = new TextAsset(text);
                }
            }
            else
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            asset.name = assetName;
            cache[key] = asset;
            return Fit(asset, type);
        }

        static Object Fit(Object asset, Type type)
        {
            if (asset == null) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            var go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        static bool IsArt(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type) && !type.IsAbstract && type.Assembly == typeof(Object).Assembly;
        }

        static Object Placeholder(string path, Type type)
        {
            // A missing file gives null for most types, but for the engine types IsArt accepts it
            // gives a blank object named after the last part of the path, cached per type and
            // path, unlike Unity's Resources.Load, which returns null when nothing is found.
            if (!IsArt(type)) return null;
            string key = "art|" + type.FullName + "|" + path;
            Object cached;
            if (cache.TryGetValue(key, out cached)) return cached;
            var art = (Object)Activator.CreateInstance(type, true);
            art.name = Path.GetFileName(path);
            cache[key] = art;
            return art;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var result = new List<Object>();
            var single = FindFile(path);
            if (single != null)
            {
                var a = LoadFile(single, path, systemTypeInstance);
                if (a != null) result.Add(a);
            }
            var dir = Path.Combine(Folder, path);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (!extensions.Contains(Path.GetExtension(file))) continue;
                    var rel = Path.GetRelativePath(Folder, file).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    var a = LoadFile(file, rel, systemTypeInstance);
                    if (a != null) result.Add(a);
                }
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load runs at once and the request comes back already done with progress 1,
            // unlike Unity, where an async load completes over later frames.
            var request = new ResourceRequest { asset = Load(path, type) };
            request.progress = 1f;
            request.isDone = true;
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded and the operation comes back already done, unlike Unity, which
            // frees unreferenced assets in the background.
            var op = new AsyncOperation();
            op.progress = 1f;
            op.isDone = true;
            return op;
        }

        /// <summary>
        /// Empty body: the asset stays in the cache and can still be used, unlike Unity, which
        /// unloads it from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }
}
