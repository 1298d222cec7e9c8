// The headless engine stand-in's heart: scene roots, component life cycle, the frame loop and destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> sceneRoots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> delayedDestroys = new List<KeyValuePair<float, Object>>();
        internal static readonly CoroutineScheduler Coroutines = new CoroutineScheduler();
        internal static bool BuildingAsset;
        static bool inFrame;

        internal static bool InFrame { get { return inFrame; } }

        public static event Action BeforeFrame;
        public static event Action OnUpdate;
        public static event Action OnLateUpdate;
        public static event Action OnReset;

        public static bool QuitRequested { get; internal set; }

        #region Roots
        internal static void RegisterRoot(GameObject go)
        {
            if (go.isAsset || sceneRoots.Contains(go)) return;
            if (!go.sceneRef.IsValid()) go.sceneRef = SceneManager.GetActiveScene();
            sceneRoots.Add(go);
        }

        internal static void UnregisterRoot(GameObject go)
        {
            sceneRoots.Remove(go);
        }

        internal static int RootIndex(GameObject go)
        {
            return sceneRoots.IndexOf(go);
        }

        public static IEnumerable<GameObject> Roots()
        {
            return sceneRoots.Where(g => !g.destroyed).ToList();
        }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (var root in sceneRoots.ToArray())
            {
                foreach (var g in Subtree(root)) yield return g;
            }
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            if (root.destroyed) yield break;
            yield return root;
            foreach (var c in root.transform.children.ToArray())
            {
                foreach (var g in Subtree(c.gameObject)) yield return g;
            }
        }

        internal static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var trimmed = name.TrimStart('/');
            if (trimmed.Contains("/"))
            {
                var first = trimmed.Substring(0, trimmed.IndexOf('/'));
                var rest = trimmed.Substring(first.Length + 1);
                foreach (var root in sceneRoots.ToArray())
                {
                    if (root.destroyed || root.name != first) continue;
                    var t = root.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllSceneObjects().FirstOrDefault(g => g.name == trimmed && g.activeInHierarchy);
        }
        #endregion

        #region Life cycle
        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed == null || needed == type || go.GetComponent(needed) != null || needed.IsAbstract) continue;
                    AddComponent(go, needed);
                }
            }
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            var c = go.AddComponentRaw(type);
            Attached(c);
            if (go.activeInHierarchy) Activate(c);
            return c;
        }

        internal static void Attached(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null) behaviours.Add(mb);
        }

        static void Activate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        static void Deactivate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            Coroutines.StopAllOwnedBy(mb);
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset) return;
            foreach (var g in ActiveSubtree(go, nowActive).ToList())
            {
                foreach (var c in g.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (nowActive) Activate(c);
                    else Deactivate(c);
                }
            }
        }

        static IEnumerable<GameObject> ActiveSubtree(GameObject go, bool activating)
        {
            yield return go;
            foreach (var c in go.transform.children.ToArray())
            {
                if (!c.gameObject.activeSelfFlag || c.destroyed) continue;
                foreach (var g in ActiveSubtree(c.gameObject, activating)) yield return g;
            }
        }

        internal static void Materialize(GameObject root)
        {
            MarkScene(root, false);
            RegisterRoot(root);
            if (root.activeInHierarchy) HierarchyActivationChanged(root, true);
        }

        internal static void MarkScene(GameObject go, bool asset)
        {
            go.isAsset = asset;
            foreach (var c in go.transform.children) MarkScene(c.gameObject, asset);
        }

        internal static void BehaviourEnabledChanged(Behaviour b, bool enabled)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (enabled && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!enabled && mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Messages.Send(mb, "OnDisable");
            }
        }
        #endregion

        #region Destruction
        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void DestroyLater(Object obj, float t)
        {
            delayedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool wasActive = go.activeInHierarchy;
                foreach (var c in go.components.ToArray())
                {
                    if (!(c is Transform)) DestroyComponent(c, wasActive);
                }
                go.destroyed = true;
                go.transform.destroyed = true;
                if (go.transform.parentRef != null) go.transform.parentRef.children.Remove(go.transform);
                sceneRoots.Remove(go);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                // Destroying a Transform here destroys its whole GameObject. Unity does not allow
                // a Transform to be destroyed and logs an error instead.
                if (comp is Transform)
                {
                    DestroyNow(comp.gameObject);
                    return;
                }
                DestroyComponent(comp, comp.gameObject.activeInHierarchy);
                return;
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAllOwnedBy(mb);
                if (mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Messages.Send(mb, "OnDisable");
                }
                if (mb.awoken) Messages.Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }
        #endregion

        #region Frames
        public static void Frame()
        {
            inFrame = true;
            try
            {
                Time.Advance();
                if (BeforeFrame != null) BeforeFrame();
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.destroyed || !mb.started || !mb.isActiveAndEnabled) continue;
                    // FixedUpdate runs exactly once per frame, directly before the same
                    // behaviour's Update. Unity runs it for all behaviours on a fixed timestep,
                    // zero or more times per frame, before any Update.
                    Messages.Send(mb, "FixedUpdate");
                    if (mb.destroyed || !mb.isActiveAndEnabled) continue;
                    Messages.Send(mb, "Update");
                }
                if (OnUpdate != null) OnUpdate();
                Coroutines.Tick(false);
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.destroyed || !mb.started || !mb.isActiveAndEnabled) continue;
                    Messages.Send(mb, "LateUpdate");
                }
                if (OnLateUpdate != null) OnLateUpdate();
                Coroutines.Tick(true);
                Input.EndFrame();
                for (int i = delayedDestroys.Count - 1; i >= 0; i--)
                {
                    if (delayedDestroys[i].Key > Time.time) continue;
                    var obj = delayedDestroys[i].Value;
                    delayedDestroys.RemoveAt(i);
                    if (!obj.destroyed) QueueDestroy(obj);
                }
                FlushDestroys();
            }
            finally
            {
                inFrame = false;
            }
            SceneManager.ProcessPending();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Frame();
        }

        public static void RunSeconds(float seconds)
        {
            RunFrames(Mathf.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4)));
        }

        public static void SendToAll(string message, params object[] args)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                Messages.Send(mb, message, args);
            }
        }

        public static void Quit()
        {
            SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        public static void Reset()
        {
            foreach (var root in sceneRoots.ToArray()) DestroyNow(root);
            sceneRoots.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            delayedDestroys.Clear();
            Coroutines.Clear();
            QuitRequested = false;
            Time.Reset();
            Random.InitState(0);
            Input.EndFrame();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            SceneManager.Reset();
            if (OnReset != null) OnReset();
        }
        #endregion
    }
}
