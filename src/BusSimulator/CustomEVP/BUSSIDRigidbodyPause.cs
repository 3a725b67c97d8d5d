/*
 * Freezes and resumes a vehicle's rigidbody while preserving its motion. A pause request only sets
 * a flag; it comes from the pause key through ControlFreak2 when input is controllable and the
 * game is not in multiplayer, or from SetPause. The next FixedUpdate then saves velocity and
 * angular velocity, makes the body kinematic, and disables the EVP controller and wheel colliders.
 * Clearing the flag makes MoveRigidbody undo these steps and reapply the saved motion, rotated by
 * any yaw change recorded in m_eulerAngles, unless SetPause was given stopOnSpawn.
 */
using BusSimulator.Modules;
using UnityEngine;

namespace BusSimulator.CustomEVP
{
    [RequireComponent(typeof(Rigidbody))]
    public class BUSSIDRigidbodyPause : MonoBehaviour
    {


        public bool pause;
        public KeyCode pauseKey = KeyCode.P;

        private Rigidbody m_rigidbody;
        private Vector3 m_velocity = Vector3.zero;
        private Vector3 m_angularVelocity = Vector3.zero;
        [HideInInspector]
        public Vector3 m_eulerAngles = Vector3.zero;

        private bool m_pausedState;
        private EVP.VehicleController m_vehicle;
        private BUSSIDVehicleStandardInput m_input;

        public bool PausedState
        {
            get
            {
                return m_pausedState;
            }
        }

        void OnEnable()
        {
            m_rigidbody = GetComponent<Rigidbody>();
            m_vehicle = GetComponent<EVP.VehicleController>();
            m_input = GetComponent<BUSSIDVehicleStandardInput>();
        }

        void FixedUpdate()
        {
            // Acts once per pause, on the first fixed step after the flag turns on.
            if (pause && !m_pausedState)
            {
                m_velocity = m_rigidbody.velocity;
                m_angularVelocity = m_rigidbody.angularVelocity;
                m_pausedState = true;
                m_rigidbody.isKinematic = true;

                if (m_vehicle)
                {
                    m_vehicle.enabled = false;
                    DisableWheelColliders();
                }
            }
            else if (!pause && m_pausedState)
            {
                MoveRigidbody();
            }
        }

        private bool _stopOnSpawn;
        void MoveRigidbody()
        {
            m_rigidbody.isKinematic = false;
            m_rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

            if (m_vehicle)
            {
                // Wheel colliders come back before the controller is re-enabled.
                EnableWheelColliders();
                m_vehicle.enabled = true;
            }

            if (m_eulerAngles != Vector3.zero)
            {
                // Example: recorded yaw 10, current yaw 100; DeltaAngle gives 90, so the saved
                // velocity is turned 90 degrees about up to match the new heading.
                float y = Mathf.DeltaAngle(m_eulerAngles.y, m_rigidbody.transform.eulerAngles.y);
                m_velocity = (Quaternion.AngleAxis(y, Vector3.up) * m_velocity);
            }

            if (!_stopOnSpawn)
            {
                // VelocityChange adds the saved values directly, regardless of mass.
                m_rigidbody.AddForce(m_velocity, ForceMode.VelocityChange);
                m_rigidbody.AddTorque(m_angularVelocity, ForceMode.VelocityChange);
            }
            m_eulerAngles = Vector3.zero;
            m_pausedState = false;
        }

        void DisableWheelColliders()
        {
            WheelCollider[] wheels = GetComponentsInChildren<WheelCollider>();

            foreach (WheelCollider wheel in wheels)
            {
                wheel.enabled = false;
            }
        }

        void EnableWheelColliders()
        {
            WheelCollider[] wheels = GetComponentsInChildren<WheelCollider>();

            foreach (WheelCollider wheel in wheels)
            {
                wheel.enabled = true;
            }
        }

        void Update()
        {
            if (m_input.IsControllable)
            {
                if (ControlFreak2.CF2Input.GetKeyDown(pauseKey))
                {
                    if(GameController.Instance.gameMode != GameMode.MULTIPLAYER_MODE)
                        pause = !pause;
                }
            }
        }

        public void SetPause(bool on, bool stopOnSpawn = false)
        {
            // Interpolation changes immediately; the freeze or resume itself happens in the next
            // FixedUpdate.
            Rigidbody body = this.GetComponent<Rigidbody>();
            if (on)
            {
                if(body != null)
                    body.interpolation = RigidbodyInterpolation.None;
            }
            else
            {
                if (body != null)
                    body.interpolation = RigidbodyInterpolation.Interpolate;
            }
            _stopOnSpawn = stopOnSpawn;
            this.pause = on;
        }
    }
}
