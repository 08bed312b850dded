/*
 * Provides player identity for local play. Signed-in profiles are built from the OS user name,
 * display names come from each controller's state, and icons, platform UI and blocking are
 * unsupported. GetPlayerControllerForDevice sets up one local player controller at a time. It
 * holds a busy flag and the caller's callback until the controller raises its setup-complete or
 * setup-failed event. Both handlers share that state: they clear the flag and detach themselves
 * before reporting. GetUnusedOnlineUserId compares the generated profile list against the ids
 * already held by local human controllers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using InControl;

public class PlatformPlayerInfo : MonoBehaviour, IPlatformPlayerInfo
{
    #region stub parts of IPlatformPlayerInfo

    /// <summary>
    /// True from the start of a player setup until either setup handler runs; while set, further
    /// requests get FailedBusy.
    /// </summary>
    bool isBusyEnsuringPlayerController = false;

    /// <summary>
    /// Holds only one pending callback; the busy flag is what keeps a second request from
    /// overwriting it.
    /// </summary>
    UnityAction<PlayerSetupResult, string, TrailsPlayerController> OnEnsurePlayerControllerComplete;

    public UnityEventWithString OnPlayerControllerProfileSignedOut = new UnityEventWithString();

    public UnityEventWithString OnPlayerControllerProfileSignedIn = new UnityEventWithString();

    public void GetDisplayName(TrailsPlayerController playerController, System.Action<string, string> callback)
    {
        // With no controller, the callback gets null for both name and id. With an empty id, it
        // gets null and that empty id.
        if ((playerController == null) || (playerController.state.onlineUserId == string.Empty))
        {
            Debug.LogWarning("No onlineUserId supplied to GetDisplayName()");
            callback(null, (playerController != null) ? playerController.state.onlineUserId : null);
            return;
        }

        // Remote players in an online game show the name shared over the network. Players with
        // local authority, and everyone when not in a game, show their online id as the display
        // name.
        bool showNetworkSyncedName = PlatformService.networking.IsConnectedToGame && !playerController.state.networkSync.hasLocalAuthority;
        if (showNetworkSyncedName)
        {
            callback(playerController.state.networkSharedDisplayName, playerController.state.onlineUserId);
        }
        else
        {
            callback(playerController.state.onlineUserId, playerController.state.onlineUserId);
        }
    }

    public void GetDisplayIcon(TrailsPlayerController playerController, System.Action<Texture2D, string> callback)
    {
        callback(null, playerController.state.onlineUserId);
    }

    public bool GetUnusedOnlineUserId(InputDevice device, out string unusedSignedInProfileId)
    {
        // Goes through PlatformService.playerInfo rather than this instance, so it needs the
        // service initialised.
        string[] signedInProfileIds = PlatformService.playerInfo.GetAllSignedInProfilePlatformIds();
        if (signedInProfileIds != null)
        {
            List<string> unusedProfileIds = new List<string>(signedInProfileIds);

            // Runs backwards so RemoveAt does not shift entries not yet visited. Example: ids
            // player_1 to player_4, with controllers holding player_1 and player_3, leave player_2
            // and player_4, so player_2 is returned.
            for (int i = unusedProfileIds.Count - 1; i >= 0; i--)
            {
                for (int j = 0; j < TrailsPlayerController.localHumanPlayerControllers.Count; j++)
                {
                    if (unusedProfileIds[i] == TrailsPlayerController.localHumanPlayerControllers[j].state.onlineUserId)
                    {
                        unusedProfileIds.RemoveAt(i);
                        break;
                    }
                }
            }

            if (unusedProfileIds.Count > 0)
            {
                unusedSignedInProfileId = unusedProfileIds[0];
                return true;
            }
        }

        // On failure the out value is string.Empty, not null.
        unusedSignedInProfileId = string.Empty;
        return false;
    }

    public bool IsShowingPlatformInfoUISupported
    {
        get { return false; }
    }

    public void ShowPlatformInfoUI(string onlineUserId)
    {
        if (!IsShowingPlatformInfoUISupported || onlineUserId.Equals(string.Empty))
        {
            return;
        }
    }

    public bool CanMultipleProfilesBeSignedInSimultaneously
    {
        get { return false; }
    }

    public bool CanPlayerControllerRegainLostProfile(TrailsPlayerController playerController, InputDevice deviceToCheck)
    {
        return true;
    }

    public void FlushLocalCache()
    {
    }

    #endregion

    /// <summary>
    /// Returns four ids built from the OS user name with suffixes 1 to 4. For a user named player
    /// that gives player_1, player_2, player_3 and player_4.
    /// </summary>
    public string[] GetAllSignedInProfilePlatformIds()
    {
        string[] signedInProfileIds = new string[4];
        string userName = System.Environment.UserName;
        for (int i = 0; i < signedInProfileIds.Length; i++)
        {
            signedInProfileIds[i] = userName + "_" + (i + 1);
        }
        return signedInProfileIds;
    }

    public string GetOnlineUserIdFromDevice(InputDevice activeDevice)
    {
        return string.Empty;
    }

    public void GetPlayerControllerForDevice(InputDevice device, UnityAction<PlayerSetupResult, string, TrailsPlayerController> completed)
    {
        // A second call before setup finishes gets FailedBusy immediately and does not replace the
        // stored callback.
        if (!isBusyEnsuringPlayerController)
        {
            isBusyEnsuringPlayerController = true;
            OnEnsurePlayerControllerComplete = completed;
            TrailsPlayerController playerController = TrailsPlayerController.addNewLocalPlayerControllerForDevice(device);
            // Setup results arrive through these two events; the handlers below complete the
            // pending request.
            playerController.OnPlayerSetupComplete.AddListener(OnPlayerSetupSucceeded);
            playerController.OnPlayerSetupFailed.AddListener(OnPlayerSetupFailed);
        }
        else
        {
            completed(PlayerSetupResult.FailedBusy, "Already setting up another player", null);
        }
    }

    public bool IsPlatformPlayerBlockingSupported()
    {
        return false;
    }

    public void GetBlockedUsersFromPlatform(UnityAction<string[]> callback)
    {
        callback(new string[] {});
    }

    /// <summary>
    /// Clears the busy flag before invoking the callback, so the callback may start another setup.
    /// Both listeners are removed so this controller cannot complete a request twice.
    /// </summary>
    void OnPlayerSetupSucceeded(TrailsPlayerController playerSucceededSetup)
    {
        isBusyEnsuringPlayerController = false;
        playerSucceededSetup.OnPlayerSetupComplete.RemoveListener(OnPlayerSetupSucceeded);
        playerSucceededSetup.OnPlayerSetupFailed.RemoveListener(OnPlayerSetupFailed);
        OnEnsurePlayerControllerComplete(PlayerSetupResult.Success, "Player successfully setup", playerSucceededSetup);
    }

    /// <summary>
    /// Same cleanup as on success; the controller's failure type and message are passed to the
    /// caller unchanged.
    /// </summary>
    void OnPlayerSetupFailed(TrailsPlayerController playerFailedSetup, PlayerSetupResult failureType, string message)
    {
        isBusyEnsuringPlayerController = false;
        playerFailedSetup.OnPlayerSetupComplete.RemoveListener(OnPlayerSetupSucceeded);
        playerFailedSetup.OnPlayerSetupFailed.RemoveListener(OnPlayerSetupFailed);
        OnEnsurePlayerControllerComplete(failureType, message, playerFailedSetup);
    }
}

/// <summary>
/// Concrete UnityEvent&lt;string&gt; subclass used for the profile sign-in and sign-out events.
/// </summary>
public class UnityEventWithString : UnityEvent<string>
{
}
