namespace BusSimulator.CustomEVP
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Chase view behind and above the bus. It turns toward the travel direction when following
	/// velocity, or toward the bus heading otherwise.
	/// </summary>
	[Serializable]
	public class CameraSmoothFollow : CameraMode
	{
		public float distance = 10f;
		public float height = 5f;
		public float viewHeightRatio = 0.5f;
		[Space(5)]
		public float heightDamping = 2f;
		public float rotationDamping = 3f;
		[Space(5)]
		public bool followVelocity = true;
		public float velocityDamping = 5f;
		/// <summary>
		/// When set, followVelocity follows the throttle: on while the throttleActive axis is
		/// pressed, off otherwise.
		/// </summary>
		public bool dynamicFollowVelocity = true;
		/// <summary>
		/// The axis that drives the bus in the current gear.
		/// </summary>
		public string throttleActive = "Fire2";

		Vector3 m_smoothLastPos = Vector3.zero;
		Vector3 m_smoothVelocity = Vector3.zero;
		float m_smoothTargetAngle;

		public override void Reset(Transform self, Transform target, Vector3 targetOffset)
		{
			if (target == null)
			{
				return;
			}

			m_smoothLastPos = target.position + targetOffset;
			m_smoothVelocity = target.forward * 2f;
			m_smoothTargetAngle = target.eulerAngles.y;

			// Places the camera straight behind the bus.
			self.position = target.position + targetOffset - target.forward * distance + Vector3.up * height;
			self.LookAt(target.position + targetOffset + Vector3.up * height * viewHeightRatio);
		}

		public override void Update(Transform self, Transform target, Vector3 targetOffset)
		{
			if (target == null)
			{
				return;
			}

			if (dynamicFollowVelocity)
			{
				followVelocity = GetInputForAxis(throttleActive) > 0f;
			}

			Vector3 velocity = (target.position + targetOffset - m_smoothLastPos) / Time.deltaTime;
			m_smoothLastPos = target.position + targetOffset;
			velocity.y = 0f;

			if (velocity.magnitude > 1f)
			{
				m_smoothVelocity = Vector3.Lerp(m_smoothVelocity, velocity, velocityDamping * Time.deltaTime);
				m_smoothTargetAngle = Mathf.Atan2(m_smoothVelocity.x, m_smoothVelocity.z) * Mathf.Rad2Deg;
			}

			if (!followVelocity)
			{
				m_smoothTargetAngle = target.eulerAngles.y;
			}

			float wantedHeight = target.position.y + targetOffset.y + height;
			float currentAngle = Mathf.LerpAngle(self.eulerAngles.y, m_smoothTargetAngle, rotationDamping * Time.deltaTime);
			float currentHeight = Mathf.Lerp(self.position.y, wantedHeight, heightDamping * Time.deltaTime);

			// distance meters behind the target on the x-z plane, at the damped height.
			Quaternion currentRotation = Quaternion.Euler(0f, currentAngle, 0f);
			Vector3 position = target.position + targetOffset - currentRotation * Vector3.forward * distance;
			position.y = currentHeight;
			self.position = position;

			self.LookAt(target.position + targetOffset + Vector3.up * height * viewHeightRatio);
		}
	}
}
