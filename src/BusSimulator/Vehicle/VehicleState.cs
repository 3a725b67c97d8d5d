/*
 * Drives a bus's lights, signals, doors, wipers, engine and gear through the state pattern. Each
 * state is one shared instance held in the static fields below. MachineController keeps the
 * current state of each subsystem in its own field. Enter applies a state's lamps, audio and HUD
 * update. HandleInput polls ControlFreak2 keys and, on a press, stores the next shared instance in
 * the controller field and usually calls its Enter. Engine transitions only assign engineState and
 * do not call Enter themselves. Any per-state fields, such as door flags or previous brake values,
 * live on these shared instances and not on the controller.
 */
namespace BusSimulator.Vehicle
{
    /// <summary>
    /// The container of all the states of a vehicle.
    /// </summary>
    public class VehicleState
    {
        /// <summary>
        /// States are compared by reference, for example machine.engineState == ENGINE_ON, so code
        /// must reuse these instances rather than create new ones.
        /// </summary>
        public static EngineOff ENGINE_OFF = new EngineOff();
        public static EngineOn ENGINE_ON = new EngineOn();

        public static HeadlampOff HEADLAMP_OFF = new HeadlampOff();
        public static HeadlampNear HEADLAMP_NEAR = new HeadlampNear();
        public static HeadlampFar HEADLAMP_FAR = new HeadlampFar();
        public static HeadlampDim HEADLAMP_DIM = new HeadlampDim();

        public static StrobesOff STROBES_OFF = new StrobesOff();
        public static StrobesOn STROBES_ON = new StrobesOn();

        public static SignalOff SIGNAL_OFF = new SignalOff();
        public static SignalLeft SIGNAL_LEFT = new SignalLeft();
        public static SignalRight SIGNAL_RIGHT = new SignalRight();
        public static SignalHazard SIGNAL_HAZARD = new SignalHazard();
        public static SignalReverse SIGNAL_REVERSE = new SignalReverse();

        public static RearBrake REAR_BRAKE = new RearBrake();
        public static RearCity REAR_CITY = new RearCity();
        public static RearOff REAR_OFF = new RearOff();

        /// <summary>
        /// BLINKING is a BlinkingState, which derives from EngineOn and so inherits EngineOn's
        /// HandleInput.
        /// </summary>
        public static BlinkingState BLINKING = new BlinkingState();

        public static DoorOpen DOOR_OPEN = new DoorOpen();
        public static DoorClose DOOR_CLOSE = new DoorClose();


        public static WiperOff WIPER_OFF = new WiperOff();
        public static WiperIntermittent WIPER_INTERMITTENT = new WiperIntermittent();
        public static WiperMedium WIPER_MEDIUM = new WiperMedium();

        public static ReverseOff REVERSE_OFF = new ReverseOff();
        public static ReverseOn REVERSE_ON = new ReverseOn();


        /// <summary>
        /// The default Enter does nothing, so a subclass that overrides neither method has no
        /// effect.
        /// </summary>
        public virtual void Enter(MachineController machine)
        {
        }

        // default: HandleInput() calls Enter(), but to handles logic methods it will call HandleInput()
        public virtual void HandleInput(MachineController machine)
        {
            // A state that overrides Enter but not HandleInput, such as StrobesOff, applies its
            // effects and raises the HUD event again each time HandleInput is called on it.
            Enter(machine);
        }

        /// <summary>
        /// HUDChanged is raised only while standardInput.IsControllable is true; the parameter is
        /// the machine itself, not a state.
        /// </summary>
        protected void TriggerHUDChanged(MachineController state)
        {
            if (state.standardInput.IsControllable)
            {
                EventManager.TriggerEvent(new GameplayEvent.HUDChanged(state));
            }
        }
    }

