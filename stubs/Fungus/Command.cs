// Stand-in for Fungus's Command base class and CommandInfo attribute (Fungus): one step of a Block, run by OnEnter and ended by Continue.
using System;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// Continue records the next index on the parent Block, whose coroutine picks it up on its next
    /// pass, and StopParentBlock calls OnExit before Block.Stop. When the Block has not set
    /// ParentBlock, the getter searches the Blocks of the nearest Flowchart, on this object or an
    /// ancestor, for one whose list holds this command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CommandInfoAttribute : Attribute
    {
        public CommandInfoAttribute(string category, string commandName, string helpText, int priority = 0)
        {
            Category = category;
            CommandName = commandName;
            HelpText = helpText;
            Priority = priority;
        }

        public string Category { get; set; }

        public string CommandName { get; set; }

        public string HelpText { get; set; }

        public int Priority { get; set; }
    }

    public abstract class Command : MonoBehaviour
    {
        [NonSerialized] Block parentBlock;

        public virtual Block ParentBlock
        {
            get
            {
                if (parentBlock == null)
                {
                    var flowchart = FindFlowchart();
                    if (flowchart != null)
                    {
                        foreach (var block in flowchart.GetComponents<Block>())
                        {
                            if (block.CommandList.Contains(this))
                            {
                                parentBlock = block;
                                break;
                            }
                        }
                    }
                }
                return parentBlock;
            }
            set { parentBlock = value; }
        }

        public virtual int CommandIndex { get; set; }

        public virtual bool IsExecuting { get; set; }

        public virtual Flowchart GetFlowchart()
        {
            var block = ParentBlock;
            return block != null ? block.GetFlowchart() : FindFlowchart();
        }

        public virtual void Execute()
        {
            OnEnter();
        }

        public virtual void Continue()
        {
            Continue(CommandIndex + 1);
        }

        public virtual void Continue(int nextCommandIndex)
        {
            OnExit();
            var block = ParentBlock;
            if (block != null)
            {
                block.JumpToCommandIndex = nextCommandIndex;
            }
        }

        public virtual void StopParentBlock()
        {
            OnExit();
            var block = ParentBlock;
            if (block != null)
            {
                block.Stop();
            }
        }

        public virtual void OnStopExecuting()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual string GetSummary()
        {
            return string.Empty;
        }

        public virtual Color GetButtonColor()
        {
            return Color.white;
        }

        Flowchart FindFlowchart()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var flowchart = t.GetComponent<Flowchart>();
                if (flowchart != null)
                {
                    return flowchart;
                }
            }
            return null;
        }
    }
}
