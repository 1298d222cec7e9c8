// Stand-in for UnityEngine.GameObject (headless engine stand-in): components, activation, lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool dontDestroyOnLoad;
        internal bool isAsset;
        internal Scene sceneRef;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asAsset)
        {
            this.name = name;
            isAsset = asAsset || Engine.BuildingAsset;
            var t = new Transform();
            AttachComponent(t);
            if (!isAsset) Engine.RegisterRoot(this);
        }

        internal GameObject(string name, bool asAsset, bool rect)
        {
            this.name = name;
            isAsset = asAsset || Engine.BuildingAsset;
            var t = rect ? new RectTransform() : new Transform();
            AttachComponent(t);
            if (!isAsset) Engine.RegisterRoot(this);
        }

        void AttachComponent(Component c)
        {
            c.gameObjectRef = this;
            c.name = name;
            components.Add(c);
            if (c is Transform) transformRef = (Transform)c;
        }

        Transform transformRef;

        public Transform transform { get { return transformRef; } }

        public GameObject gameObject { get { return this; } }

        public override string name
        {
            get { return base.name; }
            set
            {
                base.name = value;
                foreach (var c in components) c.SetNameSilently(value);
            }
        }

        /// <summary>
        /// Any string is accepted as a tag here. Unity rejects tags that are not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool isStatic { get; set; }

        public Scene scene { get { return transform.root.gameObject.sceneRef; } }

        public bool CompareTag(string t)
        {
            return tag == t;
        }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset) return false;
                var t = transform;
                while (t != null)
                {
                    if (!t.gameObject.activeSelfFlag) return false;
                    t = t.parentRef;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.HierarchyActivationChanged(this, now);
        }

        #region Components
        public Component AddComponent(Type componentType)
        {
            return Engine.AddComponent(this, componentType);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponentRaw(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            SerializedFields.FillDefaults(c, 0);
            AttachComponent(c);
            return c;
        }

        internal IEnumerable<Component> LiveComponents()
        {
            return components.Where(c => !c.destroyed);
        }

        public Component GetComponent(Type type)
        {
            return LiveComponents().FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponent<T>()
        {
            var c = LiveComponents().OfType<T>().FirstOrDefault();
            return c;
        }

        public Component GetComponent(string type)
        {
            return LiveComponents().FirstOrDefault(c => c.GetType().Name == type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return LiveComponents().OfType<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return LiveComponents().Where(type.IsInstanceOfType).ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentsInChildren(type, false).FirstOrDefault();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Descendants(this, includeInactive).SelectMany(g => g.LiveComponents().OfType<T>()).ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Descendants(this, includeInactive).SelectMany(g => g.LiveComponents().Where(type.IsInstanceOfType)).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentsInParent<T>(false).FirstOrDefault();
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        /// <summary>
        /// This non-generic overload checks every ancestor, active or not. The generic overloads
        /// here, like Unity, skip inactive objects unless includeInactive is set.
        /// </summary>
        public Component GetComponentInParent(Type type)
        {
            var t = transform;
            while (t != null)
            {
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
                t = t.parentRef;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            var t = transform;
            while (t != null)
            {
                if (includeInactive || t.gameObject.activeInHierarchy || isAsset) list.AddRange(t.gameObject.GetComponents<T>());
                t = t.parentRef;
            }
            return list.ToArray();
        }

        static IEnumerable<GameObject> Descendants(GameObject root, bool includeInactive)
        {
            if (!includeInactive && !root.activeInHierarchy && !root.isAsset) yield break;
            if (!includeInactive && root.isAsset && !root.activeSelfFlag) yield break;
            yield return root;
            foreach (var child in root.transform.children.ToArray())
            {
                foreach (var d in Descendants(child.gameObject, includeInactive)) yield return d;
            }
        }
        #endregion

        #region Messages
        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// The options argument is ignored here. In Unity, RequireReceiver makes a message that no
        /// component handles log an error.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (var c in LiveComponents().OfType<MonoBehaviour>().ToArray())
            {
                if (value == null) Messages.Send(c, methodName);
                else Messages.Send(c, methodName, value);
            }
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var go in Descendants(this, false).ToArray()) go.SendMessage(methodName, parameter, options);
        }
        #endregion

        #region Find
        public static GameObject Find(string name)
        {
            return Engine.Find(name);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.AllSceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Only an empty GameObject named after the primitive type is created. Unity also adds
            // a MeshFilter, a MeshRenderer and a matching collider.
            return new GameObject(type.ToString());
        }
        #endregion
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
