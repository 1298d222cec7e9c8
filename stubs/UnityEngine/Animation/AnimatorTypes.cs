// Stand-in for UnityEngine.AnimatorStateInfo, AnimatorControllerParameter and StateMachineBehaviour (headless animator state machine).
using System;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public struct AnimatorStateInfo
    {
        int m_ShortNameHash;
        int m_FullPathHash;
        float m_NormalizedTime;
        float m_Length;

        internal AnimatorStateInfo(string stateName, float normalizedTime, float length)
        {
            m_ShortNameHash = string.IsNullOrEmpty(stateName) ? 0 : Animator.StringToHash(stateName);
            // The full path always gets the "Base Layer." prefix, which matches Unity only for a
            // state at the top of a layer with that name, since Unity's path also names the layer
            // and any sub-state machines.
            m_FullPathHash = string.IsNullOrEmpty(stateName) ? 0 : Animator.StringToHash("Base Layer." + stateName);
            m_NormalizedTime = normalizedTime;
            m_Length = length;
        }

        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(name) || m_ShortNameHash == 0) return false;
            int hash = Animator.StringToHash(name);
            return hash == m_ShortNameHash || hash == m_FullPathHash;
        }

        public int shortNameHash { get { return m_ShortNameHash; } }

        public int fullPathHash { get { return m_FullPathHash; } }

        public float normalizedTime { get { return m_NormalizedTime; } }

        public float length { get { return m_Length; } }
    }

    [Serializable]
    public class AnimatorControllerParameter
    {
        [SerializeField] string m_Name = "";
        [SerializeField] AnimatorControllerParameterType m_Type = AnimatorControllerParameterType.Float;
        [SerializeField] float m_DefaultFloat;
        [SerializeField] int m_DefaultInt;
        [SerializeField] bool m_DefaultBool;

        public string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int nameHash { get { return Animator.StringToHash(m_Name); } }

        public AnimatorControllerParameterType type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public float defaultFloat
        {
            get { return m_DefaultFloat; }
            set { m_DefaultFloat = value; }
        }

        public int defaultInt
        {
            get { return m_DefaultInt; }
            set { m_DefaultInt = value; }
        }

        public bool defaultBool
        {
            get { return m_DefaultBool; }
            set { m_DefaultBool = value; }
        }

        internal AnimatorControllerParameter Copy()
        {
            return (AnimatorControllerParameter)MemberwiseClone();
        }
    }

    /// <summary>
    /// Only the enter, update and exit callbacks exist here, while Unity's class also has
    /// OnStateMove, OnStateIK, OnStateMachineEnter and OnStateMachineExit.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    internal static class Crc32
    {
        static readonly uint[] table = BuildTable();

        static uint[] BuildTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        internal static int Of(string text)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(text ?? "")) crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }
    }
}
