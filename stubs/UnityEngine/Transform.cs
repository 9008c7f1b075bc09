// Stands in for Unity: a Transform with a parent and children, without scale.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;

        /// <summary>
        /// Setting the parent keeps the world position and rotation.
        /// </summary>
        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                if(parentTransform != null) {
                    parentTransform.children.Remove(this);
                }
                parentTransform = value;
                if(value != null) {
                    value.children.Add(this);
                }
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        /// <summary>
        /// Turns by the euler angles in its own space.
        /// </summary>
        public void Rotate(Vector3 eulerAngles) {
            localRotation = localRotation * Quaternion.Euler(eulerAngles);
        }

        public Vector3 TransformPoint(Vector3 point) {
            return position + rotation * point;
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            return Quaternion.Inverse(rotation) * (point - position);
        }

        public Vector3 TransformDirection(Vector3 direction) {
            return rotation * direction;
        }

        /// <summary>
        /// A direct child by name, or null.
        /// </summary>
        public Transform FindChild(string name) {
            // Unity's FindChild also follows a path such as a/b down to deeper children; here only
            // a direct child whose name matches exactly is found.
            return children.Find(child => child.gameObject.name == name);
        }

        /// <summary>
        /// Turns the forward axis toward the target, keeping the world up.
        /// </summary>
        public void LookAt(Transform target) {
            Vector3 d = target.position - position;
            float yaw = (float)Math.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            float pitch = -(float)Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * Mathf.Rad2Deg;
            rotation = Quaternion.Euler(pitch, yaw, 0);
        }
    }
}
