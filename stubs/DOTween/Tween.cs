// Stand-in for DOTween's Tween and Tweener (DG.Tweening): the library's timing rules, run on the engine stand-in's frames.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onRewind;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal TweenCallback onStart;
        internal bool isSequence;
        internal bool active = true;
        internal bool despawned;
        internal bool isSequenced;
        internal Sequence sequenceParent;
        internal bool isPlaying;
        internal bool isComplete;
        internal bool isBackwards;
        internal bool playedOnce;
        internal bool startupDone;
        internal bool startupFailed;
        internal bool creationLocked;
        internal bool delayComplete = true;
        internal bool autoKill;
        internal bool isIndependentUpdate;
        internal bool isRelative;
        internal bool isBlendable;
        internal bool isRecyclable;
        internal float duration;
        internal float fullDuration;
        internal float position;
        internal float delay;
        internal float elapsedDelay;
        internal int loops = 1;
        internal int completedLoops;
        internal LoopType loopType;
        internal Ease easeType;
        internal EaseFunction customEase;
        internal float easeOvershootOrAmplitude;
        internal float easePeriod;

        internal Tween()
        {
        }

        internal abstract bool Startup();

        internal abstract bool ApplyTween(float prevPosition, int prevCompletedLoops, int newCompletedSteps, bool useInversePosition, UpdateMode updateMode);

        internal virtual bool Validate()
        {
            return true;
        }

        internal float UpdateDelay(float elapsed)
        {
            if (elapsed > delay)
            {
                elapsedDelay = delay;
                delayComplete = true;
                return elapsed - delay;
            }
            elapsedDelay = elapsed;
            return 0f;
        }

        internal float EaseValue(float time, float length)
        {
            return EaseManager.Evaluate(easeType, customEase, time, length, easeOvershootOrAmplitude, easePeriod);
        }

        internal static bool DoGoto(Tween t, float toPosition, int toCompletedLoops, UpdateMode updateMode)
        {
            if (!t.startupDone)
            {
                if (!t.Startup()) return true;
            }
            if (!t.playedOnce && updateMode == UpdateMode.Update)
            {
                t.playedOnce = true;
                if (t.onStart != null)
                {
                    OnTweenCallback(t.onStart, t);
                    if (!t.active) return true;
                }
                if (t.onPlay != null)
                {
                    OnTweenCallback(t.onPlay, t);
                    if (!t.active) return true;
                }
            }

            float prevPosition = t.position;
            int prevCompletedLoops = t.completedLoops;
            t.completedLoops = toCompletedLoops;
            bool wasRewinded = t.position <= 0f && prevCompletedLoops <= 0;
            bool wasComplete = t.isComplete;
            t.isComplete = t.loops != -1 && t.completedLoops == t.loops;
            int newCompletedSteps = 0;
            if (updateMode == UpdateMode.Update)
            {
                if (t.isBackwards)
                {
                    newCompletedSteps = t.completedLoops < prevCompletedLoops
                        ? prevCompletedLoops - t.completedLoops
                        : (toPosition <= 0f && !wasRewinded ? 1 : 0);
                    if (wasComplete) newCompletedSteps--;
                }
                else
                {
                    newCompletedSteps = t.completedLoops > prevCompletedLoops ? t.completedLoops - prevCompletedLoops : 0;
                }
            }
            else if (t.isSequence)
            {
                newCompletedSteps = prevCompletedLoops - toCompletedLoops;
                if (newCompletedSteps < 0) newCompletedSteps = -newCompletedSteps;
            }

            t.position = toPosition;
            if (t.position > t.duration)
            {
                t.position = t.duration;
            }
            else if (t.position <= 0f)
            {
                t.position = t.completedLoops > 0 || t.isComplete ? t.duration : 0f;
            }

            bool wasPlaying = t.isPlaying;
            if (t.isPlaying)
            {
                if (!t.isBackwards) t.isPlaying = !t.isComplete;
                else t.isPlaying = !(t.completedLoops == 0 && t.position <= 0f);
            }

            bool useInversePosition = t.loopType == LoopType.Yoyo
                && (t.position < t.duration ? t.completedLoops % 2 != 0 : t.completedLoops % 2 == 0);

            if (t.ApplyTween(prevPosition, prevCompletedLoops, newCompletedSteps, useInversePosition, updateMode)) return true;

            if (t.onUpdate != null && updateMode != UpdateMode.IgnoreOnUpdate)
            {
                OnTweenCallback(t.onUpdate, t);
            }
            if (t.position <= 0f && t.completedLoops <= 0 && !wasRewinded && t.onRewind != null)
            {
                OnTweenCallback(t.onRewind, t);
            }
            if (newCompletedSteps > 0 && updateMode == UpdateMode.Update && t.onStepComplete != null)
            {
                for (int i = 0; i < newCompletedSteps; i++) OnTweenCallback(t.onStepComplete, t);
            }
            if (t.isComplete && !wasComplete && updateMode != UpdateMode.IgnoreOnComplete && t.onComplete != null)
            {
                OnTweenCallback(t.onComplete, t);
            }
            if (!t.isPlaying && wasPlaying && (!t.isComplete || !t.autoKill) && t.onPause != null)
            {
                OnTweenCallback(t.onPause, t);
            }
            return t.autoKill && t.isComplete;
        }

        internal static bool OnTweenCallback(TweenCallback callback, Tween t)
        {
            if (callback == null) return true;
            // This stub always catches and logs an exception thrown by a callback and returns
            // false, while DOTween does so only when its safe mode is on and otherwise calls the
            // callback directly, so the exception reaches the caller.
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of > " + e);
                return false;
            }
            return true;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }

        internal abstract void ReadStartValue();

        internal abstract void Evaluate(float elapsed);

        internal bool TargetDestroyed()
        {
            var obj = target as UnityEngine.Object;
            return !ReferenceEquals(obj, null) && obj == null;
        }

        internal override bool Startup()
        {
            startupDone = true;
            fullDuration = loops > -1 ? duration * loops : float.PositiveInfinity;
            if (TargetDestroyed())
            {
                startupFailed = true;
                return false;
            }
            try
            {
                ReadStartValue();
            }
            catch (Exception e)
            {
                startupFailed = true;
                TweenManager.LogSafeModeCapture(e);
                return false;
            }
            return true;
        }

        internal override bool ApplyTween(float prevPosition, int prevCompletedLoops, int newCompletedSteps, bool useInversePosition, UpdateMode updateMode)
        {
            if (startupFailed || TargetDestroyed()) return true;
            float updatePosition = useInversePosition ? duration - position : position;
            try
            {
                Evaluate(updatePosition);
            }
            catch (Exception e)
            {
                TweenManager.LogSafeModeCapture(e);
                return true;
            }
            return false;
        }

        internal override bool Validate()
        {
            return !TargetDestroyed();
        }

        internal int IncrementalSteps()
        {
            int steps = 0;
            if (loopType == LoopType.Incremental)
            {
                steps += isComplete ? completedLoops - 1 : completedLoops;
            }
            if (isSequenced && sequenceParent.loopType == LoopType.Incremental)
            {
                int parentLoops = sequenceParent.isComplete ? sequenceParent.completedLoops - 1 : sequenceParent.completedLoops;
                steps += (loopType == LoopType.Incremental ? loops : 1) * parentLoops;
            }
            return steps;
        }
    }

    internal abstract class ValueMath<T>
    {
        internal abstract T Add(T a, T b);
        internal abstract T Subtract(T a, T b);
        internal abstract T Scale(T a, float f);
        internal abstract T Snap(T a);
    }

    internal sealed class FloatMath : ValueMath<float>
    {
        internal static readonly FloatMath Instance = new FloatMath();
        internal override float Add(float a, float b) { return a + b; }
        internal override float Subtract(float a, float b) { return a - b; }
        internal override float Scale(float a, float f) { return a * f; }
        internal override float Snap(float a) { return (float)Math.Round(a); }
    }

    internal sealed class IntMath : ValueMath<int>
    {
        internal static readonly IntMath Instance = new IntMath();
        internal override int Add(int a, int b) { return a + b; }
        internal override int Subtract(int a, int b) { return a - b; }
        internal override int Scale(int a, float f) { return (int)Math.Round(a * f); }
        internal override int Snap(int a) { return a; }
    }

    internal sealed class Vector2Math : ValueMath<Vector2>
    {
        internal static readonly Vector2Math Instance = new Vector2Math();
        internal override Vector2 Add(Vector2 a, Vector2 b) { return a + b; }
        internal override Vector2 Subtract(Vector2 a, Vector2 b) { return a - b; }
        internal override Vector2 Scale(Vector2 a, float f) { return a * f; }
        internal override Vector2 Snap(Vector2 a) { return new Vector2((float)Math.Round(a.x), (float)Math.Round(a.y)); }
    }

    internal sealed class Vector3Math : ValueMath<Vector3>
    {
        internal static readonly Vector3Math Instance = new Vector3Math();
        internal override Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
        internal override Vector3 Subtract(Vector3 a, Vector3 b) { return a - b; }
        internal override Vector3 Scale(Vector3 a, float f) { return a * f; }
        internal override Vector3 Snap(Vector3 a) { return new Vector3((float)Math.Round(a.x), (float)Math.Round(a.y), (float)Math.Round(a.z)); }
    }

    internal sealed class ColorMath : ValueMath<Color>
    {
        internal static readonly ColorMath Instance = new ColorMath();
        internal override Color Add(Color a, Color b) { return a + b; }
        internal override Color Subtract(Color a, Color b) { return a - b; }
        internal override Color Scale(Color a, float f) { return a * f; }
        internal override Color Snap(Color a) { return a; }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly ValueMath<T> math;
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        internal T startValue;
        internal T endValue;
        internal T changeValue;
        internal bool snapping;
        internal Func<T, T, T> merge;

        internal ValueTweener(ValueMath<T> math, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
        {
            this.math = math;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        internal override void ReadStartValue()
        {
            startValue = getter();
            if (isRelative && !isBlendable) endValue = math.Add(startValue, endValue);
            changeValue = math.Subtract(endValue, startValue);
        }

        internal override void Evaluate(float elapsed)
        {
            T from = startValue;
            int steps = IncrementalSteps();
            if (steps != 0) from = math.Add(from, math.Scale(changeValue, steps));
            T value = math.Add(from, math.Scale(changeValue, EaseValue(elapsed, duration)));
            if (snapping) value = math.Snap(value);
            if (merge != null) value = merge(getter(), value);
            setter(value);
        }

        internal override bool Validate()
        {
            if (TargetDestroyed()) return false;
            try
            {
                getter();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }

    internal sealed class RotationTweener : Tweener
    {
        readonly DOGetter<Quaternion> getter;
        readonly DOSetter<Quaternion> setter;
        readonly RotateMode mode;
        Vector3 endValue;
        Vector3 startValue;
        Vector3 changeValue;
        Quaternion startRotation;

        internal RotationTweener(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.mode = mode;
        }

        internal override void ReadStartValue()
        {
            startRotation = getter();
            startValue = startRotation.eulerAngles;
            if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd)
            {
                changeValue = endValue;
                return;
            }
            if (isRelative) endValue = startValue + endValue;
            if (mode == RotateMode.Fast && !isRelative)
            {
                Vector3 target = new Vector3(endValue.x % 360f, endValue.y % 360f, endValue.z % 360f);
                Vector3 change = target - startValue;
                changeValue = new Vector3(ShortestAngle(change.x), ShortestAngle(change.y), ShortestAngle(change.z));
            }
            else
            {
                changeValue = endValue - startValue;
            }
        }

        static float ShortestAngle(float change)
        {
            float abs = change > 0f ? change : -change;
            if (abs > 180f) return change > 0f ? -(360f - abs) : 360f - abs;
            return change;
        }

        internal override void Evaluate(float elapsed)
        {
            float e = EaseValue(elapsed, duration);
            int steps = IncrementalSteps();
            switch (mode)
            {
                case RotateMode.WorldAxisAdd:
                    setter(Quaternion.Euler(changeValue * (e + steps)) * startRotation);
                    break;
                case RotateMode.LocalAxisAdd:
                    setter(startRotation * Quaternion.Euler(changeValue * (e + steps)));
                    break;
                default:
                    setter(Quaternion.Euler(startValue + changeValue * (e + steps)));
                    break;
            }
        }
    }

    internal sealed class Vector3ArrayTweener : Tweener
    {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly Vector3[] offsets;
        readonly float[] durations;
        Vector3 startValue;

        internal Vector3ArrayTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] offsets, float[] durations, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.offsets = offsets;
            this.durations = durations;
            this.duration = duration;
        }

        internal override void ReadStartValue()
        {
            startValue = getter();
        }

        internal override void Evaluate(float elapsed)
        {
            int index = 0;
            float segmentStart = 0f;
            float segmentDuration = 0f;
            float count = 0f;
            for (int i = 0; i < durations.Length; i++)
            {
                segmentDuration = durations[i];
                count += segmentDuration;
                index = i;
                if (elapsed > count && i < durations.Length - 1)
                {
                    segmentStart += segmentDuration;
                    continue;
                }
                break;
            }
            float segmentElapsed = Mathf.Min(elapsed - segmentStart, segmentDuration);
            Vector3 from = startValue + (index == 0 ? Vector3.zero : offsets[index - 1]);
            Vector3 to = startValue + offsets[index];
            setter(from + (to - from) * EaseValue(segmentElapsed, segmentDuration));
        }
    }

    internal sealed class PathTweener : Tweener
    {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly Vector3[] waypoints;
        readonly PathType pathType;
        readonly int resolution;
        TweenPath path;

        internal PathTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] waypoints, float duration, PathType pathType, int resolution)
        {
            this.getter = getter;
            this.setter = setter;
            this.waypoints = waypoints ?? new Vector3[0];
            this.duration = duration;
            this.pathType = pathType;
            this.resolution = resolution < 1 ? 1 : resolution;
        }

        internal override void ReadStartValue()
        {
            Vector3 current = getter();
            bool addStart = waypoints.Length == 0 || (waypoints[0] - current).sqrMagnitude > 1e-10f;
            var points = new Vector3[waypoints.Length + (addStart ? 1 : 0)];
            if (addStart) points[0] = current;
            Array.Copy(waypoints, 0, points, addStart ? 1 : 0, waypoints.Length);
            path = new TweenPath(pathType, points, resolution);
        }

        internal override void Evaluate(float elapsed)
        {
            setter(path.GetPoint(EaseValue(elapsed, duration)));
        }
    }
}
