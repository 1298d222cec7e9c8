// Stand-in for Unity's message dispatch (headless engine stand-in): calls Awake, Update, OnApplicationPause ... by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            string key = type.FullName + "::" + name + "/" + argCount;
            MethodInfo found;
            if (cache.TryGetValue(key, out found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.GetParameters().Length != argCount || m.IsGenericMethodDefinition) continue;
                    found = m;
                    break;
                }
                if (found != null) break;
            }
            cache[key] = found;
            return found;
        }

        internal static bool Has(object target, string name)
        {
            return Find(target.GetType(), name, 0) != null;
        }

        internal static object Invoke(object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void Send(MonoBehaviour target, string name, params object[] args)
        {
            if (target == null) return;
            var result = Invoke(target, name, args);
            var routine = result as IEnumerator;
            if (routine != null && target.gameObject.activeInHierarchy) target.StartCoroutine(routine);
        }
    }

    /// <summary>
    /// Derives from Exception here, while Unity's UnityException derives from SystemException, so
    /// in this stub a catch on SystemException does not see it.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
