// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions (DG.Tweening): chained settings, sequence building, controls.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        #region Settings
        public static T SetAutoKill<T>(this T t) where T : Tween
        {
            return SetAutoKill(t, true);
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.id = objectId;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            if (!t.isSequence) t.fullDuration = t.loops > -1 ? t.duration * t.loops : float.PositiveInfinity;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            SetLoops(t, loops);
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = ease;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = overshoot;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = amplitude;
            t.easePeriod = period;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = Ease.INTERNAL_Custom;
            t.customEase = EaseManager.FromCurve(animCurve);
            return t;
        }

        public static T SetRecyclable<T>(this T t) where T : Tween
        {
            return SetRecyclable(t, true);
        }

        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.isRecyclable = recyclable;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            var s = t as Sequence;
            if (s != null)
            {
                s.DoPrependInterval(delay);
                return t;
            }
            t.delay = delay;
            t.delayComplete = delay <= 0f;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            return SetRelative(t, true);
        }

        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked || t.isBlendable) return t;
            t.isRelative = isRelative;
            return t;
        }
        #endregion

        #region Callbacks
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onPlay = action;
            return t;
        }

        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onPause = action;
            return t;
        }

        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onRewind = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onKill = action;
            return t;
        }
        #endregion

        #region Sequences
        static bool ValidateAddToSequence(Sequence s, Tween t, bool ignoreTween)
        {
            if (s == null || !s.active) return false;
            if (s.creationLocked)
            {
                TweenManager.LogWarning("the Sequence has started and is now locked: elements can be added only before it starts");
                return false;
            }
            if (ignoreTween) return true;
            if (t == null || !t.active || t == s) return false;
            if (t.isSequenced)
            {
                TweenManager.LogWarning("the tween is already nested in a Sequence");
                return false;
            }
            return true;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (!ValidateAddToSequence(s, t, false)) return s;
            return s.DoInsert(t, s.duration);
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (!ValidateAddToSequence(s, t, false)) return s;
            return s.DoInsert(t, s.lastTweenInsertTime);
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (!ValidateAddToSequence(s, t, false)) return s;
            return s.DoInsert(t, atPosition);
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (!ValidateAddToSequence(s, null, true)) return s;
            return s.DoAppendInterval(interval);
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            if (!ValidateAddToSequence(s, null, true)) return s;
            return s.DoPrependInterval(interval);
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (!ValidateAddToSequence(s, null, true) || callback == null) return s;
            return s.DoInsertCallback(callback, s.duration);
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (!ValidateAddToSequence(s, null, true) || callback == null) return s;
            return s.DoInsertCallback(callback, atPosition);
        }
        #endregion
    }

    public static class TweenExtensions
    {
        static bool Controllable(Tween t)
        {
            return t != null && t.active && !t.isSequenced;
        }

        public static void Complete(this Tween t)
        {
            Complete(t, false);
        }

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (!Controllable(t)) return;
            TweenManager.Complete(t, withCallbacks ? UpdateMode.Update : UpdateMode.Goto);
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!Controllable(t)) return;
            if (to < 0f) to = 0f;
            if (!t.startupDone) TweenManager.ForceInit(t);
            if (!t.active) return;
            if (TweenManager.Goto(t, to, andPlay, UpdateMode.Goto)) TweenManager.KillOrMark(t);
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t)) return;
            if (complete)
            {
                TweenManager.Complete(t, UpdateMode.Goto);
                if (t.autoKill && t.loops >= 0) return;
            }
            TweenManager.KillOrMark(t);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (!Controllable(t)) return t;
            TweenManager.Pause(t);
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (!Controllable(t)) return t;
            TweenManager.Play(t);
            return t;
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!Controllable(t)) return;
            TweenManager.PlayBackwards(t);
        }

        public static void PlayForward(this Tween t)
        {
            if (!Controllable(t)) return;
            TweenManager.PlayForward(t);
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!Controllable(t)) return;
            TweenManager.Restart(t, includeDelay, changeDelayTo);
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (!Controllable(t)) return;
            TweenManager.Rewind(t, includeDelay);
        }

        /// <summary>
        /// This stub returns a waiter even for an inactive tween, and that waiter stops waiting at
        /// once. DOTween returns null for an inactive tween.
        /// </summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenCompletionWaiter(t);
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (includeLoops) return t.loops == -1 ? float.PositiveInfinity : t.duration * t.loops;
            return t.duration;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (!includeLoops) return t.position;
            int loopsToCount = t.position >= t.duration ? t.completedLoops - 1 : t.completedLoops;
            return loopsToCount * t.duration + t.position;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying;
        }
    }

    internal sealed class TweenCompletionWaiter : CustomYieldInstruction
    {
        readonly Tween tween;

        internal TweenCompletionWaiter(Tween tween)
        {
            this.tween = tween;
        }

        public override bool keepWaiting
        {
            get { return tween != null && tween.active && !tween.isComplete; }
        }
    }
}
