// Stand-in for PUN classic's networking peer, written for the .NET build: the one place that holds the client's state,
// delivers PUN's callbacks, runs RPCs by name and view serialisation. The server is the loopback relay (RelayTransport);
// when none can be reached or started, connecting fails a frame later.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;

// What the transport to the server carries out (RelayTransport).
internal interface IPhotonTransport
{
    bool Connect(CloudRegionCode region, string gameVersion);
    void Disconnect();
    bool JoinRoom(string roomName);
    bool JoinRandomRoom(Hashtable expectedProperties, byte expectedMaxPlayers, MatchmakingMode mode, TypedLobby lobby, string sqlFilter, string[] expectedUsers);
    bool CreateRoom(string roomName, RoomOptions options, TypedLobby lobby);
    bool LeaveRoom(bool becomeInactive);
    void SetRoomOpen(bool open);
    void SetProperties(int actorId, Hashtable properties);   // actorId 0: the room's
    void SendRpc(int viewId, string methodName, object[] args, PhotonTargets target, int targetActorId, bool buffered);
    bool RaiseEvent(byte eventCode, object content, bool reliable, RaiseEventOptions options);
    void TransferOwnership(int viewId, int ownerId);
    void SendSerialize(int viewId, object[] data, bool reliable);
    bool CloseConnection(int actorId);
    void Service();
}

internal static class PhotonClient
{
    internal enum State { Disconnected, Connecting, ConnectedToMaster, Joined, Disconnecting }
    internal class BufferedRpc { public int viewId; public string methodName; public object[] args; }
    internal const int MaxViewIds = 1000;

    internal static IPhotonTransport transport;
    internal static State state;
    internal static PhotonPlayer localPlayer;
    internal static Room room;
    internal static readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();
    internal static int masterClientId;
    internal static CloudRegionCode region = CloudRegionCode.none;
    internal static double serverTimeOffset;
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    internal static readonly HashSet<int> allocatedViewIds = new HashSet<int>();
    static int lastUsedViewSubId;
    internal static readonly List<BufferedRpc> bufferedRpcs = new List<BufferedRpc>();
    static List<Action> nextFrame = new List<Action>();
    static float nextSerializeTime;
    static readonly Dictionary<int, object[]> lastSent = new Dictionary<int, object[]>();
    static readonly Dictionary<Type, MethodInfo[]> rpcMethods = new Dictionary<Type, MethodInfo[]>();

    static PhotonClient()
    {
        Engine.frameStarted += Tick;
        RegisterUnityTypes();
        Clear();
    }

    // Host hook: puts the client and PhotonNetwork's settings back to their start (not connected, no room, no views).
    internal static void ResetState()
    {
        transport?.Disconnect();
        Clear();
        PhotonNetwork.ResetSettings();
    }

    static void Clear()
    {
        transport = null;
        state = State.Disconnected;
        localPlayer = new PhotonPlayer(-1);
        room = null; masterClientId = 0; region = CloudRegionCode.none; serverTimeOffset = 0;
        players.Clear(); views.Clear(); allocatedViewIds.Clear(); bufferedRpcs.Clear(); nextFrame.Clear(); lastSent.Clear();
        lastUsedViewSubId = 0; nextSerializeTime = 0f;
    }

    internal static bool connected => state == State.ConnectedToMaster || state == State.Joined;
    internal static bool inRoom => state == State.Joined && room != null;
    internal static PhotonPlayer[] playerList => inRoom ? players.Values.ToArray() : new[] { localPlayer };
    internal static PhotonPlayer masterClient => inRoom ? FindPlayer(masterClientId) : null;
    internal static bool isMasterClient => inRoom && masterClientId == localPlayer.ID;
    /// <summary>
    /// PUN's PhotonNetwork.time follows the server's timestamp. Here it is Unity's
    /// realtimeSinceStartup plus serverTimeOffset, and the offset counts only while connected. For
    /// example, 10 s after start with an offset of 5, it reads 15 when connected and 10 otherwise.
    /// </summary>
    internal static double time => Time.realtimeSinceStartup + (connected ? serverTimeOffset : 0.0);

