// Stand-in for Fungus's variables (Fungus): Variable components keyed by name (Boolean, Integer, Float, String) and the *Data values that commands read.
using System;
using UnityEngine;

namespace Fungus
{
    [AddComponentMenu("")]
    public abstract class Variable : MonoBehaviour
    {
        [SerializeField] protected string key = "";

        public virtual string Key
        {
            get { return key; }
            set { key = value; }
        }
    }

    public abstract class VariableBase<T> : Variable
    {
        [SerializeField] protected T value;

        public virtual T Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override string ToString()
        {
            return value == null ? string.Empty : value.ToString();
        }
    }

    [AddComponentMenu("")]
    public class BooleanVariable : VariableBase<bool>
    {
    }

    [AddComponentMenu("")]
    public class IntegerVariable : VariableBase<int>
    {
    }

    [AddComponentMenu("")]
    public class FloatVariable : VariableBase<float>
    {
    }

    [AddComponentMenu("")]
    public class StringVariable : VariableBase<string>
    {
    }

    [Serializable]
    public struct BooleanData
    {
        public BooleanVariable booleanRef;
        public bool booleanVal;

        public BooleanData(bool v)
        {
            booleanVal = v;
            booleanRef = null;
        }

        public bool Value
        {
            get { return booleanRef == null ? booleanVal : booleanRef.Value; }
            set
            {
                if (booleanRef == null)
                {
                    booleanVal = value;
                }
                else
                {
                    booleanRef.Value = value;
                }
            }
        }
    }

    [Serializable]
    public struct IntegerData
    {
        public IntegerVariable integerRef;
        public int integerVal;

        public IntegerData(int v)
        {
            integerVal = v;
            integerRef = null;
        }

        public int Value
        {
            get { return integerRef == null ? integerVal : integerRef.Value; }
            set
            {
                if (integerRef == null)
                {
                    integerVal = value;
                }
                else
                {
                    integerRef.Value = value;
                }
            }
        }
    }

    [Serializable]
    public struct FloatData
    {
        public FloatVariable floatRef;
        public float floatVal;

        public FloatData(float v)
        {
            floatVal = v;
            floatRef = null;
        }

        public float Value
        {
            get { return floatRef == null ? floatVal : floatRef.Value; }
            set
            {
                if (floatRef == null)
                {
                    floatVal = value;
                }
                else
                {
                    floatRef.Value = value;
                }
            }
        }
    }

    [Serializable]
    public struct StringData
    {
        public StringVariable stringRef;
        public string stringVal;

        public StringData(string v)
        {
            stringVal = v;
            stringRef = null;
        }

        public string Value
        {
            get { return stringRef == null ? (stringVal ?? string.Empty) : stringRef.Value; }
            set
            {
                if (stringRef == null)
                {
                    stringVal = value;
                }
                else
                {
                    stringRef.Value = value;
                }
            }
        }
    }
}
