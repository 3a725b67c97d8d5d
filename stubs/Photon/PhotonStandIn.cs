// Stand-in only (not PUN's API): what a test does as the other players and the network of the in-process Photon server.
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>Other players exist only through these calls; their callbacks reach the local client on the next frame.</summary>
public static class PhotonStandIn
{
    /// <summary>An RPC that left this process for the other players.</summary>
    public class SentRpc
    {
        public readonly int ViewId;
        public readonly string Method;
        public readonly PhotonTargets Target;
        public readonly object[] Args;

        public SentRpc(int viewId, string method, PhotonTargets target, object[] args)
        {
            ViewId = viewId;
            Method = method;
            Target = target;
            Args = args;
        }
    }

    /// <summary>The custom authentication service set on the Photon dashboard: (username, token) =&gt; accepted; PlayFab's by default (null: every token passes).</summary>
    public static Func<string, string, bool> CustomAuthentication
    {
        get { return PhotonServer.CustomAuthentication; }
        set { PhotonServer.CustomAuthentication = value; }
    }

    /// <summary>RPCs sent to the other players, in order.</summary>
    public static List<SentRpc> SentRpcs => PhotonServer.Sent;

    /// <summary>What each of the local player's views last wrote in OnPhotonSerializeView, by view id.</summary>
    public static Dictionary<int, object[]> Written => PhotonServer.Written;

    /// <summary>Another player creates a room on the server the local client uses (region and game version), and is in it.</summary>
    public static Room CreateRemoteRoom(string roomName, RoomOptions options, TypedLobby lobby, string nickName, string userId)
    {
        if (PhotonServer.Rooms().Exists(r => r.Name == roomName) || PhotonNetwork.CloudRegion == CloudRegionCode.none)
        {
            throw new InvalidOperationException("Connect first, and give a room name that is not taken.");
        }
        Room room = PhotonServer.NewRoom(roomName, options ?? new RoomOptions(), lobby ?? new TypedLobby());
        PhotonServer.AddRemotePlayer(room, nickName, userId, null);
        return room;
    }

    /// <summary>Another player joins the room (the local player's one when roomName is null), or an inactive one with that userId returns.</summary>
    public static PhotonPlayer AddRemotePlayer(string nickName, string userId, Hashtable properties = null, string roomName = null)
    {
        return PhotonServer.AddRemotePlayer(PhotonServer.FindRoom(roomName), nickName, userId, properties);
    }

    /// <summary>Another player in the local player's room calls an RPC on a view here.</summary>
    public static void SendRpc(PhotonPlayer sender, int viewID, string methodName, params object[] args)
    {
        var rpc = new PhotonServer.BufferedRpc { ViewId = viewID, Method = methodName, Args = args ?? new object[0], Sender = sender, SenderId = sender.ID, Time = UnityEngine.Time.unscaledTime };
        PhotonServer.FromRemote(sender, () => PhotonServer.Execute(rpc));
    }

    /// <summary>Another player's view sends its OnPhotonSerializeView values; the view here reads them.</summary>
    public static void Serialize(PhotonPlayer sender, int viewID, params object[] values)
    {
        PhotonServer.FromRemote(sender, () =>
        {
            PhotonView view = PhotonServer.GetView(viewID);
            if (view != null)
            {
                PhotonServer.Serialize(view, new PhotonStream(false, values), new PhotonMessageInfo(sender, UnityEngine.Time.unscaledTime, view));
            }
        });
    }

    /// <summary>The connection breaks (timeout, server): OnConnectionFail (OnFailedToConnectToPhoton while connecting), then the disconnect.</summary>
    public static void DropConnection(DisconnectCause cause)
    {
        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        {
            PhotonServer.EndConnection(cause);
        }
    }

    /// <summary>Another user publishes a chat message to a channel.</summary>
    public static void PublishChat(string sender, string channelName, object message)
    {
        ExitGames.Client.Photon.Chat.ChatServer.Publish(sender, channelName, message);
    }
}
