// Stand-in for RSG promises (working): the promise interfaces, states, events and exceptions.
using System;

namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    public interface IRejectable
    {
        void Reject(Exception ex);
    }

    public interface IPendingPromise : IRejectable
    {
        void Resolve();
    }

    public interface IPendingPromise<PromisedT> : IRejectable
    {
        void Resolve(PromisedT value);
    }

    /// <summary>
    /// RSG's IPromise also declares ThenAll, ThenRace and ThenSequence, as does its generic
    /// IPromise; none of them are declared here, so calls to them do not compile against these
    /// interfaces.
    /// </summary>
    public interface IPromise
    {
        void Done(Action onResolved, Action<Exception> onRejected);
        void Done(Action onResolved);
        void Done();

        IPromise Catch(Action<Exception> onRejected);

        IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise Then(Action onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected);
        IPromise Then(Func<IPromise> onResolved, Action<Exception> onRejected);
        IPromise Then(Action onResolved, Action<Exception> onRejected);

        IPromise Finally(Action onComplete);
        IPromise ContinueWith(Func<IPromise> onComplete);
        IPromise<ConvertedT> ContinueWith<ConvertedT>(Func<IPromise<ConvertedT>> onComplete);
    }

    public interface IPromise<PromisedT>
    {
        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);
        void Done(Action<PromisedT> onResolved);
        void Done();

        IPromise Catch(Action<Exception> onRejected);
        IPromise<PromisedT> Catch(Func<Exception, PromisedT> onRejected);

        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);
        IPromise Then(Func<PromisedT, IPromise> onResolved);
        IPromise Then(Action<PromisedT> onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected);
        IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected);
        IPromise Then(Action<PromisedT> onResolved, Action<Exception> onRejected);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform);

        IPromise<PromisedT> Finally(Action onComplete);
        IPromise ContinueWith(Func<IPromise> onComplete);
        IPromise<ConvertedT> ContinueWith<ConvertedT>(Func<IPromise<ConvertedT>> onComplete);
    }

    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class PromiseException : Exception
    {
        public PromiseException()
        {
        }

        public PromiseException(string message) : base(message)
        {
        }

        public PromiseException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class PromiseStateException : PromiseException
    {
        public PromiseStateException()
        {
        }

        public PromiseStateException(string message) : base(message)
        {
        }

        public PromiseStateException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
