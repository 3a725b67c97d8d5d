/*
 * Connects the player to Photon with a token issued by PlayFab, then creates, joins or randomly
 * matches rooms, and passes Photon callbacks on to public delegate fields that other code
 * subscribes to. A connection starts with ConnectPhotonServerRegion or ConnectPhotonBestServer,
 * moves through RequestPhotonToken to PlayFab, and ends in AuthenticateWithPhoton. That method
 * sets the auth values, player name, send rates and a player property before it connects.
 * CreateRoom keeps a copy of each request in tbcRequest, so the create-failed callback can retry
 * under a changed name, and JoinRandomRoom falls back to CreateRandomRoom on one failure code. The
 * inLobby and inRoom flags are set only by callbacks and are polled by the mock-room coroutine,
 * while the debug flags in Update apply one-shot changes to the current room.
 */
using System.Collections.Generic;
using BusSimulator.Modules;
using static BusSimulator.Modules.MultiplayerMode;
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

using Random = UnityEngine.Random;

[AddComponentMenu("ROOM_MANAGER")]
public class BOMultiplayerAuth : Photon.PunBehaviour
{
   /// <summary>
   /// Backing field for Instance, filled either when another script assigns it or on the first
   /// getter call.
   /// </summary>
   public static BOMultiplayerAuth _Instance;
   /// <summary>
   /// Holds the last token received from PlayFab; it is stored before the PlayFabId check, so it is
   /// set even when that check stops authentication.
   /// </summary>
   public string PhotonCustomAuthenticationToken;
   /// <summary>
   /// Captured in RequestPhotonToken and read later by AuthenticateWithPhoton when the asynchronous
   /// token reply arrives.
   /// </summary>
   private string playfabId;

   /// <summary>
   /// Only read when isRequestBestServer is false, in which case the connection goes to this
   /// region.
   /// </summary>
   private CloudRegionCode targetRegionCode;
   /// <summary>
   /// Word pool for GenerateRandomRoomName, which picks three entries with repeats allowed.
   /// </summary>
   private string[] randomRoomNames = new string[]
   {
      "Kernet",
      "Bussid",
      "Telolet",
      "Om",
      "Tarik",
      "Supir",
      "Simpang",
      "Setoran",
      "Livery",
      "Ganteng",
      "Cakep",
      "Cantik",
   };
   /// <summary>
   /// Copy of the most recent create request, always stored with isRetry false;
   /// OnPhotonCreateRoomFailed edits its name and sends it back through CreateRoom.
   /// </summary>
   private CreateRoomRequest tbcRequest = new CreateRoomRequest(); //to be created

   public static BOMultiplayerAuth Instance
   {
      get
      {
         // FindObjectOfType searches the loaded scene only when nothing is cached, and it returns
         // null if no such component exists; the getter never creates one.
         if (_Instance == null) _Instance = FindObjectOfType<BOMultiplayerAuth>();
         return _Instance;
      }
   }

   /// <summary>
   /// Applied only on a first attempt, so a retried name can grow past it: a 25-character name
   /// becomes 27 characters after one "-2" suffix.
   /// </summary>
   private const int maxRoomNameCharLength = 25;

   //DEBUG
   public bool doMockupRoom = false;

   /// <summary>
   /// When set, Update writes srcCityUpdate and dstCityUpdate into the room's C1 and C2 properties
   /// once, then clears the flag.
   /// </summary>
   public bool doUpdateRoom = false;

   public bool doHideRoom = false;
   public bool doShowRoom = false;

   public bool doCloseRoom = false;
   public bool doOpenRoom = false;

   /// <summary>
   /// Input for CreateRoom; isRetry true means the name has already been truncated and the password
   /// already hashed, so neither step runs again.
   /// </summary>
   public class CreateRoomRequest
   {
      public string roomName;
      public int maxPlayerInRoom;
      public string sourceCity;
      public string destinationCity;
      public string roomOwnerUserId;
      public string roomOwnerNickName;
      public MultiplayerGameMode gameMode;
      public RoomType roomType;
      public string password;

      public bool isRetry;
   }

   /// <summary>
   /// Stored in room property C4; JoinRandomRoom filters on the numeric value of OPEN.
   /// </summary>
   public enum RoomType
   {
      OPEN,
      LOCKED
   }

   private bool inRoom = false;
   private bool inLobby = false;
   private bool isRetryCreateRoom = false;
   /// <summary>
   /// Chooses between ConnectToBestCloudServer and ConnectToRegion once the token arrives.
   /// </summary>
   private bool isRequestBestServer = false;

