public class MultiplayerConst
{
	// PHOTON PLAYER PROPERTY

	//custom game properties
	public const string IntPlayerTicketCount = "IntPlayerTicketCount";

	//Used for validating player's time
	public const string LongPlayStartTime = "LongPlayStartTime";

  	// BUS ONLINE CUSTOM PROPERTIES

  	public const string StrUserId = "suid"; // DB User id

  	public const string IntPing = "ping"; // user's ping value

  	public const string IntMasterPing = "mpng"; // room master's ping / Master Client

  	public const string StrRoomOwnerUserId = "ownr";

  	public const string StrRoomOwnerNickName = "ownk";

  	public const string StrRoomPassword = "pass";

  	public const string BoolReady = "rdy";

  	public const string BoolHasLivery = "b_lvry";

  	// photon defined key, only for game lobby scene to handle maxplayercount update 
  	public const string IntMaxPlayerCount = "maxplyrcount"; // photon's defined key

  	// BUS ONLINE CUSTOM ROOM PROPERTIES

  	public const string QStrRoomName = "C0"; 

  	public const string QStrSourceCity = "C1"; 

  	public const string QStrDestinationCity = "C2"; 

  	public const string QIntGameMode = "C3"; 

  	public const string QIntRoomType = "C4"; 

  	// BUS ONLINE CHANNEL

  	public const int BOPlayerQueuerViewId = 2;

  	public const int TimeOfDayPhotonViewId = 5;
}
