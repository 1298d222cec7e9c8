// Stand-in for UnityEngine.SceneManagement (headless engine stand-in): scenes are views in data/Scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;

        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        /// <summary>
        /// Built from the name under a fixed folder, so it need not match any file; Unity returns
        /// the scene asset's real project path.
        /// </summary>
        public string path { get { return "Assets/Scenes/" + name + ".unity"; } }
        public bool isLoaded { get { return handle != 0 && SceneManager.IsLoaded(handle); } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid()
        {
            return handle != 0;
        }

        public GameObject[] GetRootGameObjects()
        {
            var h = handle;
            return Engine.Roots().Where(g => g.sceneRef.handle == h && !g.dontDestroyOnLoad).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        static readonly List<Scene> loaded = new List<Scene>();
        static Scene active;
        static int nextHandle = 1;
        static readonly List<KeyValuePair<Action, AsyncOperation>> pending = new List<KeyValuePair<Action, AsyncOperation>>();
        static List<string> buildScenes;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return BuildScenes.Count; } }

        static List<string> BuildScenes
        {
            get
            {
                if (buildScenes == null)
                {
                    var file = Path.Combine(DataFolder.Root, "Scenes", "build.json");
                    buildScenes = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)).Select(t => (string)t).ToList() : new List<string>();
                }
                return buildScenes;
            }
        }

        internal static bool IsLoaded(int handle)
        {
            return loaded.Any(s => s.handle == handle);
        }

        internal static void Reset()
        {
            loaded.Clear();
            active = default(Scene);
            pending.Clear();
            buildScenes = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        public static Scene GetActiveScene()
        {
            if (!active.IsValid())
            {
                active = new Scene { handle = nextHandle++, name = "Untitled", buildIndex = -1 };
                loaded.Add(active);
            }
            return active;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = active;
            active = scene;
            if (activeSceneChanged != null) activeSceneChanged(old, scene);
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            return loaded.FirstOrDefault(s => s.name == name);
        }

        public static Scene GetSceneAt(int index)
        {
            return loaded[index];
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return loaded.FirstOrDefault(s => s.buildIndex == buildIndex);
        }

        static string NameOf(int index)
        {
            if (index < 0 || index >= BuildScenes.Count) throw new ArgumentException("Scene with build index " + index + " couldn't be loaded because it is not in the build settings");
            return BuildScenes[index];
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            LoadScene(NameOf(sceneBuildIndex), mode);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Queue(() => Load(sceneName, mode), null, 0);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Queue(() => Load(sceneName, mode), op, Time.frameCount + 1);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // The unload happens at once and the operation comes back finished, whereas Unity
            // unloads over later frames and reports progress on the way.
            var op = new AsyncOperation();
            var scene = GetSceneByName(sceneName);
            if (scene.IsValid()) Unload(scene);
            op.progress = 1f;
            op.isDone = true;
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return UnloadSceneAsync(scene.name);
        }

        static void Queue(Action load, AsyncOperation op, int notBeforeFrame)
        {
            var entry = new KeyValuePair<Action, AsyncOperation>(load, op);
            // A plain load outside a frame runs before LoadScene returns, and inside a frame it
            // waits for ProcessPending; Unity always defers LoadScene to the next frame.
            if (op == null && !Engine.InFrame)
            {
                load();
                return;
            }
            if (op != null) op.progress = 0f;
            pendingFrames[entry.Key] = notBeforeFrame;
            pending.Add(entry);
        }

        static readonly Dictionary<Action, int> pendingFrames = new Dictionary<Action, int>();

        internal static void ProcessPending()
        {
            foreach (var entry in pending.ToList())
            {
                if (pendingFrames[entry.Key] > Time.frameCount) continue;
                if (entry.Value != null && !entry.Value.allowSceneActivation)
                {
                    entry.Value.progress = 0.9f;
                    continue;
                }
                pending.Remove(entry);
                pendingFrames.Remove(entry.Key);
                entry.Key();
                if (entry.Value != null)
                {
                    entry.Value.progress = 1f;
                    entry.Value.isDone = true;
                }
            }
        }

        static void Raise(Delegate handlers, Action<Delegate> call)
        {
            if (handlers == null) return;
            foreach (var handler in handlers.GetInvocationList())
            {
                try { call(handler); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Unload(Scene scene)
        {
            foreach (var root in Engine.Roots().Where(g => g.sceneRef.handle == scene.handle && !g.dontDestroyOnLoad).ToList()) Engine.DestroyNow(root);
            loaded.RemoveAll(s => s.handle == scene.handle);
            if (sceneUnloaded != null) sceneUnloaded(scene);
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            var file = Path.Combine(DataFolder.Root, "Scenes", sceneName + ".json");
            if (!File.Exists(file))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            var old = active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loaded.ToList()) Unload(s);
            }
            var scene = new Scene { handle = nextHandle++, name = sceneName, buildIndex = BuildScenes.IndexOf(sceneName) };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single) active = scene;
            var json = JToken.Parse(File.ReadAllText(file));
            var views = (json is JArray ? (JArray)json : (JArray)json["roots"] ?? new JArray()).OfType<JObject>();
            var roots = ViewLoader.BuildScene(views, "scene " + sceneName);
            Time.LevelLoaded();
            foreach (var root in roots)
            {
                root.sceneRef = scene;
                Engine.MarkScene(root, false);
                Engine.sceneRoots.Add(root);
            }
            foreach (var root in roots)
            {
                if (!root.destroyed && root.activeInHierarchy) Engine.HierarchyActivationChanged(root, true);
            }
            Debug.Log("[SceneManager] Loaded scene " + sceneName);
            Raise(sceneLoaded, h => ((UnityAction<Scene, LoadSceneMode>)h)(scene, mode));
            if (mode == LoadSceneMode.Single) Raise(activeSceneChanged, h => ((UnityAction<Scene, Scene>)h)(old, scene));
        }
    }
}
