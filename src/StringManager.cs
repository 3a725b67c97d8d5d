/*
 * Collects string constants used as keys and names across the game. These include resource folder
 * prefixes, stored setting keys, player-data fields, rig-state names, passenger animation names,
 * scene folder names, environment names and multiplayer flags. TransactionNameManager holds two
 * transaction names alongside them. Because a stored value is found only by its exact key,
 * changing one of these strings leaves values saved under the old string unread.
 */
using ControlFreak2;

public class StringManager
{
    //RESOURCE FOLDER NAME
    public const string CustomSettingLiveryPath = "livery/";
    /// <summary>
    /// Like the livery path, this ends in a slash so a name can be appended directly.
    /// </summary>
    public const string CustomSettingHornPath = "horn/";

    //STORE SETTING STRING MANAGER
    public const string SettingGame = "sGameSetting";
    /// <summary>
    /// Setting keys share an s prefix, and several values differ from their constant names, so
    /// search by value when tracing stored data.
    /// </summary>
    public const string SettingSteerId = "sSteerId";
    public const string SettingSteerSensitivity = "sSensitivity";
    public const string SettingSteerLeft = "sSteerLeft"; // DEPRECATED SOON
    public const string SettingMorning = "sMorning";
    public const string SettingTimeCycle = "sTimeCycle";
    public const string SettingGraphic = "sGraphic";
    public const string SettingShaders = "sShaders";
    public const string SettingShadows = "sShadows";
    public const string SettingLivery = "sLiveries";
    public const string SettingBusPreference = "sBusPrefs";
    public const string SettingHorn = "sHorns";
    public const string SettingTrafficDensity = "sTrafficDensity";
    public const string SettingLeftRearView = "sLeftRearView";
    public const string SettingRightRearView = "sRightRearView";

    //PLAYER  STRING MANAGER
    public const string FacebookName = "FBname"; //DEPRECATED SOON
    public const string FacebookGender = "FBgender"; //DEPRECATED SOON
    public const string FacebookLocale = "FBlocale"; //DEPRECATED SOON
    public const string FacebookEmail = "FBemail"; //DEPRECATED SOON
    public const string FacebookBirthday = "FBbirthday"; //DEPRECATED SOON

    public const string PlayerName = "name";
    public const string PlayerCash = "cash";
    public const string PlayerGold = "gold";
    public const string PlayerBusId = "busId";
    public const string PlayerRoute = "RouteID";
    public const string PlayerOperator = "operator";
    public const string PlayerAccessories = "Accessories";
    /// <summary>
    /// A char rather than a string, so it can be passed straight to string.Split's char overloads
    /// when a joined accessory value is split.
    /// </summary>
    public const char PlayerAccessorySeparator = '-';

    // PLAYER RIG STATE STRING MANAGER
    public const string LiveryChanged = "liveryChanged";
    public const string RigStateEngine = "EngineState";
    public const string RigStateTouchZone = "TouchZone";

    //PASSENGER ANIMATION ENUM
    public const string PassengerAnimationIdleRandom = "idle_random";
    /// <summary>
    /// Used in place of an enum; each value is a plain string, so spelling and case must match
    /// exactly wherever it is read.
    /// </summary>
    public const string PassengerAnimationWaving = "waving";
    public const string PassengerAnimationWalkBlend = "walk_blend";
    public const string PassengerAnimationMoveSpeed = "moveSpeed";
    public const string PassengerAnimationGetOn = "getOn";
    public const string PassengerAnimationGetOff = "getOff";

    // SCENE GAMEOBJECT STRING MANAGER
    public const string GOTrafficCarsContainer = "TrafficCarsContainer";

    // SCENE FOLDER NAME
    public const string PreviewBusFolder = "PreviewBus";
    public const string BusFolder = "Bus";
    public const string TexturesFolder = "Textures";
    public const string SoundsFolder = "Sounds";

    // PLAYFAB CLOUDSCRIPT STRING MANAGER
    public const string PlayfabJoinHistory = "JoinHistory";

    // ENVIRONMENT NAME
    public const string NatureOne = "nature1";
    public const string NatureTwo = "nature2";
    public const string NatureThree = "nature3"; 

    //FIREBASE    
    public const string AdsGroup = "Iklan";
    public const string GameVersion = "GameVersion"; //DEPRECATED SOON

    //MULTIPLAYER    
    public const string MultiplayerConvoyDontRemindPay = "MultiplayerConvoyDontRemindPay";
    /// <summary>
    /// One key per multiplayer mode, so the two values are stored independently.
    /// </summary>
    public const string MultiplayerLodgerDontRemindPay = "MultiplayerLodgerDontRemindPay";

    //GAME GREEDY
    public const string GGMenuFloat = "MenuFloat";
    /// <summary>
    /// Each value is the constant's name without the GG prefix.
    /// </summary>
    public const string GGPauseFloat = "PauseFloat";
    public const string GGFreeFloat = "FreeFloat";
    public const string GGCareerFloat = "CareerFloat";
    public const string GGHUDFloat = "HUDFloat";
    public const string GGBillboardNative = "BillboardNative";
}

public class TransactionNameManager
{
	/// <summary>
	/// Each value is identical to its constant's name.
	/// </summary>
	public const string PlayMultiplayerConvoy = "PlayMultiplayerConvoy";
	public const string PlayMultiplayerLodger = "PlayMultiplayerLodger";
}
