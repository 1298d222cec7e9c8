// Stand-in for RSG promises (working): Promise<PromisedT>; handlers run synchronously when it settles, exceptions in handlers reject, unhandled rejections raise Promise.UnhandledException.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    /// <summary>
    /// Unlike RSG's Promise&lt;PromisedT&gt;, this class has no Id, Name, WithName, progress
    /// reporting, ThenAll, ThenRace or ThenSequence, and it implements ISettleable, which RSG does
    /// not have.
    /// </summary>
    public class Promise<PromisedT> : IPromise<PromisedT>, IPendingPromise<PromisedT>, ISettleable
    {
        Exception rejectionException;
        PromisedT resolveValue;
        List<Handler<Exception>> rejectHandlers;
        List<Handler<PromisedT>> resolveHandlers;

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

        public Promise(Action<Action<PromisedT>, Action<Exception>> resolver)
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

        void AddHandlers(IRejectable rejectable, Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved)
            {
                Promise.InvokeHandler(onResolved, rejectable, resolveValue);
            }
            else if (CurState == PromiseState.Rejected)
            {
                Promise.InvokeHandler(onRejected, rejectable, rejectionException);
            }
            else
            {
                if (resolveHandlers == null)
                {
                    resolveHandlers = new List<Handler<PromisedT>>();
                    rejectHandlers = new List<Handler<Exception>>();
                }
                resolveHandlers.Add(new Handler<PromisedT> { Callback = onResolved, Rejectable = rejectable });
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
                Promise.InvokeHandler(h.Callback, h.Rejectable, ex);
            }
        }

        public void Resolve(PromisedT value)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new PromiseStateException("Attempt to resolve a promise that is already in state: " + CurState + ", a promise can only be resolved when it is still in state: " + PromiseState.Pending);
            }
            resolveValue = value;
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
                Promise.InvokeHandler(h.Callback, h.Rejectable, value);
            }
        }

        public void Done(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            Then(onResolved, onRejected).Catch(ex => Promise.PropagateUnhandledException(this, ex));
        }

        public void Done(Action<PromisedT> onResolved)
        {
            Then(onResolved).Catch(ex => Promise.PropagateUnhandledException(this, ex));
        }

        public void Done()
        {
            if (CurState == PromiseState.Resolved)
            {
                return;
            }
            Catch(ex => Promise.PropagateUnhandledException(this, ex));
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            AddHandlers(result, v => result.Resolve(), ex =>
            {
                onRejected(ex);
                result.Resolve();
            });
            return result;
        }

        public IPromise<PromisedT> Catch(Func<Exception, PromisedT> onRejected)
        {
            var result = new Promise<PromisedT>();
            AddHandlers(result, v => result.Resolve(v), ex => result.Resolve(onRejected(ex)));
            return result;
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise Then(Func<PromisedT, IPromise> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise Then(Action<PromisedT> onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected)
        {
            var result = new Promise<ConvertedT>();
            AddHandlers(result, v =>
            {
                onResolved(v).Then(cv => result.Resolve(cv), ex => result.Reject(ex));
            }, ex =>
            {
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                onRejected(ex).Then(cv => result.Resolve(cv), e => result.Reject(e));
            });
            return result;
        }

        public IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            AddHandlers(result, v =>
            {
                if (onResolved == null)
                {
                    result.Resolve();
                    return;
                }
                onResolved(v).Then(() => result.Resolve(), ex => result.Reject(ex));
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

        public IPromise Then(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            AddHandlers(result, v =>
            {
                if (onResolved != null)
                {
                    onResolved(v);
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

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform)
        {
            var result = new Promise<ConvertedT>();
            AddHandlers(result, v => result.Resolve(transform(v)), ex => result.Reject(ex));
            return result;
        }

        public IPromise<PromisedT> Finally(Action onComplete)
        {
            var promise = new Promise<PromisedT>();
            AddHandlers(promise, v => promise.Resolve(v), ex =>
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
            return promise.Then(v =>
            {
                onComplete();
                return v;
            });
        }

        public IPromise ContinueWith(Func<IPromise> onComplete)
        {
            var promise = new Promise();
            AddHandlers(promise, v => promise.Resolve(), ex => promise.Resolve());
            return promise.Then(onComplete);
        }

        public IPromise<ConvertedT> ContinueWith<ConvertedT>(Func<IPromise<ConvertedT>> onComplete)
        {
            var promise = new Promise();
            AddHandlers(promise, v => promise.Resolve(), ex => promise.Resolve());
            return promise.Then(onComplete);
        }

        public static IPromise<PromisedT> Resolved(PromisedT promisedValue)
        {
            var promise = new Promise<PromisedT>();
            promise.Resolve(promisedValue);
            return promise;
        }

        public static IPromise<PromisedT> Rejected(Exception ex)
        {
            var promise = new Promise<PromisedT>();
            promise.Reject(ex);
            return promise;
        }

        public static IPromise<IEnumerable<PromisedT>> All(params IPromise<PromisedT>[] promises)
        {
            return All((IEnumerable<IPromise<PromisedT>>)promises);
        }

        public static IPromise<IEnumerable<PromisedT>> All(IEnumerable<IPromise<PromisedT>> promises)
        {
            var list = promises.ToList();
            var result = new Promise<IEnumerable<PromisedT>>();
            var values = new PromisedT[list.Count];
            if (list.Count == 0)
            {
                result.Resolve(values);
                return result;
            }
            int remaining = list.Count;
            for (int i = 0; i < list.Count; i++)
            {
                int index = i;
                list[i].Then(v =>
                {
                    values[index] = v;
                    remaining--;
                    if (remaining == 0 && result.CurState == PromiseState.Pending)
                    {
                        result.Resolve(values);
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

        public static IPromise<PromisedT> Race(params IPromise<PromisedT>[] promises)
        {
            return Race((IEnumerable<IPromise<PromisedT>>)promises);
        }

        public static IPromise<PromisedT> Race(IEnumerable<IPromise<PromisedT>> promises)
        {
            var list = promises.ToList();
            if (list.Count == 0)
            {
                throw new InvalidOperationException("At least 1 input promise must be provided for Race");
            }
            var result = new Promise<PromisedT>();
            foreach (var p in list)
            {
                p.Then(v =>
                {
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Resolve(v);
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
    }
}
