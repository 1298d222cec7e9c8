// Stand-in for UnityEngine.Animator (headless: runs a controller file's states and transitions once a frame and calls their StateMachineBehaviours).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        static readonly List<Animator> animators = new List<Animator>();
        static readonly Dictionary<string, MethodInfo> callbackCache = new Dictionary<string, MethodInfo>();
        static readonly string[] anyStateNames = { "Any", "AnyState", "Any State" };

        [SerializeField] RuntimeAnimatorController m_Controller;

        RuntimeAnimatorController builtFrom;
        readonly List<StateRuntime> states = new List<StateRuntime>();
        readonly List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();
        readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        StateRuntime current;
        string uncontrolledState;
        bool entered;
        float timeInState;
        string pendingPlay;
        float pendingPlayTime;
        bool wasRunning;
        bool everRan;
        float speedValue = 1f;

        sealed class StateRuntime
        {
            internal RuntimeAnimatorController.State data;
            internal string name;
            internal StateMachineBehaviour[] behaviours;
        }

        static Animator()
        {
            Engine.OnUpdate += TickAll;
            Engine.OnReset += () => animators.Clear();
        }

        public Animator()
        {
            animators.Add(this);
        }

        public static int StringToHash(string name)
        {
            return Crc32.Of(name);
        }

        #region Controller
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                builtFrom = null;
                states.Clear();
                parameterList.Clear();
                current = null;
            }
        }

        public bool isInitialized
        {
            get { return m_Controller != null && isActiveAndEnabled; }
        }

        public float speed
        {
            get { return speedValue; }
            set { speedValue = value; }
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                Build();
                return parameterList.Select(p => p.Copy()).ToArray();
            }
        }

        void Build()
        {
            if (m_Controller == null)
            {
                if (builtFrom != null || states.Count > 0)
                {
                    states.Clear();
                    parameterList.Clear();
                    current = null;
                    builtFrom = null;
                }
                return;
            }
            if (ReferenceEquals(builtFrom, m_Controller)) return;
            builtFrom = m_Controller;
            states.Clear();
            parameterList.Clear();
            foreach (var data in m_Controller.states ?? new RuntimeAnimatorController.State[0])
            {
                if (data == null || string.IsNullOrEmpty(data.name)) continue;
                states.Add(new StateRuntime { data = data, name = data.name, behaviours = CreateBehaviours(data) });
            }
            foreach (var p in m_Controller.parameters ?? new AnimatorControllerParameter[0])
            {
                if (p != null && !string.IsNullOrEmpty(p.name)) AddParameter(p.name, p.type, p);
            }
            foreach (var t in m_Controller.transitions ?? new RuntimeAnimatorController.Transition[0])
            {
                if (t == null) continue;
                if (!string.IsNullOrEmpty(t.trigger)) AddParameter(t.trigger, AnimatorControllerParameterType.Trigger, null);
                if (t.@bool != null && !string.IsNullOrEmpty(t.@bool.name)) AddParameter(t.@bool.name, AnimatorControllerParameterType.Bool, null);
                if (t.@int != null && !string.IsNullOrEmpty(t.@int.name)) AddParameter(t.@int.name, AnimatorControllerParameterType.Int, null);
                if (t.@float != null && !string.IsNullOrEmpty(t.@float.name)) AddParameter(t.@float.name, AnimatorControllerParameterType.Float, null);
                foreach (var c in t.conditions ?? new RuntimeAnimatorController.Condition[0])
                {
                    if (c == null || string.IsNullOrEmpty(c.parameter)) continue;
                    var mode = (c.mode ?? "If").ToLowerInvariant();
                    AddParameter(c.parameter, mode == "if" || mode == "ifnot" ? AnimatorControllerParameterType.Bool : AnimatorControllerParameterType.Float, null);
                }
            }
            ResetRuntime();
        }

        void AddParameter(string name, AnimatorControllerParameterType type, AnimatorControllerParameter declared)
        {
            if (parameterList.Any(p => p.name == name)) return;
            parameterList.Add(declared != null ? declared.Copy() : new AnimatorControllerParameter { name = name, type = type });
        }

        StateMachineBehaviour[] CreateBehaviours(RuntimeAnimatorController.State data)
        {
            var result = new List<StateMachineBehaviour>();
            if (data.behaviours == null) return result.ToArray();
            foreach (var entry in data.behaviours)
            {
                var obj = entry as JObject;
                var typeName = obj != null ? (string)obj["type"] : entry.Type == JTokenType.String ? (string)entry : null;
                var type = Types.Find(typeName);
                if (type == null || !typeof(StateMachineBehaviour).IsAssignableFrom(type) || type.IsAbstract)
                {
                    Debug.LogError("Animator " + name + ": controller " + m_Controller.name + " names an unknown StateMachineBehaviour " + typeName);
                    continue;
                }
                var behaviour = (StateMachineBehaviour)SerializedFields.NewInstance(type);
                behaviour.name = type.Name;
                if (obj != null)
                {
                    var ctx = new ViewContext { source = m_Controller.name };
                    foreach (var prop in obj.Properties())
                    {
                        if (prop.Name == "type") continue;
                        ViewLoader.Assign(behaviour, prop.Name, prop.Value, ctx);
                    }
                }
                Messages.Invoke(behaviour, "Awake");
                Messages.Invoke(behaviour, "OnEnable");
                result.Add(behaviour);
            }
            return result.ToArray();
        }

        void ResetRuntime()
        {
            triggers.Clear();
            bools.Clear();
            ints.Clear();
            floats.Clear();
            pendingPlay = null;
            entered = false;
            timeInState = 0f;
            uncontrolledState = null;
            current = null;
            if (states.Count == 0) return;
            var first = m_Controller == null ? null : m_Controller.@default;
            current = Find(first) ?? states[0];
        }

        StateRuntime Find(string stateName)
        {
            if (string.IsNullOrEmpty(stateName)) return null;
            foreach (var s in states)
            {
                if (s.name == stateName) return s;
            }
            int hash;
            if (int.TryParse(stateName, out hash)) return states.FirstOrDefault(s => StringToHash(s.name) == hash || StringToHash("Base Layer." + s.name) == hash);
            var shortName = stateName.StartsWith("Base Layer.") ? stateName.Substring("Base Layer.".Length) : null;
            return shortName == null ? null : states.FirstOrDefault(s => s.name == shortName);
        }

        void Sync()
        {
            bool running = isActiveAndEnabled;
            if (running && !wasRunning && everRan)
            {
                Build();
                ResetRuntime();
            }
            if (running) everRan = true;
            wasRunning = running;
        }
        #endregion

        #region Parameters
        /// <summary>
        /// This setter and the others store any name without checking it against the controller's
        /// parameters, so an unknown name is simply kept, unlike Unity, which warns that the
        /// parameter does not exist and ignores the call.
        /// </summary>
        public void SetTrigger(string name)
        {
            Sync();
            if (!string.IsNullOrEmpty(name)) triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            Sync();
            if (name != null) triggers.Remove(name);
        }

        public void SetBool(string name, bool value)
        {
            Sync();
            if (name != null) bools[name] = value;
        }

        public bool GetBool(string name)
        {
            Sync();
            bool value;
            if (name == null) return false;
            if (bools.TryGetValue(name, out value)) return value;
            if (triggers.Contains(name)) return true;
            var p = Declared(name);
            return p != null && p.defaultBool;
        }

        public void SetInteger(string name, int value)
        {
            Sync();
            if (name != null) ints[name] = value;
        }

        public int GetInteger(string name)
        {
            Sync();
            int value;
            if (name == null) return 0;
            if (ints.TryGetValue(name, out value)) return value;
            var p = Declared(name);
            return p == null ? 0 : p.defaultInt;
        }

        public void SetFloat(string name, float value)
        {
            Sync();
            if (name != null) floats[name] = value;
        }

        public float GetFloat(string name)
        {
            Sync();
            float value;
            if (name == null) return 0f;
            if (floats.TryGetValue(name, out value)) return value;
            var p = Declared(name);
            return p == null ? 0f : p.defaultFloat;
        }

        AnimatorControllerParameter Declared(string name)
        {
            Build();
            return parameterList.FirstOrDefault(p => p.name == name);
        }

        float Number(string name)
        {
            float f;
            if (floats.TryGetValue(name, out f)) return f;
            int i;
            if (ints.TryGetValue(name, out i)) return i;
            var p = Declared(name);
            if (p == null) return 0f;
            return p.type == AnimatorControllerParameterType.Int ? p.defaultInt : p.defaultFloat;
        }
        #endregion

        #region States
        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        /// <summary>
        /// The layer is passed on but never used, since this stub runs a single layer, whereas
        /// Unity plays the state on the layer given.
        /// </summary>
        public void Play(string stateName, int layer)
        {
            Play(stateName, layer, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Sync();
            Build();
            if (m_Controller == null)
            {
                uncontrolledState = stateName;
                return;
            }
            if (Find(stateName) == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found (" + stateName + ")");
                return;
            }
            pendingPlay = stateName;
            pendingPlayTime = normalizedTime;
        }

        /// <summary>
        /// The transition duration is ignored and the state is entered at the next tick with no
        /// blend, unlike Unity, which blends from the current state over that duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer)
        {
            Play(stateName, layer, float.NegativeInfinity);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }

        /// <summary>
        /// layerIndex is ignored and the single layer's state is returned, whereas Unity reports
        /// the state of the layer asked for.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            Build();
            if (current == null) return new AnimatorStateInfo(uncontrolledState, 0f, 0f);
            return Info(current);
        }

        AnimatorStateInfo Info(StateRuntime state)
        {
            float length = state.data.length;
            float normalized = ReferenceEquals(state, current) ? (length > 0f ? timeInState / length : timeInState) : 0f;
            return new AnimatorStateInfo(state.name, normalized, length);
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            Build();
            foreach (var s in states)
            {
                foreach (var b in s.behaviours)
                {
                    var t = b as T;
                    if (t != null) return t;
                }
            }
            return null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            Build();
            return states.SelectMany(s => s.behaviours).OfType<T>().ToArray();
        }
        #endregion

        #region Frame
        static void TickAll()
        {
            foreach (var a in animators.ToArray())
            {
                if (a.destroyed || a.gameObject == null)
                {
                    animators.Remove(a);
                    continue;
                }
                a.Tick(Time.deltaTime);
            }
        }

        void Tick(float deltaTime)
        {
            Sync();
            if (!wasRunning) return;
            Build();
            if (current == null) return;
            if (pendingPlay != null)
            {
                var target = Find(pendingPlay);
                float at = pendingPlayTime;
                pendingPlay = null;
                if (target != null && !(ReferenceEquals(target, current) && entered && float.IsNegativeInfinity(at)))
                {
                    ChangeState(target, float.IsNegativeInfinity(at) ? 0f : Mathf.Max(0f, at) * target.data.length);
                    return;
                }
            }
            if (!entered)
            {
                entered = true;
                timeInState = 0f;
                Call(current, "OnStateEnter");
                return;
            }
            float before = timeInState;
            timeInState += deltaTime * speedValue;
            FireEvents(current, before, timeInState);
            var transition = FindTransition();
            if (transition != null)
            {
                Consume(transition);
                // The switch is instant: the old state gets OnStateExit and the new one
                // OnStateEnter in the same tick, while in Unity a transition with a duration keeps
                // both states running until it ends.
                ChangeState(Find(transition.to), 0f);
                return;
            }
            var next = Find(current.data.next);
            if (next != null && timeInState >= current.data.length)
            {
                ChangeState(next, 0f);
                return;
            }
            Call(current, "OnStateUpdate");
        }

        // The state's clip events (AnimationEvent): each is sent to the object's components when its time is passed.
        void FireEvents(StateRuntime state, float from, float to)
        {
            if (state.data.events == null) return;
            foreach (var e in state.data.events)
            {
                if (e.time < from || e.time >= to || (e.time == from && from > 0f) || string.IsNullOrEmpty(e.functionName)) continue;
                // With DontRequireReceiver, an event that no component handles is dropped
                // silently, whereas Unity logs an error for an animation event with no receiver;
                // only a string argument is ever passed here, while Unity can also pass a float,
                // int or object parameter.
                if (!string.IsNullOrEmpty(e.stringParameter)) gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
                else gameObject.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
            }
        }

        void ChangeState(StateRuntime target, float time)
        {
            var old = current;
            if (entered && old != null) Call(old, "OnStateExit");
            current = target;
            entered = true;
            timeInState = time;
            Call(target, "OnStateEnter");
        }

        RuntimeAnimatorController.Transition FindTransition()
        {
            var all = m_Controller.transitions ?? new RuntimeAnimatorController.Transition[0];
            foreach (var t in all)
            {
                if (t == null || Array.IndexOf(anyStateNames, t.from) < 0 || Find(t.to) == null) continue;
                if (Find(t.to) == current && !HasTrigger(t)) continue;
                if (Holds(t)) return t;
            }
            foreach (var t in all)
            {
                if (t == null || t.from != current.name || Find(t.to) == null) continue;
                if (Holds(t)) return t;
            }
            return null;
        }

        static bool HasTrigger(RuntimeAnimatorController.Transition t)
        {
            return !string.IsNullOrEmpty(t.trigger);
        }

        bool Holds(RuntimeAnimatorController.Transition t)
        {
            bool anyCondition = false;
            if (!string.IsNullOrEmpty(t.trigger))
            {
                anyCondition = true;
                if (!triggers.Contains(t.trigger)) return false;
            }
            if (t.@bool != null && !string.IsNullOrEmpty(t.@bool.name))
            {
                anyCondition = true;
                if (GetBool(t.@bool.name) != t.@bool.value) return false;
            }
            if (t.@int != null && !string.IsNullOrEmpty(t.@int.name))
            {
                anyCondition = true;
                if (!Compare(Number(t.@int.name), t.@int.mode ?? "Equals", t.@int.value)) return false;
            }
            if (t.@float != null && !string.IsNullOrEmpty(t.@float.name))
            {
                anyCondition = true;
                if (!Compare(Number(t.@float.name), t.@float.mode ?? "Greater", t.@float.value)) return false;
            }
            foreach (var c in t.conditions ?? new RuntimeAnimatorController.Condition[0])
            {
                if (c == null || string.IsNullOrEmpty(c.parameter)) continue;
                anyCondition = true;
                var mode = (c.mode ?? "If").ToLowerInvariant();
                if (mode == "if" && !(triggers.Contains(c.parameter) || GetBool(c.parameter))) return false;
                if (mode == "ifnot" && (triggers.Contains(c.parameter) || GetBool(c.parameter))) return false;
                if (mode != "if" && mode != "ifnot" && !Compare(Number(c.parameter), c.mode, c.threshold)) return false;
            }
            float exitTime = t.exitTime >= 0f ? t.exitTime : anyCondition ? -1f : 1f;
            if (exitTime >= 0f)
            {
                float length = current.data.length;
                float normalized = length > 0f ? timeInState / length : 1f;
                if (normalized < exitTime) return false;
            }
            return true;
        }

        static bool Compare(float value, string mode, float threshold)
        {
            switch ((mode ?? "").ToLowerInvariant())
            {
                case "greater": return value > threshold;
                case "less": return value < threshold;
                case "notequal": return !Mathf.Approximately(value, threshold);
                default: return Mathf.Approximately(value, threshold);
            }
        }

        void Consume(RuntimeAnimatorController.Transition t)
        {
            if (!string.IsNullOrEmpty(t.trigger)) triggers.Remove(t.trigger);
            foreach (var c in t.conditions ?? new RuntimeAnimatorController.Condition[0])
            {
                if (c != null && c.parameter != null && (c.mode ?? "If").ToLowerInvariant() == "if") triggers.Remove(c.parameter);
            }
        }

        void Call(StateRuntime state, string callback)
        {
            var info = Info(state);
            foreach (var b in state.behaviours)
            {
                try
                {
                    var hidden = HidingCallback(b.GetType(), callback);
                    if (hidden != null)
                    {
                        hidden.Invoke(b, new object[] { this, info, 0 });
                        continue;
                    }
                    if (callback == "OnStateEnter") b.OnStateEnter(this, info, 0);
                    else if (callback == "OnStateUpdate") b.OnStateUpdate(this, info, 0);
                    else b.OnStateExit(this, info, 0);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static MethodInfo HidingCallback(Type type, string callback)
        {
            string key = type.FullName + "::" + callback;
            MethodInfo found;
            if (callbackCache.TryGetValue(key, out found)) return found;
            var signature = new[] { typeof(Animator), typeof(AnimatorStateInfo), typeof(int) };
            for (var t = type; t != null && t != typeof(StateMachineBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(callback, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, signature, null);
                if (m == null) continue;
                bool overrides = m.IsVirtual && m.GetBaseDefinition().DeclaringType == typeof(StateMachineBehaviour);
                found = overrides ? null : m;
                break;
            }
            callbackCache[key] = found;
            return found;
        }
        #endregion
    }
}
