/*
 * A settings screen that binds UI controls to the player's settings and to the preferences for the
 * selected bus. OnEnable pauses the game, attaches the listeners, then calls GetPlayerSettings to
 * load the stored values into the controls. OnDisable removes the listeners, writes the settings
 * back to the player and saves them. It then sets the game state: ON_GOING when there is no title
 * screen, NOT_STARTED when there is one. Mid-game it applies all settings; on the title screen it
 * applies only the graphic quality level.
 */
using BusSimulator;
using BusSimulator.CustomEVP;
using BusSimulator.Core;
using BusSimulator.Menu;
using BusSimulator.Modules;
using System;
using CodeStage.AntiCheat;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MenuController {
    [SerializeField]
    private Button CloseButton;

    /// <summary>
    /// The steer, graphic, light and shadow toggle groups are read by child position or by child
    /// name in GetPlayerSettings, so their child order and names must match the stored values.
    /// </summary>
    public GameObject steerTypeToggleGroup;
    public Slider sensitivitySlider;
    public Toggle steerLeftToggle;
    public Toggle steerRightToggle;
    public Toggle scheduleMorningToggle;
    public Toggle scheduleNightToggle;
    public Toggle timeCycleToggle;
    public GameObject graphicToggleGroup;
    public GameObject lightToggleGroup;
    public GameObject shadowsToggleGroup;
    public Slider driverPosition;
    public Toggle[] trafficDensityToggle;
    public Toggle leftRearviewToggle;
    public Toggle rightRearviewToggle;
    
    private GameSettings _playerSetting;
    private Steer _selectedSteer;
    private BusPreferenceModel _busPref;
    public Steer[] steers {get; set;}
    public string LiveryName {
        get; 
        set;
    }

    /// <summary>
    /// Taken from the main camera in Awake. The driver position listener moves this camera's attach
    /// point.
    /// </summary>
    private BUSSIDVehicleCameraController vehicleCameraController;

    public void Awake() {
        vehicleCameraController = Camera.main.GetComponent<BUSSIDVehicleCameraController>();
    }
    
    public void OnEnable() {
        // Listeners are added before the stored values are loaded. Loading them raises
        // onValueChanged, and the handlers write the same values back into _playerSetting.
        GameController.Instance.GameState = GameState.ON_PAUSED;

        if(CloseButton != null) {
            CloseButton.onClick.AddListener(OnCloseButtonClick);
        }

        sensitivitySlider.onValueChanged.AddListener(OnSensitivityChange);
        
        steerLeftToggle.onValueChanged.AddListener((on) => {
            _playerSetting.steerLeft = on;
        });

        if(scheduleMorningToggle != null) {
            scheduleMorningToggle.onValueChanged.AddListener((on)=>{
                _playerSetting.morningSchedule = on;
            });
        }

        if(timeCycleToggle != null) {
            timeCycleToggle.onValueChanged.AddListener((on)=>{
                _playerSetting.timeCycle = on;
            });            
        }

        if(driverPosition != null) {
            driverPosition.onValueChanged.AddListener((val) => {
                _busPref.driverHPosAdj = val;
                vehicleCameraController.attachTo.driverPosPref = val;
                vehicleCameraController.attachTo.AdjustDefaultRotation();
            });
        }

        if(trafficDensityToggle != null) {
            for (int i = 0; i < trafficDensityToggle.Length; i++)
            {
                Toggle t = trafficDensityToggle[i];
                // Captures the per-iteration t instead of the loop variable i, which C# shares
                // across iterations of a for loop. IndexOf then recovers the toggle's position.
                // Events for a toggle being switched off are ignored.
                t.onValueChanged.AddListener((on) => {
                    if(on) {
                        _playerSetting.trafficDensity = Array.IndexOf(trafficDensityToggle, t);
                    }
                });
            }
        }

        if(leftRearviewToggle != null) {
            leftRearviewToggle.onValueChanged.AddListener((on)=>{
                _playerSetting.leftRearView = on;
            });
        }

        if(rightRearviewToggle != null) {
            rightRearviewToggle.onValueChanged.AddListener((on)=>{
                _playerSetting.rightRearView = on;
            });
        }

        steers = GameController.Instance.database.steers;

        GetPlayerSettings();
    }

    private void OnDisable() {
        sensitivitySlider.onValueChanged.RemoveAllListeners();
        steerLeftToggle.onValueChanged.RemoveAllListeners();

        if(scheduleMorningToggle != null) {
            scheduleMorningToggle.onValueChanged.RemoveAllListeners();
        }

        if(timeCycleToggle != null) {
            timeCycleToggle.onValueChanged.RemoveAllListeners();
        }

        if(driverPosition != null) {
            driverPosition.onValueChanged.RemoveAllListeners();
        }

        if(trafficDensityToggle != null) {
            foreach (var item in trafficDensityToggle)
            {
                item.onValueChanged.RemoveAllListeners();
            }
        }

        if(leftRearviewToggle != null) {
            leftRearviewToggle.onValueChanged.RemoveAllListeners();
        }

        if(rightRearviewToggle != null) {
            rightRearviewToggle.onValueChanged.RemoveAllListeners();
        }

        if(CloseButton != null) {
            CloseButton.onClick.RemoveAllListeners();
        }

        // Assigns the edited settings back to the player and saves them.
        if(_playerSetting != null) {
            GameController.Instance.player.settings = _playerSetting;
            if(GameController.Instance.player != null)
                GameController.Instance.player.settings.Save();
        }

        // The presence of the title screen controller decides whether gameplay resumes or the
        // title screen state is restored.
        if(TitleScreenController.Instance == null) {
            GameController.Instance.GameState = GameState.ON_GOING;
        } else {
            GameController.Instance.GameState = GameState.NOT_STARTED;
        }
        
        if(GameController.Instance.GameState == GameState.ON_GOING) {
            GameController.Instance.uiController.ApplyPlayerSettings();
        } else {
            // Always apply selected graphic level
            QualitySettings.SetQualityLevel(GameController.Instance.player.settings.graphic);
        }
        
        
        
    }

    /// <summary>
    /// The float slider value is truncated to int, e.g. 7.6 becomes 7.
    /// </summary>
    private void OnSensitivityChange(float value) {
        _playerSetting.steerSensitivity = (int) value;
    }

    /// <summary>
    /// Stores the level and raises GraphicQualityChanged so listeners elsewhere can react.
    /// </summary>
    public void OnQualityChange(int value) {
        _playerSetting.graphic = value;
        EventManager.TriggerEvent<GameplayEvent.GraphicQualityChanged>(new GameplayEvent.GraphicQualityChanged(value));
    }
    /// <summary>
    /// Light and shadow levels are stored and applied immediately through GameShaders.
    /// </summary>
    public void OnLightQualityChange(int value) {
        _playerSetting.shadersQuality = value;
        GameShaders.SetShadersQuality(value);
    }
    public void OnShadowsQualityChange(int value) {
        _playerSetting.shadowsQuality = value;
        GameShaders.SetShadowsQuality(value);
    }

    public void OnSteerTypeChange(string id) {
        _playerSetting.steerID = id;
    }

    /// <summary>
    /// Loads each stored value into its control. The player's settings must already exist, and the
    /// stored steer ID must resolve through Database.GetSteer.
    /// </summary>
    public void GetPlayerSettings() {
        _playerSetting = GameController.Instance.player.settings;
        _selectedSteer = Database.GetSteer(_playerSetting.steerID);
        // The steer mode, cast to int, is used as a child index, so the group's children must be
        // ordered like the mode values.
        steerTypeToggleGroup.transform.GetChild((int) _selectedSteer.mode).gameObject.GetComponent<Toggle>().isOn = true;
        sensitivitySlider.value = _playerSetting.steerSensitivity;
        // Called directly because assigning a value equal to the slider's current one raises no
        // onValueChanged.
        OnSensitivityChange(sensitivitySlider.value);
        
        steerLeftToggle.isOn = _playerSetting.steerLeft;
        steerRightToggle.isOn = !_playerSetting.steerLeft;
        if(scheduleMorningToggle != null) {
            scheduleMorningToggle.isOn = _playerSetting.morningSchedule;
        }
        if(scheduleNightToggle != null) {
            scheduleNightToggle.isOn = !_playerSetting.morningSchedule;
        }
        if(timeCycleToggle!=null) {
            timeCycleToggle.isOn = _playerSetting.timeCycle;
        }

        
        // Toggles are looked up by name, e.g. graphic level 2 selects the child "Toggle2". If no
        // child has that name, Find returns null and this line throws.
        graphicToggleGroup.transform.Find("Toggle" + _playerSetting.graphic).gameObject.GetComponent<Toggle>().isOn = true;
        lightToggleGroup.transform.Find("Toggle" + _playerSetting.shadersQuality).gameObject.GetComponent<Toggle>().isOn = true;
        shadowsToggleGroup.transform.Find("Toggle" + _playerSetting.shadowsQuality).gameObject.GetComponent<Toggle>().isOn = true;

        // Must be set before driverPosition.value, because assigning the value runs the listener
        // that writes to _busPref and moves the camera.
        _busPref = _playerSetting.busPreferences.Get(GameController.Instance.player.selectedBusID);
        // Bus Driver Position
        if(driverPosition!=null) {
            driverPosition.value = _busPref.driverHPosAdj;
        }
        // Traffic Density
        if(trafficDensityToggle != null) {
            // Turns on the toggle at the stored index. An index outside the array leaves every
            // toggle unchanged.
            for (int i = 0; i < trafficDensityToggle.Length; i++)
            {
                if(_playerSetting.trafficDensity == i) {
                    trafficDensityToggle[i].isOn = true;
                    break;
                }
            }
        }

        // Rearview Setting
        if(leftRearviewToggle != null) {
            leftRearviewToggle.isOn = _playerSetting.leftRearView;
        }
        if(rightRearviewToggle != null) {
            rightRearviewToggle.isOn = _playerSetting.rightRearView;
        }
    }

    /// <summary>
    /// The navigator is set up before activation, which triggers OnEnable.
    /// </summary>
    public override void Show() {
        Holder.SetupNavigator(MenusHolder.NavigatorType.Back);
        gameObject.SetActive(true);
    }
    public override void Hide() {
        gameObject.SetActive(false);
    }

    void OnCloseButtonClick() {
        Holder.Goback();
    }

}
