// Reuses components (and their GameObjects) instead of creating and destroying them again and again.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Util {
    public abstract class ObjectPool<T> : IDisposable where T : Component {
        private readonly Queue<T> _pool = new Queue<T>();

        // Makes a new instance when the pool is empty.
        protected abstract T CreateInstance();

        // Called for each pooled instance when the pool is cleared: destroys it.
        protected virtual void OnClear(T instance) {
            if (instance != null) {
                UnityEngine.Object.Destroy(instance.gameObject);
            }
        }

        // A pooled instance, made active again, or a new one.
        public T Rent() {
            // Instances destroyed while pooled compare equal to null in Unity; they are dropped
            // here until a live one turns up or the queue is empty.
            while (_pool.Count > 0) {
                var instance = _pool.Dequeue();
                if (instance != null) {
                    instance.gameObject.SetActive(true);
                    return instance;
                }
            }
            return CreateInstance();
        }

        // Deactivates the instance and keeps it for the next Rent.
        public void Return(T instance) {
            // Nothing checks for duplicates: an instance returned twice is queued twice and can be
            // rented to two owners.
            instance.gameObject.SetActive(false);
            _pool.Enqueue(instance);
        }

        // Clears the pool; instances still rented are left to their owners.
        public virtual void Dispose() {
            while (_pool.Count > 0) {
                OnClear(_pool.Dequeue());
            }
        }
    }
}
