/*
 * A single timer driven by TPTimer. Start or Resume registers it, and TPTimer then calls Tick each
 * frame with scaled or unscaled time. In delay mode it fires after the delay and repeats according
 * to the repeat count. In condition mode it polls the condition on every tick and fires once, when
 * the condition becomes true. A watch with an owner kills itself once the owner is destroyed or
 * inactive, and a killed watch cannot be restarted.
 */
using UnityEngine;

namespace FendaDex
{
    public class TPStopWatch
    {
        private readonly float delay;
        private readonly int repeat;
        private readonly WaitAndDoCallback callback;
        private readonly ConditionCheckCallback condition;
        private readonly MonoBehaviour owner;
        /// <summary>
        /// Captured at construction so that a destroyed owner, which compares equal to null, is
        /// told apart from having no owner at all.
        /// </summary>
        private readonly bool hasOwner;
        private readonly bool realTime;

        private float elapsed;
        private int remainingRepeats;
        private bool running;
        private bool killed;

        internal TPStopWatch(float delay, WaitAndDoCallback callback, int repeat, MonoBehaviour owner, bool realTime)
        {
            this.delay = Mathf.Max(0f, delay);
            this.callback = callback;
            this.repeat = repeat;
            this.owner = owner;
            this.realTime = realTime;
            hasOwner = !ReferenceEquals(owner, null);
        }

        /// <summary>
        /// Condition mode has a zero delay, no repeats and unscaled time, so only the condition
        /// decides when it fires.
        /// </summary>
        internal TPStopWatch(ConditionCheckCallback condition, WaitAndDoCallback callback, MonoBehaviour owner)
            : this(0f, callback, 0, owner, true)
        {
            this.condition = condition;
        }

        public bool IsActive
        {
            get { return running && !killed; }
        }

        internal bool IsRegistered { get; set; }

        internal bool UsesRealTime
        {
            get { return realTime; }
        }

        #region Control

        public void Start()
        {
            if (killed)
            {
                return;
            }

            elapsed = 0f;
            remainingRepeats = repeat;
            running = true;
            TPTimer.Register(this);
        }

        public void Stop()
        {
            running = false;
            elapsed = 0f;
            remainingRepeats = repeat;
        }

        public void Pause()
        {
            running = false;
        }

        public void Resume()
        {
            if (killed || running)
            {
                return;
            }

            running = true;
            TPTimer.Register(this);
        }

        public void Kill()
        {
            killed = true;
            running = false;
        }

        #endregion

        internal void Tick(float deltaTime)
        {
            if (!IsActive)
            {
                return;
            }

            if (hasOwner && (owner == null || !owner.gameObject.activeInHierarchy))
            {
                Kill();
                return;
            }

            if (condition != null)
            {
                if (condition())
                {
                    // Killed before the callback runs, so the callback fires exactly once.
                    Kill();
                    Invoke();
                }
                return;
            }

            elapsed += deltaTime;
            if (elapsed < delay)
            {
                return;
            }

            // Carries the overshoot into the next interval, capped at one delay. With a delay of
            // 1, an elapsed time of 1.3 leaves 0.3, while 3.5 leaves 1, so a long frame adds at
            // most one catch-up fire on the next tick.
            elapsed = delay > 0f ? Mathf.Min(elapsed - delay, delay) : 0f;
            // A repeat of 0 fires once and then stops. A positive repeat adds that many fires, so
            // 2 gives three fires in all. A negative repeat never counts down and fires until
            // stopped or killed.
            if (remainingRepeats == 0)
            {
                running = false;
            }
            else if (remainingRepeats > 0)
            {
                remainingRepeats--;
            }

            Invoke();
        }

        private void Invoke()
        {
            if (callback != null)
            {
                callback();
            }
        }
    }
}
