// Stand-in for RSG's promise interfaces (the RSG library is not part of this build).
using System;

namespace RSG {
    /// <summary>
    /// RSG's IPromise declares more members, such as Finally and ThenAll, than this stub does.
    /// </summary>
    public interface IPromise {
        IPromise Then(Action onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise Catch(Action<Exception> onRejected);
        void Done(Action onResolved);
        void Done();
    }

    public interface IPromise<T> {
        IPromise Then(Action<T> onResolved);
        IPromise Then(Func<T, IPromise> onResolved);
        IPromise<R> Then<R>(Func<T, IPromise<R>> onResolved);
        IPromise<R> Transform<R>(Func<T, R> transform);
        IPromise<T> Catch(Action<Exception> onRejected);
        void Done(Action<T> onResolved);
        void Done();
    }

    public class ExceptionEventArgs : EventArgs {
        public ExceptionEventArgs(Exception exception) {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
