// Stand-in for PUN classic's connection to the Photon server, written for the .NET build: the client side of the loopback
// relay (PhotonRelay). A reader thread queues what arrives; the frame loop hands it to PhotonClient as PUN's callbacks.
// While connected, frames run no faster than the wall clock, so player processes share one time, as PhotonNetwork.time.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

internal class RelayTransport : IPhotonTransport
{
    readonly TcpClient tcp;
    readonly Stream stream;
    readonly ConcurrentQueue<object[]> received = new ConcurrentQueue<object[]>();
    volatile bool closed;
    bool disconnecting;
    readonly Stopwatch wallClock = new Stopwatch();
    double serverTimeAtConnect;
    float gameTimeAtConnect;

    RelayTransport(TcpClient tcp)
    {
        this.tcp = tcp;
        stream = tcp.GetStream();
        new Thread(ReadLoop) { IsBackground = true, Name = "PhotonClient" }.Start();
    }

    // Connects to the relay, starting it in this process when none answers; null when neither works or its address
    // does not resolve.
    internal static RelayTransport Open()
    {
        System.Net.IPEndPoint endPoint;
        try { endPoint = PhotonRelay.EndPoint; }
        catch (Exception e) when (e is SocketException || e is FormatException) { return null; }
        for (int attempt = 0; attempt < 2; attempt++)
        {
            var tcp = new TcpClient { NoDelay = true };
            try { tcp.Connect(endPoint); return new RelayTransport(tcp); }
            catch (SocketException) { tcp.Dispose(); }
            if (attempt == 0 && !PhotonRelay.Start(endPoint)) return null;
        }
        return null;
    }

