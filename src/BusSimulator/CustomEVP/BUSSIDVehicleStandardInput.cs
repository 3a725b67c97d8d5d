namespace BusSimulator.CustomEVP
{
	using ControlFreak2;
	using UnityEngine;

	/// <summary>
	/// Feeds the player's axes into the bus's EVP VehicleController while IsControllable. A bus
	/// that is not controllable (another player's, or a parked one) keeps whatever inputs are set
	/// from outside, e.g. by NetworkCar.
	/// </summary>
	[RequireComponent(typeof(EVP.VehicleController))]
	public class BUSSIDVehicleStandardInput : MonoBehaviour
	{
		public string steerAxis = "Horizontal";
		/// <summary>
		/// Positive values throttle and negative values brake. MachineController flips its scale
		/// in reverse gear.
		/// </summary>
		public string throttleAndBrakeAxis = "Vertical";
		public string throttleAxis = "Fire2";
		public string brakeAxis = "Fire3";
		public string handbrakeAxis = "Jump";
		/// <summary>
		/// Set in reverse gear: the throttle then drives the bus backwards.
		/// </summary>
		public bool separateReverse = false;

		public bool IsControllable
		{
			get { return m_isControllable; }
			set { m_isControllable = value; }
		}

		bool m_isControllable = true;

		EVP.VehicleController m_vehicle;

		EVP.VehicleController vehicle
		{
			get
			{
				if (m_vehicle == null)
				{
					m_vehicle = GetComponent<EVP.VehicleController>();
				}
				return m_vehicle;
			}
		}

		public float steerInput
		{
			get { return vehicle.steerInput; }
			set { vehicle.steerInput = value; }
		}

		public float throttleInput
		{
			get { return vehicle.throttleInput; }
			set { vehicle.throttleInput = value; }
		}

		public float brakeInput
		{
			get { return vehicle.brakeInput; }
			set { vehicle.brakeInput = value; }
		}

		public float handbrakeInput
		{
			get { return vehicle.handbrakeInput; }
			set { vehicle.handbrakeInput = value; }
		}

		void Update()
		{
			if (!IsControllable)
			{
				return;
			}

			float forward = CF2Input.GetAxis(throttleAndBrakeAxis);
			float throttle = Mathf.Clamp01(Mathf.Max(forward, 0f) + CF2Input.GetAxis(throttleAxis));
			float brake = Mathf.Clamp01(Mathf.Max(-forward, 0f) + CF2Input.GetAxis(brakeAxis));

			steerInput = Mathf.Clamp(CF2Input.GetAxis(steerAxis), -1f, 1f);
			throttleInput = separateReverse ? -throttle : throttle;
			brakeInput = brake;
			handbrakeInput = Mathf.Clamp01(CF2Input.GetAxis(handbrakeAxis));
		}
	}
}
