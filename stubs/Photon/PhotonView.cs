// Stand-in for PUN classic's PhotonView, [PunRPC], PhotonMessageInfo, PhotonStream and IPunObservable, written for the .NET build:
// view ids registered for Find, ownership, RPCs called by name on the view's GameObject, and OnPhotonSerializeView streams.
using System;
using System.Collections.Generic;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    internal PhotonMessageInfo(PhotonPlayer sender) { this.sender = sender; }
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public class PhotonStream
{
    readonly bool write;
    readonly List<object> data = new List<object>();
    int readIndex;

    internal PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        if (incomingData != null) data.AddRange(incomingData);
    }

    public bool isWriting => write;

    public void SendNext(object obj)
    {
        if (!write) { Debug.LogError("Error: you cannot write/send to a stream that is in read mode"); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
        return data[readIndex++];
    }

    internal object[] ToArray() => data.ToArray();
}

public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

public class PhotonView : Photon.MonoBehaviour
{
    [SerializeField] int viewIdField;
    public int ownerId;
    // Set up by whoever builds the object, as in the editor: the components whose OnPhotonSerializeView the view runs.
    public ViewSynchronization synchronization;
    public List<Component> ObservedComponents;

    public int viewID
    {
        get => viewIdField;
        set
        {
            if (awoken && viewIdField != 0) PhotonClient.UnregisterView(this, viewIdField);
            ownerId = value / PhotonClient.MaxViewIds;
            viewIdField = value;
            if (awoken && value != 0) PhotonClient.RegisterView(this);
        }
    }

    // As the brief asks: a view is this client's when its owner is the local player, when it has no owner in the room and
    // this client is the master client, or when not connected at all.
    public bool isMine => !PhotonClient.connected || ownerId == PhotonNetwork.player.ID ||
                          PhotonClient.isMasterClient && (ownerId == 0 || !PhotonClient.players.ContainsKey(ownerId));

    void Awake()
    {
        if (viewIdField != 0) PhotonClient.RegisterView(this);
    }

    void OnDestroy() => PhotonClient.UnregisterView(this, viewIdField);

    public static PhotonView Find(int viewID) => PhotonClient.views.TryGetValue(viewID, out var view) && view != null ? view : null;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) => PhotonClient.Rpc(this, methodName, target, null, parameters);

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == null) { Debug.LogError("RPC - targetPlayer is null"); return; }
        PhotonClient.Rpc(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }

    public void TransferOwnership(PhotonPlayer newOwner) => TransferOwnership(newOwner.ID);

    public void TransferOwnership(int newOwnerId)
    {
        if (PhotonClient.inRoom) PhotonClient.transport?.TransferOwnership(viewID, newOwnerId);
        ownerId = newOwnerId;
    }

    // Runs OnPhotonSerializeView on each observed component; a writing stream gives back what was written (null when nothing).
    internal object[] SerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (ObservedComponents == null) return null;
        foreach (var c in ObservedComponents)
            if (c is IPunObservable observable && c) observable.OnPhotonSerializeView(stream, info);
        var data = stream.ToArray();
        return data.Length > 0 ? data : null;
    }
}
