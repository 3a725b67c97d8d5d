// Stand-in for PUN classic's PhotonView and its RPC types: PunRPC, PhotonTargets, PhotonMessageInfo, PhotonStream.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer
}

/// <summary>Who sent an RPC or a serialized update, and when.</summary>
public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        this.timestamp = timestamp;
        photonView = view;
    }
}

/// <summary>The values one OnPhotonSerializeView writes, or the ones it reads back in the same order.</summary>
public class PhotonStream
{
    readonly List<object> data;
    int readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get; }
    public bool isReading => !isWriting;

    public void SendNext(object obj)
    {
        if (!isWriting)
        {
            Debug.LogError("Error: you cannot write/send to a stream that is in read mode.");
            return;
        }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (isWriting)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return data[readIndex++];
    }

    internal object[] ToArray() => data.ToArray();
}

/// <summary>A network identity on a GameObject: its id names its owner (id / 1000) and routes RPCs to its components.</summary>
public class PhotonView : Photon.MonoBehaviour
{
    int viewIdField;

    public int ownerId { get; internal set; }

    public int viewID
    {
        get { return viewIdField; }
        set
        {
            PhotonServer.UnregisterView(this);
            ownerId = value / PhotonServer.MaxViewIds;
            viewIdField = value;
            PhotonServer.RegisterView(this);
        }
    }

    public PhotonPlayer owner => PhotonServer.FindPlayer(ownerId);

    public bool isMine
    {
        get
        {
            bool ownerActive = ownerId != 0 && owner != null;
            return ownerId == PhotonNetwork.player.ID || (!ownerActive && PhotonNetwork.isMasterClient);
        }
    }

    public static PhotonView Get(Component component)
    {
        return component.GetComponent<PhotonView>();
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        ownerId = newOwner.ID;
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonServer.Rpc(this, methodName, target, parameters);
    }

    public void RpcSecure(string methodName, PhotonTargets target, bool encrypt, params object[] parameters)
    {
        PhotonServer.Rpc(this, methodName, target, parameters);
    }

    void Awake()
    {
        PhotonServer.RegisterView(this);
    }

    void OnDestroy()
    {
        PhotonServer.UnregisterView(this);
    }

    public override string ToString()
    {
        return string.Format("View ({0}) {1} (owner {2})", viewID, this != null ? gameObject.name : "GO==null", ownerId);
    }
}
