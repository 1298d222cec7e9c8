// Stand-in for Unity's coroutine scheduler and yield instructions (headless engine stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal int resumeFrame;
        internal bool endOfFrame;
        internal bool done;
        internal string methodName;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            if (routine == null) done = true;
            else stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitUntil = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < waitUntil) return true;
                waitUntil = -1f;
                return false;
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// WaitForFixedUpdate gets no special handling in the scheduler: it waits like any unrecognised
    /// yield and resumes in the update tick of the next frame. Unity resumes it after the next
    /// physics step.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action<AsyncOperation> completedHandlers;
        bool isDoneFlag;

        public bool isDone
        {
            get { return isDoneFlag; }
            internal set
            {
                isDoneFlag = value;
                if (value && completedHandlers != null) completedHandlers(this);
            }
        }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDoneFlag) value(this);
                else completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }
    }

    internal sealed class CoroutineScheduler
    {
        readonly List<Coroutine> running = new List<Coroutine>();

        internal Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            running.Add(c);
            Step(c, false);
            return c;
        }

        internal void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running.Where(c => c.owner == owner && c.routine == routine).ToList()) Finish(c);
        }

        internal void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null) Finish(routine);
        }

        internal void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var c in running.Where(c => ReferenceEquals(c.owner, owner) && c.methodName == methodName).ToList()) Finish(c);
        }

        internal void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running.Where(c => ReferenceEquals(c.owner, owner) && (c.methodName == null || !c.methodName.StartsWith("__invoke__"))).ToList()) Finish(c);
        }

        internal void StopInvokes(MonoBehaviour owner, string methodName)
        {
            foreach (var c in running.Where(c => ReferenceEquals(c.owner, owner) && c.methodName != null && c.methodName.StartsWith("__invoke__") && (methodName == null || c.methodName == "__invoke__" + methodName)).ToList()) Finish(c);
        }

        internal void StopAllOwnedBy(MonoBehaviour owner)
        {
            foreach (var c in running.Where(c => ReferenceEquals(c.owner, owner)).ToList()) Finish(c);
        }

        internal bool IsRunning(MonoBehaviour owner, string methodName)
        {
            return running.Any(c => ReferenceEquals(c.owner, owner) && c.methodName == methodName && !c.done);
        }

        internal bool IsInvoking(MonoBehaviour owner)
        {
            return running.Any(c => ReferenceEquals(c.owner, owner) && c.methodName != null && c.methodName.StartsWith("__invoke__") && !c.done);
        }

        void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        internal void Clear()
        {
            running.Clear();
        }

        internal void Tick(bool endOfFrame)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if (c.endOfFrame != endOfFrame) continue;
                if (!Ready(c)) continue;
                Step(c, true);
            }
        }

        bool Ready(Coroutine c)
        {
            if (c.endOfFrame) return true;
            if (Time.frameCount < c.resumeFrame) return false;
            var w = c.waitingOn;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            var co = w as Coroutine;
            if (co != null) return co.done;
            var op = w as AsyncOperation;
            if (op != null) return op.isDone;
            var custom = w as CustomYieldInstruction;
            if (custom != null) return !custom.keepWaiting;
            return true;
        }

        void Step(Coroutine c, bool resumed)
        {
            c.waitingOn = null;
            c.endOfFrame = false;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                var y = top.Current;
                if (y is CustomYieldInstruction)
                {
                    if (!((CustomYieldInstruction)y).keepWaiting) continue;
                    Wait(c, y);
                    return;
                }
                var nested = y as IEnumerator;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                Wait(c, y);
                return;
            }
            Finish(c);
        }

        void Wait(Coroutine c, object y)
        {
            c.waitingOn = y;
            c.resumeFrame = Time.frameCount + 1;
            if (y is WaitForEndOfFrame)
            {
                c.endOfFrame = true;
                c.waitingOn = null;
            }
            else if (y is WaitForSeconds)
            {
                c.resumeAt = Time.time + ((WaitForSeconds)y).seconds;
            }
            else if (y is Coroutine || y is AsyncOperation || y is CustomYieldInstruction)
            {
                c.resumeFrame = Time.frameCount;
            }
        }
    }
}
