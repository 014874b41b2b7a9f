/*
 * Base MonoBehaviour that exposes a GameObject's transform to MoonSharp scripts with snake_case
 * members. Position, rotation and scale work in local space. Single-axis setters copy the whole
 * vector, change one component and write it back, because Unity returns these vectors by value.
 * Tween methods start LeanTween tweens on this GameObject and return the descriptor, so
 * LTDescrExtension can attach script callbacks. Some members compare this to null, which with
 * Unity's overloaded check is true after destruction, so they return null or 0, or do nothing, on
 * a destroyed facade.
 */
using MoonSharp.Interpreter;
using UnityEngine;

namespace LyricSpeaker.MotionScript {
    [MoonSharpUserData]
    public class TransformFacade : MonoBehaviour {
        public TransformFacade() {
            // do nothing
        }

        /** utility methods */
        public void look_at(Vector3 worldPosition, Vector3? worldUp = null) {
            // A null worldUp falls back to Vector3.up.
            this.transform.LookAt(worldPosition, worldUp ?? Vector3.up);
        }

        /// <summary>
        /// Applies this transform's position, rotation and scale, mapping a local point to world
        /// space. global_to_local reverses it.
        /// </summary>
        public Vector3 local_to_global(Vector3 position) {
            return this.transform.TransformPoint(position);
        }

        public Vector3 global_to_local(Vector3 position) {
            return this.transform.InverseTransformPoint(position);
        }

        /// <summary>
        /// Applies rotation only; position and scale do not affect the result.
        /// </summary>
        public Vector3 transform_direction(Vector3 direction) {
            return this.transform.TransformDirection(direction);
        }

        /// <summary>
        /// Cancels every tween on the GameObject before destroying it, so none stay queued for the
        /// object. Subclasses may override this.
        /// </summary>
        public virtual void destroy() {
            if (this != null && gameObject != null) {
                LeanTween.cancel(gameObject);
                Destroy(gameObject);
            }
        }

        /** native interface */
        public TransformFacade parent {
            // Set-only, and the value must not be null. Assigning Transform.parent keeps the
            // object's world position.
            set { transform.parent = value.transform; }
        }

        public Vector3 position {
            get { return this.transform.localPosition; }
            set { this.transform.localPosition = value; }
        }

        public float x {
            get { return this.transform.localPosition.x; }
            set {
                // Copy, modify, write back: changing localPosition.x directly would only change a
                // temporary copy.
                var goPos = this.transform.localPosition;
                goPos.x = value;
                this.transform.localPosition = goPos;
            }
        }

        public float y {
            // Returns 0 for a destroyed facade, and the setter then does nothing.
            get { return this == null ? 0 : this.transform.localPosition.y; }
            set {
                if (this != null) {
                    var goPos = this.transform.localPosition;
                    goPos.y = value;
                    this.transform.localPosition = goPos;
                }
            }
        }

        public float z {
            get { return this.transform.localPosition.z; }
            set {
                var goPos = this.transform.localPosition;
                goPos.z = value;
                this.transform.localPosition = goPos;
            }
        }

        /// <summary>
        /// Euler angles in degrees. Unity may return them normalized, so setting -90 can read back
        /// as 270.
        /// </summary>
        public Vector3 rotation {
            get { return this.transform.localEulerAngles; }
            set { this.transform.localEulerAngles = value; }
        }

        public float rotation_x {
            get { return this.transform.localEulerAngles.x; }
            set {
                var ea = this.transform.localEulerAngles;
                ea.x = value;
                this.transform.localEulerAngles = ea;
            }
        }

        public float rotation_y {
            get { return this.transform.localEulerAngles.y; }
            set {
                var ea = this.transform.localEulerAngles;
                ea.y = value;
                this.transform.localEulerAngles = ea;
            }
        }

        public float rotation_z {
            get { return this.transform.localEulerAngles.z; }
            set {
                var ea = this.transform.localEulerAngles;
                ea.z = value;
                this.transform.localEulerAngles = ea;
            }
        }

        /// <summary>
        /// Sets the local rotation directly without an Euler conversion.
        /// </summary>
        public Quaternion quaternion {
            get { return this.transform.localRotation; }
            set { this.transform.localRotation = value; }
        }

        public Vector3 scale {
            get { return this.transform.localScale; }
            set {
                // Ignored when the facade has been destroyed.
                if (this != null) {
                    this.transform.localScale = value;
                }
            }
        }

        public float scale_x {
            get { return this.transform.localScale.x; }
            set {
                var scale = this.transform.localScale;
                scale.x = value;
                this.transform.localScale = scale;
            }
        }

        public float scale_y {
            get { return this.transform.localScale.y; }
            set {
                var scale = this.transform.localScale;
                scale.y = value;
                this.transform.localScale = scale;
            }
        }

        public float scale_z {
            get { return this.transform.localScale.z; }
            set {
                var scale = this.transform.localScale;
                scale.z = value;
                this.transform.localScale = scale;
            }
        }

        public void rotate_around(Vector3 point, Vector3 axis, float angle) {
            this.transform.RotateAround(point, axis, angle);
        }

        /** tween */
        public LTDescr tween_position(Vector3 to, float duration) {
            // Every tween method returns null on a destroyed facade, so a script must check the
            // result before chaining callbacks on it.
            if (this == null) {
                return null;
            }

            // Moves in local space to the target over duration seconds.
            return LeanTween.moveLocal(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_x(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.moveLocalX(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_y(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.moveLocalY(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_z(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.moveLocalZ(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_scale(Vector3 to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.scale(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_scale_x(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.scaleX(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_scale_y(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.scaleY(this.transform.gameObject, to, duration);
        }
        public LTDescr tween_scale_z(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.scaleZ(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_rotate(Vector3 to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.rotateLocal(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_rotate_x(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.rotateX(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_rotate_y(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.rotateY(this.transform.gameObject, to, duration);
        }

        public LTDescr tween_rotate_z(float to, float duration) {
            if (this == null) {
                return null;
            }

            return LeanTween.rotateZ(this.transform.gameObject, to, duration);
        }

        /// <summary>
        /// Cancels all tweens on this GameObject. The uniqueId overload below cancels only the
        /// tween with that id.
        /// </summary>
        public void tween_clear() {
            if (this != null) {
                LeanTween.cancel(this.transform.gameObject);
            }
        }

        public void tween_clear(int uniqueId) {
            if (this != null) {
                LeanTween.cancel(this.transform.gameObject, uniqueId);
            }
        }
    }
}
