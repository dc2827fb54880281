// Stand-in for UnityEngine's Transform and RectTransform (Unity is not part of this build): hierarchy and TRS maths, nothing is drawn.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Keeps a parent/child tree of transforms, each storing local position, rotation and scale.
    /// World matrix and world rotation are derived lazily in UpdateWorld and cached until Changed
    /// marks this transform and every descendant dirty. World-value setters convert through the
    /// parent's matrices, then go through the local setters, so every change reaches Changed.
    /// SetParent captures world position, rotation and lossy scale before relinking through
    /// SetParentRaw, and restores them when asked. It also runs activation or deactivation when the
    /// GameObject's activeInHierarchy flips. RectTransform adds stored UI rectangle values on top
    /// of the same local position.
    /// </summary>
    public enum Space {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable {
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        // World values, computed on demand and cached until this transform or an ancestor changes.
        private bool _worldDirty = true;
        private Matrix4x4 _localToWorld;
        private Quaternion _worldRotation;

        protected Transform() {
        }

        // Set by every change of this transform, of an ancestor, or of its parent; cleared only by the program.
        public bool hasChanged { get; set; } = true;

        private void Changed() {
            _worldDirty = true;
            hasChanged = true;
            foreach (var child in _children) {
                child.Changed();
            }
        }

        private void UpdateWorld() {
            if (!_worldDirty) {
                return;
            }
            var local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
            if ((object)_parent == null) {
                _localToWorld = local;
                _worldRotation = _localRotation;
            } else {
                _localToWorld = _parent.localToWorldMatrix * local;
                _worldRotation = _parent.rotation * _localRotation;
            }
            _worldDirty = false;
        }

        internal void CopyLocalFrom(Transform other) {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
            var rect = other as RectTransform;
            if ((object)rect != null && this is RectTransform) {
                ((RectTransform)this).CopyRectFrom(rect);
            }
            Changed();
        }

        // --- Local values ---

        public Vector3 localPosition {
            get { return _localPosition; }
            set {
                _localPosition = value;
                Changed();
            }
        }

        public Quaternion localRotation {
            get { return _localRotation; }
            set {
                _localRotation = value;
                Changed();
            }
        }

        public Vector3 localScale {
            get { return _localScale; }
            set {
                _localScale = value;
                Changed();
            }
        }

        public Vector3 localEulerAngles {
            get { return _localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // --- World values ---

        public Matrix4x4 localToWorldMatrix {
            get {
                UpdateWorld();
                return _localToWorld;
            }
        }

        public Matrix4x4 worldToLocalMatrix {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 position {
            get { return (object)_parent == null ? _localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(_localPosition); }
            set { localPosition = (object)_parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation {
            get {
                UpdateWorld();
                return _worldRotation;
            }
            set { localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        // The product of the local scales up the hierarchy (exact while rotations keep the axes aligned).
        public Vector3 lossyScale {
            get { return (object)_parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 right {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
        }

        // --- Conversions ---

        public Vector3 TransformPoint(Vector3 position) {
            return localToWorldMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 TransformPoint(float x, float y, float z) {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 position) {
            return worldToLocalMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) {
            return InverseTransformPoint(new Vector3(x, y, z));
        }

        public Vector3 TransformDirection(Vector3 direction) {
            return rotation * direction;
        }

        public Vector3 TransformDirection(float x, float y, float z) {
            return TransformDirection(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformDirection(Vector3 direction) {
            return Quaternion.Inverse(rotation) * direction;
        }

        public Vector3 TransformVector(Vector3 vector) {
            return localToWorldMatrix.MultiplyVector(vector);
        }

        public Vector3 InverseTransformVector(Vector3 vector) {
            return worldToLocalMatrix.MultiplyVector(vector);
        }

        // --- Movement ---

        public void Translate(Vector3 translation) {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo) {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) {
            Translate(new Vector3(x, y, z), Space.Self);
        }

        public void Translate(float x, float y, float z, Space relativeTo) {
            Translate(new Vector3(x, y, z), relativeTo);
        }

        public void Rotate(Vector3 eulers) {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo) {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) {
                localRotation = _localRotation * q;
            } else {
                rotation = q * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle) {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo) {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) {
                localRotation = _localRotation * q;
            } else {
                rotation = q * rotation;
            }
        }

        // Rotates about a world axis through a world point: both place and orientation turn.
        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Transform target, Vector3 worldUp) {
            LookAt(target.position, worldUp);
        }

        public void LookAt(Vector3 worldPosition) {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f) {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        // --- Hierarchy ---

        public Transform parent {
            get { return _parent; }
            // Setting parent on a RectTransform logs nothing in this stub, unlike Unity, which
            // logs a warning suggesting SetParent instead.
            set { SetParent(value, true); }
        }

        public Transform root {
            get {
                var t = this;
                while ((object)t._parent != null) {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount {
            get { return _children.Count; }
        }

        public Transform GetChild(int index) {
            if (index < 0 || index >= _children.Count) {
                throw new UnityException("Transform child out of bounds");
            }
            return _children[index];
        }

        public void SetParent(Transform parent) {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays) {
            if ((object)parent == (object)_parent || (object)parent == this) {
                return;
            }
            for (var t = parent; (object)t != null; t = t._parent) {
                if ((object)t == this) {
                    Debug.LogError("SetParent: '" + name + "' cannot become a child of its own descendant");
                    return;
                }
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            var go = gameObject;
            bool wasActive = go.activeInHierarchy;

            SetParentRaw(parent);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                localScale = (object)parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            }

            bool isActive = go.activeInHierarchy;
            if (wasActive != isActive) {
                if (isActive) {
                    GameObject.RunActivation(go);
                } else {
                    GameObject.RunDeactivation(go);
                }
            }
        }

        // Re-links without keeping world values or running activation.
        internal void SetParentRaw(Transform parent) {
            if ((object)_parent != null) {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if ((object)parent != null) {
                parent._children.Add(this);
            }
            Changed();
        }

        private static Vector3 Divide(Vector3 a, Vector3 b) {
            return new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);
        }

        public void DetachChildren() {
            foreach (var child in _children.ToArray()) {
                child.SetParent(null, true);
            }
        }

        // A child by name, or a path of names separated by '/'.
        public Transform Find(string n) {
            var t = this;
            foreach (var part in n.Split('/')) {
                if (part.Length == 0) {
                    continue;
                }
                Transform found = null;
                foreach (var child in t._children) {
                    if (child.name == part) {
                        found = child;
                        break;
                    }
                }
                if ((object)found == null) {
                    return null;
                }
                t = found;
            }
            return t;
        }

        // Live, by index (as in Unity).
        public IEnumerator GetEnumerator() {
            for (int i = 0; i < _children.Count; i++) {
                yield return _children[i];
            }
        }
    }

    // Stand-in for UnityEngine.RectTransform: the UI rectangle's values are stored; anchoredPosition is the local x/y.
    public sealed class RectTransform : Transform {
        private Vector2 _sizeDelta;

        private RectTransform() {
            anchorMin = new Vector2(0.5f, 0.5f);
            anchorMax = new Vector2(0.5f, 0.5f);
            pivot = new Vector2(0.5f, 0.5f);
        }

        public Vector2 anchorMin { get; set; }

        public Vector2 anchorMax { get; set; }

        public Vector2 pivot { get; set; }

        public Vector2 sizeDelta {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        public Vector2 anchoredPosition {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin {
            get { return anchoredPosition - Vector2.Scale(_sizeDelta, pivot); }
            set {
                var offset = value - offsetMin;
                _sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax {
            get { return anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - pivot); }
            set {
                var offset = value - offsetMax;
                _sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        internal void CopyRectFrom(RectTransform other) {
            anchorMin = other.anchorMin;
            anchorMax = other.anchorMax;
            pivot = other.pivot;
            _sizeDelta = other._sizeDelta;
        }
    }
}
