// Stand-in for Fungus's Set Variable, Save Variable and Load Variable commands (Fungus): change a variable, keep it in PlayerPrefs under "<saveProfile>_<key>".
using UnityEngine;

namespace Fungus
{
    public enum SetOperator
    {
        Assign,
        Negate,
        Add,
        Subtract,
        Multiply,
        Divide
    }

    [CommandInfo("Variable", "Set Variable", "Sets a Boolean, Integer, Float or String variable to a new value using a simple arithmetic operation.")]
    [AddComponentMenu("")]
    public class SetVariable : Command
    {
        [SerializeField] protected Variable variable;
        [SerializeField] protected SetOperator setOperator;
        [SerializeField] protected BooleanData booleanData;
        [SerializeField] protected IntegerData integerData;
        [SerializeField] protected FloatData floatData;
        [SerializeField] protected StringData stringData;

        public override void OnEnter()
        {
            var booleanVariable = variable as BooleanVariable;
            var integerVariable = variable as IntegerVariable;
            var floatVariable = variable as FloatVariable;
            var stringVariable = variable as StringVariable;
            if (booleanVariable != null)
            {
                booleanVariable.Value = setOperator == SetOperator.Negate ? !booleanData.Value : booleanData.Value;
            }
            else if (integerVariable != null)
            {
                integerVariable.Value = (int)Apply(integerVariable.Value, integerData.Value);
            }
            else if (floatVariable != null)
            {
                floatVariable.Value = (float)Apply(floatVariable.Value, floatData.Value);
            }
            else if (stringVariable != null)
            {
                var flowchart = GetFlowchart();
                stringVariable.Value = flowchart != null ? flowchart.SubstituteVariables(stringData.Value) : stringData.Value;
            }
            else
            {
                Debug.LogWarning("Fungus: Set Variable command " + name + " has no variable");
            }
            Continue();
        }

        double Apply(double current, double operand)
        {
            switch (setOperator)
            {
                case SetOperator.Negate:
                    return -operand;
                case SetOperator.Add:
                    return current + operand;
                case SetOperator.Subtract:
                    return current - operand;
                case SetOperator.Multiply:
                    return current * operand;
                case SetOperator.Divide:
                    // A zero divisor leaves the variable unchanged here, so integer 10 / 0 stays
                    // 10. In Fungus, an integer division by zero throws DivideByZeroException, and
                    // a float division by zero gives infinity or NaN.
                    return operand == 0 ? current : current / operand;
                default:
                    return operand;
            }
        }
    }

    [CommandInfo("Variable", "Save Variable", "Save a Boolean, Integer, Float or String variable to persistent storage using a string key.")]
    [AddComponentMenu("")]
    public class SaveVariable : Command
    {
        [SerializeField] protected string key = "";
        [SerializeField] protected Variable variable;

        public override void OnEnter()
        {
            if (string.IsNullOrEmpty(key) || variable == null)
            {
                Continue();
                return;
            }
            string prefsKey = PrefsKey(GetFlowchart(), key);
            var booleanVariable = variable as BooleanVariable;
            var integerVariable = variable as IntegerVariable;
            var floatVariable = variable as FloatVariable;
            var stringVariable = variable as StringVariable;
            if (booleanVariable != null)
            {
                PlayerPrefs.SetInt(prefsKey, booleanVariable.Value ? 1 : 0);
            }
            else if (integerVariable != null)
            {
                PlayerPrefs.SetInt(prefsKey, integerVariable.Value);
            }
            else if (floatVariable != null)
            {
                PlayerPrefs.SetFloat(prefsKey, floatVariable.Value);
            }
            else if (stringVariable != null)
            {
                PlayerPrefs.SetString(prefsKey, stringVariable.Value ?? string.Empty);
            }
            Continue();
        }

        internal static string PrefsKey(Flowchart flowchart, string key)
        {
            return SetSaveProfile.saveProfile + "_" + (flowchart != null ? flowchart.SubstituteVariables(key) : key);
        }
    }

    [CommandInfo("Variable", "Load Variable", "Loads a saved value and stores it in a Boolean, Integer, Float or String variable.")]
    [AddComponentMenu("")]
    public class LoadVariable : Command
    {
        [SerializeField] protected string key = "";
        [SerializeField] protected Variable variable;

        public override void OnEnter()
        {
            if (string.IsNullOrEmpty(key) || variable == null)
            {
                Continue();
                return;
            }
            string prefsKey = SaveVariable.PrefsKey(GetFlowchart(), key);
            var booleanVariable = variable as BooleanVariable;
            var integerVariable = variable as IntegerVariable;
            var floatVariable = variable as FloatVariable;
            var stringVariable = variable as StringVariable;
            if (booleanVariable != null)
            {
                booleanVariable.Value = PlayerPrefs.GetInt(prefsKey) == 1;
            }
            else if (integerVariable != null)
            {
                integerVariable.Value = PlayerPrefs.GetInt(prefsKey);
            }
            else if (floatVariable != null)
            {
                floatVariable.Value = PlayerPrefs.GetFloat(prefsKey);
            }
            else if (stringVariable != null)
            {
                stringVariable.Value = PlayerPrefs.GetString(prefsKey);
            }
            Continue();
        }
    }
}
