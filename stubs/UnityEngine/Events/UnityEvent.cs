// Stand-in for UnityEngine.Events.UnityEventBase and UnityEvent<...> (headless: the persistent calls a view or prefab holds, then runtime listeners, called in order).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    [Serializable]
    public class ArgumentCache
    {
        [SerializeField] Object m_ObjectArgument;
        [SerializeField] string m_ObjectArgumentAssemblyTypeName;
        [SerializeField] int m_IntArgument;
        [SerializeField] float m_FloatArgument;
        [SerializeField] string m_StringArgument;
        [SerializeField] bool m_BoolArgument;

        internal ArgumentCache Remapped(Func<Object, Object> remap)
        {
            var copy = (ArgumentCache)MemberwiseClone();
            copy.m_ObjectArgument = remap(m_ObjectArgument);
            return copy;
        }

        internal object Value(PersistentListenerMode mode)
        {
            switch (mode)
            {
                case PersistentListenerMode.Object:
                    // A view names the object; the argument is its component of m_ObjectArgumentAssemblyTypeName, as Unity serializes it.
                    var go = m_ObjectArgument as GameObject;
                    var type = go == null || string.IsNullOrEmpty(m_ObjectArgumentAssemblyTypeName) ? null : Types.Find(m_ObjectArgumentAssemblyTypeName.Split(',')[0].Trim());
                    if (type != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                    return m_ObjectArgument;
                case PersistentListenerMode.Int: return m_IntArgument;
                case PersistentListenerMode.Float: return m_FloatArgument;
                case PersistentListenerMode.String: return m_StringArgument;
                case PersistentListenerMode.Bool: return m_BoolArgument;
                default: return null;
            }
        }
    }

    // One call set in the inspector: "m_Target" ("#Path" in a view; a GameObject target calls the component of
    // "m_TargetAssemblyTypeName", else the first one with the method), "m_MethodName", "m_Mode", "m_Arguments".
    [Serializable]
    class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_TargetAssemblyTypeName;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode = PersistentListenerMode.EventDefined;
        [SerializeField] internal ArgumentCache m_Arguments = new ArgumentCache();
        [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        internal void Invoke(object[] eventArgs)
        {
            if (m_CallState == UnityEventCallState.Off || m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
            object[] args = m_Mode == PersistentListenerMode.EventDefined ? eventArgs
                : m_Mode == PersistentListenerMode.Void ? new object[0] : new[] { m_Arguments.Value(m_Mode) };
            object target;
            var method = Resolve(args, out target);
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + m_MethodName + " for the persistent call on " + m_Target.name);
                return;
            }
            try
            {
                method.Invoke(method.IsStatic ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }

        MethodInfo Resolve(object[] args, out object target)
        {
            var candidates = new List<object>();
            var go = m_Target as GameObject;
            if (go != null)
            {
                var type = string.IsNullOrEmpty(m_TargetAssemblyTypeName) ? null : Types.Find(m_TargetAssemblyTypeName.Split(',')[0].Trim());
                if (type != null && typeof(Component).IsAssignableFrom(type)) candidates.Add(go.GetComponent(type));
                else
                {
                    candidates.Add(go);
                    candidates.AddRange(go.GetComponents<Component>());
                }
            }
            else candidates.Add(m_Target);
            foreach (var candidate in candidates)
            {
                if (candidate == null) continue;
                for (var t = candidate.GetType(); t != null; t = t.BaseType)
                {
                    var method = t.GetMethods(Flags | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == m_MethodName && Fits(m.GetParameters(), args));
                    if (method == null) continue;
                    target = candidate;
                    return method;
                }
            }
            target = null;
            return null;
        }

        static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length) return false;
            for (int i = 0; i < args.Length; i++)
            {
                var pt = parameters[i].ParameterType;
                if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }
    }

    [Serializable]
    class PersistentCallGroup
    {
        [SerializeField] internal List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        readonly List<Delegate> listeners = new List<Delegate>();

        List<PersistentCall> PersistentCalls
        {
            get
            {
                if (m_PersistentCalls == null) m_PersistentCalls = new PersistentCallGroup();
                if (m_PersistentCalls.m_Calls == null) m_PersistentCalls.m_Calls = new List<PersistentCall>();
                return m_PersistentCalls.m_Calls;
            }
        }

        public int GetPersistentEventCount()
        {
            return PersistentCalls.Count;
        }

        public Object GetPersistentTarget(int index)
        {
            return PersistentCalls[index].m_Target;
        }

        public string GetPersistentMethodName(int index)
        {
            return PersistentCalls[index].m_MethodName;
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            PersistentCalls[index].m_CallState = state;
        }

        // Instantiate's copy: the persistent calls, their targets inside the copied objects pointed at the copies.
        internal void CopyPersistentCallsTo(UnityEventBase other, Func<Object, Object> remap)
        {
            if (other == null || PersistentCalls.Count == 0) return;
            other.PersistentCalls.Clear();
            foreach (var call in PersistentCalls)
            {
                other.PersistentCalls.Add(new PersistentCall
                {
                    m_Target = remap(call.m_Target),
                    m_TargetAssemblyTypeName = call.m_TargetAssemblyTypeName,
                    m_MethodName = call.m_MethodName,
                    m_Mode = call.m_Mode,
                    m_Arguments = call.m_Arguments == null ? null : call.m_Arguments.Remapped(remap),
                    m_CallState = call.m_CallState
                });
            }
        }

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in PersistentCalls.ToArray()) call.Invoke(args);
        }

        protected void AddCall(Delegate call)
        {
            if (call != null) listeners.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null) return;
            listeners.RemoveAll(l => l.Equals(call));
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        protected Delegate[] Calls()
        {
            return listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in Calls()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> call in Calls()) call(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (UnityAction<T0, T1> call in Calls()) call(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokePersistent(arg0, arg1, arg2);
            foreach (UnityAction<T0, T1, T2> call in Calls()) call(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokePersistent(arg0, arg1, arg2, arg3);
            foreach (UnityAction<T0, T1, T2, T3> call in Calls()) call(arg0, arg1, arg2, arg3);
        }
    }
}
