namespace BusSimulator.CustomEVP
{
	using UnityEngine;

	#region Camera Mode (parent)
	/// <summary>
	/// Base for camera views. Every hook is empty, so a mode overrides only the ones it needs.
	/// </summary>
	public class CameraMode
	{
		// Called right after settings and dependencies were defined
		public virtual void SetViewConfig(EVP.VehicleViewConfig viewConfig) { }

		// Called once after dependencies are defined
		public virtual void Initialize(Transform self) { }

		// Called each time the camera becomes the active mode
		public virtual void OnEnable(Transform self, Transform target, Vector3 targetOffset) { }

		// Called by "Reset" button if defined
		public virtual void Reset(Transform self, Transform target, Vector3 targetOffset) { }

		// Standard update function
		public virtual void Update(Transform self, Transform target, Vector3 targetOffset) { }

		// Called each time the active camera changes or the script gets disabled
		public virtual void OnDisable(Transform self, Transform target, Vector3 targetOffset) { }

		public static float GetInputForAxis(string axisName)
		{
			// An unset axis name reads as zero input, so a mode can leave its axis blank to ignore
			// it.
			if (string.IsNullOrEmpty(axisName))
			{
				return 0f;
			}
			return ControlFreak2.CF2Input.GetAxis(axisName);
		}
	}
	#endregion
}
