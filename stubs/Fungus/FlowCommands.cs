// Stand-in for Fungus's If, Else and End commands (Fungus): run or skip the commands up to the matching Else or End, nesting counted from the list.
using UnityEngine;

namespace Fungus
{
    public enum CompareOperator
    {
        Equals,
        NotEquals,
        LessThan,
        GreaterThan,
        LessThanOrEquals,
        GreaterThanOrEquals
    }

    [CommandInfo("Flow", "If", "If the test expression is true, execute the following command block.")]
    [AddComponentMenu("")]
    public class If : Command
    {
        [SerializeField] protected Variable variable;
        [SerializeField] protected CompareOperator compareOperator;
        [SerializeField] protected BooleanData booleanData;
        [SerializeField] protected IntegerData integerData;
        [SerializeField] protected FloatData floatData;
        [SerializeField] protected StringData stringData;

        public override void OnEnter()
        {
            if (Evaluate())
            {
                Continue();
                return;
            }
            var block = ParentBlock;
            var commands = block != null ? block.CommandList : null;
            int depth = 0;
            // Nesting is found here by counting the If and End commands that follow, whereas
            // Fungus matches Else and End by the commands' indent level.
            for (int i = CommandIndex + 1; commands != null && i < commands.Count; i++)
            {
                var command = commands[i];
                if (command is If)
                {
                    depth++;
                }
                else if (command is Else && depth == 0)
                {
                    Continue(i + 1);
                    return;
                }
                else if (command is End)
                {
                    if (depth == 0)
                    {
                        Continue(i + 1);
                        return;
                    }
                    depth--;
                }
            }
            StopParentBlock();
        }

        protected virtual bool Evaluate()
        {
            if (variable == null)
            {
                Debug.LogWarning("Fungus: If command " + name + " has no variable");
                return false;
            }
            var booleanVariable = variable as BooleanVariable;
            if (booleanVariable != null)
            {
                return Compare(booleanVariable.Value == booleanData.Value ? 0 : 1, true);
            }
            var integerVariable = variable as IntegerVariable;
            if (integerVariable != null)
            {
                return Compare(integerVariable.Value.CompareTo(integerData.Value), false);
            }
            var floatVariable = variable as FloatVariable;
            if (floatVariable != null)
            {
                return Compare(floatVariable.Value.CompareTo(floatData.Value), false);
            }
            var stringVariable = variable as StringVariable;
            if (stringVariable != null)
            {
                return Compare((stringVariable.Value ?? string.Empty) == stringData.Value ? 0 : 1, true);
            }
            return false;
        }

        bool Compare(int comparison, bool equalityOnly)
        {
            switch (compareOperator)
            {
                case CompareOperator.Equals:
                    return comparison == 0;
                case CompareOperator.NotEquals:
                    return comparison != 0;
                case CompareOperator.LessThan:
                    return !equalityOnly && comparison < 0;
                case CompareOperator.GreaterThan:
                    return !equalityOnly && comparison > 0;
                case CompareOperator.LessThanOrEquals:
                    return !equalityOnly && comparison <= 0;
                default:
                    return !equalityOnly && comparison >= 0;
            }
        }
    }

    [CommandInfo("Flow", "Else", "Marks the start of a command block to be executed when the preceding If statement is False.")]
    [AddComponentMenu("")]
    public class Else : Command
    {
        public override void OnEnter()
        {
            var block = ParentBlock;
            var commands = block != null ? block.CommandList : null;
            int depth = 0;
            for (int i = CommandIndex + 1; commands != null && i < commands.Count; i++)
            {
                var command = commands[i];
                if (command is If)
                {
                    depth++;
                }
                else if (command is End)
                {
                    if (depth == 0)
                    {
                        Continue(i + 1);
                        return;
                    }
                    depth--;
                }
            }
            StopParentBlock();
        }
    }

    [CommandInfo("Flow", "End", "Marks the end of a conditional block.")]
    [AddComponentMenu("")]
    public class End : Command
    {
        public override void OnEnter()
        {
            Continue();
        }
    }
}
