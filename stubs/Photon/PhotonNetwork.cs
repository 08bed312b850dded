// Stand-in for PUN classic's PhotonNetwork and its option types, written for the .NET build: the client API the scripts call;
// it connects to the loopback relay (RelayTransport), and fails through PUN's callbacks a frame later when none is there.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }

public enum DisconnectCause { ExceptionOnConnect = 1023, Exception = 1026 }

/// <summary>
/// Only four of PUN's targets are declared here, with PUN's numbers; PUN also has AllBuffered and
/// the targets that go via the server.
/// </summary>
public enum PhotonTargets { All = 0, Others = 1, MasterClient = 2, OthersBuffered = 4 }

public enum LobbyType : byte { Default = 0, SqlLobby = 2 }

/// <summary>
/// FillRoom is the only matchmaking mode declared here; PUN also has SerialMatching and
/// RandomMatching.
/// </summary>
public enum MatchmakingMode : byte { FillRoom = 0 }

public class ServerSettings : ScriptableObject { }

public class RaiseEventOptions { }

public class TypedLobby
{
    public string Name;
    public LobbyType Type;
    public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static EventCallback OnEventCall;

    public static HashSet<GameObject> SendMonoMessageTargets;
    public static bool UseRpcMonoBehaviourCache;
    public static bool autoCleanUpPlayerObjects = true;
    public static bool autoJoinLobby = true;
    public static bool automaticallySyncScene;
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static string gameVersion { get; set; }

    /// <summary>
    /// This is not a PUN member: it puts every setting above back to the value its field starts
    /// with, and gameVersion back to null.
    /// </summary>
    internal static void ResetSettings()
    {
        OnEventCall = null; SendMonoMessageTargets = null; UseRpcMonoBehaviourCache = false;
        autoCleanUpPlayerObjects = autoJoinLobby = true; automaticallySyncScene = false;
        sendRate = 20; sendRateOnSerialize = 10; gameVersion = null;
    }

    public static bool connected => PhotonClient.connected;
    public static Room room => PhotonClient.inRoom ? PhotonClient.room : null;
    public static PhotonPlayer player => PhotonClient.localPlayer;
    public static PhotonPlayer[] playerList => PhotonClient.playerList;
    public static PhotonPlayer masterClient => PhotonClient.masterClient;
    // As PUN: false unless this client is the master client of the room it is in.
    public static bool isMasterClient => PhotonClient.isMasterClient;
    public static double time => PhotonClient.time;
    public static CloudRegionCode CloudRegion => PhotonClient.connected ? PhotonClient.region : CloudRegionCode.none;

    /// <summary>
    /// The protocol is ignored here and true is returned. PUN uses the given protocol for the next
    /// connection, while the relay here is only a TCP listener.
    /// </summary>
    public static bool SwitchToProtocol(ConnectionProtocol cp) => true;

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (PhotonClient.state == PhotonClient.State.Disconnected) PhotonNetwork.gameVersion = gameVersion;
        return PhotonClient.Connect(CloudRegionCode.none, "ConnectUsingSettings");
    }

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        if (PhotonClient.state == PhotonClient.State.Disconnected)
        {
            if (region == CloudRegionCode.none) return false;
            PhotonNetwork.gameVersion = gameVersion;
        }
        return PhotonClient.Connect(region, "ConnectToRegion");
    }

    public static void Disconnect() => PhotonClient.Disconnect();

    public static bool JoinRoom(string roomName)
    {
        if (!PhotonClient.ReadyForMatchmaking("JoinRoom")) return false;
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?"); return false; }
        return PhotonClient.transport.JoinRoom(roomName);
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (!PhotonClient.ReadyForMatchmaking("JoinRandomRoom")) return false;
        return PhotonClient.transport.JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers, matchingType, typedLobby, sqlLobbyFilter, expectedUsers);
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!PhotonClient.ReadyForMatchmaking("CreateRoom")) return false;
        return PhotonClient.transport.CreateRoom(roomName, roomOptions ?? new RoomOptions(), typedLobby);
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!PhotonClient.inRoom)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + PhotonClient.state);
            return false;
        }
        return PhotonClient.transport != null && PhotonClient.transport.LeaveRoom(becomeInactive);
    }

    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!VerifyCanUseNetwork()) return false;
        if (!isMasterClient) { Debug.LogError("CloseConnection: Only the masterclient can kick another player."); return false; }
        if (kickPlayer == null) { Debug.LogError("CloseConnection: No such player connected!"); return false; }
        return PhotonClient.transport != null && PhotonClient.transport.CloseConnection(kickPlayer.ID);
    }

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!PhotonClient.inRoom || eventCode >= 200)
        {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
            return false;
        }
        return PhotonClient.transport != null && PhotonClient.transport.RaiseEvent(eventCode, eventContent, sendReliable, options);
    }

    public static int AllocateViewID() => PhotonClient.AllocateViewId(player.ID);

    public static void UnAllocateViewID(int viewID)
    {
        PhotonClient.allocatedViewIds.Remove(viewID);
        if (PhotonClient.views.ContainsKey(viewID))
            Debug.LogWarning("UnAllocateViewID() should be called after the PhotonView was destroyed (GameObject.Destroy()). ViewID: " + viewID + " still found in: " + PhotonClient.views[viewID]);
    }

    static bool VerifyCanUseNetwork()
    {
        if (connected) return true;
        Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
        return false;
    }
}