   /// <summary>
   /// Mirrors the most recent ShowLoading event through OnShowLoading.
   /// </summary>
   public bool isLoading;
   /// <summary>
   /// Set true on connecting and on joining a room, and false on disconnecting; exposed read-only
   /// through IsConnected.
   /// </summary>
   private bool isConnected = false;

   /// <summary>
   /// Default city codes sent by the doUpdateRoom debug action.
   /// </summary>
   public string srcCityUpdate = "JKT";
   public string dstCityUpdate = "BDG";

   public bool IsConnected
   {
      get { return isConnected; }
   }

   /// <summary>
   /// Subscribes to the loading event; OnDestroy removes the same listener so the event manager
   /// does not keep calling a destroyed component.
   /// </summary>
   private void Start()
   {
      EventManager.AddListener<UIEvent.ShowLoading>(OnShowLoading);
   }

   private void OnDestroy()
   {
      EventManager.RemoveListener<UIEvent.ShowLoading>(OnShowLoading);
   }

   /// <summary>
   /// Each flag is cleared before its action runs, so setting a flag in the inspector triggers
   /// exactly one call. The room actions read PhotonNetwork.room directly and need the client to be
   /// in a room.
   /// </summary>
   private void Update()
   {
      if (doMockupRoom)
      {
         doMockupRoom = false;
         StartCoroutine(IEMockupRoom());
      }

      if (doUpdateRoom)
      {
         doUpdateRoom = false;
         Hashtable setVal = new Hashtable()
         {
            {"C1", srcCityUpdate}, {"C2", dstCityUpdate}
         };
         PhotonNetwork.room.SetCustomProperties(setVal);
      }

      if (doHideRoom)
      {
         doHideRoom = false;
         PhotonNetwork.room.IsVisible = false;
      }
      if (doShowRoom)
      {
         doShowRoom = false;
         PhotonNetwork.room.IsVisible = true;
      }

      if (doOpenRoom)
      {
         doOpenRoom = false;
         PhotonNetwork.room.IsOpen = true;
      }

      if (doCloseRoom)
      {
         doCloseRoom = false;
         PhotonNetwork.room.IsOpen = false;
      }
   }

   private void OnApplicationQuit()
   {
      // Disconnects on quit so the session is closed while the application shuts down.
      PhotonNetwork.Disconnect();
   }

   /// <summary>
   /// Creates 20 rooms one after another for testing. Names run from "abcdefg1234567890ab0" (20
   /// characters) to "...ab19" (21 characters), under the 25-character limit.
   /// </summary>
   private System.Collections.IEnumerator IEMockupRoom()
   {
      for (int i = 0; i < 20; i++)
      {
         yield return new WaitWhile(() => { return !inLobby; });
         CreateRoomRequest req = new CreateRoomRequest();

         req.roomName = "abcdefg1234567890ab" + i;
         req.maxPlayerInRoom = 4;
         req.roomOwnerUserId = PhotonNetwork.player.UserId;
         req.roomOwnerNickName = PhotonNetwork.player.NickName;
         req.sourceCity = "SMG";
         req.destinationCity = "CBN";
         req.gameMode = MultiplayerGameMode.HAPPY_CONVOY;

         CreateRoom(req);

         yield return new WaitWhile(() => { return !inRoom; });

         PhotonNetwork.LeaveRoom();

         // Waits until the client has left the room and is back in the lobby, so the next loop's
         // lobby wait does not pass on state left over from this room.
         yield return new WaitWhile(() => { return inRoom || !inLobby; });
      }
   }

   /// <summary>
   /// Records the chosen region and clears the best-server mode before the token request; the
   /// region is used once the token arrives.
   /// </summary>
   public void ConnectPhotonServerRegion(CloudRegionCode regionCode)
   {
      isRequestBestServer = false;
      targetRegionCode = regionCode;
      RequestPhotonToken();
   }

   public void ConnectPhotonBestServer()
   {
      isRequestBestServer = true;
      RequestPhotonToken();
   }

