// Stand-in for the Photon cloud that PUN classic talks to: an in-process server of rooms per region, and the client's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Holds the rooms of every region and game version, and the local client's connection. Requests are answered on a
/// later frame (StandIn.Post); callbacks go by name to every MonoBehaviour, as PUN classic sends them.
/// </summary>
internal static class PhotonServer
{
    internal const int MaxViewIds = 1000;

    internal enum ClientState { Disconnected, Connecting, Authenticating, Master, Joining, Joined, Leaving, Disconnecting }

    internal class BufferedRpc
    {
        public int ViewId;
        public string Method;
        public object[] Args;
        public PhotonPlayer Sender;
        public int SenderId;
        public double Time;
    }

    static readonly Dictionary<string, List<Room>> servers = new Dictionary<string, List<Room>>();
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly HashSet<int> allocatedViewIds = new HashSet<int>();
    static string serverKey;
    static int session;
    static int anonymousUsers;
    static int generatedRooms;
    static bool ticking;
    static bool listPushPending;
    static float nextSerialize;
    static TypedLobby lobby = new TypedLobby();

    internal static ClientState State;
    internal static bool InitialConnect;
    internal static bool InsideLobby;
    internal static CloudRegionCode Region = CloudRegionCode.none;
    internal static Room CurrentRoom;
    internal static PhotonPlayer Local = new PhotonPlayer(true, -1, string.Empty);
    internal static List<RoomInfo> RoomList = new List<RoomInfo>();
    internal static Func<string, string, bool> CustomAuthentication = PlayFab.LocalServer.PlayFabServer.IsPhotonTokenValid;
    internal static readonly List<PhotonStandIn.SentRpc> Sent = new List<PhotonStandIn.SentRpc>();
    internal static readonly Dictionary<int, object[]> Written = new Dictionary<int, object[]>();

    static PhotonServer()
    {
        StandIn.OnReset += Reset;
    }

    static void Reset()
    {
        session++;
        servers.Clear();
        views.Clear();
        allocatedViewIds.Clear();
        serverKey = null;
        ticking = listPushPending = false;
        nextSerialize = 0;
        lobby = new TypedLobby();
        State = ClientState.Disconnected;
        InitialConnect = InsideLobby = false;
        Region = CloudRegionCode.none;
        CurrentRoom = null;
        Local = new PhotonPlayer(true, -1, string.Empty);
        RoomList = new List<RoomInfo>();
        Sent.Clear();
        Written.Clear();
        PhotonNetwork.AuthValues = null;
        PhotonNetwork.PhotonServerSettings = new ServerSettings();
        PhotonNetwork.networkingPeer = new NetworkingPeer();
        PhotonNetwork.sendRate = 20;
        PhotonNetwork.sendRateOnSerialize = 10;
    }

    static float Now => Time.unscaledTime;

    /// <summary>Runs a reply on the next frame, unless the connection it belongs to has ended.</summary>
    static void Later(Action action)
    {
        int s = session;
        StandIn.Post(() => { if (s == session) action(); });
    }

    /// <summary>Runs a room event on the next frame, if the local client is still in that room then.</summary>
    static void ToRoom(Room room, Action action)
    {
        Later(() => { if (Local.Room == room && State == ClientState.Joined) action(); });
    }

