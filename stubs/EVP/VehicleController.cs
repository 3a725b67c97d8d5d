// Stand-in for Edy's Vehicle Physics' EVP.VehicleController: holds the inputs, speed, wheels and contact data the game sets and reads; no physics.
using System;
using UnityEngine;

namespace EVP
{
    /// <summary>A wheel as set up on the vehicle.</summary>
    [Serializable]
    public class Wheel
    {
        public WheelCollider wheelCollider;
        public Transform wheelTransform;
        public bool drive;
    }

    /// <summary>What the ground under a wheel is made of.</summary>
    [Serializable]
    public class GroundMaterial
    {
        public SurfaceType surfaceType;
    }

    /// <summary>The state of one wheel, as the physics would report it (set by the caller that stands for physics).</summary>
    public class WheelData
    {
        public Wheel wheel;
        public Transform transform;
        public GroundMaterial groundMaterial;
        public bool grounded;
        public Vector3 velocity;
        public Vector2 tireSlip;
        public float combinedTireSlip;
        public float downforce;
        public float angularVelocity;
        public float steerAngle;
    }

    [RequireComponent(typeof(Rigidbody))]
    public class VehicleController : MonoBehaviour
    {
        public Wheel[] wheels = new Wheel[0];
        public float maxSteerAngle = 35.0f;

        public float steerInput;
        public float throttleInput;
        public float brakeInput;
        public float handbrakeInput;

        public bool processContacts;
        public bool computeExtendedTireData;
        public Action onImpact;

        // What the physics would report; plain values here.
        public float speed;
        public float steerAngle;
        public Vector3 localImpactPosition;
        public Vector3 localImpactVelocity;
        public bool isHardImpact;
        public Vector3 localDragPosition;
        public Vector3 localDragVelocity;
        public bool isHardDrag;

        Rigidbody m_rigidbody;
        WheelData[] m_wheelData;

        public Transform cachedTransform { get { return transform; } }

        public Rigidbody cachedRigidbody
        {
            get
            {
                if (m_rigidbody == null)
                {
                    m_rigidbody = GetComponent<Rigidbody>();
                    if (m_rigidbody == null) m_rigidbody = gameObject.AddComponent<Rigidbody>();
                }
                return m_rigidbody;
            }
        }

        /// <summary>One entry per wheel, in the order of wheels; rebuilt when the wheels change.</summary>
        public WheelData[] wheelData
        {
            get
            {
                if (m_wheelData == null || m_wheelData.Length != wheels.Length)
                {
                    m_wheelData = new WheelData[wheels.Length];
                    for (int i = 0; i < wheels.Length; i++)
                    {
                        Wheel w = wheels[i];
                        m_wheelData[i] = new WheelData
                        {
                            wheel = w,
                            transform = w.wheelCollider != null ? w.wheelCollider.transform : w.wheelTransform,
                        };
                    }
                }
                return m_wheelData;
            }
        }
    }
}