    // Engine States
    public class EngineOff : VehicleState
    {
        /// <summary>
        /// Switching the engine off also resets other subsystems: signals are forced to SIGNAL_OFF
        /// and entered, and on the New series the reverse lamp and fuel indicator are turned off.
        /// </summary>
        public override void Enter(MachineController machine)
        {
            machine.StopEngine();

            machine.signalStates = SIGNAL_OFF;
            machine.signalStates.Enter(machine);

            if (machine.busSeries == MachineController.Series.New)
            {
                machine.reverseStates = REVERSE_OFF;
                machine.reverseStates.Enter(machine);

                if (machine.vVisualEffects.fuelIndicator != null)
                {
                    machine.vVisualEffects.fuelIndicator.SetActive(false);
                }
            }

            if (machine.standardInput.IsControllable)
            {
                TriggerHUDChanged(machine);
            }
            machine.StopFuelCalculation();
            machine.RandomFuelCrypto();
        }

        /// <summary>
        /// This only assigns engineState; it does not call Enter, and unlike most states it has no
        /// IsControllable guard.
        /// </summary>
        public override void HandleInput(MachineController machine)
        {
            if (ControlFreak2.CF2Input.GetKeyDown(machine.turnEngineKey))
            {
                // switch state
                machine.engineState = ENGINE_ON;
            }
        }
    }

    public class EngineOn : VehicleState
    {
        public override void Enter(MachineController machine)
        {
            machine.StartEngine();

            if (machine.busSeries == MachineController.Series.New)
            {
                // The reverse lamp follows the gear: gearStateForward true gives REVERSE_OFF,
                // false gives REVERSE_ON. Starting the engine while in reverse therefore lights
                // the lamp at once.
                machine.reverseStates = machine.gearStateForward ? REVERSE_OFF : REVERSE_ON;
                machine.reverseStates.Enter(machine);

                if (machine.vVisualEffects.fuelIndicator != null)
                {
                    machine.vVisualEffects.fuelIndicator.SetActive(true);
                }
            }

            if (machine.standardInput.IsControllable)
            {
                TriggerHUDChanged(machine);
            }
        }

        public override void HandleInput(MachineController machine)
        {
            if (ControlFreak2.CF2Input.GetKeyDown(machine.turnEngineKey))
            {
                // switch state
                machine.engineState = ENGINE_OFF;
            }
        }
    }

    // Headlight States
    
    public class HeadlampOff : VehicleState
    {
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.nearLight.SetActive(false);
            machine.vVisualEffects.farLight.SetActive(false);

            // currentHeadlampStates records which headlamp state is applied; HeadlampNear,
            // HeadlampFar and HeadlampDim each set their own value here.
            machine.currentHeadlampStates = HEADLAMP_OFF;

            // The rear lights are switched to REAR_OFF only when prevRearState holds something
            // other than REAR_OFF.
            if (machine.prevRearState != REAR_OFF)
            {
                machine.rearStates = REAR_OFF;
                machine.rearStates.Enter(machine);
            }

            if (machine.busSeries == MachineController.Series.New)
            {
                if (machine.vVisualEffects.farlightIndicator != null)
                {
                    machine.vVisualEffects.farlightIndicator.SetActive(false);
                }

                if (machine.vVisualEffects.nearLightIndicator != null)
                {
                    machine.vVisualEffects.nearLightIndicator.SetActive(false);
                }
            }

            TriggerHUDChanged(machine);
        }

