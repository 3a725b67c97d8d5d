// Stand-in for Unity's physics (Rigidbody, colliders, Physics queries): values held, no simulation; a Raycast with a hit tests colliders' bounds, other queries find nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>No simulation: only a velocity change (or an impulse) alters the held velocity.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.VelocityChange) velocity += force;
            else if (mode == ForceMode.Impulse && mass > 0f) velocity += force / mass;
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.VelocityChange) angularVelocity += torque;
        }
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>World box of the collider, rotation left out.</summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    public class CapsuleCollider : Collider { }

    public class WheelCollider : Collider { }

    public static class Physics
    {
        static readonly HashSet<int> ignored = new HashSet<int>();

        // Nothing is simulated: the queries find nothing, but for the Raycast below that reports its hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1) => false;

        /// <summary>The nearest enabled collider of an active object in the mask whose bounds the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            hitInfo = default(RaycastHit);
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                float enter;
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && Enters(ray, c.bounds, out enter) && enter <= maxDistance && (hitInfo.collider == null || enter < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = c, distance = enter, point = ray.GetPoint(enter) };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Slab test: the distance along the ray at which it enters the box (0 from inside it).</summary>
        static bool Enters(Ray ray, Bounds box, out float enter)
        {
            float near = 0f, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], min = box.min[i], max = box.max[i];
                if (d == 0f)
                {
                    if (o < min || o > max) { enter = 0f; return false; }
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            enter = near;
            return near <= far;
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1) { hitInfo = default(RaycastHit); return false; }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1) => new RaycastHit[0];
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) => new Collider[0];

        /// <summary>Held only: whether two layers were told to ignore each other.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            int key = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
            if (ignore) ignored.Add(key); else ignored.Remove(key);
        }
    }
}
