// Stand-in for PUN classic's small types: Hashtable, codes, regions, lobbies, authentication values and server settings.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public enum ConnectionProtocol : byte { Udp = 0 }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }
}

/// <summary>Error codes of the Photon server's operation responses.</summary>
public class ErrorCode
{
    public const int GameIdAlreadyExists = 32766;
    public const int GameFull = 32765;
    public const int GameClosed = 32764;
    public const int NoRandomMatchFound = 32760;
    public const int GameDoesNotExist = 32758;
    public const int AuthenticationTicketExpired = 32753;
    public const int JoinFailedFoundInactiveJoiner = 32749;
    public const int JoinFailedWithRejoinerNotFound = 32748;
    public const int JoinFailedFoundActiveJoiner = 32746;
}

public enum DisconnectCause
{
    DisconnectByClientTimeout = 1040,
    DisconnectByServerTimeout = 1041,
    DisconnectByServerLogic = 1043,
    InvalidRegion = 32756,
    InvalidAuthentication = 32767
}

public enum CloudRegionCode
{
    eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12
}

public enum CustomAuthenticationType : byte { Custom = 0, None = byte.MaxValue }

/// <summary>What the client sends to authenticate; custom authentication passes its parameters to the auth service.</summary>
public class AuthenticationValues
{
    internal readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();

    public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;
    public string UserId { get; set; }

    public virtual void AddAuthParameter(string key, string value)
    {
        Parameters[key] = value;
    }
}

public enum LobbyType : byte { Default = 0, SqlLobby = 2 }

/// <summary>A lobby by name and type; an empty name means "the lobby the client is in, else the default lobby".</summary>
public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();

    public string Name { get; set; } = string.Empty;
    public LobbyType Type { get; set; }

    internal bool IsDefault => string.IsNullOrEmpty(Name);
}

public enum MatchmakingMode : byte { FillRoom = 0 }

/// <summary>The options a room is created with.</summary>
public class RoomOptions
{
    public byte MaxPlayers { get; set; }
    public int PlayerTtl { get; set; }
    public int EmptyRoomTtl { get; set; }
    public bool PublishUserId { get; set; }
    public ExitGames.Client.Photon.Hashtable CustomRoomProperties { get; set; }
    public string[] CustomRoomPropertiesForLobby { get; set; } = new string[0];
}

/// <summary>The project's PhotonServerSettings: the application ids the clients send (the stand-in server sits in this process).</summary>
public class ServerSettings
{
    public string AppID = "pun-stand-in";
    public string ChatAppID = "chat-stand-in";
}