        /// <summary>
        /// HeadlampNear and HeadlampFar inherit this method, so the dim key works from off, near or
        /// far. Pressing it sets the Dim enum, calls ResetHeadlamp and raises GiveDim(true).
        /// </summary>
        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.dimKey))
            {
                // switch state
                machine.headlamp = MachineController.Headlamp.Dim;
                machine.ResetHeadlamp();

                EventManager.TriggerEvent(new GameplayEvent.GiveDim(true));  // Dim
            }
        }
    }

    /// <summary>
    /// HeadlampNear derives from HeadlampOff only to inherit its dim-key handling.
    /// </summary>
    public class HeadlampNear : HeadlampOff
    {
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.nearLight.SetActive(true);
            machine.vVisualEffects.farLight.SetActive(false);

            // The rear lamps switch to city (tail) whenever the near beam comes on; HeadlampFar
            // does the same.
            machine.rearStates = REAR_CITY;
            machine.rearStates.Enter(machine);

            machine.currentHeadlampStates = HEADLAMP_NEAR;

            if (machine.busSeries == MachineController.Series.New)
            {
                if (machine.vVisualEffects.nearLightIndicator != null)
                {
                    machine.vVisualEffects.nearLightIndicator.SetActive(true);
                }

                if (machine.vVisualEffects.farlightIndicator != null)
                {
                    machine.vVisualEffects.farlightIndicator.SetActive(false);
                }
            }

            TriggerHUDChanged(machine);
        }
    }

    public class HeadlampFar : HeadlampOff
    {
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.nearLight.SetActive(false);
            machine.vVisualEffects.farLight.SetActive(true);

            machine.rearStates = REAR_CITY;
            machine.rearStates.Enter(machine);

            machine.currentHeadlampStates = HEADLAMP_FAR;

            if (machine.busSeries == MachineController.Series.New)
            {
                if (machine.vVisualEffects.farlightIndicator != null)
                {
                    machine.vVisualEffects.farlightIndicator.SetActive(true);
                }

                if (machine.vVisualEffects.nearLightIndicator != null)
                {
                    machine.vVisualEffects.nearLightIndicator.SetActive(false);
                }
            }

            TriggerHUDChanged(machine);
        }
    }

    public class HeadlampDim : HeadlampOff
    {
        /// <summary>
        /// Unlike the other headlamp states, this Enter does not touch the rear state or raise
        /// HUDChanged. It plays the dimmer sound, shows the far light and calls the float overload
        /// of SetCityLights.
        /// </summary>
        public override void Enter(MachineController machine)
        {
            machine.vAudio.DoDimmerAudio();

            machine.vVisualEffects.nearLight.SetActive(false);
            machine.vVisualEffects.farLight.SetActive(true);
            machine.vVisualEffects.SetCityLights(1f);

            machine.currentHeadlampStates = HEADLAMP_DIM;
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            // Dim is momentary: pressing the key enters this state and releasing it (GetKeyUp)
            // leaves it. RevertHeadlamp and ResetHeadlamp run first, then the current rear state
            // is entered again so its lamp settings are reapplied after SetCityLights(1f).
            if (ControlFreak2.CF2Input.GetKeyUp(machine.dimKey))
            {
                // switch state
                machine.RevertHeadlamp();
                machine.ResetHeadlamp();
                machine.rearStates.Enter(machine);

                EventManager.TriggerEvent(new GameplayEvent.GiveDim(false));   // Not Dim
            }
        }
    }

    // Strober States

    public class StrobesOff : VehicleState
    {
        /// <summary>
        /// Neither strobe state handles keys, so switching between them has to happen outside these
        /// classes.
        /// </summary>
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.SetStrobes(false);
            machine.currentStrobesStates = STROBES_OFF;

            TriggerHUDChanged(machine);
        }
    }

    public class StrobesOn : StrobesOff
    {
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.SetStrobes(true);
            machine.currentStrobesStates = STROBES_ON;

            TriggerHUDChanged(machine);
        }
    }

    // Signal States

    public class SignalOff : VehicleState
    {
        /// <summary>
        /// Both series clear left and right. The Old series also clears the reverse lamp, which it
        /// drives as a signal. The New series clears the hazard indicator and hazard signal
        /// instead.
        /// </summary>
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.TurnSignal(SIGNAL_LEFT, false);
            machine.vVisualEffects.TurnSignal(SIGNAL_RIGHT, false);

            if (machine.busSeries == MachineController.Series.Old)
            {
                machine.vVisualEffects.TurnSignal(SIGNAL_REVERSE, false);
            }

            if (machine.busSeries == MachineController.Series.New)
            {
                if (machine.vVisualEffects.hazardIndicator != null)
                {
                    machine.vVisualEffects.hazardIndicator.SetActive(false);
                }

                machine.vVisualEffects.TurnSignal(SIGNAL_HAZARD, false);
            }

            TriggerHUDChanged(machine);
        }

        /// <summary>
        /// Override in subclasses if you want to handle behavior in a different way from the parent class
        /// </summary>
        public virtual void Enter(MachineController machine, bool doSignalAudio)
        {
        }

        /// <summary>
        /// Resets Left, Right, and Hazard Signal back to its original
        /// Used for when: 
        ///     * The same key is being pressed
        ///     * Gear Change happens
        /// </summary>
        /// <param name="machine"></param>
        public virtual void Reset(MachineController machine)
        { 
        }

        /// <summary>
        /// Left, right and hazard are chosen only while the engine is on. The three checks are
        /// independent, so if several keys go down in one frame the last one entered (hazard) wins.
        /// The subclasses apply the IsControllable guard before delegating here.
        /// </summary>
        public override void HandleInput(MachineController machine)
        {
            if (ControlFreak2.CF2Input.GetKeyDown(machine.leftSignalKey) && machine.engineState == ENGINE_ON)
            {
                // switch state
                machine.signalStates = SIGNAL_LEFT;
                machine.signalStates.Enter(machine);
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.rightSignalKey) && machine.engineState == ENGINE_ON)
            {
                // switch state
                machine.signalStates = SIGNAL_RIGHT;
                machine.signalStates.Enter(machine);
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.hazardSignalKey) && machine.engineState == ENGINE_ON)
            {
                // switch state
                machine.signalStates = SIGNAL_HAZARD;
                machine.signalStates.Enter(machine);
            }

            // extra state
            if (machine.busSeries == MachineController.Series.Old && ControlFreak2.CF2Input.GetKeyDown(machine.changeGearKey))
            {
                // On the Old series the gear change is handled inside the signal states. It flips
                // the gear, plays audio, calls SyncAxis, then ResetGearSignal(true), and updates
                // the HUD.
                machine.gearStateForward = !machine.gearStateForward;    // change gear
                machine.vAudio.DoGearChangeAudio();
                machine.SyncAxis();

                machine.ResetGearSignal(true);

                TriggerHUDChanged(machine);

                if (machine.engineState == ENGINE_ON)
                {
                    // Only SignalReverse overrides the two-argument Enter. This call therefore
                    // does something only when ResetGearSignal has left signalStates at
                    // SIGNAL_REVERSE, and it then passes false for the audio flag.
                    machine.signalStates.Enter(machine, false);
                }
            }
        }
    }

    public class SignalLeft : SignalOff
    {
        /// <summary>
        /// The other signals are turned off before left is turned on. The Old series also clears
        /// the reverse lamp, and the New series clears the hazard indicator.
        /// </summary>
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.TurnSignal(SIGNAL_RIGHT, false);
            machine.vVisualEffects.TurnSignal(SIGNAL_HAZARD, false);

            machine.vVisualEffects.TurnSignal(SIGNAL_LEFT, true);

            if (machine.busSeries == MachineController.Series.Old)
            {
                machine.vVisualEffects.TurnSignal(SIGNAL_REVERSE, false);
            }
            else
            {
                if (machine.vVisualEffects.hazardIndicator != null)
                {
                    machine.vVisualEffects.hazardIndicator.SetActive(false);
                }
            }

            TriggerHUDChanged(machine);
        }

        /// <summary>
        /// The state entered is whatever ResetGearSignal(false) leaves in machine.signalStates.
        /// SignalRight and SignalHazard use the same two steps.
        /// </summary>
        public override void Reset(MachineController machine)
        {
            machine.ResetGearSignal(false);
            machine.signalStates.Enter(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            // Pressing the active signal's own key calls Reset. Any other key falls through to
            // SignalOff.HandleInput. For example, pressing right while left is on switches
            // straight to SIGNAL_RIGHT if the engine is on.
            if (ControlFreak2.CF2Input.GetKeyDown(machine.leftSignalKey))
            {
                // switch state
                Reset(machine);
            }
            else
            {
                // call super
                base.HandleInput(machine);
            }
        }
    }

    public class SignalRight : SignalOff
    {
        public override void Enter(MachineController machine)
        {
            // This mirrors SignalLeft: left and hazard are turned off before right is turned on.
            machine.vVisualEffects.TurnSignal(SIGNAL_LEFT, false);
            machine.vVisualEffects.TurnSignal(SIGNAL_HAZARD, false);

            machine.vVisualEffects.TurnSignal(SIGNAL_RIGHT, true);

            if (machine.busSeries == MachineController.Series.Old)
            {
                machine.vVisualEffects.TurnSignal(SIGNAL_REVERSE, false);
            }
            else
            {
                if (machine.vVisualEffects.hazardIndicator != null)
                {
                    machine.vVisualEffects.hazardIndicator.SetActive(false);
                }
            }

            TriggerHUDChanged(machine);
        }

        public override void Reset(MachineController machine)
        {
            machine.ResetGearSignal(false);
            machine.signalStates.Enter(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.rightSignalKey))
            {
                // switch state
                Reset(machine);
            }
            else
            {
                // call super
                base.HandleInput(machine);
            }
        }
    }

    public class SignalHazard : SignalOff
    {
        public override void Enter(MachineController machine)
        {
            // On the Old series, hazard clears the reverse lamp. On the New series it switches the
            // hazard indicator on, which every other signal state switches off.
            machine.vVisualEffects.TurnSignal(SIGNAL_LEFT, false);
            machine.vVisualEffects.TurnSignal(SIGNAL_RIGHT, false);

            machine.vVisualEffects.TurnSignal(SIGNAL_HAZARD, true);

            if (machine.busSeries == MachineController.Series.Old)
            {
                machine.vVisualEffects.TurnSignal(SIGNAL_REVERSE, false);
            }

            if (machine.busSeries == MachineController.Series.New)
            {
                if (machine.vVisualEffects.hazardIndicator != null)
                {
                    machine.vVisualEffects.hazardIndicator.SetActive(true);
                }
            }

            TriggerHUDChanged(machine);
        }

        public override void Reset(MachineController machine)
        {
            machine.ResetGearSignal(false);
            machine.signalStates.Enter(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            // Pressing the hazard key again calls Reset, and other keys go to the shared SignalOff
            // handling.
            if (ControlFreak2.CF2Input.GetKeyDown(machine.hazardSignalKey))
            {
                // switch state
                Reset(machine);
            }
            else
            {
                // call super
                base.HandleInput(machine);
            }
        }
    }

    public class SignalReverse : SignalOff
    {
        /// <summary>
        /// Every other signal is cleared before the reverse lamp is turned on.
        /// </summary>
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.TurnSignal(SIGNAL_LEFT, false);
            machine.vVisualEffects.TurnSignal(SIGNAL_RIGHT, false);
            machine.vVisualEffects.TurnSignal(SIGNAL_HAZARD, false);

            machine.vVisualEffects.TurnSignal(SIGNAL_REVERSE, true);

            TriggerHUDChanged(machine);
        }

        /// <summary>
        /// doSignalAudio is passed through to every TurnSignal call; the gear-change path in
        /// SignalOff passes false.
        /// </summary>
        public override void Enter(MachineController machine, bool doSignalAudio = true)
        {
            machine.vVisualEffects.TurnSignal(SIGNAL_LEFT, false, doSignalAudio);
            machine.vVisualEffects.TurnSignal(SIGNAL_RIGHT, false, doSignalAudio);
            machine.vVisualEffects.TurnSignal(SIGNAL_HAZARD, false, doSignalAudio);

            machine.vVisualEffects.TurnSignal(SIGNAL_REVERSE, true, doSignalAudio);

            TriggerHUDChanged(machine);
        }

        public override void Reset(MachineController machine)
        {
            // Leaving reverse repeats the gear-change sequence: flip the gear, play audio,
            // SyncAxis and ResetGearSignal(true), then enter whatever state is now in
            // signalStates.
            machine.gearStateForward = !machine.gearStateForward;    // change gear
            machine.vAudio.DoGearChangeAudio();
            machine.SyncAxis();

            machine.ResetGearSignal(true);
            machine.signalStates.Enter(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            // The change-gear key is consumed here, so the Old-series gear branch in
            // SignalOff.HandleInput is not reached while this state is current.
            if (ControlFreak2.CF2Input.GetKeyDown(machine.changeGearKey))
            {
                // switch state
                Reset(machine);
            }
            else
            {
                // call super
                base.HandleInput(machine);
            }
        }
    }

    // Brake States

    public class RearLight : VehicleState
    {
        /// <summary>
        /// These hold the last-seen brake inputs so a transition fires only when one of them
        /// changes. They are stored on each shared rear-state instance, not per controller, and are
        /// updated only while that instance is current.
        /// </summary>
        protected bool m_prevBrakes;
        protected bool m_prevHandBrakes;

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            // An input above 0.1 counts as pressed; for example, a brakeInput of 0.05 does not
            // light the brake lamps.
            bool curBrakes = machine.vController.brakeInput > .1f;
            bool curHandBrakes = machine.vController.handbrakeInput > .1f;

            // While the engine is off, brake changes are ignored and the stored values are not
            // updated.
            if (machine.engineState == ENGINE_ON)
            {
                if (curBrakes != m_prevBrakes || curHandBrakes != m_prevHandBrakes)
                {
                    if (curBrakes || curHandBrakes)
                    {
                        // switch state
                        machine.rearStates = REAR_BRAKE;
                        machine.rearStates.Enter(machine);
                    }
                    else
                    {
                        machine.rearStates.Exit(machine);   // call Exit() before revert to previous state

                        // revert to previous state
                        machine.rearStates = machine.prevRearState;
                        machine.rearStates.Enter(machine);
                    }

                    // These are written only after a transition and on the instance that handled
                    // the input, which may no longer be the current rear state.
                    m_prevBrakes = curBrakes;
                    m_prevHandBrakes = curHandBrakes;
                }
            }
        }

        /// <summary>
        /// Only RearBrake overrides this hook, playing the air-brake sound when the brakes are
        /// released.
        /// </summary>
        public virtual void Exit(MachineController machine)
        {
        }
    }

    public class RearBrake : RearLight
    {
        /// <summary>
        /// This string is passed to SetBrakeLights. RearBrake leaves the city lights as they are,
        /// while RearCity and RearOff set both.
        /// </summary>
        public string type = "On";

        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.SetBrakeLights(type);
        }

        public override void Exit(MachineController machine)
        {
            machine.vAudio.DoAirBrakeAudio();
        }
    }

    public class RearCity : RearLight
    {
        public string type = "Tail";

        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.SetBrakeLights(type);
            machine.vVisualEffects.SetCityLights(type);
        }
    }

    public class RearOff : RearLight
    {
        public string type = "Off";

        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.SetBrakeLights(type);
            machine.vVisualEffects.SetCityLights(type);
        }
    }

    // Blink States

    public class BlinkingState : EngineOn
    {
        private float blinkDuration = 3f;
        private float blinkInterval = 0.1f;
        private float blinkRemainTime;
        private float time;

        /// <summary>
        /// Overriding Enter with an empty body means entering this state does not run
        /// EngineOn.Enter or StartEngine.
        /// </summary>
        public override void Enter(MachineController machine)
        {
        }

        public void Update(MachineController machine)
        {
            // Update ends the state immediately by calling Exit.
            Exit(machine);
        }

        public void Exit(MachineController machine)
        {
            // Exit turns collisions with traffic cars back on and clears the blinking flag on the
            // machine.
            machine.vVisualEffects.EnableColliderWithTrafficCar();
            machine.SetBlinkingState(false);
        }
    }

    // Door States

    public class DoorClose : VehicleState
    {
        /// <summary>
        /// isDoorOpen is set by each Enter and passed to ToggleDoors. DOOR_CLOSE and DOOR_OPEN are
        /// separate instances, so each has its own doorKeyPressed latch.
        /// </summary>
        protected bool isDoorOpen;
        public bool doorKeyPressed;

        public override void Enter(MachineController machine)
        {
            isDoorOpen = false;

            if (machine.busSeries == MachineController.Series.New)
            {
                if (machine.vVisualEffects.doorIndicator != null)
                {
                    machine.vVisualEffects.doorIndicator.SetActive(false);
                }
            }

            TriggerHUDChanged(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.toggleDoorKey))
            {
                doorKeyPressed = true;
            }

            // A key press is latched and acted on only when DoorTimer is exactly 0. A press made
            // while the timer is running is therefore carried out later, once the timer reaches 0.
            if (doorKeyPressed && machine.vVisualEffects.DoorTimer == 0f)
            {
                doorKeyPressed = false;

                // ToggleDoors receives the current flag, false here and true in DoorOpen, before
                // the state switches.
                machine.vVisualEffects.ToggleDoors(isDoorOpen);

                // switch state
                machine.doorStates = DOOR_OPEN;
                machine.doorStates.Enter(machine);
            }
        }
    }

    public class DoorOpen : DoorClose
    {
        public override void Enter(MachineController machine)
        {
            isDoorOpen = true;

            if (machine.busSeries == MachineController.Series.New)
            {
                if (machine.vVisualEffects.doorIndicator != null)
                {
                    machine.vVisualEffects.doorIndicator.SetActive(true);
                }
            }

            TriggerHUDChanged(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.toggleDoorKey))
            {
                doorKeyPressed = true;
            }

            // This repeats DoorClose's latch-and-wait handling but switches to DOOR_CLOSE.
            if (doorKeyPressed && machine.vVisualEffects.DoorTimer == 0f)
            {
                doorKeyPressed = false;

                machine.vVisualEffects.ToggleDoors(isDoorOpen);

                // switch state
                machine.doorStates = DOOR_CLOSE;
                machine.doorStates.Enter(machine);
            }
        }
    }

    // Wiper States

    public class WiperOff : VehicleState
    {
        public override void Enter(MachineController machine)
        {
            // Wiper states only set machine.wiperMode and refresh the HUD. Each wiperKey press
            // moves to the next mode in the cycle Off, Intermittent, Medium, then back to Off.
            machine.wiperMode = MachineController.Wiper.Off;

            TriggerHUDChanged(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.wiperKey))
            {
                // switch state
                machine.wiperState = WIPER_INTERMITTENT;
                machine.wiperState.Enter(machine);
            }
        }
    }

    public class WiperIntermittent : WiperOff
    {
        public override void Enter(MachineController machine)
        {
            machine.wiperMode = MachineController.Wiper.Intermittent;

            TriggerHUDChanged(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.wiperKey))
            {
                // switch state
                machine.wiperState = WIPER_MEDIUM;
                machine.wiperState.Enter(machine);
            }
        }
    }

    public class WiperMedium : WiperOff
    {
        public override void Enter(MachineController machine)
        {
            machine.wiperMode = MachineController.Wiper.Medium;

            TriggerHUDChanged(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (!machine.standardInput.IsControllable)
            {
                return;
            }

            if (ControlFreak2.CF2Input.GetKeyDown(machine.wiperKey))
            {
                // switch state
                machine.wiperState = WIPER_OFF;
                machine.wiperState.Enter(machine);
            }
        }
    }

    // Reverse States

    public class ReverseOff : VehicleState
    {
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.TurnSignal(SIGNAL_REVERSE, false);

            TriggerHUDChanged(machine);
        }

        /// <summary>
        /// Like EngineOff, the reverse states have no IsControllable guard.
        /// </summary>
        public override void HandleInput(MachineController machine)
        {
            if (ControlFreak2.CF2Input.GetKeyDown(machine.changeGearKey))
            {
                // switch state
                machine.gearStateForward = !machine.gearStateForward;    // change gear
                machine.vAudio.DoGearChangeAudio();
                machine.SyncAxis();

                // REVERSE_ON is stored even with the engine off, but its lamp is applied only
                // while the engine runs. EngineOn.Enter later sets the lamp from gearStateForward.
                machine.reverseStates = REVERSE_ON;

                TriggerHUDChanged(machine);

                if (machine.engineState == ENGINE_ON)
                {
                    machine.reverseStates.Enter(machine);
                }
            }
        }
    }

    public class ReverseOn : ReverseOff
    {
        public override void Enter(MachineController machine)
        {
            machine.vVisualEffects.TurnSignal(SIGNAL_REVERSE, true);

            TriggerHUDChanged(machine);
        }

        public override void HandleInput(MachineController machine)
        {
            if (ControlFreak2.CF2Input.GetKeyDown(machine.changeGearKey))
            {
                // switch state
                machine.gearStateForward = !machine.gearStateForward;    // change gear
                machine.vAudio.DoGearChangeAudio();
                machine.SyncAxis();

                machine.reverseStates = REVERSE_OFF;

                TriggerHUDChanged(machine);

                // Leaving reverse enters REVERSE_OFF whatever the engine state, so the lamp is
                // always switched off.
                machine.reverseStates.Enter(machine);
            }
        }
    }
}