    void ReadLoop()
    {
        try
        {
            object[] message;
            while ((message = PhotonRelay.ReadFrame(stream)) != null) received.Enqueue(message);
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        closed = true;
    }

    void Send(params object[] message)
    {
        try { PhotonRelay.WriteFrame(stream, message); }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { closed = true; }
    }

    /// <summary>
    /// The region is ignored and every client reaches the same relay, while PUN connects to that
    /// region's master server.
    /// </summary>
    public bool Connect(CloudRegionCode region, string gameVersion) { Send("connect", gameVersion ?? ""); return true; }
    public void Disconnect() { disconnecting = true; tcp.Close(); }
    public bool JoinRoom(string roomName) { Send("join", roomName); return true; }
    /// <summary>
    /// Expected room properties, matchmaking mode and expected users are never sent, so unlike PUN
    /// they filter nothing.
    /// </summary>
    public bool JoinRandomRoom(Hashtable expectedProperties, byte expectedMaxPlayers, MatchmakingMode mode, TypedLobby lobby, string sqlFilter, string[] expectedUsers)
    { Send("joinRandom", (int)expectedMaxPlayers, lobby?.Name ?? "", sqlFilter ?? ""); return true; }
    /// <summary>
    /// Of the room options only MaxPlayers and the lobby property names go out, while PUN also
    /// applies IsVisible, IsOpen and the initial custom room properties.
    /// </summary>
    public bool CreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
    { Send("create", roomName, (int)options.MaxPlayers, lobby?.Name ?? "", options.CustomRoomPropertiesForLobby ?? new string[0]); return true; }
    /// <summary>
    /// becomeInactive is ignored, while PUN can keep the player inactive in the room.
    /// </summary>
    public bool LeaveRoom(bool becomeInactive) { Send("leave"); return true; }
    public void SetRoomOpen(bool open) => Send("open", open);
    public void SetProperties(int actorId, Hashtable properties) => Send("props", actorId, properties);
    public void SendRpc(int viewId, string methodName, object[] args, PhotonTargets target, int targetActorId, bool buffered)
        => Send("rpc", viewId, methodName, Protocol.Serialize(args), (int)target, targetActorId, buffered);
    /// <summary>
    /// Reliability and the options (receivers, caching, interest group) are not sent, unlike PUN.
    /// </summary>
    public bool RaiseEvent(byte eventCode, object content, bool reliable, RaiseEventOptions options) { Send("event", (int)eventCode, Protocol.Serialize(content)); return true; }
    public void TransferOwnership(int viewId, int ownerId) => Send("owner", viewId, ownerId);
    /// <summary>
    /// The reliable flag is not sent.
    /// </summary>
    public void SendSerialize(int viewId, object[] data, bool reliable) => Send("ser", viewId, Protocol.Serialize(data));
    public bool CloseConnection(int actorId) { Send("close", actorId); return true; }

    public void Service()
    {
        // As in Unity, an exception in a callback is logged and the next message still delivered.
        while (PhotonClient.transport == this && received.TryDequeue(out var m))
        {
            try { Dispatch(m); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
        if (PhotonClient.transport != this) return;
        if (closed && received.IsEmpty) { Closed(); return; }
        if (!wallClock.IsRunning) return;
        double wall = wallClock.Elapsed.TotalSeconds;
        PhotonClient.serverTimeOffset = serverTimeAtConnect + wall - Time.realtimeSinceStartup;
        double ahead = Time.realtimeSinceStartup - gameTimeAtConnect - wall;
        if (ahead > 0.001) Thread.Sleep(TimeSpan.FromSeconds(ahead));
    }

    // The connection ended: asked for (OnDisconnectedFromPhoton) or lost (OnConnectionFail first).
    void Closed()
    {
        bool wasConnected = PhotonClient.connected;
        PhotonClient.transport = null;
        PhotonClient.LeftRoomCleanup();
        PhotonClient.state = PhotonClient.State.Disconnected;
        tcp.Close();
        if (!disconnecting)
        {
            // The cause is fixed here, while PUN reports the reason it saw, such as a timeout.
            if (wasConnected) PhotonClient.SendMonoMessage("OnConnectionFail", DisconnectCause.Exception);
            else PhotonClient.SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
        }
        PhotonClient.SendMonoMessage("OnDisconnectedFromPhoton");
    }

    void Dispatch(object[] m)
    {
        switch ((string)m[0])
        {
            case "connected":
                serverTimeAtConnect = (double)m[1];
                gameTimeAtConnect = Time.realtimeSinceStartup;
                wallClock.Restart();
                PhotonClient.serverTimeOffset = serverTimeAtConnect - gameTimeAtConnect;
                PhotonClient.state = PhotonClient.State.ConnectedToMaster;
                PhotonClient.SendMonoMessage("OnConnectedToMaster");
                break;
            case "joined":   // name, actorId, masterId, open, room properties, other actor ids, their properties
                var room = new Room((string)m[1]) { CustomProperties = (Hashtable)m[5], isOpen = (bool)m[4] };
                var local = PhotonClient.localPlayer;
                local.ID = (int)m[2];
                PhotonClient.players.Clear();
                PhotonClient.players[local.ID] = local;
                var ids = (int[])m[6];
                var props = (Hashtable[])m[7];
                for (int i = 0; i < ids.Length; i++) PhotonClient.players[ids[i]] = new PhotonPlayer(ids[i]) { CustomProperties = props[i] };
                PhotonClient.room = room;
                PhotonClient.masterClientId = (int)m[3];
                PhotonClient.state = PhotonClient.State.Joined;
                if (local.CustomProperties.Count > 0) SetProperties(local.ID, local.CustomProperties);
                PhotonClient.SendMonoMessage("OnJoinedRoom");
                break;
            case "failed":   // operation, code (a short, as Photon gives it), message
                string callback = (string)m[1] == "joinRandom" ? "OnPhotonRandomJoinFailed" : (string)m[1] == "join" ? "OnPhotonJoinRoomFailed" : "OnPhotonCreateRoomFailed";
                PhotonClient.SendMonoMessage(callback, m[2], m[3]);
                break;
            case "enter":
                var entered = new PhotonPlayer((int)m[1]) { CustomProperties = (Hashtable)m[2] };
                PhotonClient.players[entered.ID] = entered;
                PhotonClient.SendMonoMessage("OnPhotonPlayerConnected", entered);
                break;
            case "leave":   // actor id, master client id after it left
                if (!PhotonClient.players.TryGetValue((int)m[1], out var gone)) break;
                PhotonClient.players.Remove(gone.ID);
                if (PhotonClient.masterClientId != (int)m[2])
                {
                    PhotonClient.masterClientId = (int)m[2];
                    PhotonClient.SendMonoMessage("OnMasterClientSwitched", PhotonClient.masterClient);
                }
                PhotonClient.SendMonoMessage("OnPhotonPlayerDisconnected", gone);
                break;
            case "left":
                PhotonClient.LeftRoomCleanup();
                PhotonClient.SendMonoMessage("OnLeftRoom");
                break;
            case "props":   // actor id (0: the room), changed properties
                var changed = (Hashtable)m[2];
                if ((int)m[1] == 0)
                {
                    if (PhotonClient.room == null) break;
                    PhotonProperties.Merge(PhotonClient.room.CustomProperties, changed);
                    PhotonClient.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed);
                }
                else if (PhotonClient.FindPlayer((int)m[1]) is PhotonPlayer player)
                {
                    PhotonProperties.Merge(player.CustomProperties, changed);
                    PhotonClient.SendMonoMessage("OnPhotonPlayerPropertiesChanged", player, changed);
                }
                break;
            case "open":
                if (PhotonClient.room != null) PhotonClient.room.isOpen = (bool)m[1];
                break;
            case "rpc":   // sender, view id, method, arguments
                PhotonClient.ReceiveRpc((int)m[1], (int)m[2], (string)m[3], (object[])Protocol.Deserialize((byte[])m[4]));
                break;
            case "event":   // sender, code, content
                PhotonClient.ReceiveEvent((byte)(int)m[2], Protocol.Deserialize((byte[])m[3]), (int)m[1]);
                break;
            case "owner":
                var view = PhotonView.Find((int)m[1]);
                if (view != null) view.ownerId = (int)m[2];
                break;
            case "ser":   // sender, view id, data
                PhotonClient.ReceiveSerialize((int)m[1], (int)m[2], (object[])Protocol.Deserialize((byte[])m[3]));
                break;
        }
    }
}
