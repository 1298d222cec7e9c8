/*
 * Lets other threads pass work to Unity's main thread. QueueEvent appends actions under a lock,
 * and each Update moves them to a second list and runs them in the order they were queued.
 */
using System;
using System.Collections.Generic;

namespace FendaDex.GarroNor.Thread
{
    class UnityMainThread : TPSingleton<UnityMainThread>
    {
        private object lockObject = new object();
        List<Action> queuedActions = new List<Action>();
        /// <summary>
        /// Used only from Update, so it needs no lock; actions queued while this list runs wait for
        /// the next frame.
        /// </summary>
        List<Action> executingActions = new List<Action>();

        #region Public
        public void QueueEvent(Action action)
        {
            lock (lockObject)
            {
                queuedActions.Add(action);
            }
        }
        #endregion

        #region MonoBehaviour
        void Update()
        {
            MoveQueuedActionsToExecuting();
            while (executingActions.Count > 0)
            {
                var action = executingActions[0];
                executingActions.RemoveAt(0);
                // Each action is removed before it runs, so if one throws, the rest stay in the
                // list and run on the next Update.
                action();
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The lock is held only for the move, so producers are not blocked while actions run.
        /// </summary>
        void MoveQueuedActionsToExecuting()
        {
            lock (lockObject)
            {
                while (queuedActions.Count > 0)
                {
                    var action = queuedActions[0];
                    executingActions.Add(action);
                    queuedActions.RemoveAt(0);
                }
            }
        }
        #endregion
    }
}
