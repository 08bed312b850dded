/*
 * Adapts the game's networking interface onto PhotonNetworkManager.instance. Commands such as
 * connect, disconnect, matchmaking and room locking are forwarded to that manager, and its events
 * come back through this class's public UnityEvents. Those events only flow while this component
 * is enabled, because OnEnable is what subscribes the private relay handlers. Connection state is
 * read live from the manager on each query rather than cached. Remote invites, remote sessions and
 * rich presence answer with fixed values or immediate results, and PlatformTitleData can switch
 * cross-platform play off at runtime.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PlatformNetworking : MonoBehaviour, IPlatformNetworking
{
    #region IPlatformNetworking members

    public float NetworkingSettingsVersion
    {
        get { return 1f; }
    }

    public UnityEvent PermissionsCheckSuccess;

    public UnityEvent PermissionsCheckFailed;

    /// <summary>
    /// The outcome comes through OnConnectToNetworkSuccess or OnConnectToNetworkFailed. These are
    /// relayed from the manager's OnDidConnectSuccess and OnDidConnectFailed by the handlers
    /// registered in OnEnable.
    /// </summary>
    public void ConnectToNetwork(string regionCode = null, string roomName = null, string versionCode = null)
    {
        PhotonNetworkManager.instance.ConnectToService(CloudRegionCode.none, null);
    }

    public void DisconnectFromNetwork()
    {
        PhotonNetworkManager.instance.DisconnectFromService();
    }

    public void DisconnectFromGame()
    {
        PhotonNetworkManager.instance.DisconnectFromRoom();
    }

    public UnityEvent OnConnectToNetworkSuccess;

    public UnityEvent OnConnectToNetworkFailed;

    public UnityEvent OnDisconnectedFromNetwork;

    public UnityEvent OnDisconnectedFromGame;

    public UnityEvent OnConnectToGameSuccess;

    public UnityEventWithInt OnConnectToGameFailed = new UnityEventWithInt();

    public bool IsConnectedOnline
    {
        get { return true; }
    }

    public bool IsConnectedToNetwork
    {
        // Null-checks the manager, so this can be queried while no manager instance exists and
        // simply returns false.
        get { return ((PhotonNetworkManager.instance != null) && PhotonNetworkManager.instance.IsConnectedToService); }
    }

    public bool IsConnectedToGame
    {
        get
        {
            // Short-circuit order matters here: IsConnectedToNetwork has already confirmed the
            // manager instance is non-null before IsConnectedToRoom is read.
            return (IsConnectedToNetwork) && (PhotonNetworkManager.instance.IsConnectedToRoom);
        }
    }

    public bool IsMasterClient
    {
        get
        {
            // Chains through IsConnectedToGame, so the manager is only asked while in a room;
            // outside a room this is false.
            return (IsConnectedToGame && PhotonNetworkManager.instance.IsMasterClient);
        }
    }

    public bool IsMatchmakingSupported
    {
        get { return true; }
    }

    /// <summary>
    /// Not serialized, so it starts false on each run and is set only from code, by
    /// PlatformTitleData from fetched title data.
    /// </summary>
    [System.NonSerialized]
    public bool globalCrossPlatformDisabledOverride = false;

    public bool IsCrossPlatformPlaySupported
    {
        // Example: title data with m_CrossPlatformDisabled true sets the override, and this then
        // returns false.
        get { return !globalCrossPlatformDisabledOverride; }
    }

    public void StartMatchmakingFlow(uint averageMatchmakingLevelOfLocalPlayers)
    {
        // On this path, failure is reported through OnConnectToGameFailed with code -2. That is
        // the same event that relays room-join error codes from the manager.
        if (!IsMatchmakingSupported)
        {
            Debug.LogWarning("Cannot start matchmaking flow - matchmaking is not supported");
            OnConnectToGameFailed.Invoke(-2);
            return;
        }
        PhotonNetworkManager.instance.StartMatchmakingFlow(averageMatchmakingLevelOfLocalPlayers);
    }

    public void JoinRemoteSession()
    {
        Debug.LogError("Joining remote sessions is not supported in the generic build");
    }

    public void LockCurrentGame()
    {
        if (!IsMatchmakingSupported)
        {
            Debug.LogWarning("Cannot lock game - matchmaking is not supported");
            return;
        }
        PhotonNetworkManager.instance.LockCurrentRoom();
    }

    public void UnlockCurrentGame()
    {
        if (!IsMatchmakingSupported)
        {
            Debug.LogWarning("Cannot unlock game - matchmaking is not supported");
            return;
        }
        PhotonNetworkManager.instance.UnlockCurrentRoom();
    }

    public bool IsCurrentGameLocked
    {
        get
        {
            if (!IsMatchmakingSupported)
            {
                Debug.LogWarning("Cannot check game lock state - matchmaking not supported");
                return false;
            }
            // Returns false when not in a game, so a false result cannot distinguish "unlocked"
            // from "no game".
            if (!IsConnectedToGame)
            {
                Debug.LogWarning("Cannot check game lock state - we are not connected to a game");
                return false;
            }
            return PhotonNetworkManager.instance.IsCurrentRoomLocked;
        }
    }

    public UnityEventWithHashtable OnPhotonRoomPropertiesChanged = new UnityEventWithHashtable();

    public UnityEvent OnCurrentGameBecameLocked;

    public UnityEvent OnCurrentGameBecameUnlocked;

    public UnityEvent OnBecameNewMasterClient;

    public bool IsSendingRemoteGameInvitesSupported
    {
        get { return false; }
    }

    public void StartRemoteGameInviteFlow()
    {
    }

    public string GetOnlineUserIdOfJoiningPlayer()
    {
        return string.Empty;
    }

    public string GetDisplayNameOfJoiningPlayer()
    {
        return string.Empty;
    }

    public bool IsReceivingRemoteGameInvitesSupported
    {
        get { return false; }
    }

    public RemoteSessionDataEvent OnConnectToPendingRemoteSessionSuccess = new RemoteSessionDataEvent();

    public UnityEvent OnConnectToPendingRemoteSessionFailed;

    public RemoteInviteState RemoteInviteState
    {
        // Fixed at NoInvitePending; SetRemoteInviteState stores nothing, so this value does not
        // change.
        get { return RemoteInviteState.NoInvitePending; }
    }

    public void CheckOnlinePermissions()
    {
        // Succeeds synchronously, so listeners run before this method returns.
        // PermissionsCheckFailed is not raised anywhere in this class.
        PermissionsCheckSuccess.Invoke();
    }

    public void ConnectToPendingRemoteSessionOnPlatform()
    {
        // Fails synchronously; no remote session is joined here.
        OnConnectToPendingRemoteSessionFailed.Invoke();
    }

    public void SetRemoteInviteState(RemoteInviteState state)
    {
    }

    public void UpdateRichPresence(RichPresenceState state)
    {
    }
    #endregion

    #region private functions

    /// <summary>
    /// PhotonNetworkManager.instance must exist when this component is enabled, because it is
    /// dereferenced without a null check. Each subscription made here is undone in OnDisable, so
    /// there is one registration per enable.
    /// </summary>
    void OnEnable()
    {
        PhotonNetworkManager.instance.OnDidConnectSuccess.AddListener(OnDidConnectSuccess);
        PhotonNetworkManager.instance.OnDidConnectFailed.AddListener(OnDidConnectFailed);
        PhotonNetworkManager.instance.OnDidDisconnect.AddListener(OnDidDisconnect);
        PhotonNetworkManager.instance.OnDidLeaveRoom.AddListener(OnDidDisconnectFromGame);
        PhotonNetworkManager.instance.OnConnectToRoomSuccess.AddListener(OnConnectToRoomSuccess);
        PhotonNetworkManager.instance.OnConnectToRoomFailed.AddListener(OnConnectToRoomFailed);
        PhotonNetworkManager.instance.OnRoomPropertiesChanged.AddListener(OnRoomPropertiesChanged);
        PhotonNetworkManager.instance.OnBecameNewMasterClient.AddListener(OnHaveBecomeNewMasterClient);
    }

    void OnDisable()
    {
        // Skips unsubscribing when the manager instance is already null, so disabling cannot throw
        // on it.
        if (PhotonNetworkManager.instance != null)
        {
            PhotonNetworkManager.instance.OnDidConnectSuccess.RemoveListener(OnDidConnectSuccess);
            PhotonNetworkManager.instance.OnDidConnectFailed.RemoveListener(OnDidConnectFailed);
            PhotonNetworkManager.instance.OnDidDisconnect.RemoveListener(OnDidDisconnect);
            PhotonNetworkManager.instance.OnDidLeaveRoom.RemoveListener(OnDidDisconnectFromGame);
            PhotonNetworkManager.instance.OnConnectToRoomSuccess.RemoveListener(OnConnectToRoomSuccess);
            PhotonNetworkManager.instance.OnConnectToRoomFailed.RemoveListener(OnConnectToRoomFailed);
            PhotonNetworkManager.instance.OnRoomPropertiesChanged.RemoveListener(OnRoomPropertiesChanged);
            PhotonNetworkManager.instance.OnBecameNewMasterClient.RemoveListener(OnHaveBecomeNewMasterClient);
        }
    }

    /// <summary>
    /// Each handler below forwards one manager event unchanged to the matching public event.
    /// OnConnectToRoomFailed passes its error code through, and OnRoomPropertiesChanged passes the
    /// Photon Hashtable through.
    /// </summary>
    void OnDidConnectSuccess()
    {
        OnConnectToNetworkSuccess.Invoke();
    }

    void OnDidConnectFailed()
    {
        OnConnectToNetworkFailed.Invoke();
    }

    void OnDidDisconnect()
    {
        OnDisconnectedFromNetwork.Invoke();
    }

    void OnDidDisconnectFromGame()
    {
        OnDisconnectedFromGame.Invoke();
    }

    void OnConnectToRoomSuccess()
    {
        OnConnectToGameSuccess.Invoke();
    }

    void OnConnectToRoomFailed(int errorCode)
    {
        OnConnectToGameFailed.Invoke(errorCode);
    }

    void OnRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable roomsProperties)
    {
        OnPhotonRoomPropertiesChanged.Invoke(roomsProperties);
    }

    void OnHaveBecomeNewMasterClient()
    {
        OnBecameNewMasterClient.Invoke();
    }
    #endregion
}
