/*
 * Bridges tasks to RSG promises: each ToPromise returns a promise that settles once the task
 * finishes, resolving with the task's result or rejecting with its error. RunWhenCompleted decides
 * where settling happens, and GetTaskException turns cancellation or a fault into a single
 * exception.
 */
using System;
using System.Threading.Tasks;
using FendaDex.GarroNor.Thread;
using RSG;

namespace FendaDex
{
    public static partial class Extensions
    {
        #region Promises

        public static IPromise ToPromise(this Task task)
        {
            task.ThrowIfNull("task");

            Promise promise = new Promise();
            RunWhenCompleted(task, () =>
            {
                Exception exception = GetTaskException(task);
                if (exception != null)
                {
                    promise.Reject(exception);
                }
                else
                {
                    promise.Resolve();
                }
            });
            return promise;
        }

        public static IPromise<T> ToPromise<T>(this Task<T> task)
        {
            task.ThrowIfNull("task");

            Promise<T> promise = new Promise<T>();
            RunWhenCompleted(task, () =>
            {
                Exception exception = GetTaskException(task);
                if (exception != null)
                {
                    promise.Reject(exception);
                }
                else
                {
                    promise.Resolve(task.Result);
                }
            });
            return promise;
        }

        public static void Reject(this IRejectable rejectable, string message)
        {
            rejectable.ThrowIfNull("rejectable");
            rejectable.Reject(new Exception(message));
        }

        /// <summary>
        /// A task that has already finished settles the promise at once on the calling thread.
        /// Otherwise the continuation queues settling on UnityMainThread, which it reads on the
        /// calling thread before registering, so promise callbacks run from that queue.
        /// </summary>
        private static void RunWhenCompleted(Task task, Action settle)
        {
            if (task.IsCompleted)
            {
                settle();
                return;
            }

            UnityMainThread mainThread = UnityMainThread.Instance;
            task.ContinueWith(completedTask => mainThread.QueueEvent(settle));
        }

        /// <summary>
        /// Cancellation becomes a new OperationCanceledException. For a fault, nested aggregates
        /// are flattened and a lone inner exception is unwrapped, so a task that failed with one
        /// IOException rejects with that IOException, while several stay wrapped in the aggregate.
        /// </summary>
        private static Exception GetTaskException(Task task)
        {
            if (task.IsCanceled)
            {
                return new OperationCanceledException();
            }
            if (!task.IsFaulted || task.Exception == null)
            {
                return null;
            }

            AggregateException aggregate = task.Exception.Flatten();
            return aggregate.InnerExceptions.Count == 1 ? aggregate.InnerExceptions[0] : aggregate;
        }

        #endregion
    }
}
