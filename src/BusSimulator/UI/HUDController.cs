using System.Collections;
using BusSimulator.Vehicle;
using ControlFreak2;
using ControlFreak2.Internal;
using UnityEngine;
using UnityEngine.UI;

namespace BusSimulator.UI
{
    /// <summary>
    /// The touch HUD on the controller rig. It holds the current HUDState, restyles the touch
    /// controls through it, mirrors the vehicle state on the HUD buttons and drives the
    /// screenshot key.
    /// </summary>
    public class HUDController : MonoBehaviour
    {
        /// <summary>
        /// Its direct children are the named touch regions that HUDState styles.
        /// </summary>
        public GameObject dynamicController;
        public GameObject touchZone;
        public GameObject hornButton;
        public RawImage nativeUnit;
        public Button floatUnitButton;

        [Header("Signals")]
        public TouchButtonSpriteAnimator signalHazardAnimator;
        public TouchButtonSpriteAnimator signalLeftAnimator;
        public TouchButtonSpriteAnimator signalRightAnimator;

        /// <summary>
        /// One object per value, shown only at its index: camera modes, headlamp levels, wiper
        /// modes, and off/on for the two-state buttons.
        /// </summary>
        [Header("State buttons")]
        public GameObject[] cameraButtons;
        public GameObject[] headlampButtons;
        public GameObject[] wiperButtons;
        public GameObject[] starterButtons;
        public GameObject[] doorButtons;
        public GameObject[] strobeButtons;
        public Animator gearAnimator;

        [Header("Screenshot")]
        public AudioClip shutterSound;
        public KeyCode screenshootKey = KeyCode.F11;

        /// <summary>
        /// True while the bus is near an ad board, which keeps the float unit from being hidden.
        /// </summary>
        [HideInInspector] public bool isAdsClose;

        private HUDState _state;
        private ScreenShooter _screenShooter;
        private InputRig _inputRig;
        private VehicleState _signalState = VehicleState.SIGNAL_OFF;
        private bool _floatUnitLoaded;

        void Awake()
        {
            _inputRig = GetComponent<InputRig>();
        }

        void Start()
        {
            SetState(HUDState.NORMAL);

            // The float unit stays hidden until the ad service has filled it.
            GreedyManager greedy = GameController.Instance.greedyManager;
            if (floatUnitButton != null && greedy != null && greedy.isGreedyAdsAvailable)
            {
                greedy.RegisterFloatUnit(floatUnitButton, greedy.getUnitID(StringManager.GGHUDFloat),
                    () => _floatUnitLoaded = true, () => _floatUnitLoaded = false);
            }
            EnableHUDFloatUnit(false);
        }

        void OnDestroy()
        {
            if (floatUnitButton != null && GameController.Instance != null && GameController.Instance.greedyManager != null)
            {
                GameController.Instance.greedyManager.UnregisterFloatUnit(floatUnitButton);
            }
        }

        void Update()
        {
            if (_state != null)
            {
                _state.HandleInput(this);
            }
            // The shooter plays its shutter through the UIController, so it waits for one.
            if (_screenShooter == null && GameController.Instance.uiController != null)
            {
                _screenShooter = new ScreenShooter(this);
            }
            if (_screenShooter != null)
            {
                _screenShooter.HandleInput();
            }
        }

        /// <summary>
        /// Enters the given appearance and recolors the signal indicators with its colors.
        /// </summary>
        public void SetState(HUDState state)
        {
            _state = state;
            _state.Enter(this);
            _state.SyncSignal(this, _signalState);
        }

        public void SetCameraState(int mode)
        {
            ShowOnly(cameraButtons, mode);
        }

        /// <summary>
        /// Only the alpha of the sprite color changes, so the sprite keeps its tint.
        /// </summary>
        public void ChangeHUDConfig(TouchControlSpriteAnimatorBase.SpriteConfig config, float opacity, float scale)
        {
            if (config == null)
            {
                return;
            }
            Color color = config.color;
            color.a = opacity;
            config.color = color;
            config.scale = scale;
        }

        public void ChangeHUDOpacity(Text text, float opacity)
        {
            if (text != null)
            {
                Color color = text.color;
                color.a = opacity;
                text.color = color;
            }
        }

        public void DisplayHornButton(bool on)
        {
            if (hornButton != null)
            {
                hornButton.SetActive(on);
            }
        }

        public void ShowNativeUnit(bool on)
        {
            if (nativeUnit != null)
            {
                nativeUnit.gameObject.SetActive(on);
            }
        }

        /// <summary>
        /// Hides or shows the touch controls, e.g. to keep them out of a screenshot.
        /// </summary>
        public void ShowTouchScreenButtonOnly(bool on)
        {
            dynamicController.SetActive(on);
        }

        public void SetSwitchState(string name, bool on)
        {
            if (_inputRig != null)
            {
                _inputRig.SetSwitchState(name, on);
            }
        }

        public void EnableStarter(bool on)
        {
            SetSwitchState(StringManager.RigStateEngine, on);
        }

        /// <summary>
        /// The float unit shows only once the ad service has filled it.
        /// </summary>
        public void EnableHUDFloatUnit(bool on)
        {
            if (floatUnitButton != null)
            {
                floatUnitButton.gameObject.SetActive(on && _floatUnitLoaded);
            }
        }

        /// <summary>
        /// Hides the float unit after delay seconds, unless the bus is near an ad board by then.
        /// </summary>
        public IEnumerator WaitHideFloat(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (!isAdsClose)
            {
                EnableHUDFloatUnit(false);
            }
        }

        public void SyncHeadlamp(int headlamp)
        {
            ShowOnly(headlampButtons, headlamp);
        }

        public void SyncCarSignals(SignalOff signal)
        {
            _signalState = signal;
            if (_state != null)
            {
                _state.SyncSignal(this, signal);
            }
        }

        public void SyncStarter(bool engineOn)
        {
            ShowOnly(starterButtons, engineOn ? 1 : 0);
        }

        public void SyncGearAnimator(bool forward)
        {
            if (gearAnimator != null)
            {
                gearAnimator.SetBool("Forward", forward);
            }
        }

        public void SyncDoor(bool open)
        {
            ShowOnly(doorButtons, open ? 1 : 0);
        }

        public void SyncWiper(int wiper)
        {
            ShowOnly(wiperButtons, wiper);
        }

        public void SyncStrobes(bool on)
        {
            ShowOnly(strobeButtons, on ? 1 : 0);
        }

        void ShowOnly(GameObject[] group, int index)
        {
            if (group == null)
            {
                return;
            }
            for (int i = 0; i < group.Length; i++)
            {
                if (group[i] != null)
                {
                    group[i].SetActive(i == index);
                }
            }
        }
    }
}
