// Stand-in for PUN classic's PhotonNetwork and NetworkingPeer: the client calls, answered by the in-process stand-in server.
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>The parts of PUN's connection that the game reads (internal in PUN classic, public here).</summary>
public class NetworkingPeer
{
    public int DisconnectTimeout { get; set; } = 10000;

    /// <summary>Every reply comes on the next frame of the stand-in, 1/60 s after the request.</summary>
    public int RoundTripTime => (int)System.Math.Round(1000.0 / 60.0);

    public PhotonView GetPhotonView(int viewID)
    {
        return PhotonServer.GetView(viewID);
    }
}

/// <summary>PUN's static API: connection, lobbies, rooms, players and view ids.</summary>
public static class PhotonNetwork
{
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static NetworkingPeer networkingPeer = new NetworkingPeer();
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static AuthenticationValues AuthValues { get; set; }

    public static PhotonPlayer player => PhotonServer.Local;

    public static string playerName
    {
        get { return player.NickName; }
        set { player.NickName = value; }
    }

    public static CloudRegionCode CloudRegion => PhotonServer.Region;
    public static bool connecting => PhotonServer.State == PhotonServer.ClientState.Connecting && PhotonServer.InitialConnect;
    public static bool connected => PhotonServer.State >= PhotonServer.ClientState.Authenticating && PhotonServer.State <= PhotonServer.ClientState.Leaving;
    public static bool connectedAndReady => PhotonServer.State == PhotonServer.ClientState.Master || PhotonServer.State == PhotonServer.ClientState.Joined;
    public static bool insideLobby => PhotonServer.InsideLobby;
    public static bool inRoom => PhotonServer.State == PhotonServer.ClientState.Joined;
    public static Room room => PhotonServer.CurrentRoom;
    public static bool isMasterClient => inRoom && player.IsMasterClient;
    public static PhotonPlayer masterClient => room == null ? null : PhotonServer.FindPlayer(room.MasterClientId);
    public static PhotonPlayer[] playerList => room == null ? new[] { player } : room.Players.ToArray();
    public static int countOfPlayers => PhotonServer.Rooms().Sum(r => r.Active.Count(p => !p.IsLocal)) + (connected ? 1 : 0);

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        if (region == CloudRegionCode.none)
        {
            UnityEngine.Debug.LogError("ConnectToRegion() failed. No region given.");
            return false;
        }
        return PhotonServer.Connect(region, gameVersion, true);
    }

    /// <summary>Every region of the stand-in answers equally fast, so the first one PUN pings (eu) is the best.</summary>
    public static bool ConnectToBestCloudServer(string gameVersion)
    {
        return PhotonServer.Connect(CloudRegionCode.eu, gameVersion, true);
    }

    public static bool Reconnect()
    {
        return PhotonServer.Reconnect();
    }

    public static void Disconnect()
    {
        PhotonServer.Disconnect();
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return PhotonServer.CreateRoom(roomName, roomOptions, typedLobby);
    }

    public static bool JoinRoom(string roomName)
    {
        return PhotonServer.JoinRoom(roomName, false);
    }

    public static bool ReJoinRoom(string roomName)
    {
        return PhotonServer.JoinRoom(roomName, true);
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter)
    {
        return PhotonServer.JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers, typedLobby, sqlLobbyFilter);
    }

    /// <summary>Leaves the room; with becomeInactive (and a room PlayerTtl) the player stays there inactive and may rejoin.</summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        return PhotonServer.LeaveRoom(becomeInactive);
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        return PhotonServer.JoinLobby(typedLobby);
    }

    public static bool LeaveLobby()
    {
        return PhotonServer.LeaveLobby();
    }

    public static RoomInfo[] GetRoomList()
    {
        return PhotonServer.RoomList.ToArray();
    }

    /// <summary>Asks for the rooms of an SQL lobby that match the filter; they arrive with OnReceivedRoomListUpdate.</summary>
    public static bool GetCustomRoomList(TypedLobby typedLobby, string sqlLobbyFilter)
    {
        return PhotonServer.GetCustomRoomList(typedLobby, sqlLobbyFilter);
    }

    public static int GetPing()
    {
        return networkingPeer.RoundTripTime;
    }

    public static int AllocateViewID()
    {
        return PhotonServer.AllocateViewID();
    }
}