    internal static PhotonPlayer FindPlayer(int id)
    {
        if (localPlayer.ID == id) return localPlayer;
        return inRoom && players.TryGetValue(id, out var p) ? p : null;
    }

    static void Tick()
    {
        var due = nextFrame;
        nextFrame = new List<Action>();
        foreach (var a in due) a();
        transport?.Service();
        if (inRoom && transport != null && Time.realtimeSinceStartup >= nextSerializeTime)
        {
            nextSerializeTime = Time.realtimeSinceStartup + 1f / Mathf.Max(1, PhotonNetwork.sendRateOnSerialize);
            RunViewUpdate();
        }
    }

    internal static void NextFrame(Action action) => nextFrame.Add(action);

    // Connecting starts; when no relay answers or can be started, the attempt fails on the next frame, as PUN reports it.
    internal static bool Connect(CloudRegionCode regionCode, string method)
    {
        if (state != State.Disconnected)
        {
            Debug.LogWarning(method + "() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        state = State.Connecting;
        region = regionCode;
        transport ??= RelayTransport.Open();
        if (transport != null) return transport.Connect(regionCode, PhotonNetwork.gameVersion);
        NextFrame(() =>
        {
            if (state != State.Connecting) return;
            state = State.Disconnected;
            SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
        return true;
    }

    internal static void Disconnect()
    {
        if (state == State.Disconnected || state == State.Disconnecting)
        {
            Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed. State: " + state);
            return;
        }
        state = State.Disconnecting;
        if (transport != null) { transport.Disconnect(); return; }
        NextFrame(() =>
        {
            if (state != State.Disconnecting) return;
            LeftRoomCleanup();
            state = State.Disconnected;
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>
    /// PUN's cleanup, with the room's auto clean-up on, also destroys the objects instantiated over
    /// the network and forgets manually allocated view ids. This one drops only the room, the
    /// players and the buffered RPCs, and resets the local id to -1. Entries in views and
    /// allocatedViewIds stay as they are.
    /// </summary>
    internal static void LeftRoomCleanup()
    {
        room = null; masterClientId = 0;
        players.Clear(); bufferedRpcs.Clear();
        localPlayer.ID = -1;
        if (state == State.Joined) state = State.ConnectedToMaster;
    }

    internal static bool ReadyForMatchmaking(string method)
    {
        if (state == State.ConnectedToMaster && transport != null) return true;
        Debug.LogError(method + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    // PUN's SendMonoMessage: to the objects in SendMonoMessageTargets, or, when that is null, to every active object with a
    // MonoBehaviour; one argument is passed as it is, several as one object[].
    internal static void SendMonoMessage(string methodName, params object[] parameters)
    {
        IEnumerable<GameObject> targets = PhotonNetwork.SendMonoMessageTargets != null
            ? PhotonNetwork.SendMonoMessageTargets.ToList()
            : UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>().Select(mb => mb.gameObject).Distinct().ToList();
        object parameter = parameters != null && parameters.Length == 1 ? parameters[0] : parameters != null && parameters.Length == 0 ? null : parameters;
        foreach (var go in targets)
            if (go != null) go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
    }

    // View ids: owner * 1000 + n, n in 1..999, unique among registered views and manual allocations, as PUN allocates them.
    internal static int AllocateViewId(int ownerId)
    {
        int subId = lastUsedViewSubId;
        for (int i = 1; i < MaxViewIds; i++)
        {
            subId = (subId + 1) % MaxViewIds;
            if (subId == 0) continue;
            int id = ownerId * MaxViewIds + subId;
            if (views.ContainsKey(id) || allocatedViewIds.Contains(id)) continue;
            lastUsedViewSubId = subId;
            allocatedViewIds.Add(id);
            return id;
        }
        throw new Exception("AllocateViewID() failed. User " + ownerId + " is out of subIds, as all viewIDs are used.");
    }

    internal static void RegisterView(PhotonView view)
    {
        if (views.TryGetValue(view.viewID, out var old) && old != view && old != null)
            Debug.LogWarning("PhotonView ID duplicate found: " + view.viewID + ". New: " + view + " old: " + old + ". Destroying old entry, adding new.");
        views[view.viewID] = view;
    }

    internal static void UnregisterView(PhotonView view, int viewId)
    {
        if (views.TryGetValue(viewId, out var registered) && ReferenceEquals(registered, view)) views.Remove(viewId);
    }

    // RPCs: All runs here at once (and goes to the others), MasterClient runs here when this client is the master,
    // a target player that is the local one runs here; buffered ones are kept for players who join later.
    internal static void Rpc(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] args)
    {
        if (!connected) { Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!"); return; }
        if (room == null) Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
        if (view.viewID < 1) Debug.LogError("Illegal view ID:" + view.viewID + " method: " + methodName + " GO:" + view.gameObject.name);
        args = args ?? new object[0];
        if (targetPlayer != null)
        {
            if (targetPlayer.ID == localPlayer.ID) ExecuteRpc(view, methodName, args, localPlayer);
            else if (inRoom) transport?.SendRpc(view.viewID, methodName, args, PhotonTargets.Others, targetPlayer.ID, false);
            return;
        }
        bool buffered = target == PhotonTargets.OthersBuffered;
        if (buffered && inRoom) bufferedRpcs.Add(new BufferedRpc { viewId = view.viewID, methodName = methodName, args = args });
        if (target == PhotonTargets.MasterClient && isMasterClient) { ExecuteRpc(view, methodName, args, localPlayer); return; }
        if (inRoom) transport?.SendRpc(view.viewID, methodName, args, target, target == PhotonTargets.MasterClient ? masterClientId : 0, buffered);
        if (target == PhotonTargets.All) ExecuteRpc(view, methodName, args, localPlayer);
    }

    // An RPC arriving for a view id, as the transport hands it over.
    internal static void ReceiveRpc(int senderId, int viewId, string methodName, object[] args)
    {
        var view = PhotonView.Find(viewId);
        if (view == null) { Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewId + " but this PhotonView does not exist!"); return; }
        ExecuteRpc(view, methodName, args, FindPlayer(senderId));
    }

    // Calls every [PunRPC] method of that name on the view's GameObject whose parameters take the arguments, with an
    // optional trailing PhotonMessageInfo, or a single object[] parameter.
    internal static void ExecuteRpc(PhotonView view, string methodName, object[] args, PhotonPlayer sender)
    {
        var info = new PhotonMessageInfo(sender);
        int found = 0, called = 0;
        foreach (var mb in view.GetComponents<UnityEngine.MonoBehaviour>())
            foreach (var m in RpcMethods(mb.GetType()))
            {
                if (m.Name != methodName) continue;
                found++;
                var ps = m.GetParameters();
                object[] callArgs = null;
                if (ps.Length == args.Length && Matches(ps, args)) callArgs = ConvertArgs(ps, args);
                else if (ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) && Matches(ps, args))
                    callArgs = ConvertArgs(ps, args).Append(info).ToArray();
                else if (ps.Length == 1 && ps[0].ParameterType == typeof(object[])) callArgs = new object[] { args };
                if (callArgs == null) continue;
                called++;
                object result;
                try { result = m.Invoke(mb, callArgs); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                if (result is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
        string argTypes = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
        if (found == 0) Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + argTypes);
        else if (called == 0) Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" that takes " + args.Length + " argument(s): " + argTypes);
    }

    static MethodInfo[] RpcMethods(Type type)
    {
        if (rpcMethods.TryGetValue(type, out var found)) return found;
        var list = new List<MethodInfo>();
        for (var t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.IsDefined(typeof(PunRPC), true) && list.All(o => o.GetBaseDefinition() != m.GetBaseDefinition())));
        return rpcMethods[type] = list.ToArray();
    }

    static bool Matches(ParameterInfo[] ps, object[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == null) continue;
            Type p = ps[i].ParameterType, a = args[i].GetType();
            if (!p.IsAssignableFrom(a) && !(p.IsEnum && Enum.GetUnderlyingType(p).IsAssignableFrom(a))) return false;
        }
        return true;
    }

    static object[] ConvertArgs(ParameterInfo[] ps, object[] args) =>
        args.Select((a, i) => a != null && ps[i].ParameterType.IsEnum && !ps[i].ParameterType.IsInstanceOfType(a) ? Enum.ToObject(ps[i].ParameterType, a) : a).ToArray();

    // OnPhotonSerializeView: this client writes the views it owns; what arrives for a view is read into its observers.
    static void RunViewUpdate()
    {
        foreach (var view in views.Values.ToList())
        {
            if (view == null || !view.isMine || !view.gameObject.activeInHierarchy || view.synchronization == ViewSynchronization.Off) continue;
            var data = view.SerializeView(new PhotonStream(true, null), new PhotonMessageInfo(localPlayer));
            if (data == null) continue;
            if (view.synchronization == ViewSynchronization.UnreliableOnChange && lastSent.TryGetValue(view.viewID, out var last) && last.SequenceEqual(data)) continue;
            lastSent[view.viewID] = data;
            // PUN's ReliableDeltaCompressed sends only the values that changed since the last
            // send. Here the whole data array goes out reliably at every send interval, with no
            // comparison against lastSent.
            transport.SendSerialize(view.viewID, data, view.synchronization == ViewSynchronization.ReliableDeltaCompressed);
        }
    }

    internal static void ReceiveSerialize(int senderId, int viewId, object[] data)
    {
        var view = PhotonView.Find(viewId);
        if (view == null) return;
        view.SerializeView(new PhotonStream(false, data), new PhotonMessageInfo(FindPlayer(senderId)));
    }

    // Events raised by others (codes below 200) go to PhotonNetwork.OnEventCall.
    internal static void ReceiveEvent(byte eventCode, object content, int senderId) => PhotonNetwork.OnEventCall?.Invoke(eventCode, content, senderId);

    // PUN sends these Unity types and players as custom types.
    static void RegisterUnityTypes()
    {
        PhotonPeer.RegisterType(typeof(Vector2), (byte)'W', (s, o) => WriteFloats(s, ((Vector2)o).x, ((Vector2)o).y), (s, n) => { var f = ReadFloats(s, 2); return new Vector2(f[0], f[1]); });
        PhotonPeer.RegisterType(typeof(Vector3), (byte)'V', (s, o) => { var v = (Vector3)o; return WriteFloats(s, v.x, v.y, v.z); }, (s, n) => { var f = ReadFloats(s, 3); return new Vector3(f[0], f[1], f[2]); });
        PhotonPeer.RegisterType(typeof(Quaternion), (byte)'Q', (s, o) => { var q = (Quaternion)o; return WriteFloats(s, q.w, q.x, q.y, q.z); }, (s, n) => { var f = ReadFloats(s, 4); return new Quaternion(f[1], f[2], f[3], f[0]); });
        PhotonPeer.RegisterType(typeof(PhotonPlayer), (byte)'P', (s, o) =>
        {
            var bytes = new byte[4]; int i = 0;
            Protocol.Serialize(((PhotonPlayer)o).ID, bytes, ref i);
            s.Write(bytes, 0, 4); return 4;
        }, (s, n) =>
        {
            var bytes = new byte[4]; int i = 0;
            s.Read(bytes, 0, 4);
            Protocol.Deserialize(out int id, bytes, ref i);
            return FindPlayer(id);
        });
    }

    static short WriteFloats(StreamBuffer s, params float[] values)
    {
        var bytes = new byte[values.Length * 4]; int i = 0;
        foreach (var v in values) Protocol.Serialize(v, bytes, ref i);
        s.Write(bytes, 0, bytes.Length);
        return (short)bytes.Length;
    }

    static float[] ReadFloats(StreamBuffer s, int count)
    {
        var bytes = new byte[count * 4]; int i = 0;
        s.Read(bytes, 0, bytes.Length);
        var result = new float[count];
        for (int k = 0; k < count; k++) Protocol.Deserialize(out result[k], bytes, ref i);
        return result;
    }
}
