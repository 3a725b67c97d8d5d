// Stand-in for PUN classic's PhotonPlayer, RoomInfo and Room, kept by the in-process stand-in server.
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>A player: the local one, or another one a test added through PhotonStandIn.</summary>
public class PhotonPlayer
{
    string nickName = string.Empty;

    internal PhotonPlayer(bool isLocal, int id, string nickName)
    {
        IsLocal = isLocal;
        ID = id;
        this.nickName = nickName;
    }

    /// <summary>The actor number in the room; -1 for the local player outside a room.</summary>
    public int ID { get; internal set; }
    public bool IsLocal { get; }
    public string UserId { get; internal set; }
    public bool IsInactive { get; internal set; }
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();
    internal Room Room { get; set; }

    public string NickName
    {
        get { return nickName; }
        set { nickName = value; }
    }

    public bool IsMasterClient => Room != null && Room.MasterClientId == ID;

    /// <summary>Merges the properties (a null value removes its key); in a room everyone there hears of it.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null)
        {
            return;
        }
        PhotonServer.Merge(CustomProperties, propertiesToSet);
        if (Room != null)
        {
            PhotonServer.PlayerPropertiesChanged(this, propertiesToSet);
        }
    }

    public override string ToString()
    {
        return "#" + ID.ToString("00") + " '" + NickName + "'" + (IsInactive ? " (inactive)" : "") + (IsMasterClient ? " (master)" : "");
    }
}

/// <summary>A room as the lobby lists it: only the properties listed for the lobby.</summary>
public class RoomInfo
{
    protected internal bool isOpen = true;
    protected internal bool isVisible = true;
    protected internal int playerCount;

    public string Name { get; protected internal set; }
    public byte MaxPlayers { get; protected internal set; }
    public Hashtable CustomProperties { get; protected internal set; } = new Hashtable();
    public bool IsOpen => isOpen;
    public virtual int PlayerCount => playerCount;

    public override string ToString()
    {
        return "Room: '" + Name + "' " + (isVisible ? "visible" : "hidden") + "," + (isOpen ? "open" : "closed") + " " + MaxPlayers + " players: " + PlayerCount;
    }
}

/// <summary>A room on the stand-in server; PhotonNetwork.room is the one the local player is in.</summary>
public class Room : RoomInfo
{
    internal TypedLobby Lobby;
    internal string ServerKey;
    internal int PlayerTtl;
    internal int EmptyRoomTtl;
    internal string[] PropertiesListedInLobby = new string[0];
    internal int MasterClientId;
    internal int LastActorNumber;
    internal float EmptySince = -1f;
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    internal readonly List<PhotonServer.BufferedRpc> Buffer = new List<PhotonServer.BufferedRpc>();
    internal readonly Dictionary<PhotonPlayer, float> InactiveSince = new Dictionary<PhotonPlayer, float>();

    public new bool IsOpen
    {
        get { return isOpen; }
        set { isOpen = value; PhotonServer.RoomChanged(this); }
    }

    public bool IsVisible
    {
        get { return isVisible; }
        set { isVisible = value; PhotonServer.RoomChanged(this); }
    }

    public override int PlayerCount => Players.Count;

    internal bool CheckUserOnJoin => PlayerTtl != 0;
    internal IEnumerable<PhotonPlayer> Active => Players.Where(p => !p.IsInactive);

    /// <summary>Merges the properties (a null value removes its key); everyone in the room hears of it.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null)
        {
            return;
        }
        PhotonServer.Merge(CustomProperties, propertiesToSet);
        PhotonServer.RoomPropertiesChanged(this, propertiesToSet);
    }
}
