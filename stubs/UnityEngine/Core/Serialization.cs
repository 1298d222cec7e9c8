// Stand-in for Unity's serializer (headless engine stand-in): which fields Unity keeps, JSON views and assets, deep clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static FieldInfo[] Of(Type type)
        {
            FieldInfo[] fields;
            if (cache.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            cache[type] = fields;
            return fields;
        }

        internal static FieldInfo Named(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var f = t.GetField(name, Flags);
                if (f != null && !f.IsLiteral) return f;
            }
            return null;
        }

        internal static PropertyInfo Property(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var p = t.GetProperty(name, Flags);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        internal static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                if (t.Name.StartsWith("UnityEventBase")) return true;
            }
            return false;
        }

        internal static bool IsSerializableClass(Type t)
        {
            // A struct counts as serializable here even without [Serializable], unlike Unity,
            // which needs the attribute on custom structs too.
            return !t.IsAbstract && !t.IsInterface && (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false));
        }

        internal static void FillDefaults(object target, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Of(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray && t.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && (IsUnityEvent(t) || IsSerializableClass(t)))
                {
                    var value = NewInstance(t);
                    if (!IsUnityEvent(t)) FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : FormatterServices.GetUninitializedObject(t);
        }
    }

    #region Clone
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject;
            var comp = original as Component;
            if (go == null && comp == null)
            {
                if (original is ScriptableObject)
                {
                    var so = (ScriptableObject)SerializedFields.NewInstance(original.GetType());
                    CopyFields(original, so, new Dictionary<Object, Object>());
                    so.name = original.name + "(Clone)";
                    return so;
                }
                // Objects that are not GameObjects, components or ScriptableObjects get a shallow
                // MemberwiseClone that keeps the original's name, unlike Unity, whose Instantiate
                // names the copy with "(Clone)" appended.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                return copy;
            }
            var source = go ?? comp.gameObject;
            var map = new Dictionary<Object, Object>();
            bool building = Engine.BuildingAsset;
            Engine.BuildingAsset = true;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
            }
            finally
            {
                Engine.BuildingAsset = building;
            }
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            var t = clone.transform;
            var st = source.transform;
            if (parent != null)
            {
                Engine.MarkScene(clone, parent.gameObject.isAsset);
                t.parentRef = parent;
                parent.children.Add(t);
                if (worldPositionStays && position == null)
                {
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
            }
            else if (!building)
            {
                Engine.MarkScene(clone, false);
                Engine.RegisterRoot(clone);
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            foreach (var c in map.Values.OfType<Component>()) Engine.Attached(c);
            if (clone.activeInHierarchy) Engine.HierarchyActivationChanged(clone, true);
            return go != null ? (Object)clone : map[comp];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, true, source.transform is RectTransform);
            clone.activeSelfFlag = source.activeSelfFlag;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            CopyTransform(source.transform, clone.transform);
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = clone.AddComponentRaw(c.GetType());
                var b = c as Behaviour;
                if (b != null) ((Behaviour)nc).SetEnabledSilently(b.enabled);
                map[c] = nc;
            }
            foreach (var child in source.transform.children)
            {
                if (child.destroyed) continue;
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentRef = clone.transform;
                clone.transform.children.Add(cc.transform);
            }
            return clone;
        }

        static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            var rf = from as RectTransform;
            var rt = to as RectTransform;
            if (rf != null && rt != null)
            {
                rt.anchorMin = rf.anchorMin;
                rt.anchorMax = rf.anchorMax;
                rt.pivot = rf.pivot;
                rt.sizeDelta = rf.sizeDelta;
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields.Of(from.GetType()))
            {
                if (SerializedFields.IsUnityEvent(f.FieldType))
                {
                    var fromEvent = f.GetValue(from) as Events.UnityEventBase;
                    if (fromEvent != null) fromEvent.CopyPersistentCallsTo(f.GetValue(to) as Events.UnityEventBase, o => { Object m; return o != null && map.TryGetValue(o, out m) ? m : o; });
                    continue;
                }
                var value = f.GetValue(from);
                object copied;
                if (TryCopy(value, f.FieldType, map, 0, out copied)) f.SetValue(to, copied);
            }
        }

        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (value == null) return true;
            var obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped)) result = mapped;
                return true;
            }
            var vt = value.GetType();
            if (vt.IsPrimitive || vt.IsEnum || value is string || value is decimal) return true;
            if (depth > 10) return false;
            var array = value as Array;
            if (array != null)
            {
                var et = vt.GetElementType();
                var na = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    if (TryCopy(array.GetValue(i), et, map, depth + 1, out item)) na.SetValue(item, i);
                }
                result = na;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = vt.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (var e in (IList)value)
                {
                    object item;
                    if (TryCopy(e, et, map, depth + 1, out item)) nl.Add(item);
                }
                result = nl;
                return true;
            }
            if (SerializedFields.IsUnityEvent(vt) || typeof(Delegate).IsAssignableFrom(vt)) return false;
            if (!SerializedFields.IsSerializableClass(vt)) return vt.IsValueType;
            var copy = SerializedFields.NewInstance(vt);
            foreach (var f in SerializedFields.Of(vt))
            {
                object item;
                if (TryCopy(f.GetValue(value), f.FieldType, map, depth + 1, out item)) f.SetValue(copy, item);
            }
            result = copy;
            return true;
        }
    }
    #endregion

    #region Views and assets from JSON
    internal sealed class ViewContext
    {
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Action> pending = new List<Action>();
        internal string source;
        internal AssetBundle bundle;
    }

    internal static class ViewLoader
    {
        internal static bool IsView(JToken token)
        {
            var o = token as JObject;
            return o != null && (o["components"] != null || o["children"] != null);
        }

        internal static GameObject BuildAsset(JObject json, string source, AssetBundle bundle = null)
        {
            var ctx = new ViewContext { source = source, bundle = bundle };
            bool building = Engine.BuildingAsset;
            Engine.BuildingAsset = true;
            try
            {
                var root = Build(json, null, ctx);
                ctx.roots.Add(root);
                foreach (var a in ctx.pending) a();
                foreach (var g in Engine.Subtree(root))
                {
                    foreach (var c in g.components) Engine.Attached(c);
                }
                return root;
            }
            finally
            {
                Engine.BuildingAsset = building;
            }
        }

        internal static List<GameObject> BuildScene(IEnumerable<JObject> views, string source)
        {
            var ctx = new ViewContext { source = source };
            bool building = Engine.BuildingAsset;
            Engine.BuildingAsset = true;
            try
            {
                foreach (var v in views) ctx.roots.Add(Build(v, null, ctx));
                foreach (var a in ctx.pending) a();
                foreach (var root in ctx.roots)
                {
                    foreach (var g in Engine.Subtree(root))
                    {
                        foreach (var c in g.components) Engine.Attached(c);
                    }
                }
            }
            finally
            {
                Engine.BuildingAsset = building;
            }
            return ctx.roots;
        }

        static GameObject Build(JObject json, Transform parent, ViewContext ctx)
        {
            var comps = (json["components"] as JArray) ?? new JArray();
            bool rect = comps.OfType<JObject>().Any(c => (string)c["type"] == "UnityEngine.RectTransform");
            var go = new GameObject((string)json["name"] ?? "GameObject", true, rect);
            go.activeSelfFlag = json["active"] == null || (bool)json["active"];
            if (json["tag"] != null) go.tag = (string)json["tag"];
            if (parent != null)
            {
                go.transform.parentRef = parent;
                parent.children.Add(go.transform);
            }
            foreach (var cj in comps.OfType<JObject>())
            {
                var typeName = (string)cj["type"];
                var type = Types.Find(typeName);
                if (type == null)
                {
                    Debug.LogError("View " + ctx.source + ": unknown component type " + typeName);
                    continue;
                }
                Component c;
                if (typeof(Transform).IsAssignableFrom(type)) c = go.transform;
                else
                {
                    foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                    {
                        foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                        {
                            if (needed != null && !needed.IsAbstract && !typeof(Transform).IsAssignableFrom(needed) && go.GetComponent(needed) == null && !comps.OfType<JObject>().Any(o => Types.Find((string)o["type"]) == needed)) go.AddComponentRaw(needed);
                        }
                    }
                    c = go.AddComponentRaw(type);
                }
                if (cj["enabled"] != null && c is Behaviour) ((Behaviour)c).SetEnabledSilently((bool)cj["enabled"]);
                var target = c;
                foreach (var prop in cj.Properties())
                {
                    if (prop.Name == "type" || prop.Name == "enabled") continue;
                    var p = prop;
                    ctx.pending.Add(() => Assign(target, p.Name, p.Value, ctx));
                }
            }
            var children = json["children"] as JArray;
            if (children != null)
            {
                foreach (var child in children.OfType<JObject>()) Build(child, go.transform, ctx);
            }
            return go;
        }

        internal static void Assign(object target, string name, JToken value, ViewContext ctx)
        {
            var f = SerializedFields.Named(target.GetType(), name);
            if (f != null)
            {
                if (SerializedFields.IsUnityEvent(f.FieldType) && !(value is JObject)) return;
                f.SetValue(target, Convert(value, f.FieldType, ctx));
                return;
            }
            var p = SerializedFields.Property(target.GetType(), name);
            if (p != null)
            {
                p.SetValue(target, Convert(value, p.PropertyType, ctx));
                return;
            }
            Debug.LogWarning("View " + ctx.source + ": " + target.GetType().Name + " has no field " + name);
        }

        static readonly string[][] vectorNames = { new[] { "x", "y", "z", "w" }, new[] { "r", "g", "b", "a" } };

        internal static object Convert(JToken token, Type type, ViewContext ctx)
        {
            if (token == null || token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference(token, type, ctx);
            if (type.IsEnum)
            {
                if (token.Type == JTokenType.String) return Enum.Parse(type, (string)token, true);
                return Enum.ToObject(type, (long)token);
            }
            if (type == typeof(string)) return (string)token;
            if (type.IsPrimitive || type == typeof(decimal)) return token.ToObject(type);
            if (type.IsArray)
            {
                var et = type.GetElementType();
                var items = ((token as JArray) ?? new JArray()).Select(t => Convert(t, et, ctx)).ToArray();
                var arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var t in (token as JArray) ?? new JArray()) list.Add(Convert(t, et, ctx));
                return list;
            }
            var ja = token as JArray;
            if (ja != null && type.IsValueType)
            {
                var boxed = Activator.CreateInstance(type);
                foreach (var names in vectorNames)
                {
                    if (type.GetField(names[0]) == null) continue;
                    for (int i = 0; i < ja.Count && i < names.Length; i++)
                    {
                        var f = type.GetField(names[i]);
                        if (f != null) f.SetValue(boxed, ja[i].ToObject(f.FieldType));
                    }
                    return boxed;
                }
            }
            var jo = token as JObject;
            if (jo != null && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) && !type.IsInterface && !type.IsAbstract)
            {
                var instance = SerializedFields.NewInstance(type);
                if (!type.IsValueType) SerializedFields.FillDefaults(instance, 1);
                foreach (var prop in jo.Properties())
                {
                    var f = SerializedFields.Named(type, prop.Name);
                    if (f != null)
                    {
                        if (!SerializedFields.IsUnityEvent(f.FieldType) || prop.Value is JObject) f.SetValue(instance, Convert(prop.Value, f.FieldType, ctx));
                        continue;
                    }
                    var p = SerializedFields.Property(type, prop.Name);
                    if (p != null) p.SetValue(instance, Convert(prop.Value, p.PropertyType, ctx));
                }
                return instance;
            }
            return token.ToObject(type);
        }

        static object Reference(JToken token, Type type, ViewContext ctx)
        {
            if (token.Type != JTokenType.String) return null;
            var s = (string)token;
            if (s.StartsWith("@"))
            {
                var path = s.Substring(1);
                var inBundle = ctx.bundle == null ? null : ctx.bundle.Build(path, type);
                if (inBundle != null)
                {
                    var go = inBundle as GameObject;
                    return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : inBundle;
                }
                if (typeof(Component).IsAssignableFrom(type))
                {
                    var prefab = Resources.Load(path, typeof(GameObject)) as GameObject;
                    return prefab == null ? null : prefab.GetComponent(type);
                }
                return Resources.Load(path, type);
            }
            if (s.StartsWith("#"))
            {
                var go = FindInView(s.Substring(1), ctx);
                if (go == null)
                {
                    Debug.LogWarning("View " + ctx.source + ": no object at " + s);
                    return null;
                }
                if (type == typeof(GameObject) || type == typeof(Object)) return go;
                return go.GetComponent(type);
            }
            return null;
        }

        static GameObject FindInView(string path, ViewContext ctx)
        {
            path = path.Trim('/');
            if (path.Length == 0 || path == ".") return ctx.roots.FirstOrDefault();
            if (ctx.roots.Count == 1)
            {
                var t = ctx.roots[0].transform.Find(path);
                if (t != null) return t.gameObject;
            }
            var first = path.Split('/')[0];
            foreach (var root in ctx.roots)
            {
                if (root.name != first) continue;
                if (path == first) return root;
                var t = root.transform.Find(path.Substring(first.Length + 1));
                if (t != null) return t.gameObject;
            }
            return null;
        }

        internal static ScriptableObject BuildScriptableObject(JObject json, Type type, string source, AssetBundle bundle = null)
        {
            var ctx = new ViewContext { source = source, bundle = bundle };
            var so = (ScriptableObject)SerializedFields.NewInstance(type);
            SerializedFields.FillDefaults(so, 0);
            foreach (var prop in json.Properties())
            {
                if (prop.Name == "$type") continue;
                Assign(so, prop.Name, prop.Value, ctx);
            }
            return so;
        }
    }

    internal static class Types
    {
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        static bool referencesLoaded;

        static void LoadReferencedAssemblies()
        {
            if (referencesLoaded) return;
            referencesLoaded = true;
            var seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                foreach (var reference in queue.Dequeue().GetReferencedAssemblies())
                {
                    if (reference.Name.StartsWith("System") || reference.Name.StartsWith("Microsoft") || !seen.Add(reference.Name)) continue;
                    try { queue.Enqueue(Assembly.Load(reference)); }
                    catch (Exception) { }
                }
            }
        }

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type found;
            if (cache.TryGetValue(name, out found)) return found;
            LoadReferencedAssemblies();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                found = asm.GetType(name, false);
                if (found != null) break;
            }
            if (found == null)
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    found = types.FirstOrDefault(t => t.Name == name && typeof(Object).IsAssignableFrom(t));
                    if (found != null) break;
                }
            }
            cache[name] = found;
            return found;
        }
    }
    #endregion
}