   /// <summary>
   /// Returns early when already connected, so a second connect call does not authenticate again.
   /// The mode and region set by the caller still stay stored.
   /// </summary>
   private void RequestPhotonToken()
   {
      if (PhotonNetwork.connected)
      {
         return;
      }

      // Read before the asynchronous call so the callback has the id without going back to
      // GameController.
      playfabId = GameController.Instance.userAccountInfo.PlayFabId;

      PlayFabClientAPI.GetPhotonAuthenticationToken(new GetPhotonAuthenticationTokenRequest()
      {
         PhotonApplicationId = PhotonNetwork.PhotonServerSettings.AppID
      }, AuthenticateWithPhoton, OnPlayFabError);
   }

   /// <summary>
   /// Builds custom Photon auth values from the PlayFabId and the token, then connects. The auth
   /// values, name, send rates and player property are all set before the connect call. If
   /// playfabId is null it logs and stops without connecting.
   /// </summary>
   private void AuthenticateWithPhoton(GetPhotonAuthenticationTokenResult obj)
   {
      PhotonCustomAuthenticationToken = obj.PhotonCustomAuthenticationToken;
      AuthenticationValues authValues = new AuthenticationValues();
      authValues.AuthType = CustomAuthenticationType.Custom;
      if (playfabId == null)
      {
         Debug.LogError("PlayFabId was null");
         return;
      }

      authValues.AddAuthParameter("username", playfabId);
      authValues.AddAuthParameter("token", obj.PhotonCustomAuthenticationToken);
      PhotonNetwork.AuthValues = authValues;

      //default name
      string playerName = GameController.Instance.userAccountInfo.Username;
      if (playerName == null || playerName == string.Empty)
      {
         // Random.Range with integers excludes the upper bound, so guest names run from "user1000"
         // to "user9998", for example "user4821".
         string guestPlayerName = "user" + Random.Range(1000, 9999);
         PhotonNetwork.playerName = guestPlayerName;
      }
      else
      {
         PhotonNetwork.playerName = GameController.Instance.userAccountInfo.Username;
      }

      // Both send rates come from the multiplayer game config.
      PhotonNetwork.sendRate = GameController.Instance.database.gameConfig.multiplayer.photonSendRate;
      PhotonNetwork.sendRateOnSerialize = GameController.Instance.database.gameConfig.multiplayer.photonSendRateOnSerialize;
      
      // The player property "b_lvry" is true when BOImageHolder holds a resized texture; it is set
      // on the local player before connecting.
      bool bl = BOImageHolder.Instance.resizedTex != null;
      Hashtable propsToSet = new Hashtable()
      {
         {"b_lvry", bl}
      };
      PhotonNetwork.player.SetCustomProperties(propsToSet);

      if (isRequestBestServer)
      {
         // Application.version is passed as the Photon game version string for either connection
         // mode.
         PhotonNetwork.ConnectToBestCloudServer(Application.version);
      }
      else
      {
         PhotonNetwork.ConnectToRegion(targetRegionCode, Application.version);
      }
   }

   /// <summary>
   /// Logs the PlayFab error report and forwards the error to OnPFError subscribers, if any.
   /// </summary>
   private void OnPlayFabError(PlayFabError obj)
   {
      Debug.Log(obj.GenerateErrorReport());

      if (OnPFError != null)
         OnPFError(obj);
   }