    /// <summary>Calls a PUN callback by name on every MonoBehaviour that has it, as SendMessage does.</summary>
    internal static void Send(string callback, params object[] args)
    {
        object arg = args.Length == 1 ? args[0] : null;
        foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            if (behaviour == null)
            {
                continue;
            }
            MethodInfo method = FindMethod(behaviour.GetType(), callback, m => m.GetParameters().Length == 0 || (m.GetParameters().Length == 1 && Fits(m.GetParameters()[0].ParameterType, arg)));
            if (method != null)
            {
                Invoke(method, behaviour, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }
    }

    static MethodInfo FindMethod(Type type, string name, Func<MethodInfo, bool> fits)
    {
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name == name && fits(m))
                {
                    return m;
                }
            }
        }
        return null;
    }

    static bool Fits(Type parameter, object arg)
    {
        if (arg == null)
        {
            return !parameter.IsValueType || Nullable.GetUnderlyingType(parameter) != null;
        }
        return parameter.IsInstanceOfType(arg) || (parameter.IsEnum && Enum.GetUnderlyingType(parameter) == arg.GetType());
    }

    static void Invoke(MethodInfo method, object target, object[] args)
    {
        try
        {
            method.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    internal static void Merge(Hashtable target, Hashtable properties)
    {
        foreach (var pair in properties)
        {
            if (!(pair.Key is string))
            {
                continue;
            }
            if (pair.Value == null)
            {
                target.Remove(pair.Key);
            }
            else
            {
                target[pair.Key] = pair.Value;
            }
        }
    }

    static Hashtable Copy(Hashtable source)
    {
        var copy = new Hashtable();
        if (source != null)
        {
            foreach (var pair in source)
            {
                copy[pair.Key] = pair.Value;
            }
        }
        return copy;
    }

    #region Connection

    internal static List<Room> Rooms()
    {
        List<Room> rooms;
        if (serverKey == null)
        {
            return new List<Room>();
        }
        if (!servers.TryGetValue(serverKey, out rooms))
        {
            servers[serverKey] = rooms = new List<Room>();
        }
        return rooms;
    }

    internal static bool Connect(CloudRegionCode region, string gameVersion, bool initial)
    {
        if (State != ClientState.Disconnected)
        {
            Debug.LogWarning("Connect() failed. Can only connect while in state 'Disconnected'. Current state: " + State);
            return false;
        }
        if (initial)
        {
            Region = region;
            serverKey = region + "/" + gameVersion;
        }
        InitialConnect = initial;
        State = ClientState.Connecting;
        session++;
        Later(() =>
        {
            State = ClientState.Authenticating;
            if (InitialConnect)
            {
                InitialConnect = false;
                Send("OnConnectedToPhoton");
            }
            Later(() => Authenticate(initial));
        });
        StartTicking();
        return true;
    }

    internal static bool Reconnect()
    {
        if (serverKey == null)
        {
            Debug.LogWarning("Reconnect() failed. It seems the client wasn't connected before?! Current state: " + State);
            return false;
        }
        return Connect(Region, null, false);
    }

    /// <summary>Custom authentication hands the "username" and "token" parameters to the auth service; the user id is the username.</summary>
    static void Authenticate(bool initial)
    {
        if (initial)
        {
            AuthenticationValues values = PhotonNetwork.AuthValues;
            string userId = values == null ? null : values.UserId;
            if (values != null && values.AuthType == CustomAuthenticationType.Custom)
            {
                string username, token;
                values.Parameters.TryGetValue("username", out username);
                values.Parameters.TryGetValue("token", out token);
                // The token is checked in process through the CustomAuthentication delegate, with
                // no web request. Photon's cloud instead forwards the parameters to the auth
                // service URL set up for the application and acts on its answer.
                if (CustomAuthentication != null && !CustomAuthentication(username, token))
                {
                    Send("OnCustomAuthenticationFailed", "Custom authentication failed (the auth service rejected the token).");
                    Disconnected();
                    return;
                }
                userId = userId ?? username;
            }
            Local.UserId = userId ?? Local.UserId ?? "anonymous-" + (++anonymousUsers);
            if (values != null)
            {
                values.UserId = Local.UserId;
            }
        }
        State = ClientState.Master;
        // This stub always answers with OnConnectedToMaster and never joins a lobby by itself. PUN
        // classic with PhotonNetwork.autoJoinLobby set, which is its default, joins the default
        // lobby after reaching the master server and calls OnJoinedLobby instead.
        Send("OnConnectedToMaster");
    }

    internal static void Disconnect()
    {
        if (State == ClientState.Disconnected || State == ClientState.Disconnecting)
        {
            return;
        }
        EndConnection(null);
    }

    /// <summary>The connection ends: the server keeps a player who was in a room there inactive (when the room has a PlayerTtl).</summary>
    internal static void EndConnection(DisconnectCause? cause)
    {
        bool initial = State == ClientState.Connecting && InitialConnect;
        if (Local.Room != null)
        {
            RemoveActor(Local.Room, Local, true);
        }
        session++;
        State = ClientState.Disconnecting;
        listPushPending = false;
        Later(() =>
        {
            if (cause.HasValue)
            {
                Send(initial ? "OnFailedToConnectToPhoton" : "OnConnectionFail", cause.Value);
            }
            Disconnected();
        });
    }

    static void Disconnected()
    {
        if (CurrentRoom != null)
        {
            LeftRoomCleanup();
        }
        LeftLobbyCleanup();
        State = ClientState.Disconnected;
        InitialConnect = false;
        Send("OnDisconnectedFromPhoton");
    }

    static void LeftRoomCleanup()
    {
        CurrentRoom = null;
        Local.ID = -1;
        allocatedViewIds.Clear();
        RoomList = new List<RoomInfo>();
        Send("OnLeftRoom");
    }

    static void LeftLobbyCleanup()
    {
        RoomList = new List<RoomInfo>();
        if (InsideLobby)
        {
            InsideLobby = false;
            Send("OnLeftLobby");
        }
    }

    static void StartTicking()
    {
        if (ticking)
        {
            return;
        }
        ticking = true;
        StandIn.Post(Tick);
    }

    /// <summary>Each frame while connected: expire inactive players and empty rooms, and send OnPhotonSerializeView at sendRateOnSerialize.</summary>
    static void Tick()
    {
        if (State == ClientState.Disconnected || !ticking)
        {
            ticking = false;
            return;
        }
        Sweep();
        if (State == ClientState.Joined && Now >= nextSerialize)
        {
            nextSerialize = Now + 1f / Math.Max(1, PhotonNetwork.sendRateOnSerialize);
            SerializeViews();
        }
        StandIn.Post(Tick);
    }

    #endregion

    #region Lobby and rooms

    static bool OnMaster(string operation)
    {
        if (State == ClientState.Master)
        {
            return true;
        }
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    static bool SameLobby(TypedLobby a, TypedLobby b)
    {
        return (a.Name ?? string.Empty) == (b.Name ?? string.Empty) && a.Type == b.Type;
    }

    /// <summary>A lobby named in a request; none (or the default one) means the lobby the client is in, else the default lobby.</summary>
    static TypedLobby Resolve(TypedLobby typedLobby)
    {
        if (typedLobby != null && !typedLobby.IsDefault)
        {
            return new TypedLobby { Name = typedLobby.Name, Type = typedLobby.Type };
        }
        return InsideLobby ? lobby : new TypedLobby();
    }

    static Hashtable LobbyProperties(Room room)
    {
        var properties = new Hashtable();
        foreach (string key in room.PropertiesListedInLobby)
        {
            if (room.CustomProperties.ContainsKey(key))
            {
                properties[key] = room.CustomProperties[key];
            }
        }
        return properties;
    }

    static RoomInfo Listed(Room room)
    {
        return new RoomInfo
        {
            Name = room.Name,
            MaxPlayers = room.MaxPlayers,
            CustomProperties = LobbyProperties(room),
            isOpen = room.isOpen,
            isVisible = room.isVisible,
            playerCount = room.Players.Count
        };
    }

    static IEnumerable<Room> InLobby(TypedLobby typedLobby)
    {
        return Rooms().Where(r => SameLobby(r.Lobby, typedLobby) && r.isVisible);
    }

    internal static bool JoinLobby(TypedLobby typedLobby)
    {
        if (!OnMaster("JoinLobby"))
        {
            return false;
        }
        var requested = typedLobby == null ? new TypedLobby() : new TypedLobby { Name = typedLobby.Name, Type = typedLobby.Type };
        Later(() =>
        {
            if (State != ClientState.Master)
            {
                return;
            }
            lobby = requested;
            InsideLobby = true;
            Send("OnJoinedLobby");
            if (lobby.Type == LobbyType.Default)
            {
                PushRoomList();
            }
        });
        return true;
    }

    internal static bool LeaveLobby()
    {
        if (!PhotonNetwork.connected || State != ClientState.Master)
        {
            return false;
        }
        Later(LeftLobbyCleanup);
        return true;
    }

    /// <summary>A default lobby sends its room list on joining and after every change; an SQL lobby only answers GetCustomRoomList.</summary>
    static void PushRoomList()
    {
        RoomList = InLobby(lobby).Select(Listed).ToList();
        Send("OnReceivedRoomListUpdate");
    }

    internal static void RoomChanged(Room room)
    {
        if (listPushPending || !InsideLobby || lobby.Type != LobbyType.Default || !SameLobby(room.Lobby, lobby))
        {
            return;
        }
        listPushPending = true;
        Later(() =>
        {
            listPushPending = false;
            if (InsideLobby && State == ClientState.Master && lobby.Type == LobbyType.Default)
            {
                PushRoomList();
            }
        });
    }

    internal static bool GetCustomRoomList(TypedLobby typedLobby, string sqlLobbyFilter)
    {
        if (typedLobby == null || typedLobby.Type != LobbyType.SqlLobby)
        {
            Debug.LogError("GetCustomRoomList not executed. Lobby type must be SqlLobby.");
            return false;
        }
        if (!OnMaster("GetCustomRoomList"))
        {
            return false;
        }
        var requested = new TypedLobby { Name = typedLobby.Name, Type = typedLobby.Type };
        Later(() =>
        {
            Sweep();
            try
            {
                RoomList = InLobby(requested).Where(r => SqlFilter.Matches(sqlLobbyFilter, LobbyProperties(r))).Select(Listed).ToList();
            }
            catch (FormatException e)
            {
                Debug.LogError("GetCustomRoomList failed: " + e.Message);
                return;
            }
            Send("OnReceivedRoomListUpdate");
        });
        return true;
    }

    static object[] Failure(int code, string message)
    {
        return new object[] { (short)code, message };
    }

    internal static bool CreateRoom(string roomName, RoomOptions options, TypedLobby typedLobby)
    {
        if (!OnMaster("CreateRoom"))
        {
            return false;
        }
        options = options ?? new RoomOptions();
        TypedLobby target = Resolve(typedLobby);
        State = ClientState.Joining;
        Later(() =>
        {
            Sweep();
            // A missing or empty name gets a counted "room-N" name here. The Photon server makes
            // up a unique name for such a room instead.
            string name = string.IsNullOrEmpty(roomName) ? "room-" + (++generatedRooms) : roomName;
            if (Rooms().Any(r => r.Name == name))
            {
                State = ClientState.Master;
                Send("OnPhotonCreateRoomFailed", new object[] { Failure(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist.") });
                return;
            }
            Room room = NewRoom(name, options, target);
            AddActor(room, Local);
            Joined(room, true);
        });
        return true;
    }

    internal static Room NewRoom(string name, RoomOptions options, TypedLobby target)
    {
        var room = new Room
        {
            Name = name,
            MaxPlayers = options.MaxPlayers,
            CustomProperties = Copy(options.CustomRoomProperties),
            PlayerTtl = options.PlayerTtl,
            EmptyRoomTtl = Math.Min(options.EmptyRoomTtl, 300000),
            PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0],
            Lobby = target,
            ServerKey = serverKey
        };
        Rooms().Add(room);
        return room;
    }

    internal static bool JoinRoom(string roomName, bool rejoin)
    {
        if (!OnMaster(rejoin ? "ReJoinRoom" : "JoinRoom"))
        {
            return false;
        }
        State = ClientState.Joining;
        Later(() =>
        {
            Sweep();
            Room room = Rooms().FirstOrDefault(r => r.Name == roomName);
            PhotonPlayer same = room == null || Local.UserId == null ? null : room.Players.FirstOrDefault(p => p.UserId == Local.UserId);
            object[] failure = null;
            if (room == null)
            {
                failure = Failure(ErrorCode.GameDoesNotExist, "Game does not exist");
            }
            else if (rejoin && same == null)
            {
                failure = Failure(ErrorCode.JoinFailedWithRejoinerNotFound, "Found no inactive UserId " + Local.UserId + " to rejoin.");
            }
            else if (same != null && !same.IsInactive && (rejoin || room.CheckUserOnJoin))
            {
                failure = Failure(ErrorCode.JoinFailedFoundActiveJoiner, "UserId " + Local.UserId + " is active in the room.");
            }
            else if (!rejoin && same != null && room.CheckUserOnJoin)
            {
                failure = Failure(ErrorCode.JoinFailedFoundInactiveJoiner, "UserId " + Local.UserId + " is inactive in the room; rejoin it.");
            }
            else if (!rejoin && !room.isOpen)
            {
                failure = Failure(ErrorCode.GameClosed, "Game closed");
            }
            else if (!rejoin && room.MaxPlayers > 0 && room.Players.Count >= room.MaxPlayers)
            {
                failure = Failure(ErrorCode.GameFull, "Game full");
            }
            if (failure != null)
            {
                State = ClientState.Master;
                Send("OnPhotonJoinRoomFailed", new object[] { failure });
                // The checks of the user's seat fail on the game server: the client goes back to the master server.
                if (room != null && (rejoin || same != null))
                {
                    Later(() => Send("OnConnectedToMaster"));
                }
                return;
            }
            if (rejoin)
            {
                Rejoin(room, same);
            }
            else
            {
                AddActor(room, Local);
            }
            Joined(room, false);
        });
        return true;
    }

    internal static bool JoinRandomRoom(Hashtable expected, byte expectedMaxPlayers, TypedLobby typedLobby, string sqlLobbyFilter)
    {
        if (!OnMaster("JoinRandomRoom"))
        {
            return false;
        }
        TypedLobby target = Resolve(typedLobby);
        State = ClientState.Joining;
        Later(() =>
        {
            Sweep();
            Room found = null;
            try
            {
                found = Rooms().FirstOrDefault(r => SameLobby(r.Lobby, target) && r.isOpen && r.isVisible
                    && (r.MaxPlayers == 0 || r.Players.Count < r.MaxPlayers)
                    && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                    && !(r.CheckUserOnJoin && r.Players.Any(p => p.UserId == Local.UserId))
                    && (target.Type == LobbyType.SqlLobby && !string.IsNullOrEmpty(sqlLobbyFilter)
                        ? SqlFilter.Matches(sqlLobbyFilter, LobbyProperties(r))
                        : HasAll(LobbyProperties(r), expected)));
            }
            catch (FormatException e)
            {
                Debug.LogError("JoinRandomRoom filter failed: " + e.Message);
            }
            if (found == null)
            {
                State = ClientState.Master;
                Send("OnPhotonRandomJoinFailed", new object[] { Failure(ErrorCode.NoRandomMatchFound, "No match found") });
                return;
            }
            AddActor(found, Local);
            Joined(found, false);
        });
        return true;
    }

    static bool HasAll(Hashtable properties, Hashtable expected)
    {
        if (expected == null)
        {
            return true;
        }
        return expected.All(pair => properties.ContainsKey(pair.Key) && SqlFilter.SameValue(properties[pair.Key], pair.Value));
    }

    /// <summary>The server has let the local player in: it leaves the master server (and its lobby) and enters the room.</summary>
    static void Joined(Room room, bool created)
    {
        LeftLobbyCleanup();
        CurrentRoom = room;
        State = ClientState.Joined;
        if (created)
        {
            Send("OnCreatedRoom");
        }
        Send("OnJoinedRoom");
        foreach (BufferedRpc rpc in room.Buffer.ToList())
        {
            if (Local.Room == room)
            {
                Execute(rpc);
            }
        }
    }

    internal static bool LeaveRoom(bool becomeInactive)
    {
        if (State != ClientState.Joined)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + State);
            return false;
        }
        RemoveActor(Local.Room, Local, becomeInactive);
        State = ClientState.Leaving;
        Later(() =>
        {
            LeftRoomCleanup();
            Later(() =>
            {
                State = ClientState.Master;
                Send("OnConnectedToMaster");
            });
        });
        return true;
    }

    internal static void AddActor(Room room, PhotonPlayer player)
    {
        player.ID = ++room.LastActorNumber;
        player.Room = room;
        player.IsInactive = false;
        room.Players.Add(player);
        room.EmptySince = -1f;
        if (FindActive(room, room.MasterClientId) == null)
        {
            room.MasterClientId = player.ID;
        }
    }

    /// <summary>The local player takes back its inactive actor: number and properties (its newer ones on top).</summary>
    static void Rejoin(Room room, PhotonPlayer inactive)
    {
        Hashtable properties = Copy(inactive.CustomProperties);
        Merge(properties, Local.CustomProperties);
        Local.CustomProperties = properties;
        Local.ID = inactive.ID;
        Local.Room = room;
        Local.IsInactive = false;
        room.Players[room.Players.IndexOf(inactive)] = Local;
        room.InactiveSince.Remove(inactive);
        room.EmptySince = -1f;
        if (FindActive(room, room.MasterClientId) == null)
        {
            room.MasterClientId = Local.ID;
        }
    }

    static PhotonPlayer FindActive(Room room, int id)
    {
        return room.Players.FirstOrDefault(p => p.ID == id && !p.IsInactive);
    }

    /// <summary>
    /// A player leaves a room, or stays there inactive (when the room has a PlayerTtl). The local player's inactive
    /// actor is kept as a copy, so that the local player object is free for other rooms.
    /// </summary>
    internal static void RemoveActor(Room room, PhotonPlayer player, bool becomeInactive)
    {
        bool inactive = becomeInactive && room.PlayerTtl != 0;
        PhotonPlayer kept = player;
        if (player.IsLocal)
        {
            int index = room.Players.IndexOf(player);
            if (inactive)
            {
                kept = new PhotonPlayer(false, player.ID, player.NickName) { UserId = player.UserId, CustomProperties = Copy(player.CustomProperties), Room = room };
                room.Players[index] = kept;
            }
            player.Room = null;
        }
        if (inactive)
        {
            kept.IsInactive = true;
            room.InactiveSince[kept] = Now;
        }
        else
        {
            room.Players.Remove(player);
            room.Buffer.RemoveAll(rpc => rpc.SenderId == player.ID);
            player.Room = null;
        }
        if (room.MasterClientId == player.ID)
        {
            PhotonPlayer next = room.Players.Where(p => !p.IsInactive).OrderBy(p => p.ID).FirstOrDefault();
            room.MasterClientId = next == null ? 0 : next.ID;
            if (next != null)
            {
                ToRoom(room, () => Send("OnMasterClientSwitched", next));
            }
        }
        if (!player.IsLocal)
        {
            ToRoom(room, () => Send(inactive ? "OnPhotonPlayerActivityChanged" : "OnPhotonPlayerDisconnected", player));
        }
        if (!room.Players.Any(p => !p.IsInactive))
        {
            room.EmptySince = Now;
        }
        RoomChanged(room);
    }

    /// <summary>Inactive players leave for good after the room's PlayerTtl; rooms with nobody active go after EmptyRoomTtl.</summary>
    static void Sweep()
    {
        foreach (Room room in Rooms().ToList())
        {
            foreach (var pair in room.InactiveSince.ToList())
            {
                // Inactive players and empty rooms expire only when Sweep runs: on each frame
                // while this client is connected, and before a request is answered. Photon's
                // server removes them on its own, whether any client is connected or not.
                if (room.PlayerTtl > 0 && Now - pair.Value >= room.PlayerTtl / 1000f)
                {
                    room.InactiveSince.Remove(pair.Key);
                    room.Players.Remove(pair.Key);
                    room.Buffer.RemoveAll(rpc => rpc.SenderId == pair.Key.ID);
                    PhotonPlayer gone = pair.Key;
                    ToRoom(room, () => Send("OnPhotonPlayerDisconnected", gone));
                }
            }
            if (room.EmptySince >= 0f && Now - room.EmptySince >= room.EmptyRoomTtl / 1000f && !room.Players.Any(p => !p.IsInactive))
            {
                Rooms().Remove(room);
                RoomChanged(room);
            }
        }
    }

    internal static void PlayerPropertiesChanged(PhotonPlayer player, Hashtable properties)
    {
        Hashtable sent = Copy(properties);
        ToRoom(player.Room, () => Send("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { player, sent } }));
    }

    internal static void RoomPropertiesChanged(Room room, Hashtable properties)
    {
        Hashtable sent = Copy(properties);
        ToRoom(room, () => Send("OnPhotonCustomRoomPropertiesChanged", sent));
        RoomChanged(room);
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        return CurrentRoom == null ? null : CurrentRoom.Players.FirstOrDefault(p => p.ID == id);
    }

    #endregion

    #region Views, RPCs and serialization

    internal static PhotonView GetView(int viewId)
    {
        PhotonView view;
        return views.TryGetValue(viewId, out view) && view != null ? view : null;
    }

    internal static void RegisterView(PhotonView view)
    {
        if (view.viewID == 0)
        {
            return;
        }
        PhotonView listed = GetView(view.viewID);
        if (listed != null && !ReferenceEquals(listed, view))
        {
            Debug.LogError("PhotonView ID duplicate found: " + view.viewID + ". New: " + view + " old: " + listed + ". Maybe one wasn't destroyed on scene load?! Check for 'DontDestroyOnLoad'.");
        }
        views[view.viewID] = view;
    }

    internal static void UnregisterView(PhotonView view)
    {
        PhotonView listed;
        if (views.TryGetValue(view.viewID, out listed) && ReferenceEquals(listed, view))
        {
            views.Remove(view.viewID);
        }
    }

    internal static int AllocateViewID()
    {
        int offset = Local.ID * MaxViewIds;
        for (int sub = 1; sub < MaxViewIds; sub++)
        {
            int id = offset + sub;
            if (!views.ContainsKey(id) && allocatedViewIds.Add(id))
            {
                return id;
            }
        }
        throw new Exception("AllocateViewID() failed. User " + Local.ID + " is out of subIds, as all viewIDs are used.");
    }

    /// <summary>
    /// Sends an RPC: the local client runs it now (All, AllBuffered, MasterClient when master) or when the server
    /// returns it (AllViaServer, AllBufferedViaServer); the room keeps buffered ones for players who join later.
    /// </summary>
    internal static void Rpc(PhotonView view, string method, PhotonTargets target, object[] args)
    {
        if (!PhotonNetwork.connected)
        {
            Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return;
        }
        Room room = Local.Room;
        if (room == null || State != ClientState.Joined)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" gets executed locally only, if at all.");
            return;
        }
        // The timestamp here is this client's unscaled time at the call. In PUN, PhotonMessageInfo
        // carries the server timestamp of the sending moment, which every client in the room sees
        // alike.
        var rpc = new BufferedRpc { ViewId = view.viewID, Method = method, Args = args ?? new object[0], Sender = Local, SenderId = Local.ID, Time = Now };
        if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer)
        {
            room.Buffer.Add(rpc);
        }
        bool master = PhotonNetwork.isMasterClient;
        if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered || (target == PhotonTargets.MasterClient && master))
        {
            Execute(rpc);
        }
        else if (target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer)
        {
            ToRoom(room, () => Execute(rpc));
        }
        bool toOthers = target == PhotonTargets.MasterClient ? !master : room.Players.Any(p => !p.IsLocal && !p.IsInactive);
        if (toOthers)
        {
            Sent.Add(new PhotonStandIn.SentRpc(rpc.ViewId, method, target, rpc.Args));
        }
    }

    /// <summary>Runs an RPC on every component of the view's GameObject that has a [PunRPC] method of that name and fitting parameters.</summary>
    internal static void Execute(BufferedRpc rpc)
    {
        PhotonView view = GetView(rpc.ViewId);
        if (view == null)
        {
            Debug.LogWarning("Received RPC \"" + rpc.Method + "\" for viewID " + rpc.ViewId + " but this PhotonView does not exist!");
            return;
        }
        var info = new PhotonMessageInfo(rpc.Sender, rpc.Time, view);
        bool found = false;
        foreach (var behaviour in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (behaviour == null)
            {
                continue;
            }
            MethodInfo method = FindMethod(behaviour.GetType(), rpc.Method, m => m.IsDefined(typeof(PunRPC), true) && Takes(m.GetParameters(), rpc.Args));
            if (method == null)
            {
                continue;
            }
            found = true;
            ParameterInfo[] parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < rpc.Args.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                args[i] = type.IsEnum && rpc.Args[i] != null && !type.IsInstanceOfType(rpc.Args[i]) ? Enum.ToObject(type, rpc.Args[i]) : rpc.Args[i];
            }
            if (parameters.Length > rpc.Args.Length)
            {
                args[parameters.Length - 1] = info;
            }
            Invoke(method, behaviour, args);
        }
        if (!found)
        {
            Debug.LogError("PhotonView with ID " + rpc.ViewId + " has no method \"" + rpc.Method + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + string.Join(", ", rpc.Args.Select(a => a == null ? "null" : a.GetType().Name)));
        }
    }

    static bool Takes(ParameterInfo[] parameters, object[] args)
    {
        int count = parameters.Length;
        if (count == args.Length + 1 && parameters[count - 1].ParameterType == typeof(PhotonMessageInfo))
        {
            count--;
        }
        if (count != args.Length)
        {
            return false;
        }
        for (int i = 0; i < count; i++)
        {
            if (!Fits(parameters[i].ParameterType, args[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>Calls OnPhotonSerializeView on the components of the view's GameObject (the observed ones in PUN).</summary>
    internal static bool Serialize(PhotonView view, PhotonStream stream, PhotonMessageInfo info)
    {
        bool any = false;
        foreach (var behaviour in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (behaviour == null)
            {
                continue;
            }
            MethodInfo method = FindMethod(behaviour.GetType(), "OnPhotonSerializeView", m => m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType == typeof(PhotonStream));
            if (method != null)
            {
                any = true;
                Invoke(method, behaviour, new object[] { stream, info });
            }
        }
        return any;
    }

    /// <summary>Writes the local player's views, as PUN does when someone else is in the room; a test reads what was sent in PhotonStandIn.Written.</summary>
    static void SerializeViews()
    {
        if (CurrentRoom == null || CurrentRoom.Players.Count <= 1)
        {
            return;
        }
        foreach (PhotonView view in views.Values.ToList())
        {
            if (view == null || !view.gameObject.activeInHierarchy || !view.isMine)
            {
                continue;
            }
            var stream = new PhotonStream(true, null);
            if (Serialize(view, stream, new PhotonMessageInfo(Local, Now, view)))
            {
                Written[view.viewID] = stream.ToArray();
            }
        }
    }

    #endregion

    #region Other players (stand-in only)

    internal static Room FindRoom(string roomName)
    {
        Room room = roomName == null ? Local.Room : Rooms().FirstOrDefault(r => r.Name == roomName);
        if (room == null)
        {
            throw new InvalidOperationException(roomName == null ? "The local player is in no room." : "No room '" + roomName + "' on the current server.");
        }
        return room;
    }

    internal static PhotonPlayer AddRemotePlayer(Room room, string nickName, string userId, Hashtable properties)
    {
        PhotonPlayer inactive = userId == null ? null : room.Players.FirstOrDefault(p => !p.IsLocal && p.IsInactive && p.UserId == userId);
        if (inactive != null)
        {
            inactive.IsInactive = false;
            room.InactiveSince.Remove(inactive);
            room.EmptySince = -1f;
            if (FindActive(room, room.MasterClientId) == null)
            {
                room.MasterClientId = inactive.ID;
            }
            ToRoom(room, () => Send("OnPhotonPlayerActivityChanged", inactive));
            RoomChanged(room);
            return inactive;
        }
        var player = new PhotonPlayer(false, 0, nickName) { UserId = userId, CustomProperties = Copy(properties) };
        AddActor(room, player);
        ToRoom(room, () => Send("OnPhotonPlayerConnected", player));
        RoomChanged(room);
        return player;
    }

    internal static void FromRemote(PhotonPlayer sender, Action action)
    {
        Later(() => { if (State == ClientState.Joined && sender.Room != null && sender.Room == Local.Room) action(); });
    }

    #endregion
}
