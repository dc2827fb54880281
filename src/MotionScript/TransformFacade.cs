/*
 * Base component through which motion scripts move, rotate, scale and animate a game object using
 * snake_case members. Every property reads and writes the transform in local space. Tween methods
 * start LeanTween animations on this object's game object and return their descriptors, which the
 * Closure overloads of setOnStart, setOnUpdate and setOnComplete can extend. tween_clear and
 * destroy cancel these tweens.
 */
using System.Linq.Expressions;
using UnityEngine;

namespace LyricSpeaker.MotionScript
{
    public class TransformFacade : MonoBehaviour
    {
        // Methods
        public void look_at(Vector3 worldPosition, Vector3? worldUp = null) {
            // A null worldUp falls back to Vector3.up.
            transform.LookAt(worldPosition, worldUp ?? Vector3.up);
        }

        public Vector3 local_to_global(Vector3 position) {
            return transform.TransformPoint(position);
        }

        public Vector3 global_to_local(Vector3 position) {
            return transform.InverseTransformPoint(position);
        }

        /// <summary>
        /// Applies only rotation; the transform's position and scale do not affect the result.
        /// </summary>
        public Vector3 transform_direction(Vector3 direction) {
            return transform.TransformDirection(direction);
        }

        /// <summary>
        /// Unity's overloaded null check makes the call do nothing once the component is destroyed.
        /// Tweens are cancelled before Destroy, which only takes effect at the end of the frame, so
        /// none keeps writing to the object in the meantime.
        /// </summary>
        public virtual void destroy() {
            if (this != null && gameObject != null) {
                LeanTween.cancel(gameObject);
                Destroy(gameObject);
            }
        }

        // Properties
        public TransformFacade parent {
            // Write-only. Assigning transform.parent keeps the world position, so the local values
            // change; a null value throws because value.transform is read.
            set { transform.parent = value.transform; }
        }

        public Vector3 position {
            get => transform.localPosition;
            set => transform.localPosition = value;
        }

        public float x {
            get => transform.localPosition.x;
            set {
                // localPosition returns a copy of the struct, so the changed copy has to be
                // written back for the move to apply.
                var v = transform.localPosition;
                v.x = value;
                transform.localPosition = v;
            }
        }

        public float y {
            // Unlike x and z, y reads 0 and ignores writes once the component is destroyed.
            get => this != null ? transform.localPosition.y : 0.0f;
            set {
                if (this == null) return;
                var v = transform.localPosition;
                v.y = value;
                transform.localPosition = v;
            }
        }

        public float z {
            get => transform.localPosition.z;

            set {
                var v = transform.localPosition;
                v.z = value;
                transform.localPosition = v;
            }
        }

        public Vector3 rotation {
            // Euler angles read back in the range 0 to 360, so a script that sets -90 reads 270.
            get => transform.localEulerAngles;
            set => transform.localEulerAngles = value;
        }

        public float rotation_x {
            get => transform.localEulerAngles.x;
            set {
                // rotation_x, rotation_y and rotation_z each copy localEulerAngles, change one
                // axis and write all three back, so reads return the normalized angles.
                var v = transform.localEulerAngles;
                v.x = value;
                transform.localEulerAngles = v;
            }
        }

        public float rotation_y {
            get => transform.localEulerAngles.y;
            set {
                var v = transform.localEulerAngles;
                v.y = value;
                transform.localEulerAngles = v;
            }
        }

        public float rotation_z {
            get => transform.localEulerAngles.z;
            set {
                var v = transform.localEulerAngles;
                v.z = value;
                transform.localEulerAngles = v;
            }
        }

        public Quaternion quaternion {
            get => transform.localRotation;
            set => transform.localRotation = value;
        }

        public Vector3 scale {
            get => transform.localScale;
            // Writes are ignored once the component is destroyed.
            set {
                if (this != null)
                    transform.localScale = value;
            }
        }

        public float scale_x {
            get => transform.localScale.x;
            set {
                var s = transform.localScale;
                s.x = value;
                transform.localScale = s;
            }
        }

        public float scale_y {
            get => transform.localScale.y;
            set {
                var s = transform.localScale;
                s.y = value;
                transform.localScale = s;
            }
        }

        public float scale_z {
            get => transform.localScale.z;
            set {
                var s = transform.localScale;
                s.z = value;
                transform.localScale = s;
            }
        }

        // Methods
        public void rotate_around(Vector3 point, Vector3 axis, float angle) {
            // Rotates by angle degrees around a world-space point and axis, which changes both
            // position and rotation.
            transform.RotateAround(point, axis, angle);
        }

        public LTDescr tween_position(Vector3 to, float duration) {
            // Each tween method returns null rather than a descriptor once the component has been
            // destroyed, and then no animation starts.
            if (this == null) return null;
            return LeanTween.moveLocal(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_x(float to, float duration) {
            if (this == null) return null;
            return LeanTween.moveLocalX(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_y(float to, float duration) {
            if (this == null) return null;
            return LeanTween.moveLocalY(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_z(float to, float duration) {
            if (this == null) return null;
            return LeanTween.moveLocalZ(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_scale(Vector3 to, float duration) {
            if (this == null) return null;
            return LeanTween.scale(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_scale_x(float to, float duration) {
            if (this == null) return null;
            return LeanTween.scaleX(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_scale_y(float to, float duration) {
            if (this == null) return null;
            return LeanTween.scaleY(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_scale_z(float to, float duration) {
            if (this == null) return null;
            return LeanTween.scaleZ(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_rotate(Vector3 to, float duration) {
            if (this == null) return null;
            return LeanTween.rotateLocal(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_rotate_x(float to, float duration) {
            if (this == null) return null;
            return LeanTween.rotateX(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_rotate_y(float to, float duration) {
            if (this == null) return null;
            return LeanTween.rotateY(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_rotate_z(float to, float duration) {
            if (this == null) return null;
            return LeanTween.rotateZ(this.transform.gameObject, to, duration);
        }

        /// <summary>
        /// Cancels every LeanTween running on this game object.
        /// </summary>
        public void tween_clear() {
            if (this != null)
                LeanTween.cancel(this.transform.gameObject);
        }
        
        /// <summary>
        /// Cancels only the tween with this unique id, as read from an LTDescr, and leaves the
        /// other tweens on the object running.
        /// </summary>
        public void tween_clear(int uniqueId) {
            if (this != null)
                LeanTween.cancel(this.transform.gameObject, uniqueId);
        }
    }
}