   /// <summary>
   /// On a first attempt it cuts the name to 25 characters and replaces a non-empty password with
   /// its MD5 hash; retries skip both, so a hash is never hashed again. A non-empty password makes
   /// the room LOCKED, otherwise it is OPEN. An empty or null name is replaced with a random one.
   /// The request is then copied into tbcRequest for a possible retry.
   /// </summary>
   public void CreateRoom(CreateRoomRequest req)
   {
      if (!req.isRetry) //if first time
      {
         if (req.roomName != null && req.roomName.Length > maxRoomNameCharLength)
         {
            req.roomName = req.roomName.Substring(0, maxRoomNameCharLength);
         }

         if (req.password != null && req.password != string.Empty)
         {
            req.password = MD5Hasher.GetMd5Hash(req.password);
         }
      }

      RoomType type;
      if (req.password != null && req.password != string.Empty)
      {
         type = RoomType.LOCKED;
      }
      else
      {
         type = RoomType.OPEN;
      }

      if (req.roomName == null || req.roomName == string.Empty)
      {
         req.roomName = GenerateRandomRoomName();
      }

      tbcRequest = new CreateRoomRequest()
      {
         roomName = req.roomName,
         maxPlayerInRoom = req.maxPlayerInRoom,
         sourceCity = req.sourceCity,
         destinationCity = req.destinationCity,
         gameMode = req.gameMode,
         roomOwnerUserId = req.roomOwnerUserId,
         roomOwnerNickName = req.roomOwnerNickName,
         password = req.password,
         isRetry = false
      };

      Debug.Log("created room type:" + type);
      // The lobby list includes every custom key except "ownr", so lobby clients see the name,
      // cities, mode, type, owner nickname, creation ping and password hash, but not the owner
      // user id. "mpng" records the creator's ping at the moment of creation.
      RoomOptions options = new RoomOptions()
      {
         MaxPlayers = (byte) tbcRequest.maxPlayerInRoom,
         PlayerTtl = GameController.Instance.database.gameConfig.multiplayer.playerTimeToLeave,
         EmptyRoomTtl = GameController.Instance.database.gameConfig.multiplayer.emptyRoomTimeToLeave,
         PublishUserId = true, //need to set this so the userid is published in the custom room properties

         CustomRoomProperties = new Hashtable()
         {
            {"C0", req.roomName},
            {"C1", req.sourceCity},
            {"C2", req.destinationCity},
            {"C3", req.gameMode},
            {"C4", type},
            {"ownr", req.roomOwnerUserId},
            {"ownk", req.roomOwnerNickName},
            {"mpng", PhotonNetwork.GetPing()},
            {"pass", req.password},
         },

         //this is needed for reconstruction when round robin happens, since there's currently no other way to get it
         CustomRoomPropertiesForLobby = new string[]
         {
            "C0",
            "C1",
            "C2",
            "C3",
            "C4",
            "ownk",
            "mpng",
            "pass"
         }
      };

      PhotonNetwork.CreateRoom(tbcRequest.roomName, options, TypedLobby.Default);
   }

   /// <summary>
   /// Fills a request with a random name, the configured max player count, the local player as
   /// owner and two different random cities, then creates it through CreateRoom.
   /// </summary>
   private void CreateRandomRoom()
   {
      CreateRoomRequest req = new CreateRoomRequest()
      {
         roomName = GenerateRandomRoomName(),
         maxPlayerInRoom = GameController.Instance.database.gameConfig.multiplayer.maxPlayer,
         roomOwnerUserId = PhotonNetwork.player.UserId,
         roomOwnerNickName = PhotonNetwork.player.NickName,
         gameMode = MultiplayerGameMode.HAPPY_CONVOY //temp
      };
      string[] itinerary = GenerateRandomItinerary();
      req.sourceCity = itinerary[0];
      req.destinationCity = itinerary[1];
      CreateRoom(req);
   }

   private string GenerateRandomRoomName()
   {
      string retVal = string.Empty;
      for (int i = 0; i < 3; i++)
      {
         // Example: three word picks are joined and then a number from 0 to 99 is added, such as
         // the third word followed by "42".
         retVal += randomRoomNames[Random.Range(0, randomRoomNames.Length)];
      }
      retVal += Random.Range(0, 100).ToString();
      return retVal;
   }

   /// <summary>
   /// Draws a second index until it differs from the first, so source and destination are always
   /// different cities. The loop only ends if the city list has at least two entries.
   /// </summary>
   private string[] GenerateRandomItinerary()
   {
      int randCityIndex1 = Random.Range(0, GameController.Instance.database.cities.Length);
      int randCityIndex2 = 0;
      do
      {
         randCityIndex2 = Random.Range(0, GameController.Instance.database.cities.Length);
      } while (randCityIndex2 == randCityIndex1);

      string[] retVal = new string[2];
      retVal[0] = GameController.Instance.database.cities[randCityIndex1].id;
      retVal[1] = GameController.Instance.database.cities[randCityIndex2].id;

      return retVal;
   }

