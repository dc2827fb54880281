// Stand-in for UnityEngine's coroutine types (Unity is not part of this build): Coroutine, the yield instructions, and how a coroutine waits.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction {
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction {
    }

    // Waits while keepWaiting is true (checked once a frame, from the next frame on).
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }

        public object Current {
            get { return null; }
        }

        public bool MoveNext() {
            return keepWaiting;
        }

        public virtual void Reset() {
        }
    }

    // A running coroutine. Yielding an IEnumerator runs it nested (the caller waits for its end); yielding a
    // Coroutine waits for that one; null or any other value waits one frame.
    public sealed class Coroutine : YieldInstruction {
        private enum Wait { None, Frame, Seconds, EndOfFrame, Custom, Child }

        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        internal bool _done;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private Wait _wait;
        private int _frame;
        private float _until;
        private CustomYieldInstruction _custom;
        private List<Coroutine> _waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            _owner = owner;
            _root = routine;
            _stack.Push(routine);
        }

        // Runs the routine up to its next yield that waits (or to its end).
        internal void Advance() {
            _wait = Wait.None;
            while (!_done) {
                var top = _stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e, _owner);
                    Finish();
                    return;
                }
                if (!more) {
                    _stack.Pop();
                    if (_stack.Count == 0) {
                        Finish();
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                _frame = Time.frameCount;
                if (yielded is CustomYieldInstruction) {
                    _custom = (CustomYieldInstruction)yielded;
                    _wait = Wait.Custom;
                    return;
                }
                if (yielded is IEnumerator) {
                    _stack.Push((IEnumerator)yielded);
                    continue;
                }
                var child = yielded as Coroutine;
                if (child != null) {
                    if (child._done) {
                        continue;
                    }
                    if (child._waiters == null) {
                        child._waiters = new List<Coroutine>();
                    }
                    child._waiters.Add(this);
                    _wait = Wait.Child;
                    return;
                }
                var seconds = yielded as WaitForSeconds;
                if (seconds != null) {
                    _until = Time.time + seconds._seconds;
                    _wait = Wait.Seconds;
                    return;
                }
                _wait = yielded is WaitForEndOfFrame ? Wait.EndOfFrame : Wait.Frame;
                return;
            }
        }

        // The frame's coroutine step (after Update).
        internal void Tick() {
            if (_done || Time.frameCount <= _frame) {
                return;
            }
            switch (_wait) {
                case Wait.Frame:
                    Advance();
                    break;
                case Wait.Seconds:
                    if (Time.time >= _until) {
                        Advance();
                    }
                    break;
                case Wait.Custom:
                    bool keep;
                    try {
                        keep = _custom.keepWaiting;
                    } catch (Exception e) {
                        Debug.LogException(e, _owner);
                        Finish();
                        return;
                    }
                    if (!keep) {
                        Advance();
                    }
                    break;
            }
        }

        // The end-of-frame step (WaitForEndOfFrame).
        internal void TickEndOfFrame() {
            if (!_done && _wait == Wait.EndOfFrame) {
                Advance();
            }
        }

        // Stopped: it never resumes, and neither do coroutines waiting for it.
        internal void Stop() {
            _done = true;
            _owner._coroutines.Remove(this);
        }

        private void Finish() {
            Stop();
            if (_waiters == null) {
                return;
            }
            foreach (var waiter in _waiters) {
                if (!waiter._done && waiter._wait == Wait.Child) {
                    waiter.Advance();
                }
            }
            _waiters = null;
        }
    }
}
