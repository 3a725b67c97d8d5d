namespace BusSimulator.CustomEVP
{
	using UnityEngine;

	/// <summary>
	/// Vehicle camera on Camera.main. It runs one CameraMode at a time on the target bus, switches
	/// modes with the change camera key and raises VehicleCameraChanged on every change.
	/// </summary>
	public class BUSSIDVehicleCameraController : MonoBehaviour
	{
		/// <summary>
		/// The value is sent to HUDController.SetCameraState, so the order must follow the HUD's
		/// camera buttons.
		/// </summary>
		public enum Mode
		{
			SmoothFollow,
			DriverView,
			FollowTop,
			MouseOrbit
		}

		public Transform target;
		public KeyCode changeCameraKey = KeyCode.C;

		public CameraSmoothFollow smoothFollow = new CameraSmoothFollow();
		public CameraAttachTo attachTo = new CameraAttachTo();
		public FollowTop followTop = new FollowTop();
		public CameraMouseOrbit orbit = new CameraMouseOrbit();

		[SerializeField]
		Mode m_mode = Mode.SmoothFollow;
		Transform m_prevTarget;

		/// <summary>
		/// Setting another mode disables the old one, enables the new one and raises
		/// VehicleCameraChanged. Setting the current mode does nothing.
		/// </summary>
		public Mode mode
		{
			get { return m_mode; }
			set
			{
				if (m_mode == value)
				{
					return;
				}
				GetCameraMode(m_mode).OnDisable(transform, target, Vector3.zero);
				m_mode = value;
				GetCameraMode(m_mode).OnEnable(transform, target, Vector3.zero);
				EventManager.TriggerEvent(new GameplayEvent.VehicleCameraChanged(m_mode));
			}
		}

		void Awake()
		{
			smoothFollow.Initialize(transform);
			attachTo.Initialize(transform);
			followTop.Initialize(transform);
			orbit.Initialize(transform);
		}

		void OnEnable()
		{
			GetCameraMode(m_mode).OnEnable(transform, target, Vector3.zero);
		}

		void OnDisable()
		{
			GetCameraMode(m_mode).OnDisable(transform, target, Vector3.zero);
		}

		void Update()
		{
			if (ControlFreak2.CF2Input.GetKeyDown(changeCameraKey))
			{
				SetCameraMode((Mode)(((int)m_mode + 1) % 4));
			}
		}

		void LateUpdate()
		{
			// A new target hands its view points to every mode and restarts the active one.
			if (target != m_prevTarget)
			{
				m_prevTarget = target;
				if (target != null)
				{
					EVP.VehicleViewConfig viewConfig = target.GetComponentInChildren<EVP.VehicleViewConfig>();
					if (viewConfig != null)
					{
						smoothFollow.SetViewConfig(viewConfig);
						attachTo.SetViewConfig(viewConfig);
						followTop.SetViewConfig(viewConfig);
						orbit.SetViewConfig(viewConfig);
					}
					ResetCamera();
				}
			}
			GetCameraMode(m_mode).Update(transform, target, Vector3.zero);
		}

		public void SetCameraMode(Mode newMode)
		{
			mode = newMode;
		}

		public void ResetCamera()
		{
			GetCameraMode(m_mode).Reset(transform, target, Vector3.zero);
		}

		public void ResetSmoothFollowCamera()
		{
			smoothFollow.Reset(transform, target, Vector3.zero);
		}

		CameraMode GetCameraMode(Mode cameraMode)
		{
			switch (cameraMode)
			{
				case Mode.DriverView:
					return attachTo;
				case Mode.FollowTop:
					return followTop;
				case Mode.MouseOrbit:
					return orbit;
				default:
					return smoothFollow;
			}
		}
	}
}
