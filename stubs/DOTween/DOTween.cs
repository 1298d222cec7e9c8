// Stand-in for DOTween's static API (DG.Tweening): settings, creation of tweens and sequences, global controls.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    internal sealed class DOTweenInit : IDOTweenInit
    {
        internal static readonly DOTweenInit Instance = new DOTweenInit();

        public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            DOTween.tweenersCapacity = tweenersCapacity;
            DOTween.sequencesCapacity = sequencesCapacity;
            return this;
        }
    }

    public static class DOTween
    {
        public static bool useSafeMode = true;
        public static bool showUnityEditorReport;
        public static float timeScale = 1f;
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        public static bool defaultAutoKill = true;
        public static AutoPlay defaultAutoPlay = AutoPlay.All;
        public static bool defaultRecyclable;
        public static bool defaultTimeScaleIndependent;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod;
        public static LoopType defaultLoopType = LoopType.Restart;
        internal static int tweenersCapacity = 200;
        internal static int sequencesCapacity = 50;
        internal static bool initialized;

        static DOTween()
        {
            TweenManager.Hook();
        }

        internal static void ResetSettings()
        {
            useSafeMode = true;
            showUnityEditorReport = false;
            timeScale = 1f;
            logBehaviour = LogBehaviour.ErrorsOnly;
            defaultAutoKill = true;
            defaultAutoPlay = AutoPlay.All;
            defaultRecyclable = false;
            defaultTimeScaleIndependent = false;
            defaultEaseType = Ease.OutQuad;
            defaultEaseOvershootOrAmplitude = 1.70158f;
            defaultEasePeriod = 0f;
            defaultLoopType = LoopType.Restart;
            tweenersCapacity = 200;
            sequencesCapacity = 50;
            initialized = false;
        }

        /// <summary>
        /// DOTween returns at once when it is already initialized, and otherwise creates its
        /// DOTween object. This stub creates nothing: on every call it sets the flag and applies
        /// the given settings.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            initialized = true;
            if (recycleAllByDefault != null) defaultRecyclable = recycleAllByDefault.Value;
            if (useSafeMode != null) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour != null) DOTween.logBehaviour = logBehaviour.Value;
            return DOTweenInit.Instance;
        }

        public static void Clear(bool destroy = false)
        {
            TweenManager.Clear();
            if (destroy) ResetSettings();
        }

        public static int Validate()
        {
            return TweenManager.Validate();
        }

        #region Tweens
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Setup(new ValueTweener<float>(FloatMath.Instance, getter, setter, endValue, duration));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return TweenManager.Setup(new ValueTweener<int>(IntMath.Instance, getter, setter, endValue, duration));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Setup(new ValueTweener<Vector2>(Vector2Math.Instance, getter, setter, endValue, duration));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenManager.Setup(new ValueTweener<Vector3>(Vector3Math.Instance, getter, setter, endValue, duration));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Setup(new ValueTweener<Color>(ColorMath.Instance, getter, setter, endValue, duration));
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float value = startValue;
            return To(() => value, x =>
            {
                value = x;
                setter(value);
            }, endValue, duration);
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            var t = new ValueTweener<Color>(ColorMath.Instance, getter, setter, new Color(0f, 0f, 0f, endValue), duration);
            t.merge = (current, value) => new Color(current.r, current.g, current.b, value.a);
            return TweenManager.Setup(t);
        }

        internal static Tweener ToAxis(DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration, bool snapping)
        {
            var end = Vector3.zero;
            end[axis] = endValue;
            var t = new ValueTweener<Vector3>(Vector3Math.Instance, getter, setter, end, duration);
            t.snapping = snapping;
            t.merge = (current, value) =>
            {
                current[axis] = value[axis];
                return current;
            };
            return TweenManager.Setup(t);
        }

        internal static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato, float elasticity)
        {
            if (elasticity > 1f) elasticity = 1f;
            else if (elasticity < 0f) elasticity = 0f;
            float strength = direction.magnitude;
            int iterations = (int)(vibrato * duration);
            if (iterations < 2) iterations = 2;
            float decay = strength / iterations;
            float[] durations = SegmentDurations(iterations, duration, true);
            var offsets = new Vector3[iterations];
            for (int i = 0; i < iterations; i++)
            {
                if (i < iterations - 1)
                {
                    if (i == 0) offsets[i] = direction;
                    else if (i % 2 != 0) offsets[i] = -ClampMagnitude(direction, strength * elasticity);
                    else offsets[i] = ClampMagnitude(direction, strength);
                    strength -= decay;
                }
                else
                {
                    offsets[i] = Vector3.zero;
                }
            }
            return TweenManager.Setup(new Vector3ArrayTweener(getter, setter, offsets, durations, duration));
        }

        internal static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            float magnitude = strength.magnitude;
            int iterations = (int)(vibrato * duration);
            if (iterations < 2) iterations = 2;
            float decay = magnitude / iterations;
            float[] durations = SegmentDurations(iterations, duration, fadeOut);
            float angle = UnityEngine.Random.Range(0f, 360f);
            var offsets = new Vector3[iterations];
            for (int i = 0; i < iterations; i++)
            {
                if (i < iterations - 1)
                {
                    Quaternion spin = Quaternion.identity;
                    if (i > 0)
                    {
                        angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
                        spin = Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), Vector3.up);
                    }
                    float radians = angle * Mathf.Deg2Rad;
                    Vector3 to = spin * new Vector3(magnitude * Mathf.Cos(radians), magnitude * Mathf.Sin(radians), 0f);
                    to.x = Mathf.Clamp(to.x, -Mathf.Abs(strength.x), Mathf.Abs(strength.x));
                    to.y = Mathf.Clamp(to.y, -Mathf.Abs(strength.y), Mathf.Abs(strength.y));
                    to.z = Mathf.Clamp(to.z, -Mathf.Abs(strength.z), Mathf.Abs(strength.z));
                    offsets[i] = to;
                    if (fadeOut) magnitude -= decay;
                    strength = ClampMagnitude(strength, magnitude);
                }
                else
                {
                    offsets[i] = Vector3.zero;
                }
            }
            return TweenManager.Setup(new Vector3ArrayTweener(getter, setter, offsets, durations, duration));
        }

        static float[] SegmentDurations(int iterations, float duration, bool growing)
        {
            var durations = new float[iterations];
            float sum = 0f;
            for (int i = 0; i < iterations; i++)
            {
                float segment = growing ? duration * ((i + 1) / (float)iterations) : duration / iterations;
                sum += segment;
                durations[i] = segment;
            }
            float multiplier = sum > 0f ? duration / sum : 0f;
            for (int i = 0; i < iterations; i++) durations[i] *= multiplier;
            return durations;
        }

        static Vector3 ClampMagnitude(Vector3 v, float maxLength)
        {
            float sqr = v.sqrMagnitude;
            if (sqr > maxLength * maxLength && sqr > 0f) return v / (float)Math.Sqrt(sqr) * maxLength;
            return v;
        }

        public static Sequence Sequence()
        {
            return TweenManager.Setup(new Sequence());
        }
        #endregion

        #region Global controls
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            return TweenManager.Kill(targetOrId, complete);
        }

        public static int KillAll(bool complete = false)
        {
            return TweenManager.Kill(null, complete);
        }

        public static int PauseAll()
        {
            return TweenManager.PauseAll();
        }
        #endregion
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.To(() => value, x => value = x, to, duration).OnUpdate(() => onVirtualUpdate(value));
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Sequence().AppendInterval(delay).OnStepComplete(callback).SetUpdate(ignoreTimeScale).SetAutoKill(true);
        }
    }
}
