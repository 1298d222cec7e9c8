// Stand-in for DOTween's TweenManager (DG.Tweening): the active tweens, advanced once a frame on Engine.OnUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        const float EpsilonVsTimeCheck = 0.000001f;

        internal static readonly List<Tween> activeTweens = new List<Tween>();
        static readonly List<Tween> pendingRemovals = new List<Tween>();
        internal static bool isUpdateLoop;
        static bool hooked;

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            // Only the per-frame update is hooked, so every tween advances on Engine.OnUpdate.
            // DOTween's own component also advances tweens set to LateUpdate or FixedUpdate from
            // those Unity loops.
            Engine.OnUpdate += OnEngineUpdate;
            Engine.OnReset += OnEngineReset;
        }

        static void OnEngineUpdate()
        {
            Update(Time.deltaTime * DOTween.timeScale, Time.unscaledDeltaTime * DOTween.timeScale);
        }

        static void OnEngineReset()
        {
            Clear();
            DOTween.ResetSettings();
        }

        internal static void Clear()
        {
            foreach (var t in activeTweens.ToArray()) Forget(t);
            activeTweens.Clear();
            pendingRemovals.Clear();
            isUpdateLoop = false;
        }

        static void Forget(Tween t)
        {
            t.active = false;
            t.despawned = true;
            t.isPlaying = false;
            var s = t as Sequence;
            if (s == null) return;
            foreach (var nested in s.sequencedTweens) Forget(nested);
        }

        internal static void LogSafeModeCapture(Exception e)
        {
            if (DOTween.logBehaviour == LogBehaviour.ErrorsOnly) return;
            Debug.LogWarning("DOTween: target or field is missing/null, the tween was killed > " + e.Message);
        }

        internal static void LogWarning(string message)
        {
            if (DOTween.logBehaviour == LogBehaviour.ErrorsOnly) return;
            Debug.LogWarning("DOTween: " + message);
        }

        #region Creation
        internal static T Setup<T>(T t) where T : Tween
        {
            Hook();
            t.autoKill = DOTween.defaultAutoKill;
            t.isRecyclable = DOTween.defaultRecyclable;
            t.loopType = DOTween.defaultLoopType;
            t.isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
            t.easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            t.easePeriod = DOTween.defaultEasePeriod;
            var auto = DOTween.defaultAutoPlay;
            if (t.isSequence)
            {
                t.easeType = Ease.Linear;
                t.isPlaying = auto == AutoPlay.All || auto == AutoPlay.AutoPlaySequences;
            }
            else
            {
                t.easeType = DOTween.defaultEaseType;
                t.isPlaying = auto == AutoPlay.All || auto == AutoPlay.AutoPlayTweeners;
                if (t.duration < 0f) t.duration = 0f;
            }
            activeTweens.Add(t);
            return t;
        }

        internal static void RemoveActiveTween(Tween t)
        {
            if (isUpdateLoop) pendingRemovals.Add(t);
            else activeTweens.Remove(t);
        }
        #endregion

        #region Update
        internal static void Update(float deltaTime, float independentTime)
        {
            if (isUpdateLoop) return;
            isUpdateLoop = true;
            try
            {
                for (int i = 0; i < activeTweens.Count; i++)
                {
                    Tween t = activeTweens[i];
                    if (!t.active || !t.isPlaying || t.isSequenced) continue;
                    try
                    {
                        UpdateTween(t, deltaTime, independentTime);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("DOTween: an error while updating a tween was taken care of, the tween was killed > " + e);
                        t.active = false;
                    }
                }
            }
            finally
            {
                isUpdateLoop = false;
            }
            foreach (var t in pendingRemovals) activeTweens.Remove(t);
            pendingRemovals.Clear();
            DespawnInactive();
        }

        static void UpdateTween(Tween t, float deltaTime, float independentTime)
        {
            t.creationLocked = true;
            float tDeltaTime = (t.isIndependentUpdate ? independentTime : deltaTime) * t.timeScale;
            if (tDeltaTime < EpsilonVsTimeCheck && tDeltaTime > -EpsilonVsTimeCheck) return;
            if (!t.delayComplete)
            {
                tDeltaTime = t.UpdateDelay(t.elapsedDelay + tDeltaTime);
                if (tDeltaTime <= -1f)
                {
                    t.active = false;
                    return;
                }
                if (tDeltaTime <= 0f) return;
                if (t.playedOnce && t.onPlay != null)
                {
                    Tween.OnTweenCallback(t.onPlay, t);
                    if (!t.active) return;
                }
            }
            if (!t.startupDone)
            {
                if (!t.Startup())
                {
                    t.active = false;
                    return;
                }
            }
            float toPosition = t.position;
            bool wasEndPosition = toPosition >= t.duration;
            int toCompletedLoops = t.completedLoops;
            if (t.duration <= 0f)
            {
                toPosition = 0f;
                toCompletedLoops = t.loops == -1 ? t.completedLoops + 1 : t.loops;
            }
            else
            {
                if (t.isBackwards)
                {
                    toPosition -= tDeltaTime;
                    while (toPosition < 0f && toCompletedLoops > -1)
                    {
                        toPosition += t.duration;
                        toCompletedLoops--;
                    }
                    if (toCompletedLoops < 0 || wasEndPosition && toCompletedLoops < 1)
                    {
                        toPosition = 0f;
                        toCompletedLoops = wasEndPosition ? 1 : 0;
                    }
                }
                else
                {
                    toPosition += tDeltaTime;
                    while (toPosition >= t.duration && (t.loops == -1 || toCompletedLoops < t.loops))
                    {
                        toPosition -= t.duration;
                        toCompletedLoops++;
                    }
                }
                if (wasEndPosition) toCompletedLoops--;
                if (t.loops != -1 && toCompletedLoops >= t.loops) toPosition = t.duration;
            }
            if (Tween.DoGoto(t, toPosition, toCompletedLoops, UpdateMode.Update)) t.active = false;
        }

        static void DespawnInactive()
        {
            List<Tween> toKill = null;
            foreach (var t in activeTweens)
            {
                if (t.active) continue;
                if (toKill == null) toKill = new List<Tween>();
                toKill.Add(t);
            }
            if (toKill == null) return;
            foreach (var t in toKill) Despawn(t);
        }

        /// <summary>
        /// isRecyclable, set in Setup, is never read, so a despawned tween is simply dropped.
        /// DOTween instead puts recyclable tweens into a pool and hands them out again when new
        /// tweens are created.
        /// </summary>
        internal static void Despawn(Tween t, bool modifyActiveLists = true)
        {
            if (modifyActiveLists) activeTweens.Remove(t);
            if (t.despawned) return;
            t.despawned = true;
            t.active = false;
            t.isPlaying = false;
            if (t.onKill != null) Tween.OnTweenCallback(t.onKill, t);
            var s = t as Sequence;
            if (s == null) return;
            foreach (var nested in s.sequencedTweens.ToArray()) Despawn(nested, false);
        }

        internal static void KillOrMark(Tween t)
        {
            if (isUpdateLoop) t.active = false;
            else Despawn(t);
        }
        #endregion

        #region Controls
        internal static void ForceInit(Tween t)
        {
            if (t.startupDone) return;
            if (!t.Startup() && !t.isSequenced) KillOrMark(t);
        }

        internal static bool Goto(Tween t, float to, bool andPlay, UpdateMode updateMode)
        {
            bool wasPlaying = t.isPlaying;
            t.isPlaying = andPlay;
            t.delayComplete = true;
            t.elapsedDelay = t.delay;
            int toCompletedLoops = t.duration <= 0f ? 1 : Mathf.FloorToInt(to / t.duration);
            float toPosition = t.duration <= 0f ? 0f : to % t.duration;
            if (t.loops != -1 && toCompletedLoops >= t.loops)
            {
                toCompletedLoops = t.loops;
                toPosition = t.duration;
            }
            else if (toPosition >= t.duration)
            {
                toPosition = 0f;
            }
            bool needsKilling = Tween.DoGoto(t, toPosition, toCompletedLoops, updateMode);
            if (!andPlay && wasPlaying && !needsKilling && t.onPause != null) Tween.OnTweenCallback(t.onPause, t);
            return needsKilling;
        }

        internal static bool Complete(Tween t, UpdateMode updateMode)
        {
            if (t.loops == -1) return false;
            if (t.isComplete) return false;
            Tween.DoGoto(t, t.duration, t.loops, updateMode);
            t.isPlaying = false;
            if (t.autoKill) KillOrMark(t);
            return true;
        }

        internal static bool Pause(Tween t)
        {
            if (!t.isPlaying) return false;
            t.isPlaying = false;
            if (t.onPause != null) Tween.OnTweenCallback(t.onPause, t);
            return true;
        }

        internal static bool Play(Tween t)
        {
            if (!t.isPlaying && (!t.isBackwards && !t.isComplete || t.isBackwards && (t.completedLoops > 0 || t.position > 0f)))
            {
                t.isPlaying = true;
                if (t.playedOnce && t.delayComplete && t.onPlay != null) Tween.OnTweenCallback(t.onPlay, t);
                return true;
            }
            return false;
        }

        internal static bool PlayForward(Tween t)
        {
            if (t.isBackwards)
            {
                t.isBackwards = false;
                Play(t);
                return true;
            }
            return Play(t);
        }

        internal static bool PlayBackwards(Tween t)
        {
            if (t.completedLoops == 0 && t.position <= 0f)
            {
                t.isBackwards = true;
                t.isPlaying = false;
                return false;
            }
            if (!t.isBackwards)
            {
                t.isBackwards = true;
                Play(t);
                return true;
            }
            return Play(t);
        }

        internal static bool Restart(Tween t, bool includeDelay, float changeDelayTo)
        {
            bool wasPaused = !t.isPlaying;
            t.isBackwards = false;
            if (changeDelayTo >= 0f && !t.isSequence) t.delay = changeDelayTo;
            Rewind(t, includeDelay);
            t.isPlaying = true;
            if (wasPaused && t.playedOnce && t.delayComplete && t.onPlay != null) Tween.OnTweenCallback(t.onPlay, t);
            return true;
        }

        internal static bool Rewind(Tween t, bool includeDelay)
        {
            bool wasPlaying = t.isPlaying;
            t.isPlaying = false;
            bool rewinded = false;
            if (t.delay > 0f)
            {
                if (includeDelay)
                {
                    rewinded = t.elapsedDelay > 0f;
                    t.elapsedDelay = 0f;
                    t.delayComplete = false;
                }
                else
                {
                    rewinded = t.elapsedDelay < t.delay;
                    t.elapsedDelay = t.delay;
                    t.delayComplete = true;
                }
            }
            if (t.position > 0f || t.completedLoops > 0 || !t.startupDone)
            {
                rewinded = true;
                bool needsKilling = Tween.DoGoto(t, 0f, 0, UpdateMode.Goto);
                if (!needsKilling && wasPlaying && t.onPause != null) Tween.OnTweenCallback(t.onPause, t);
            }
            return rewinded;
        }
        #endregion

        #region Filtered operations
        internal static bool IsTargetOrId(Tween t, object targetOrId)
        {
            return Equals(targetOrId, t.id) || Equals(targetOrId, t.target);
        }

        internal static int Kill(object targetOrId, bool complete)
        {
            int count = 0;
            foreach (var t in activeTweens.ToArray())
            {
                if (!t.active || t.despawned || t.isSequenced) continue;
                if (targetOrId != null && !IsTargetOrId(t, targetOrId)) continue;
                count++;
                if (complete)
                {
                    Complete(t, UpdateMode.Goto);
                    if (!t.active || t.despawned) continue;
                }
                KillOrMark(t);
            }
            return count;
        }

        internal static int PauseAll()
        {
            int count = 0;
            foreach (var t in activeTweens.ToArray())
            {
                if (t.active && !t.isSequenced && Pause(t)) count++;
            }
            return count;
        }

        internal static int Validate()
        {
            int count = 0;
            foreach (var t in activeTweens.ToArray())
            {
                if (!t.active || t.isSequenced || t.Validate()) continue;
                count++;
                KillOrMark(t);
            }
            return count;
        }
        #endregion
    }
}
