/*
 * Static scheduler that owns the list of registered stopwatches and a hidden, scene-persistent
 * runner that is created on the first registration. The Run helpers build a TPStopWatch and start
 * it, and starting registers it here. Each frame the runner calls Update, which ticks every watch
 * and drops those that are no longer active. When the runner is destroyed, Clear kills and forgets
 * every watch, so the next registration creates a fresh runner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex
{
    public static class TPTimer
    {
        private const string RUNNER_NAME = "TPTimer";

        private static readonly List<TPStopWatch> stopWatches = new List<TPStopWatch>();
        private static TPTimerRunner runner;

        #region Public

        public static TPStopWatch RunWithDelay(float seconds, WaitAndDoCallback callback, int repeat = 0)
        {
            // The overload without an owner always counts real, unscaled time.
            TPStopWatch stopWatch = new TPStopWatch(seconds, callback, repeat, null, true);
            stopWatch.Start();
            return stopWatch;
        }

        public static TPStopWatch RunWithDelay(MonoBehaviour owner, float seconds, WaitAndDoCallback callback, bool waitForRealTime = false)
        {
            owner.ThrowIfNull("owner");
            // Owned delays fire once and use scaled time unless waitForRealTime is set.
            TPStopWatch stopWatch = new TPStopWatch(seconds, callback, 0, owner, waitForRealTime);
            stopWatch.Start();
            return stopWatch;
        }

        public static TPStopWatch RunWhenCondition(ConditionCheckCallback condition, WaitAndDoCallback callback)
        {
            condition.ThrowIfNull("condition");
            TPStopWatch stopWatch = new TPStopWatch(condition, callback, null);
            stopWatch.Start();
            return stopWatch;
        }

        public static TPStopWatch RunWhenCondition(MonoBehaviour owner, ConditionCheckCallback condition, WaitAndDoCallback callback)
        {
            owner.ThrowIfNull("owner");
            condition.ThrowIfNull("condition");
            TPStopWatch stopWatch = new TPStopWatch(condition, callback, owner);
            stopWatch.Start();
            return stopWatch;
        }

        #endregion

        #region Internal

        internal static void Register(TPStopWatch stopWatch)
        {
            EnsureRunner();
            // The flag stops a watch from being listed twice, for example when Pause and Resume
            // happen before the next Update has removed it.
            if (stopWatch.IsRegistered)
            {
                return;
            }

            stopWatch.IsRegistered = true;
            stopWatches.Add(stopWatch);
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            // Iterates over a copy because callbacks may start new watches, which adds them to the
            // list during the loop.
            TPStopWatch[] current = stopWatches.ToArray();
            foreach (TPStopWatch stopWatch in current)
            {
                try
                {
                    stopWatch.Tick(stopWatch.UsesRealTime ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception exception)
                {
                    // An exception in one callback is logged and does not stop the other watches
                    // from ticking.
                    Debug.LogException(exception);
                }

                // Checked after the tick, so a watch that finished or was killed during its tick
                // is removed in the same frame.
                if (!stopWatch.IsActive)
                {
                    stopWatch.IsRegistered = false;
                    stopWatches.Remove(stopWatch);
                }
            }
        }

        internal static void Clear(TPTimerRunner destroyedRunner)
        {
            // A destroyed runner other than the current one leaves the watches untouched.
            if (!ReferenceEquals(runner, destroyedRunner))
            {
                return;
            }

            foreach (TPStopWatch stopWatch in stopWatches)
            {
                stopWatch.IsRegistered = false;
                stopWatch.Kill();
            }
            stopWatches.Clear();
            runner = null;
        }

        private static void EnsureRunner()
        {
            if (runner != null)
            {
                return;
            }

            GameObject runnerObject = new GameObject(RUNNER_NAME);
            runnerObject.hideFlags = HideFlags.HideInHierarchy;
            UnityEngine.Object.DontDestroyOnLoad(runnerObject);
            runner = runnerObject.AddComponent<TPTimerRunner>();
        }

        #endregion
    }
}
