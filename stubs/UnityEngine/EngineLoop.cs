// Stand-in for Unity's player loop (Unity is not part of this build; this class is stand-in API, not Unity's): frames.
// It keeps the scene's objects, runs each frame's calls in order, the real-time loop and the reset between tests.
// Everything runs on the calling thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine {
    public static class EngineLoop {
        private static readonly List<GameObject> _scene = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> _delayedDestroy = new List<KeyValuePair<Object, float>>();
        private static bool _readingStandardInput;

        // LeanTween ticks here each frame, after the coroutines.
        public static event Action AfterCoroutines;

        // Raised by Reset: owners of static state (LeanTween, Timer) clear themselves.
        public static event Action Resetting;

        // Application.Quit was called (Run ends after the current frame).
        public static bool QuitRequested {
            get { return Application._quitRequested; }
        }

        // Queues a key as if typed on standard input ("d", "space", "escape", "1"); it is down during the next frame.
        public static void PressKey(string name) {
            Input.Type(name);
        }

        // One frame: time, input, pending Starts, Updates, coroutines, AfterCoroutines, LateUpdates, end of frame
        // (deferred Destroys, then WaitForEndOfFrame).
        public static void Step(float deltaTime) {
            Time.Advance(deltaTime);
            Input.NextFrame();
            RunStarts();
            foreach (var b in _behaviours.ToArray()) {
                if (b.HasUpdate && b.CanUpdate) {
                    b.EngineUpdate();
                }
            }
            foreach (var c in _coroutines.ToArray()) {
                c.Tick();
            }
            Raise(AfterCoroutines);
            foreach (var b in _behaviours.ToArray()) {
                if (b.HasLateUpdate && b.CanUpdate) {
                    b.EngineLateUpdate();
                }
            }
            ProcessDestroys();
            foreach (var c in _coroutines.ToArray()) {
                c.TickEndOfFrame();
            }
            ProcessDestroys();
            _scene.RemoveAll(g => g._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);
            _coroutines.RemoveAll(c => c._done);
        }

        // Real time, paced by Application.targetFrameRate (60 when <= 0), until Application.Quit(); key names are
        // read from standard input meanwhile. On quit: OnApplicationQuit, then every object is destroyed.
        public static void Run() {
            StartReadingStandardInput();
            var clock = Stopwatch.StartNew();
            double last = -1;
            while (!Application._quitRequested) {
                // A targetFrameRate of zero or less paces at 60 frames a second here; Unity on
                // standalone platforms runs as fast as it can.
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double frameStart = clock.Elapsed.TotalSeconds;
                float delta = last < 0 ? 1f / rate : (float)(frameStart - last);
                last = frameStart;
                Step(delta);
                double wait = frameStart + 1.0 / rate - clock.Elapsed.TotalSeconds;
                if (wait > 0) {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
            QuitAll();
        }

        // The application ends: OnApplicationQuit, then every object is destroyed.
        static void QuitAll() {
            foreach (var b in _behaviours.ToArray()) {
                if (b._awoken && !b._destroyed && b.gameObject.activeInHierarchy) {
                    b.EngineApplicationQuit();
                }
            }
            DestroyAll();
        }

        // For tests: ends the application at once (OnApplicationQuit, OnDisable, OnDestroy), raises Resetting, then
        // resets Time, Input, Application's quit flag and frame rate, and the Resources cache.
        public static void Reset() {
            QuitAll();
            Raise(Resetting);
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Resources.ClearCache();
        }

        // --- Used by the engine stand-in ---

        internal static IEnumerable<GameObject> SceneObjects() {
            foreach (var go in _scene.ToArray()) {
                if (!go._destroyed) {
                    yield return go;
                }
            }
        }

        // Puts a GameObject tree (a new object, or a copy of a template) into the scene.
        internal static void AddToScene(GameObject go) {
            if (!go._inScene) {
                go._inScene = true;
                _scene.Add(go);
                foreach (var c in go._components) {
                    Register(c);
                }
            }
            foreach (var child in go.transform._children) {
                AddToScene(child.gameObject);
            }
        }

        internal static void Register(Component component) {
            var behaviour = component as MonoBehaviour;
            if ((object)behaviour != null) {
                _behaviours.Add(behaviour);
            }
        }

        internal static void QueueStart(MonoBehaviour behaviour) {
            _pendingStart.Add(behaviour);
        }

        internal static void AddCoroutine(Coroutine coroutine) {
            _coroutines.Add(coroutine);
        }

        internal static void QueueDestroy(Object obj, float delay) {
            if (delay > 0) {
                _delayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            } else {
                _destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj) {
            if ((object)obj == null || obj._destroyed) {
                return;
            }
            var go = obj as GameObject;
            if ((object)go != null) {
                DestroyGameObject(go);
                return;
            }
            if (obj is Transform) {
                Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                return;
            }
            var component = obj as Component;
            if ((object)component != null) {
                Guard(component.EngineDeactivate);
                Guard(component.EngineDestroy);
                if ((object)component._gameObject != null) {
                    component._gameObject._components.Remove(component);
                }
                component._destroyed = true;
                return;
            }
            Guard(obj.EngineDestroy);
            obj._destroyed = true;
        }

        // OnDisable for the whole tree, then OnDestroy for the whole tree (parents first), then it is gone.
        private static void DestroyGameObject(GameObject go) {
            var tree = new List<GameObject>();
            Collect(go, tree);
            foreach (var g in tree) {
                foreach (var c in g._components.ToArray()) {
                    Guard(c.EngineDeactivate);
                }
            }
            foreach (var g in tree) {
                foreach (var c in g._components.ToArray()) {
                    Guard(c.EngineDestroy);
                }
            }
            var t = go.transform;
            if ((object)t._parent != null) {
                t._parent._children.Remove(t);
                t._parent = null;
            }
            foreach (var g in tree) {
                g._destroyed = true;
                foreach (var c in g._components) {
                    c._destroyed = true;
                }
            }
        }

        private static void Collect(GameObject go, List<GameObject> tree) {
            if (go._destroyed) {
                return;
            }
            tree.Add(go);
            foreach (var child in go.transform._children) {
                Collect(child.gameObject, tree);
            }
        }

        private static void RunStarts() {
            while (_pendingStart.Count > 0) {
                var batch = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (var b in batch) {
                    // One that is not active and enabled now is queued again by its next OnEnable.
                    if (!b._started && !b._destroyed && b.isActiveAndEnabled) {
                        b.EngineStart();
                    }
                }
            }
        }

        private static void ProcessDestroys() {
            for (int i = _delayedDestroy.Count - 1; i >= 0; i--) {
                if (Time.time >= _delayedDestroy[i].Value) {
                    _destroyQueue.Add(_delayedDestroy[i].Key);
                    _delayedDestroy.RemoveAt(i);
                }
            }
            while (_destroyQueue.Count > 0) {
                var batch = _destroyQueue.ToArray();
                _destroyQueue.Clear();
                foreach (var obj in batch) {
                    DestroyNow(obj);
                }
            }
        }

        private static void DestroyAll() {
            foreach (var go in _scene.ToArray()) {
                if (!go._destroyed && (object)go.transform._parent == null) {
                    DestroyGameObject(go);
                }
            }
            foreach (var go in _scene.ToArray()) {
                if (!go._destroyed) {
                    DestroyGameObject(go);
                }
            }
            _scene.Clear();
            _behaviours.Clear();
            _pendingStart.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            _delayedDestroy.Clear();
        }

        private static void Guard(Action action) {
            try {
                action();
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        private static void Raise(Action handlers) {
            if (handlers == null) {
                return;
            }
            foreach (Action handler in handlers.GetInvocationList()) {
                Guard(handler);
            }
        }

        private static void StartReadingStandardInput() {
            if (_readingStandardInput) {
                return;
            }
            _readingStandardInput = true;
            var reader = new Thread(() => {
                try {
                    string line;
                    while ((line = Console.In.ReadLine()) != null) {
                        line = line.Trim();
                        if (line.Length > 0) {
                            Input.Type(line);
                        }
                    }
                } catch (Exception) {
                    // No standard input: no keys.
                }
            });
            reader.IsBackground = true;
            reader.Name = "Keys from standard input";
            reader.Start();
        }
    }
}
