// Stand-in for RSG's Promise (the RSG library is not part of this build): settles once, runs callbacks in order, at once when added after settlement.
using System;
using System.Collections.Generic;

namespace RSG {
    public enum PromiseState {
        Pending,
        Resolved,
        Rejected
    }

    public class Promise : IPromise {
        // Raised for a rejection that nobody handles; without a listener it goes to standard error.
        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        private readonly List<KeyValuePair<Action, Action<Exception>>> _handlers = new List<KeyValuePair<Action, Action<Exception>>>();
        private Exception _error;
        private bool _constructing;
        private bool _errorHandled;

        public PromiseState CurState { get; private set; }

        public Promise() {
        }

        public Promise(Action<Action, Action<Exception>> resolver) {
            _constructing = true;
            try {
                resolver(Resolve, RejectFromResolver);
            }
            catch (Exception e) {
                RejectFromResolver(e);
            }
            _constructing = false;
        }

        public static IPromise Resolved() {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static IPromise Rejected(Exception e) {
            var promise = new Promise();
            promise.Settle(PromiseState.Rejected, e, false);
            return promise;
        }

        public void Resolve() {
            Settle(PromiseState.Resolved, null, false);
        }

        public void Reject(Exception e) {
            Settle(PromiseState.Rejected, e, true);
        }

        private void RejectFromResolver(Exception e) {
            Settle(PromiseState.Rejected, e, !_constructing);
        }

        private void Settle(PromiseState state, Exception e, bool reportIfUnhandled) {
            if (CurState != PromiseState.Pending) {
                throw new InvalidOperationException("Attempt to settle a promise that is already " + CurState);
            }
            CurState = state;
            _error = e;
            // RSG does not report anything when a promise is rejected. This stub reports a
            // rejection at once if no handler has been added yet, so a rejection later caught by a
            // Catch has already been reported.
            if (state == PromiseState.Rejected && reportIfUnhandled && _handlers.Count == 0) {
                ReportUnhandled(e);
            }
            var handlers = _handlers.ToArray();
            _handlers.Clear();
            foreach (var h in handlers) {
                Run(h.Key, h.Value);
            }
        }

        private void Run(Action onResolved, Action<Exception> onRejected) {
            if (CurState == PromiseState.Resolved) {
                onResolved();
            }
            else {
                onRejected(_error);
            }
        }

        // Both callbacks must not throw: the public members wrap the caller's code.
        private void Subscribe(Action onResolved, Action<Exception> onRejected) {
            if (CurState == PromiseState.Pending) {
                _handlers.Add(new KeyValuePair<Action, Action<Exception>>(onResolved, onRejected));
            }
            else {
                Run(onResolved, onRejected);
            }
        }

        /// <summary>
        /// The sender is always null here, whereas RSG passes the promise itself. RSG also stays
        /// silent when no listener is attached.
        /// </summary>
        internal static void ReportUnhandled(Exception e) {
            var handler = UnhandledException;
            if (handler != null) {
                handler(null, new ExceptionEventArgs(e));
            }
            else {
                Console.Error.WriteLine("Unhandled promise rejection: " + e);
            }
        }

        private void ReportIfUnhandled(Exception e) {
            if (!_errorHandled) {
                ReportUnhandled(e);
            }
        }

        public IPromise Then(Action onResolved) {
            var result = new Promise();
            Subscribe(() => {
                try {
                    onResolved();
                }
                catch (Exception e) {
                    result.Reject(e);
                    return;
                }
                result.Resolve();
            }, result.Reject);
            return result;
        }

        public IPromise Then(Func<IPromise> onResolved) {
            var result = new Promise();
            Subscribe(() => {
                IPromise next;
                try {
                    next = onResolved();
                }
                catch (Exception e) {
                    result.Reject(e);
                    return;
                }
                next.Then(result.Resolve).Catch(result.Reject);
            }, result.Reject);
            return result;
        }

        /// <summary>
        /// The promise returned here stays rejected after onRejected returns normally, so a Then
        /// chained after it never runs. RSG's non-generic Catch resolves its promise in that case.
        /// </summary>
        public IPromise Catch(Action<Exception> onRejected) {
            var result = new Promise();
            Subscribe(result.Resolve, e => {
                try {
                    onRejected(e);
                }
                catch (Exception inner) {
                    result.Reject(inner);
                    return;
                }
                // The error stays with the chain, but is not reported again.
                result._errorHandled = true;
                result.Settle(PromiseState.Rejected, e, false);
            });
            return result;
        }

        public void Done(Action onResolved) {
            Subscribe(() => {
                try {
                    onResolved();
                }
                catch (Exception e) {
                    ReportUnhandled(e);
                }
            }, ReportIfUnhandled);
        }

        public void Done() {
            Subscribe(() => { }, ReportIfUnhandled);
        }
    }
}
