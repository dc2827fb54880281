/*
 * Pushes its object 6 world units along z every frame, caching the transform in Start.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Ripple {
    public class MoveBack : MonoBehaviour {
        private Transform _trans;

        public void Start() {
            _trans = transform;
        }

        public void Update() {
            _trans.position += new Vector3(0f, 0.0f, 6f);
        }
    }
}
