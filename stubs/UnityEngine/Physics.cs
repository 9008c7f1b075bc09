// Stands in for Unity: colliders, bodies and wheels as plain values, and a ray cast against box
// colliders. There is no physics simulation: the host gives the readings (wheel rpm, velocity).
using System;

namespace UnityEngine {
    public struct LayerMask {
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public struct RaycastHit {
        public Vector3 point;
        public Transform transform;
    }

    public static class Physics {
        /// <summary>
        /// The nearest enabled BoxCollider on a layer in the mask that the ray enters within
        /// distance. A ray that starts inside a box does not hit it.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) {
            hitInfo = new RaycastHit();
            direction = Vector3.Normalize(direction);
            float nearest = float.PositiveInfinity;
            foreach(GameObject go in GameObject.scene) {
                BoxCollider box = go.GetComponent<BoxCollider>();
                if(box == null || !box.enabled || (layerMask & (1 << go.layer)) == 0) {
                    continue;
                }
                Vector3 min = go.transform.position + box.center - box.size / 2;
                Vector3 max = min + box.size;
                float enter = float.NegativeInfinity, exit = distance;
                if(Slab(origin.x, direction.x, min.x, max.x, ref enter, ref exit) &&
                    Slab(origin.y, direction.y, min.y, max.y, ref enter, ref exit) &&
                    Slab(origin.z, direction.z, min.z, max.z, ref enter, ref exit) &&
                    enter >= 0 && enter < nearest) {
                    nearest = enter;
                    hitInfo.point = origin + direction * enter;
                    hitInfo.transform = go.transform;
                }
            }
            return hitInfo.transform != null;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float enter, ref float exit) {
            if(Math.Abs(direction) < 1e-6f) {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }
    }

    public class Collider : Component {
        public bool enabled = true;
    }

    public class BoxCollider : Collider {
        public Vector3 center = Vector3.zero;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public enum ForceMode {
        VelocityChange
    }

    public class Rigidbody : Component {
        public Vector3 velocity = Vector3.zero;
        public Vector3 angularVelocity = Vector3.zero;
        public Vector3 centerOfMass = Vector3.zero;
        public bool isKinematic = false;

        /// <summary>
        /// With VelocityChange the force is added to the velocity as it is.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) {
            velocity += force;
        }
    }

    public class ConfigurableJoint : Component {
        public Rigidbody connectedBody;
    }

    public struct WheelFrictionCurve {
        public float extremumSlip, extremumValue, asymptoteSlip, stiffness;
    }

    public struct WheelHit {
        public Vector3 point;
    }

    public class WheelCollider : Collider {
        public float brakeTorque, motorTorque, steerAngle;
        public float radius = 0.5f;
        public float suspensionDistance = 0.1f;
        public WheelFrictionCurve forwardFriction, sidewaysFriction;

        /// <summary>
        /// Set by the host's physics each frame.
        /// </summary>
        public float rpm;

        public bool isGrounded {
            get {
                WheelHit hit;
                return GetGroundHit(out hit);
            }
        }

        /// <summary>
        /// The ground under the wheel, cast straight down it over suspensionDistance + radius.
        /// </summary>
        public bool GetGroundHit(out WheelHit hit) {
            RaycastHit ground;
            bool grounded = Physics.Raycast(transform.position, -transform.up, out ground, suspensionDistance + radius, ~0);
            hit = new WheelHit { point = ground.point };
            return grounded;
        }
    }
}
