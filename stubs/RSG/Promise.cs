// Stand-in for RSG promises (working): the non-generic Promise; handlers run synchronously when it settles, exceptions in handlers reject, unhandled rejections raise Promise.UnhandledException.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    internal interface ISettleable
    {
        bool IsPending { get; }
    }

    internal struct Handler<T>
    {
        public Action<T> Callback;
        public IRejectable Rejectable;
    }

    /// <summary>
    /// Unlike RSG's Promise, this stub has no progress reporting (no Progress handlers or
    /// ReportProgress), no Name or Id, and no promise tracking; only settling and chaining are
    /// implemented.
    /// </summary>
    public class Promise : IPromise, IPendingPromise, ISettleable
    {
        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        Exception rejectionException;
        List<Handler<Exception>> rejectHandlers;
        List<Handler<object>> resolveHandlers;

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

        public Promise(Action<Action, Action<Exception>> resolver)
        {
            CurState = PromiseState.Pending;
            try
            {
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                Reject(ex);
            }
        }

        public PromiseState CurState { get; private set; }

        bool ISettleable.IsPending
        {
            get { return CurState == PromiseState.Pending; }
        }

        internal static void PropagateUnhandledException(object sender, Exception ex)
        {
            if (UnhandledException != null)
            {
                UnhandledException(sender, new ExceptionEventArgs(ex));
            }
        }

        internal static void InvokeHandler<T>(Action<T> callback, IRejectable rejectable, T value)
        {
            try
            {
                callback(value);
            }
            catch (Exception ex)
            {
                // If the promise fed by the handler has already settled, this stub raises
                // UnhandledException and returns. RSG's InvokeHandler always calls Reject instead,
                // which throws PromiseStateException on a settled promise.
                var settleable = rejectable as ISettleable;
                if (settleable != null && !settleable.IsPending)
                {
                    PropagateUnhandledException(rejectable, ex);
                    return;
                }
                rejectable.Reject(ex);
            }
        }

        void AddHandlers(IRejectable rejectable, Action onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved)
            {
                InvokeHandler<object>(v => onResolved(), rejectable, null);
            }
            else if (CurState == PromiseState.Rejected)
            {
                InvokeHandler(onRejected, rejectable, rejectionException);
            }
            else
            {
                if (resolveHandlers == null)
                {
                    resolveHandlers = new List<Handler<object>>();
                    rejectHandlers = new List<Handler<Exception>>();
                }
                resolveHandlers.Add(new Handler<object> { Callback = v => onResolved(), Rejectable = rejectable });
                rejectHandlers.Add(new Handler<Exception> { Callback = onRejected, Rejectable = rejectable });
            }
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new PromiseStateException("Attempt to reject a promise that is already in state: " + CurState + ", a promise can only be rejected when it is still in state: " + PromiseState.Pending);
            }
            rejectionException = ex;
            CurState = PromiseState.Rejected;
            var handlers = rejectHandlers;
            resolveHandlers = null;
            rejectHandlers = null;
            if (handlers == null)
            {
                return;
            }
            foreach (var h in handlers)
            {
                InvokeHandler(h.Callback, h.Rejectable, ex);
            }
        }

        public void Resolve()
        {
            if (CurState != PromiseState.Pending)
            {
                throw new PromiseStateException("Attempt to resolve a promise that is already in state: " + CurState + ", a promise can only be resolved when it is still in state: " + PromiseState.Pending);
            }
            CurState = PromiseState.Resolved;
            var handlers = resolveHandlers;
            resolveHandlers = null;
            rejectHandlers = null;
            if (handlers == null)
            {
                return;
            }
            foreach (var h in handlers)
            {
                InvokeHandler(h.Callback, h.Rejectable, null);
            }
        }

        public void Done(Action onResolved, Action<Exception> onRejected)
        {
            Then(onResolved, onRejected).Catch(ex => PropagateUnhandledException(this, ex));
        }

        public void Done(Action onResolved)
        {
            Then(onResolved).Catch(ex => PropagateUnhandledException(this, ex));
        }

        public void Done()
        {
            if (CurState == PromiseState.Resolved)
            {
                return;
            }
            Catch(ex => PropagateUnhandledException(this, ex));
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            AddHandlers(result, () => result.Resolve(), ex =>
            {
                onRejected(ex);
                result.Resolve();
            });
            return result;
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise Then(Action onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected)
        {
            var result = new Promise<ConvertedT>();
            AddHandlers(result, () =>
            {
                onResolved().Then(v => result.Resolve(v), ex => result.Reject(ex));
            }, ex =>
            {
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                onRejected(ex).Then(v => result.Resolve(v), e => result.Reject(e));
            });
            return result;
        }

        public IPromise Then(Func<IPromise> onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            AddHandlers(result, () =>
            {
                if (onResolved == null)
                {
                    result.Resolve();
                    return;
                }
                onResolved().Then(() => result.Resolve(), ex => result.Reject(ex));
            }, ex =>
            {
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                onRejected(ex);
                result.Resolve();
            });
            return result;
        }

        public IPromise Then(Action onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            AddHandlers(result, () =>
            {
                if (onResolved != null)
                {
                    onResolved();
                }
                result.Resolve();
            }, ex =>
            {
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                onRejected(ex);
                result.Resolve();
            });
            return result;
        }

        public IPromise Finally(Action onComplete)
        {
            var promise = new Promise();
            AddHandlers(promise, () => promise.Resolve(), ex =>
            {
                try
                {
                    onComplete();
                }
                catch (Exception inner)
                {
                    promise.Reject(inner);
                    return;
                }
                promise.Reject(ex);
            });
            return promise.Then(onComplete);
        }

        public IPromise ContinueWith(Func<IPromise> onComplete)
        {
            var promise = new Promise();
            AddHandlers(promise, () => promise.Resolve(), ex => promise.Resolve());
            return promise.Then(onComplete);
        }

        public IPromise<ConvertedT> ContinueWith<ConvertedT>(Func<IPromise<ConvertedT>> onComplete)
        {
            var promise = new Promise();
            AddHandlers(promise, () => promise.Resolve(), ex => promise.Resolve());
            return promise.Then(onComplete);
        }

        public static IPromise Resolved()
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static IPromise Rejected(Exception ex)
        {
            var promise = new Promise();
            promise.Reject(ex);
            return promise;
        }

        public static IPromise All(params IPromise[] promises)
        {
            return All((IEnumerable<IPromise>)promises);
        }

        public static IPromise All(IEnumerable<IPromise> promises)
        {
            var list = promises.ToList();
            var result = new Promise();
            if (list.Count == 0)
            {
                result.Resolve();
                return result;
            }
            int remaining = list.Count;
            foreach (var p in list)
            {
                p.Then(() =>
                {
                    remaining--;
                    if (remaining == 0 && result.CurState == PromiseState.Pending)
                    {
                        result.Resolve();
                    }
                }, ex =>
                {
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Reject(ex);
                    }
                });
            }
            return result;
        }

        public static IPromise Race(params IPromise[] promises)
        {
            return Race((IEnumerable<IPromise>)promises);
        }

        public static IPromise Race(IEnumerable<IPromise> promises)
        {
            var list = promises.ToList();
            if (list.Count == 0)
            {
                throw new InvalidOperationException("At least 1 input promise must be provided for Race");
            }
            var result = new Promise();
            foreach (var p in list)
            {
                p.Then(() =>
                {
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Resolve();
                    }
                }, ex =>
                {
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Reject(ex);
                    }
                });
            }
            return result;
        }

        public static IPromise Sequence(params Func<IPromise>[] fns)
        {
            return Sequence((IEnumerable<Func<IPromise>>)fns);
        }

        public static IPromise Sequence(IEnumerable<Func<IPromise>> fns)
        {
            IPromise chain = Resolved();
            foreach (var fn in fns)
            {
                var step = fn;
                chain = chain.Then(() => step());
            }
            return chain;
        }
    }
}
