// Stand-in for Fungus's Block (Fungus): a named list of commands on the Flowchart's object, run in list order by a coroutine of the Flowchart.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// Execute runs the commands in list order as one coroutine and skips null and disabled
    /// commands. It waits frame by frame until the running command sets JumpToCommandIndex through
    /// Continue, so a command that continues inside OnEnter moves on in the same frame. Once the
    /// index passes the end of the list, it calls onComplete. Stop bumps runId, so the waiting
    /// coroutine quits on its next frame without calling onComplete. A command that throws is
    /// logged and ends the run.
    /// </summary>
    [RequireComponent(typeof(Flowchart))]
    [AddComponentMenu("")]
    public class Block : MonoBehaviour
    {
        [SerializeField] protected string blockName = "New Block";
        [SerializeField] protected EventHandler eventHandler;
        [SerializeField] protected List<Command> commandList = new List<Command>();

        [NonSerialized] protected bool executing;
        [NonSerialized] protected Command activeCommand;
        [NonSerialized] protected int jumpToCommandIndex = -1;
        [NonSerialized] int runId;

        public virtual string BlockName
        {
            get { return blockName; }
            set { blockName = value; }
        }

        public virtual EventHandler _EventHandler
        {
            get { return eventHandler; }
            set { eventHandler = value; }
        }

        public virtual List<Command> CommandList
        {
            get { return commandList; }
        }

        public virtual Command ActiveCommand
        {
            get { return activeCommand; }
        }

        public virtual int JumpToCommandIndex
        {
            set { jumpToCommandIndex = value; }
        }

        public virtual bool IsExecuting()
        {
            return executing;
        }

        public virtual Flowchart GetFlowchart()
        {
            return GetComponent<Flowchart>();
        }

        public virtual void StartExecution()
        {
            var flowchart = GetFlowchart();
            if (flowchart != null)
            {
                flowchart.ExecuteBlock(this);
            }
        }

        public virtual IEnumerator Execute(int commandIndex = 0, Action onComplete = null)
        {
            if (executing)
            {
                Debug.LogWarning("Fungus: block " + blockName + " cannot be called again while it is still executing");
                yield break;
            }
            int run = ++runId;
            executing = true;
            jumpToCommandIndex = commandIndex;
            int i = 0;
            while (true)
            {
                if (jumpToCommandIndex > -1)
                {
                    i = jumpToCommandIndex;
                    jumpToCommandIndex = -1;
                }
                while (i < commandList.Count && (commandList[i] == null || !commandList[i].enabled))
                {
                    i++;
                }
                if (i >= commandList.Count)
                {
                    break;
                }
                var command = commandList[i];
                activeCommand = command;
                command.ParentBlock = this;
                command.CommandIndex = i;
                command.IsExecuting = true;
                try
                {
                    command.Execute();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    command.IsExecuting = false;
                    executing = false;
                    activeCommand = null;
                    yield break;
                }
                while (jumpToCommandIndex == -1 && run == runId)
                {
                    yield return null;
                }
                if (run != runId)
                {
                    yield break;
                }
                command.IsExecuting = false;
            }
            executing = false;
            activeCommand = null;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        public virtual void Stop()
        {
            if (!executing)
            {
                return;
            }
            var command = activeCommand;
            runId++;
            executing = false;
            activeCommand = null;
            jumpToCommandIndex = -1;
            if (command != null)
            {
                command.IsExecuting = false;
                command.OnStopExecuting();
            }
        }
    }
}
