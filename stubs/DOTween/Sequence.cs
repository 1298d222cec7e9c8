// Stand-in for DOTween's Sequence (DG.Tweening): nested tweens and callbacks on one timeline, as the library runs them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
    internal sealed class SequenceItem
    {
        internal float position;
        internal float endPosition;
        internal Tween tween;
        internal TweenCallback callback;
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<SequenceItem> items = new List<SequenceItem>();
        internal readonly List<Tween> sequencedTweens = new List<Tween>();
        internal float lastTweenInsertTime;

        internal Sequence()
        {
            isSequence = true;
        }

        internal bool IsAnyCallbackSet()
        {
            return onComplete != null || onKill != null || onPause != null || onPlay != null || onRewind != null
                || onStart != null || onStepComplete != null || onUpdate != null;
        }

        internal Sequence DoInsert(Tween t, float atPosition)
        {
            TweenManager.RemoveActiveTween(t);
            atPosition += t.delay;
            lastTweenInsertTime = atPosition;
            t.isSequenced = true;
            t.creationLocked = true;
            t.sequenceParent = this;
            if (t.loops == -1) t.loops = 1;
            float fullTime = t.duration * t.loops;
            t.autoKill = false;
            t.delay = 0f;
            t.elapsedDelay = 0f;
            t.delayComplete = true;
            var item = new SequenceItem { position = atPosition, endPosition = atPosition + fullTime, tween = t };
            if (item.endPosition > duration) duration = item.endPosition;
            items.Add(item);
            sequencedTweens.Add(t);
            return this;
        }

        internal Sequence DoInsertCallback(TweenCallback callback, float atPosition)
        {
            lastTweenInsertTime = atPosition;
            items.Add(new SequenceItem { position = atPosition, endPosition = atPosition, callback = callback });
            if (duration < atPosition) duration = atPosition;
            return this;
        }

        internal Sequence DoAppendInterval(float interval)
        {
            lastTweenInsertTime = duration;
            duration += interval;
            return this;
        }

        internal Sequence DoPrependInterval(float interval)
        {
            lastTweenInsertTime = 0f;
            duration += interval;
            foreach (var item in items)
            {
                item.position += interval;
                item.endPosition += interval;
            }
            return this;
        }

        internal override bool Startup()
        {
            if (sequencedTweens.Count == 0 && items.Count == 0 && !IsAnyCallbackSet()) return false;
            startupDone = true;
            fullDuration = loops > -1 ? duration * loops : float.PositiveInfinity;
            // Unlike DOTween, whose sequence startup also marks each nested tween relative when
            // the sequence itself is relative and not blendable, this stub only sets the full
            // duration and sorts the items, so a relative flag on the sequence is not passed down
            // to its children here.
            var sorted = items.OrderBy(i => i.position).ToList();
            items.Clear();
            items.AddRange(sorted);
            return true;
        }

        internal override bool Validate()
        {
            foreach (var t in sequencedTweens)
            {
                if (!t.Validate()) return false;
            }
            return true;
        }

        internal override bool ApplyTween(float prevPosition, int prevCompletedLoops, int newCompletedSteps, bool useInversePosition, UpdateMode updateMode)
        {
            float prevPos = prevPosition;
            float newPos = position;
            if (easeType != Ease.Linear && duration > 0f)
            {
                prevPos = duration * EaseValue(prevPos, duration);
                newPos = duration * EaseValue(newPos, duration);
            }
            float from;
            float to = 0f;
            bool prevPosIsInverse = loopType == LoopType.Yoyo
                && (prevPos < duration ? prevCompletedLoops % 2 != 0 : prevCompletedLoops % 2 == 0);
            if (isBackwards) prevPosIsInverse = !prevPosIsInverse;
            if (newCompletedSteps > 0)
            {
                int savedLoops = completedLoops;
                float savedPosition = position;
                int cyclesDone = 0;
                from = prevPos;
                if (updateMode == UpdateMode.Update)
                {
                    while (cyclesDone < newCompletedSteps)
                    {
                        if (cyclesDone > 0) from = to;
                        else if (prevPosIsInverse && !isBackwards) from = duration - from;
                        to = prevPosIsInverse ? 0f : duration;
                        if (ApplyInternalCycle(from, to, updateMode, useInversePosition, prevPosIsInverse, true)) return true;
                        cyclesDone++;
                        if (loopType == LoopType.Yoyo) prevPosIsInverse = !prevPosIsInverse;
                    }
                    if (savedLoops != completedLoops || Math.Abs(savedPosition - position) > float.Epsilon) return !active;
                }
                else
                {
                    if (loopType == LoopType.Yoyo && newCompletedSteps % 2 != 0)
                    {
                        prevPosIsInverse = !prevPosIsInverse;
                        prevPos = duration - prevPos;
                    }
                    newCompletedSteps = 0;
                }
            }
            if (newCompletedSteps == 1 && isComplete) return false;
            if (newCompletedSteps > 0 && !isComplete)
            {
                from = useInversePosition ? duration : 0f;
                if (loopType == LoopType.Restart && to > 0f) ApplyInternalCycle(duration, 0f, UpdateMode.Goto, false, false, false);
            }
            else
            {
                from = useInversePosition ? duration - prevPos : prevPos;
            }
            return ApplyInternalCycle(from, useInversePosition ? duration - newPos : newPos, updateMode, useInversePosition, prevPosIsInverse, false);
        }

        bool ApplyInternalCycle(float fromPos, float toPos, UpdateMode updateMode, bool useInverse, bool prevPosIsInverse, bool multiCycleStep)
        {
            bool isBackwardsUpdate = toPos < fromPos;
            if (isBackwardsUpdate)
            {
                for (int i = items.Count - 1; i > -1; i--)
                {
                    if (!active) return true;
                    if (i >= items.Count) continue;
                    var item = items[i];
                    if (item.endPosition < toPos || item.position > fromPos) continue;
                    if (item.tween == null)
                    {
                        if (updateMode == UpdateMode.Update && prevPosIsInverse) OnTweenCallback(item.callback, this);
                        continue;
                    }
                    float gotoPos = toPos - item.position;
                    if (gotoPos < 0f) gotoPos = 0f;
                    Tween t = item.tween;
                    if (!t.startupDone) continue;
                    t.isBackwards = true;
                    if (TweenManager.Goto(t, gotoPos, false, updateMode))
                    {
                        if (RemoveFailed(i)) return true;
                        continue;
                    }
                    if (multiCycleStep && t.isSequence) FixNestedPosition(t, useInverse, prevPosIsInverse);
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (!active) return true;
                    var item = items[i];
                    if (item.position > toPos
                        || item.position > 0f && item.endPosition <= fromPos
                        || item.position <= 0f && item.endPosition < fromPos) continue;
                    if (item.tween == null)
                    {
                        if (updateMode == UpdateMode.Update)
                        {
                            bool fire = !isBackwards && !useInverse && !prevPosIsInverse || isBackwards && useInverse && !prevPosIsInverse;
                            if (fire) OnTweenCallback(item.callback, this);
                        }
                        continue;
                    }
                    float gotoPos = toPos - item.position;
                    if (gotoPos < 0f) gotoPos = 0f;
                    Tween t = item.tween;
                    if (toPos >= item.endPosition)
                    {
                        if (!t.startupDone) TweenManager.ForceInit(t);
                        if (gotoPos < t.fullDuration) gotoPos = t.fullDuration;
                    }
                    t.isBackwards = false;
                    if (TweenManager.Goto(t, gotoPos, false, updateMode))
                    {
                        if (RemoveFailed(i)) return true;
                        i--;
                        continue;
                    }
                    if (multiCycleStep && t.isSequence) FixNestedPosition(t, useInverse, prevPosIsInverse);
                }
            }
            return false;
        }

        void FixNestedPosition(Tween t, bool useInverse, bool prevPosIsInverse)
        {
            if (position <= 0f && completedLoops == 0)
            {
                t.position = 0f;
                return;
            }
            bool toZero = completedLoops == 0 || isBackwards && (completedLoops < loops || loops == -1);
            if (t.isBackwards) toZero = !toZero;
            if (useInverse) toZero = !toZero;
            if (isBackwards && !useInverse && !prevPosIsInverse) toZero = !toZero;
            t.position = toZero ? 0f : t.duration;
        }

        bool RemoveFailed(int index)
        {
            if (sequencedTweens.Count == 1 && items.Count == 1 && !IsAnyCallbackSet()) return true;
            var t = items[index].tween;
            items.RemoveAt(index);
            sequencedTweens.Remove(t);
            TweenManager.Despawn(t, false);
            return false;
        }
    }
}
