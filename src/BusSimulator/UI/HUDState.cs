using BusSimulator.Vehicle;
using ControlFreak2;
using ControlFreak2.Internal;
using Opencoding.CommandHandlerSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BusSimulator.UI
{
    /// <summary>
    /// Base HUD appearance. Subclasses choose opacity, scale and signal colors, and Enter applies
    /// them to every touch control. The three static instances are shared by everyone who uses
    /// them.
    /// </summary>
    [System.Serializable]
    public class HUDState
    {
        /// <summary>
        /// These must match the child GameObject names exactly, because a control is styled by its
        /// name.
        /// </summary>
        public string steeringWheelRegion = "SteeringWheelRegion";
        public string steeringArrowsRegion = "SteeringArrowsRegion";
        public string cameraRegion = "CameraRegion";
        public string acceleratorRegion = "AccelRegion";
        public string brakeRegion = "BrakeRegion";
        public string hornStandardRegion = "HornStd-Region";
        public string wiperRegion = "WiperRegion";

        public KeyCode changeOpacityKey = KeyCode.V;

        /// <summary>
        /// opacity and minimapOpacity start at 0. A subclass that sets neither leaves the HUD fully
        /// transparent.
        /// </summary>
        protected float scale = 1;
        protected float opacity;
        protected float minimapOpacity;

        protected Color signalOnColor;
        protected Color signalOffColor;

        public virtual void Enter(HUDController controller)
        {
            
            // Only direct children are matched by name, but animators are collected from each
            // child's whole subtree.
            foreach (Transform child in controller.dynamicController.transform)
            {
                var sprite = child.gameObject.GetComponentsInChildren<TouchControlSpriteAnimatorBase>();
                if (sprite != null)
                {
                    // The cast depends on the child's name. Animators under the wheel region must
                    // be steering-wheel animators, and those under the arrows region must be
                    // joystick animators. Every other region, the camera region included, must
                    // hold button animators, or the cast throws.
                    foreach (TouchControlAnimatorBase anim in sprite)
                    {
                        if(child.gameObject.name == steeringWheelRegion)
                        {
                            var steering = (TouchSteeringWheelSpriteAnimator)anim;
                            controller.ChangeHUDConfig(steering.spriteNeutral, opacity, scale);
                            controller.ChangeHUDConfig(steering.spritePressed, opacity, scale);
                        }
                        else if(child.gameObject.name == steeringArrowsRegion)
                        {
                            var steering = (TouchJoystickSpriteAnimator)anim;
                            controller.ChangeHUDConfig(steering.spriteNeutral, opacity, scale);

                            // The left and right arrow sprites are restyled only while enabled.
                            if(steering.spriteLeft.enabled)
                                controller.ChangeHUDConfig(steering.spriteLeft, opacity, scale);
                            if(steering.spriteRight.enabled)
                                controller.ChangeHUDConfig(steering.spriteRight, opacity, scale);
                        }
                        else
                        {
                            var button = (TouchButtonSpriteAnimator)anim;

                            if (child.gameObject.name == acceleratorRegion || child.gameObject.name == brakeRegion)
                            {
                                controller.ChangeHUDConfig(button.spriteNeutral, opacity, scale);
                                controller.ChangeHUDConfig(button.spritePressed, opacity, scale);
                            }
                            else if(child.gameObject.name == hornStandardRegion)
                            {
                                // With the HEAVY steer style the horn button is hidden instead of
                                // restyled.
                                var settings = Database.GetSteer(GameController.Instance.player.settings.steerID);
                                if(settings.mode == BusSimulator.Core.SteerMode.GameTuning)
                                {
                                    controller.DisplayHornButton(false);
                                }
                                else
                                {
                                    controller.ChangeHUDConfig(button.spriteNeutral, opacity, scale);
                                    controller.ChangeHUDConfig(button.spritePressed, opacity, scale);
                                }
                            }
                            else
                            {
                                controller.ChangeHUDConfig(button.spriteNeutral, opacity, scale);
                                controller.ChangeHUDConfig(button.spritePressed, opacity, scale);
                            }
                        }
                        
                    }
                }

                // The camera region also fades its label text.
                if(child.gameObject.name == cameraRegion)
                {
                    var cameraText = child.gameObject.GetComponentInChildren<Text>();
                    controller.ChangeHUDOpacity(cameraText, opacity);
                }
            }



            // Only the alpha changes; the RGB of nativeUnit is kept.
            Color origColor = controller.nativeUnit.color;
            origColor.a = opacity;
            controller.nativeUnit.color = origColor;            
        }

        public virtual void HandleInput(HUDController controller)
        {

        }

        /// <summary>
        /// Each call lights at most one indicator, the one matching state. Any other state turns
        /// all three off, and null animators are skipped.
        /// </summary>
        public virtual void SyncSignal(HUDController controller, VehicleState state)
        {
            if (controller.signalHazardAnimator != null)
            {
                controller.signalHazardAnimator.SetColor(state == VehicleState.SIGNAL_HAZARD ? signalOnColor : signalOffColor);
            }
            if (controller.signalLeftAnimator != null)
            {
                controller.signalLeftAnimator.SetColor(state == VehicleState.SIGNAL_LEFT ? signalOnColor : signalOffColor);
            }
            if (controller.signalRightAnimator != null)
            {
                controller.signalRightAnimator.SetColor(state == VehicleState.SIGNAL_RIGHT ? signalOnColor : signalOffColor);
            }
        }

        public static HUDNormal NORMAL = new HUDNormal();
        public static HUDLow LOW = new HUDLow();
        public static HUDInvisible INVISIBLE = new HUDInvisible();
    }
  
}
