// Stand-in for RSG's Promise<T> (the RSG library is not part of this build): settles once with a value, runs callbacks in order, at once when added after settlement.
using System;
using System.Collections.Generic;

namespace RSG {
    public class Promise<T> : IPromise<T> {
        private readonly List<KeyValuePair<Action<T>, Action<Exception>>> _handlers = new List<KeyValuePair<Action<T>, Action<Exception>>>();
        private T _value;
        private Exception _error;
        private bool _constructing;
        private bool _errorHandled;

        public PromiseState CurState { get; private set; }

        public Promise() {
        }

        public Promise(Action<Action<T>, Action<Exception>> resolver) {
            _constructing = true;
            try {
                resolver(Resolve, RejectFromResolver);
            }
            catch (Exception e) {
                RejectFromResolver(e);
            }
            _constructing = false;
        }

        public static IPromise<T> Resolved(T value) {
            var promise = new Promise<T>();
            promise.Resolve(value);
            return promise;
        }

        public static IPromise<T> Rejected(Exception e) {
            var promise = new Promise<T>();
            promise.Settle(PromiseState.Rejected, default(T), e, false);
            return promise;
        }

        public void Resolve(T value) {
            Settle(PromiseState.Resolved, value, null, false);
        }

        public void Reject(Exception e) {
            Settle(PromiseState.Rejected, default(T), e, true);
        }

        private void RejectFromResolver(Exception e) {
            Settle(PromiseState.Rejected, default(T), e, !_constructing);
        }

        private void Settle(PromiseState state, T value, Exception e, bool reportIfUnhandled) {
            if (CurState != PromiseState.Pending) {
                throw new InvalidOperationException("Attempt to settle a promise that is already " + CurState);
            }
            CurState = state;
            _value = value;
            _error = e;
            // As with Promise, a rejection is reported here at once if no handler has been added
            // yet. RSG reports nothing when a promise is rejected.
            if (state == PromiseState.Rejected && reportIfUnhandled && _handlers.Count == 0) {
                Promise.ReportUnhandled(e);
            }
            var handlers = _handlers.ToArray();
            _handlers.Clear();
            foreach (var h in handlers) {
                Run(h.Key, h.Value);
            }
        }

        private void Run(Action<T> onResolved, Action<Exception> onRejected) {
            if (CurState == PromiseState.Resolved) {
                onResolved(_value);
            }
            else {
                onRejected(_error);
            }
        }

        // Both callbacks must not throw: the public members wrap the caller's code.
        private void Subscribe(Action<T> onResolved, Action<Exception> onRejected) {
            if (CurState == PromiseState.Pending) {
                _handlers.Add(new KeyValuePair<Action<T>, Action<Exception>>(onResolved, onRejected));
            }
            else {
                Run(onResolved, onRejected);
            }
        }

        private void ReportIfUnhandled(Exception e) {
            if (!_errorHandled) {
                Promise.ReportUnhandled(e);
            }
        }

        public IPromise Then(Action<T> onResolved) {
            var result = new Promise();
            Subscribe(v => {
                try {
                    onResolved(v);
                }
                catch (Exception e) {
                    result.Reject(e);
                    return;
                }
                result.Resolve();
            }, result.Reject);
            return result;
        }

        public IPromise Then(Func<T, IPromise> onResolved) {
            var result = new Promise();
            Subscribe(v => {
                IPromise next;
                try {
                    next = onResolved(v);
                }
                catch (Exception e) {
                    result.Reject(e);
                    return;
                }
                next.Then(result.Resolve).Catch(result.Reject);
            }, result.Reject);
            return result;
        }

        public IPromise<R> Then<R>(Func<T, IPromise<R>> onResolved) {
            var result = new Promise<R>();
            Subscribe(v => {
                IPromise<R> next;
                try {
                    next = onResolved(v);
                }
                catch (Exception e) {
                    result.Reject(e);
                    return;
                }
                next.Then(result.Resolve).Catch(result.Reject);
            }, result.Reject);
            return result;
        }

        public IPromise<R> Transform<R>(Func<T, R> transform) {
            var result = new Promise<R>();
            Subscribe(v => {
                R r;
                try {
                    r = transform(v);
                }
                catch (Exception e) {
                    result.Reject(e);
                    return;
                }
                result.Resolve(r);
            }, result.Reject);
            return result;
        }

        public IPromise<T> Catch(Action<Exception> onRejected) {
            var result = new Promise<T>();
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
                result.Settle(PromiseState.Rejected, default(T), e, false);
            });
            return result;
        }

        public void Done(Action<T> onResolved) {
            Subscribe(v => {
                try {
                    onResolved(v);
                }
                catch (Exception e) {
                    Promise.ReportUnhandled(e);
                }
            }, ReportIfUnhandled);
        }

        public void Done() {
            Subscribe(v => { }, ReportIfUnhandled);
        }
    }
}
