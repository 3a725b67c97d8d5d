/*
 * Keeps its own yaw and pitch between frames. Reset and OnEnable set the yaw to the target's
 * heading and the pitch to defaultVerticalAngle. Each Update then adds scaled axis input to both,
 * and places the camera distance meters back along its view direction.
 */
namespace BusSimulator.CustomEVP
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Orbits the bus at a fixed distance. The horizontal and vertical axes turn the view, and the
	/// pitch stays within minVerticalAngle and maxVerticalAngle.
	/// </summary>
	[Serializable]
	public class CameraMouseOrbit : CameraMode
	{
		public float distance = 12f;
		public float horizontalSpeed = 5f;
		public float verticalSpeed = 2.5f;
		public float minVerticalAngle = 0f;
		public float maxVerticalAngle = 60f;
		public float defaultVerticalAngle = 20f;
		public string horizontalAxis = "Mouse X";
		public string verticalAxis = "Mouse Y";

		float m_orbitX;
		float m_orbitY;

		public override void Reset(Transform self, Transform target, Vector3 targetOffset)
		{
			if (target == null)
			{
				return;
			}
			m_orbitX = target.eulerAngles.y;
			m_orbitY = defaultVerticalAngle;
		}

		public override void OnEnable(Transform self, Transform target, Vector3 targetOffset)
		{
			Reset(self, target, targetOffset);
		}

		public override void Update(Transform self, Transform target, Vector3 targetOffset)
		{
			if (target == null)
			{
				return;
			}

			m_orbitX += GetInputForAxis(horizontalAxis) * horizontalSpeed;
			// Raising the vertical axis lowers the pitch. With the defaults, input 4 at a pitch of
			// 20 gives 20 - 4 * 2.5 = 10 degrees.
			m_orbitY = Mathf.Clamp(m_orbitY - GetInputForAxis(verticalAxis) * verticalSpeed, minVerticalAngle, maxVerticalAngle);

			Quaternion rotation = Quaternion.Euler(m_orbitY, m_orbitX, 0f);
			self.position = target.position + targetOffset - rotation * Vector3.forward * distance;
			self.rotation = rotation;
		}
	}
}
