/*
 * Attaches a camera to a driver-view transform and turns it about the vertical axis with
 * horizontal input, within a yaw limit. When a touch ends and input is zero, it eases back to a
 * stored preferred angle. SetViewConfig must run before Update: it creates a child object under
 * the target whose local yaw is set each frame, and the camera copies that child's world rotation.
 * Reset and AdjustDefaultRotation load or reapply the preferred angle.
 */
namespace BusSimulator.CustomEVP
{
	using System;
	using UnityEngine;
	using BusSimulator.Modules;

	[Serializable]
	public class CameraAttachTo : CameraMode
	{
		public Transform attachTarget;
		public float maxDriverTurn = 11f;
		public float orbitDamping =  1f;
		[Range(0, 1)]
		public float resetSpeed = 0.02f;
		public float horizontalSpeed = 0.01f;
		public string horizontalAxis = "Mouse X";
		[HideInInspector]
		public float driverPosPref;

		float input;
		bool beginBack, isBack;
		float step;
		float localOrbitX;
		float deltaLocalOrbitX;
		float deltaLocalOrbitStart;

		bool shouldAdjustDefaultRotation;
		GameObject targetChild;

		public override void SetViewConfig(EVP.VehicleViewConfig viewConfig) {
			attachTarget = viewConfig.driverView;
			// The child is created only once, so later calls change attachTarget but leave the
			// child parented to the first target.
			if (targetChild == null) {
				targetChild = new GameObject();
				targetChild.transform.SetParent(attachTarget);
				targetChild.transform.localRotation = Quaternion.Euler(Vector3.zero);
				targetChild.transform.localPosition = Vector3.zero;
			}
		}

		// Called by "Reset" button if defined
		public override void Reset(Transform self, Transform target, Vector3 targetOffset)
		{
			driverPosPref = GameController.Instance.player.settings.busPreferences.Get(GameController.Instance.player.selectedBusID).driverHPosAdj;
			localOrbitX = driverPosPref;
		}

		// Standard update function
		public override void Update(Transform self, Transform target, Vector3 targetOffset)
		{
			if (attachTarget != null) {
				target = attachTarget;
			}
			if (target == null)
			{
				return;
			}

			self.position = target.position;

			if (GameController.Instance != null){
				if (shouldAdjustDefaultRotation){
					localOrbitX = driverPosPref;
					targetChild.transform.localRotation = Quaternion.Euler(0f, localOrbitX, 0f);
					self.rotation = targetChild.transform.rotation;
					// This one-shot flag is consumed on the next Update where GameController
					// exists, even when the game is not ongoing.
					shouldAdjustDefaultRotation = false;
					isBack = false;
					deltaLocalOrbitX = localOrbitX;
				}

				if (GameController.Instance.GameState == GameState.ON_GOING){
					input = GetInputForAxis(horizontalAxis);
					beginBack = shouldBeginBack();
					
					if (beginBack){
						beginBack = false;
						isBack = true;
						deltaLocalOrbitStart = deltaLocalOrbitX;
						step = 0f;
					}

					if (input == 0 && isBack){
						step += resetSpeed;
						// Lerp clamps step at 1, so after 1/resetSpeed frames (50 at 0.02) the
						// value equals driverPosPref exactly and the ease-back ends.
						deltaLocalOrbitX = Mathf.Lerp(deltaLocalOrbitStart, driverPosPref, step);
						localOrbitX = deltaLocalOrbitX;
						if (deltaLocalOrbitX == driverPosPref){
							isBack = false;
						}
					} else{
						isBack = false;
						// Positive axis input lowers the yaw, scaled by horizontalSpeed.
						localOrbitX -= input * horizontalSpeed;
						deltaLocalOrbitX = localOrbitX;
					}
					// With maxDriverTurn at 11, yaw stays between -11 and 11 degrees.
					localOrbitX = Mathf.Clamp(localOrbitX, -maxDriverTurn, maxDriverTurn);
					targetChild.transform.localRotation = Quaternion.Euler(0f, localOrbitX, 0f);
					self.rotation = targetChild.transform.rotation;
				}
			}
		}

		bool shouldBeginBack(){
			if (Input.touchCount > 0){
				if (Input.GetTouch(0).phase == TouchPhase.Ended){
					return true;
				}
			}
			return false;
		}

		public void AdjustDefaultRotation() {
			shouldAdjustDefaultRotation = true;
		}
	}	
}
