namespace BusSimulator.CustomEVP
{
	using System;
	using UnityEngine;

	[Serializable]
	public class FollowTop : CameraMode
	{
		public float distance = 10f;
		public float height = 20f;
		public float viewHeightRatio = 0.5f;
		[Space(5)]
		public float heightDamping = 2f;
		public float rotationDamping = 3f;
		[Space(5)]
		public bool followVelocity = true;
		public float velocityDamping = 5f;

		Vector3 m_smoothLastPos = Vector3.zero;
		Vector3 m_smoothVelocity = Vector3.zero;
		float m_smoothTargetAngle;

		// Called right after settings and dependencies were defined
		public override void SetViewConfig(EVP.VehicleViewConfig viewConfig) { }


		// Called by "Reset" button if defined
		public override void Reset(Transform self, Transform target, Vector3 targetOffset)
		{
			if (target == null)
			{
				return;
			}

			m_smoothLastPos = target.position + targetOffset;
			// Seeds a forward velocity so the first frames face along the bus heading.
			m_smoothVelocity = target.forward * 2f;
			m_smoothTargetAngle = target.eulerAngles.y;
		}

		// Standard update function
		public override void Update(Transform self, Transform target, Vector3 targetOffset)
		{
			if (target == null)
			{
				return;
			}

			// Calculate velocity
			Vector3 velocity = (target.position + targetOffset - m_smoothLastPos) / Time.deltaTime;
			m_smoothLastPos = target.position + targetOffset;
			velocity.y = 0f;

			// Smooth velocity
			if (velocity.magnitude > 1f)
			{
				// t is velocityDamping times deltaTime, for example 5 × 0.02 s = 0.1 per frame.
				m_smoothVelocity = Vector3.Lerp(m_smoothVelocity, velocity, ((velocityDamping * Time.deltaTime)));
				// Yaw is measured from +Z. For example, a velocity of (1, 0, 1) gives 45°.
				m_smoothTargetAngle = Mathf.Atan2(m_smoothVelocity.x, m_smoothVelocity.z) * Mathf.Rad2Deg;
			}

			// Skip if not following velocity and ignore target rotation
			if (!followVelocity)
			{
				m_smoothTargetAngle = target.eulerAngles.y;
			}

			// Calculate the current rotation angles and set base height
			float wantedRotationAngle = target.position.y + targetOffset.y + height;
			float currentRotationAngle = self.eulerAngles.y;
			float currentHeight = self.position.y;

			// Damp the rotation around the y-axis
			currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, m_smoothTargetAngle, (rotationDamping * Time.deltaTime));

			// Damp height
			currentHeight = Mathf.Lerp(currentHeight, wantedRotationAngle, (heightDamping * Time.deltaTime));

			// Convert the angle into a rotation
			Quaternion currentRotation = Quaternion.Euler(90f, currentRotationAngle, 0f);

			// Set the position of the camera on the x-z plane to distance meters behind the target
			self.position = target.position + targetOffset;
			// With a 90° pitch, forward points straight down. This offset is vertical and y is
			// replaced below, so the camera stays over the target on x-z.
			self.position -= currentRotation * Vector3.forward * distance;

			// Set the height of the camera
			Vector3 tempPos = self.position;
			tempPos.y = currentHeight;
			self.position = tempPos;

			// Always look at the target
			self.LookAt(target.position + targetOffset + (Vector3.up * height * viewHeightRatio));
			// Overrides LookAt, so the final view is straight down and turned to the smoothed
			// heading.
			self.rotation = currentRotation;
		}
	}
}
