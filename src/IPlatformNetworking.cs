/// <summary>
/// Abstracts, for one platform, the network connection, matchmaking, locking the current game,
/// joining-player details, remote invites and rich presence. Callers connect with ConnectToNetwork,
/// then read IsConnectedOnline, IsConnectedToNetwork and IsConnectedToGame as separate connection
/// levels, and can disconnect from the game alone or from the whole network. Flags such as
/// IsMatchmakingSupported, IsSendingRemoteGameInvitesSupported and
/// IsReceivingRemoteGameInvitesSupported tell callers which flows exist before starting them.
/// </summary>
public interface IPlatformNetworking
{
    #region Main Network Functions

    float NetworkingSettingsVersion { get; }

    void CheckOnlinePermissions();

    /// <summary>
    /// All three arguments default to null, so a bare call passes no region, room name or version
    /// code.
    /// </summary>
    void ConnectToNetwork(
                string regionCode = null,
                string roomName = null,
                string versionCode = null
                );

    void DisconnectFromNetwork();

    void DisconnectFromGame();

    bool IsConnectedOnline { get; }
    bool IsConnectedToNetwork { get; }
    bool IsConnectedToGame { get; }

    bool IsMasterClient { get; } // Depends on platform - some platforms allow you to nominate a player to be the master client for the room. Other systems will pick one for you.

    bool IsMatchmakingSupported { get; }
    bool IsCrossPlatformPlaySupported { get; }

    #endregion

    void StartMatchmakingFlow(uint averageMatchmakingLevelOfLocalPlayers);

    #region Room Functions

    // Some platforms, you don't need to lock the room, so theses can just be default implementations.
    void LockCurrentGame();
    void UnlockCurrentGame();
    bool IsCurrentGameLocked { get; }

    string GetOnlineUserIdOfJoiningPlayer();
    string GetDisplayNameOfJoiningPlayer();

    #endregion

    #region Callbacks

    bool IsSendingRemoteGameInvitesSupported { get; }
    void StartRemoteGameInviteFlow();

    bool IsReceivingRemoteGameInvitesSupported { get; }
    RemoteInviteState RemoteInviteState { get; }
    void SetRemoteInviteState(RemoteInviteState state);
    void ConnectToPendingRemoteSessionOnPlatform();
    void JoinRemoteSession();

    #endregion

    #region Platform notifications

    void UpdateRichPresence(RichPresenceState state);

    #endregion
}
