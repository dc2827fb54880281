// Stand-in for UnityEngine.Component (Unity is not part of this build): a part attached to a GameObject, with lookups forwarded to it.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
    public class Component : Object {
        [ThreadStatic]
        private static GameObject _constructingFor;

        internal GameObject _gameObject;

        public Component() {
            _gameObject = _constructingFor;
        }

        // Creates a component for go; its constructor already sees gameObject.
        internal static Component Create(Type type, GameObject go) {
            var previous = _constructingFor;
            _constructingFor = go;
            try {
                var component = (Component)Activator.CreateInstance(type, true);
                component._gameObject = go;
                return component;
            } catch (TargetInvocationException e) when (e.InnerException != null) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            } finally {
                _constructingFor = previous;
            }
        }

        /// <summary>
        /// A destroyed component still returns its GameObject here, and transform still forwards to
        /// it; Unity throws MissingReferenceException for both.
        /// </summary>
        public GameObject gameObject {
            get { return _gameObject; }
        }

        public Transform transform {
            get { return _gameObject.transform; }
        }

        internal override string GetName() {
            return (object)_gameObject != null ? _gameObject.name : base.GetName();
        }

        internal override void SetName(string value) {
            if ((object)_gameObject != null) {
                _gameObject.name = value;
            } else {
                base.SetName(value);
            }
        }

        public string tag {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public T GetComponent<T>() {
            return _gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type) {
            return _gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>() {
            return _gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>() {
            return _gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive) {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>() {
            return _gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>() {
            return _gameObject.GetComponentInParent<T>();
        }

        // Engine hooks (stand-in only). Activate: the GameObject became active in the scene (or the component was
        // added to an active one). Deactivate: it became inactive, or the component is about to be destroyed.
        internal virtual void EngineActivate() {
        }

        internal virtual void EngineDeactivate() {
        }

        // A fresh copy made by Instantiate: attach it to its new GameObject and forget the lifecycle state.
        internal virtual void ResetEngineState(GameObject go) {
            _gameObject = go;
        }
    }
}
