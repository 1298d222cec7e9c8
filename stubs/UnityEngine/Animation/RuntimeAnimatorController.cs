// Stand-in for UnityEngine.RuntimeAnimatorController (headless: a controller file of states, their behaviours, transitions and parameters).
using System;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, where RuntimeAnimatorController derives straight from Object, this stub is a
    /// ScriptableObject that keeps states, transitions and parameters as plain fields.
    /// </summary>
    public class RuntimeAnimatorController : ScriptableObject
    {
        public string @default;
        public State[] states;
        public Transition[] transitions;
        public AnimatorControllerParameter[] parameters;

        public string defaultState
        {
            get { return @default; }
            set { @default = value; }
        }

        [Serializable]
        public class State
        {
            public string name;
            public float length = 1f;
            public string next;
            public string tag;
            public AnimationEvent[] events;
            [SerializeField] internal JArray behaviours;
        }

        [Serializable]
        public class Transition
        {
            public string from;
            public string to;
            public string trigger;
            public BoolCondition @bool;
            public NumberCondition @int;
            public NumberCondition @float;
            public Condition[] conditions;
            public float exitTime = -1f;
        }

        [Serializable]
        public class BoolCondition
        {
            public string name;
            public bool value = true;
        }

        [Serializable]
        public class NumberCondition
        {
            public string name;
            public float value;
            public string mode;
        }

        [Serializable]
        public class Condition
        {
            public string parameter;
            public string mode = "If";
            public float threshold;
        }
    }
}
