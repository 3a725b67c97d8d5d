/*
 * Player game settings held in fields and persisted to PlayerPrefs under fixed keys. The
 * constructor and Reset fill in defaults, some of them chosen from device memory. Load reads every
 * key back, falls back to defaults for missing ones, writes the result straight back through Save,
 * and then applies the graphics, shader and shadow levels. Save writes every field, with the three
 * preference objects stored as JsonUtility JSON strings. Reset stores defaults but does not apply
 * any quality level.
 */
using UnityEngine;

namespace BusSimulator.Core
{
    public class GameSettings
    {
        /// <summary>
        /// The graphic setting holds one of these values and is passed straight to
        /// QualitySettings.SetQualityLevel as a quality-level index.
        /// </summary>
        public const int Low = 1;
        public const int Medium = 3;
        public const int High = 5;

        public string gameSetting;
        // steer
        public string steerID;
        public int steerSensitivity;
        public bool steerLeft;
        // time
        public bool morningSchedule;
        public bool timeCycle;
        // graphic settings
        public int graphic;
        public int shadersQuality;
        public int shadowsQuality;
        public int trafficDensity;
        // camera settings
        public bool leftRearView;
        public bool rightRearView;
        // bus preferences setting
        public BusLiveryData customLivery;
        public BusPreference busPreferences;
        public BusHornData customHorn;

        public GameSettings()
        {
            Initialize();
        }

        private void Initialize()
        {
            gameSetting = "Initialized";

            steerID = "SW";
            steerSensitivity = 50;
            steerLeft = true;

            morningSchedule = true;
            timeCycle = true;

            graphic = GetDefaultGraphicsQuality();
            shadersQuality = 1;
            shadowsQuality = GetDefaultShadowQuality();
            leftRearView = true;
            rightRearView = true;

            customLivery = new BusLiveryData();
            busPreferences = new BusPreference();
            customHorn = new BusHornData();
            trafficDensity = 0;
        }

        private int GetDefaultGraphicsQuality()
        {
            // systemMemorySize is in megabytes. A 1024 MB device gets Low (1), and a 2048 MB
            // device gets Medium (3).
            return SystemInfo.systemMemorySize <= 1024 ? Low : Medium;
        }

        private int GetDefaultShadowQuality()
        {
            // A 2048 MB device gets shadow quality 0, and anything larger gets 1.
            return SystemInfo.systemMemorySize <= 2048 ? 0 : 1;
        }

        public void Load()
        {
            // Missing string keys read as an empty string, and missing int keys read as 0 (the
            // sensitivity as its default, 50). Bools use a default of 1, so absent flags come back true.
            this.gameSetting = PlayerPrefs.GetString("sGameSetting");

            this.steerID = PlayerPrefs.GetString("sSteerId");
            this.steerSensitivity = PlayerPrefs.GetInt("sSensitivity", 50);
            this.steerLeft = PlayerPrefs.GetInt("sSteerLeft", 1) == 1;

            this.morningSchedule = PlayerPrefs.GetInt("sMorning", 1) == 1;
            this.timeCycle = PlayerPrefs.GetInt("sTimeCycle", 1) == 1;

            // These three keys fall back to the memory-based defaults, so a first run picks the
            // same levels the constructor would.
            this.graphic = GetPlayerPrefsInt("sGraphic", GetDefaultGraphicsQuality());
            this.shadersQuality = GetPlayerPrefsInt("sShaders", 1);
            this.shadowsQuality = GetPlayerPrefsInt("sShadows", GetDefaultShadowQuality());
            this.trafficDensity = PlayerPrefs.GetInt("sTrafficDensity");

            this.leftRearView = PlayerPrefs.GetInt("sLeftRearView", 1) == 1;
            this.rightRearView = PlayerPrefs.GetInt("sRightRearView", 1) == 1;

            // The null checks keep the three preference objects non-null for later use and for the
            // Save call below.
            this.customLivery = JsonUtility.FromJson<BusLiveryData>(PlayerPrefs.GetString("sLiveries"));
            if (this.customLivery == null)
            {
                this.customLivery = new BusLiveryData();
            }

            this.busPreferences = JsonUtility.FromJson<BusPreference>(PlayerPrefs.GetString("sBusPrefs"));
            if (this.busPreferences == null)
            {
                this.busPreferences = new BusPreference();
            }

            this.customHorn = JsonUtility.FromJson<BusHornData>(PlayerPrefs.GetString("sHorns"));
            if (this.customHorn == null)
            {
                this.customHorn = new BusHornData();
            }

            // Saving right after loading writes every key, including defaults filled in for
            // missing ones, so later loads find them.
            this.Save();

            // The quality levels are applied only after the values are loaded and saved.
            QualitySettings.SetQualityLevel(this.graphic);
            GameShaders.SetShadersQuality(this.shadersQuality);
            GameShaders.SetShadowsQuality(this.shadowsQuality);
        }

        public void Save()
        {
            PlayerPrefs.SetString("sGameSetting", this.gameSetting);

            PlayerPrefs.SetString("sSteerId", this.steerID);
            PlayerPrefs.SetInt("sSensitivity", this.steerSensitivity);
            PlayerPrefs.SetInt("sSteerLeft", this.steerLeft ? 1 : 0);

            PlayerPrefs.SetInt("sMorning", this.morningSchedule ? 1 : 0);
            PlayerPrefs.SetInt("sTimeCycle", this.timeCycle ? 1 : 0);

            PlayerPrefs.SetInt("sGraphic", this.graphic);
            PlayerPrefs.SetInt("sShaders", this.shadersQuality);
            PlayerPrefs.SetInt("sShadows", this.shadowsQuality);

            PlayerPrefs.SetString("sLiveries", JsonUtility.ToJson(this.customLivery));
            PlayerPrefs.SetString("sBusPrefs", JsonUtility.ToJson(this.busPreferences));
            PlayerPrefs.SetString("sHorns", JsonUtility.ToJson(this.customHorn));
            PlayerPrefs.SetInt("sTrafficDensity", this.trafficDensity);
            PlayerPrefs.SetInt("sLeftRearView", this.leftRearView ? 1 : 0);
            PlayerPrefs.SetInt("sRightRearView", this.rightRearView ? 1 : 0);
        }

        /// <summary>
        /// This overwrites the stored preferences with the defaults but leaves the current quality
        /// levels as they are, unlike Load.
        /// </summary>
        public void Reset()
        {
            Initialize();
            Save();
        }

		private int GetPlayerPrefsInt(string id, int defaultValue)
		{
			// Using HasKey means a stored 0 is kept, while only an absent key falls back to
			// defaultValue.
			return PlayerPrefs.HasKey(id) ? PlayerPrefs.GetInt(id) : defaultValue;
		}
    }
}