   /// <summary>
   /// Asks for a random room in the SQL lobby "MainLobby" that is OPEN and has the configured max
   /// player count, using FillRoom matchmaking. The SQL filter becomes "C4 == 0" because OPEN is
   /// the first enum member. A failure arrives in OnPhotonRandomJoinFailed.
   /// </summary>
   public void JoinRandomRoom()
   {
      Hashtable expectedCustomRoomProperties = new Hashtable()
      {
         {"C4", RoomType.OPEN}
      };
      int expectedMaxPlayer = GameController.Instance.database.gameConfig.multiplayer.maxPlayer;
      TypedLobby typedLobby = new TypedLobby();
      typedLobby.Name = "MainLobby";
      typedLobby.Type = LobbyType.SqlLobby;
      string sqlLobbyFilter = "C4 == " + (int) RoomType.OPEN; //for first online release, use this instead because it is not configurable setting
      PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties, (byte) expectedMaxPlayer, MatchmakingMode.FillRoom, typedLobby, sqlLobbyFilter);
   }

   /// <summary>
   /// Checks the cached room list unless checkInRoomList is false, shows the loading UI, and starts
   /// the join. The return value only says whether a join was attempted; the result arrives later
   /// in OnJoinedRoom or OnPhotonJoinRoomFailed.
   /// </summary>
   public bool JoinRoom(string roomName, bool checkInRoomList = true)
   {
      bool isRoomAvail = false;
      if (checkInRoomList)
      {
         isRoomAvail = IsRoomAvailable(roomName);
      }
      else
      {
         isRoomAvail = true;
      }

      if (isRoomAvail)
      {
         EventManager.TriggerEvent(new UIEvent.ShowLoading(true));
         PhotonNetwork.JoinRoom(roomName);
         return true;
      }
      else
      {
         Debug.LogError("ROOM DOESN'T EXIST");
         return false;
      }
   }

   /// <summary>
   /// Linear scan of the current room list for an exact, case-sensitive name match.
   /// </summary>
   private bool IsRoomAvailable(string roomName)
   {
      RoomInfo[] roomList = PhotonNetwork.GetRoomList();
      for (int i = 0; i < roomList.Length; i++)
      {
         if (roomList[i].Name == roomName)
         {
            return true;
         }
      }
      return false;
   }

   #region PHOTON_CALLBACK

   public override void OnConnectedToPhoton()
   {
      isConnected = true;
      // Sets the peer disconnect timeout to 10000 milliseconds after each connection.
      PhotonNetwork.networkingPeer.DisconnectTimeout = 10000;
      if (OnPConnectedToPhoton != null)
         OnPConnectedToPhoton();
   }

   public override void OnDisconnectedFromPhoton()
   {
      isConnected = false;
      if (OnPDisconnectedFromPhoton != null)
         OnPDisconnectedFromPhoton();
   }

   public override void OnConnectedToMaster()
   {
      if (OnPConnectedToMaster != null)
         OnPConnectedToMaster();
   }

   public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
   {
      // The boxed code must be a short for this cast. On a name clash the stored request gets "-2"
      // appended and is retried, so repeated clashes give "Room-2", then "Room-2-2". Any other
      // failure code is ignored.
      if ((short) codeAndMsg[0] == ErrorCode.GameIdAlreadyExists)
      {
         tbcRequest.roomName += "-2";
         tbcRequest.isRetry = true;
         CreateRoom(tbcRequest);
      }
   }

   public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
   {
      // Only when the code equals 32760 does it create a random room; other codes do nothing.
      if ((short) codeAndMsg[0] == 32760)
      {
         CreateRandomRoom();
      }
   }

   public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
   {
      if (OnPJoinRoomFailed != null)
         OnPJoinRoomFailed(codeAndMsg);
   }

   public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
   {
      // Only the client that has become master client writes "ownr" and "ownk", so the room is
      // updated by one client instead of by every member.
      if (PhotonNetwork.player.IsMasterClient) //update room if it's me
      {
         Room currentRoom = PhotonNetwork.room;
         Hashtable updatedProps = new Hashtable()
         {
            {"ownr", newMasterClient.UserId},
            {"ownk", newMasterClient.NickName},
         };
         currentRoom.SetCustomProperties(updatedProps);
      }

      if (OnPMasterClientSwitched != null)
         OnPMasterClientSwitched(newMasterClient);
   }

   public override void OnJoinedLobby()
   {
      inLobby = true;

      if (OnPJoinedLobby != null)
         OnPJoinedLobby();
   }

   /// <summary>
   /// Saves the joined room for the continue feature. It sets the multiplayer mode from C3 only
   /// when all of C0 to C4 are present.
   /// </summary>
   public override void OnJoinedRoom()
   {
      isConnected = true;
      inRoom = true;
      //save it to player prefs for "continue"
      BOContinue.SaveCurrentJoinedRoom();

      if (IsCurrentRoomCustomPropertiesComplete())
      {
         MultiplayerGameMode mod = (MultiplayerGameMode) PhotonNetwork.room.CustomProperties["C3"];
         GameMode.MULTIPLAYER_MODE.mode = mod;
      }

      if (OnPJoinedRoom != null)
         OnPJoinedRoom();
   }

   public override void OnLeftLobby()
   {
      inLobby = false;
      if (OnPLeftLobby != null)
         OnPLeftLobby();
   }

   public override void OnLeftRoom()
   {
      inRoom = false;
      if (OnPLeftRoom != null)
         OnPLeftRoom();
   }

   public override void OnReceivedRoomListUpdate()
   {
      if (OnPReceivedRoomListUpdate != null)
         OnPReceivedRoomListUpdate();
   }

   public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
   {
      if (OnPPlayerConnected != null)
         OnPPlayerConnected(newPlayer);
   }

   public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
   {
      if (OnPPlayerDisconnected != null)
         OnPPlayerDisconnected(otherPlayer);
   }

   public override void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
   {
      if (OnPPlayerActivityChanged != null)
         OnPPlayerActivityChanged(otherPlayer);
   }

   public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
   {
      if (OnPPlayerPropertiesChanged != null)
         OnPPlayerPropertiesChanged(playerAndUpdatedProps);
   }

   public override void OnCreatedRoom()
   {
      if (OnPCreatedRoom != null)
         OnPCreatedRoom();
   }

   public override void OnFailedToConnectToPhoton(DisconnectCause cause)
   {
      if (OnPFailedToConnectToPhoton != null)
         OnPFailedToConnectToPhoton(cause);
   }

   public override void OnConnectionFail(DisconnectCause cause)
   {
      if (OnPConnectionFail != null)
         OnPConnectionFail(cause);
   }

   public override void OnPhotonMaxCccuReached()
   {
      if (OnPMaxCccuReached != null)
         OnPMaxCccuReached();
   }

   #endregion

   #region CUSTOM_CALLBACKS

   public delegate void _OnPhotonEvent();
   public delegate void _OnPhotonPlayerEvent(PhotonPlayer newPlayer);
   public delegate void _OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps);
   public delegate void _OnPhotonJoinRoomFailed(object[] codeAndMsg);
   public delegate void _OnPhotonDisconnected(DisconnectCause cause);
   public delegate void _OnPFError(PlayFabError error);

   
   public _OnPhotonEvent OnPJoinedRoom;
   public _OnPhotonEvent OnPJoinedLobby;
   public _OnPhotonEvent OnPLeftRoom;
   public _OnPhotonEvent OnPLeftLobby;

   public _OnPhotonEvent OnPReceivedRoomListUpdate;

   public _OnPhotonEvent OnPConnectedToPhoton;
   public _OnPhotonEvent OnPConnectedToMaster;
   public _OnPhotonEvent OnPCreatedRoom;

   public _OnPhotonPlayerEvent OnPMasterClientSwitched;
   public _OnPhotonPlayerEvent OnPPlayerConnected;
   public _OnPhotonPlayerEvent OnPPlayerDisconnected;
   public _OnPhotonPlayerEvent OnPPlayerActivityChanged;
   public _OnPhotonPlayerPropertiesChanged OnPPlayerPropertiesChanged;
   public _OnPhotonJoinRoomFailed OnPJoinRoomFailed;

   //use when cannot connect to some region
   public _OnPhotonDisconnected OnPFailedToConnectToPhoton;
   public _OnPhotonDisconnected OnPConnectionFail;

   public _OnPhotonEvent OnPDisconnectedFromPhoton;
   public _OnPhotonEvent OnPMaxCccuReached;

   public _OnPFError OnPFError;

   /// <summary>
   /// Copies the event's show value into isLoading.
   /// </summary>
   private void OnShowLoading(UIEvent.ShowLoading eve)
   {
      if (eve.show)
      {
         isLoading = true;
      }
      else
      {
         isLoading = false;
      }
   }

   #endregion

   /// <summary>
   /// Checks only that the keys C0 to C4 exist, not their values, and stops at the first missing
   /// key.
   /// </summary>
   public bool IsCustomPropertiesComplete(RoomInfo roomInfo)
   {
      Hashtable customProps = roomInfo.CustomProperties;
      string[] propNames = new string[] {"C0", "C1", "C2", "C3", "C4"};
      int i = 0;
      bool complete = true;

      while (i < propNames.Length && complete)
      {
         if (!customProps.ContainsKey(propNames[i]))
         {
            complete = false;
         }

         i++;
      }

      return complete;
   }

   /// <summary>
   /// Passes PhotonNetwork.room, so the caller must be in a room.
   /// </summary>
   public bool IsCurrentRoomCustomPropertiesComplete()
   {
      return IsCustomPropertiesComplete(PhotonNetwork.room);
   }
}
