// Stand-in for UnityEngine.Behaviour and MonoBehaviour (Unity is not part of this build): enabled flag, lifecycle messages found by reflection, coroutines.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Behaviour : Component {
        private bool _enabled = true;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) {
                    return;
                }
                _enabled = value;
                if ((object)_gameObject != null && !_destroyed && _gameObject.activeInHierarchy) {
                    if (value) {
                        EngineEnable();
                    } else {
                        EngineDisable();
                    }
                }
            }
        }

        public bool isActiveAndEnabled {
            get { return _enabled && (object)_gameObject != null && _gameObject.activeInHierarchy; }
        }

        internal override void EngineActivate() {
            if (_enabled) {
                EngineEnable();
            }
        }

        internal override void EngineDeactivate() {
            if (_enabled) {
                EngineDisable();
            }
        }

        // Engine hooks (stand-in only): the behaviour became enabled / disabled while its GameObject is active.
        internal virtual void EngineEnable() {
        }

        internal virtual void EngineDisable() {
        }
    }

    public class MonoBehaviour : Behaviour {
        internal bool _awoken;
        internal bool _enableCalled;
        internal bool _started;
        internal List<Coroutine> _coroutines = new List<Coroutine>();
        private Messages _messages;
        private Action _update;
        private Action _lateUpdate;

        private Messages Msg {
            get { return _messages ?? (_messages = Messages.For(GetType())); }
        }

        internal override void ResetEngineState(GameObject go) {
            base.ResetEngineState(go);
            _awoken = false;
            _enableCalled = false;
            _started = false;
            _coroutines = new List<Coroutine>();
            _update = null;
            _lateUpdate = null;
        }

        internal override void EngineActivate() {
            if (!_awoken) {
                _awoken = true;
                Call(Msg.Awake);
                if (_destroyed || !_gameObject.activeInHierarchy) {
                    return;
                }
            }
            base.EngineActivate();
        }

        internal override void EngineDeactivate() {
            base.EngineDeactivate();
            StopAllCoroutines();
        }

        internal override void EngineEnable() {
            if (!_awoken || _enableCalled) {
                return;
            }
            _enableCalled = true;
            Call(Msg.OnEnable);
            if (!_started) {
                EngineLoop.QueueStart(this);
            }
        }

        internal override void EngineDisable() {
            if (!_enableCalled) {
                return;
            }
            _enableCalled = false;
            Call(Msg.OnDisable);
        }

        internal override void EngineDestroy() {
            StopAllCoroutines();
            if (_awoken) {
                Call(Msg.OnDestroy);
            }
        }

        internal bool CanUpdate {
            get { return _started && !_destroyed && enabled && _gameObject.activeInHierarchy; }
        }

        internal bool HasUpdate {
            get { return Msg.Update != null; }
        }

        internal bool HasLateUpdate {
            get { return Msg.LateUpdate != null; }
        }

        internal void EngineStart() {
            _started = true;
            Call(Msg.Start);
        }

        internal void EngineUpdate() {
            if (_update == null) {
                _update = Msg.Bind(Msg.Update, this);
            }
            Run(_update);
        }

        internal void EngineLateUpdate() {
            if (_lateUpdate == null) {
                _lateUpdate = Msg.Bind(Msg.LateUpdate, this);
            }
            Run(_lateUpdate);
        }

        internal void EngineApplicationQuit() {
            Call(Msg.OnApplicationQuit);
        }

        private void Call(MethodInfo method) {
            if (method != null) {
                Run(Msg.Bind(method, this));
            }
        }

        private void Run(Action action) {
            try {
                action();
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e, this);
            } catch (Exception e) {
                Debug.LogException(e, this);
            }
        }

        // --- Coroutines ---

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) {
                throw new NullReferenceException("routine is null");
            }
            if (!_gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            _coroutines.Add(coroutine);
            EngineLoop.AddCoroutine(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null && routine._owner == this) {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine) {
            foreach (var c in _coroutines.ToArray()) {
                if (c._root == routine) {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines() {
            foreach (var c in _coroutines.ToArray()) {
                c.Stop();
            }
        }

        // The lifecycle methods a MonoBehaviour type declares (any access; the most derived declaration wins).
        private sealed class Messages {
            private static readonly ConcurrentDictionary<Type, Messages> _cache = new ConcurrentDictionary<Type, Messages>();

            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;

            public static Messages For(Type type) {
                return _cache.GetOrAdd(type, t => new Messages {
                    Awake = Find(t, "Awake"),
                    OnEnable = Find(t, "OnEnable"),
                    Start = Find(t, "Start"),
                    Update = Find(t, "Update"),
                    LateUpdate = Find(t, "LateUpdate"),
                    OnDisable = Find(t, "OnDisable"),
                    OnDestroy = Find(t, "OnDestroy"),
                    OnApplicationQuit = Find(t, "OnApplicationQuit")
                });
            }

            private static MethodInfo Find(Type type, string name) {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                    var m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                    if (m != null && !m.IsAbstract) {
                        return m;
                    }
                }
                return null;
            }

            // A callable for one instance; a method returning IEnumerator (e.g. "IEnumerator Start()") runs as a coroutine.
            public Action Bind(MethodInfo method, MonoBehaviour target) {
                if (method == null) {
                    return () => { };
                }
                if (method.ReturnType == typeof(void)) {
                    return (Action)method.CreateDelegate(typeof(Action), target);
                }
                // Here any bound message that returns an IEnumerator is started as a coroutine,
                // Awake and Update included; Unity does this for Start, but reports an error when
                // Awake or Update is written as a coroutine.
                return () => {
                    var routine = method.Invoke(target, null) as IEnumerator;
                    if (routine != null) {
                        target.StartCoroutine(routine);
                    }
                };
            }
        }
    }
}
