/*
 * Shown while GlobalGameState is ConnectingToNetworkGame, after online character select or a
 * remote invite. It connects to the network, then starts matchmaking at the local players'
 * average matchmaking level (or joins the pending remote session), and enters the lobby once a
 * game is joined; LobbyController takes over from there. A failed network connection is shown as
 * an alert. Cancel disconnects and goes back, but only once the screen has been up for
 * UISettings.connectingToServerScreenMinimumDisplayTime.
 */
using UnityEngine;

public class ConnectingToServerScreen : UIScreenBase
{
    private bool isConnecting = false;

    protected ConnectingToServerScreen() : base(UIScreen.ConnectingToServerScreen) { }

    protected override void setupLocalisation() { }

    protected override GameObject getInitiallySelectedGameObject()
    {
        return null;
    }

    /// <summary>
    /// The mean matchmaking level of the local human players, 0 with none. It is a valid level
    /// index because every player's level is one.
    /// </summary>
    public static uint getAverageLevelOfLocalPlayers()
    {
        var localPlayers = TrailsPlayerController.localHumanPlayerControllers;
        if (localPlayers.Count == 0) return 0;

        uint sum = 0;
        for (int i = 0; i < localPlayers.Count; i++)
        {
            sum += localPlayers[i].state.matchmakingLevel;
        }
        return (uint)Mathf.RoundToInt((float)sum / localPlayers.Count);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        PlatformService.networking.OnConnectToNetworkSuccess.AddListener(OnConnectToNetworkSuccess);
        PlatformService.networking.OnConnectToNetworkFailed.AddListener(OnConnectToNetworkFailed);
        PlatformService.networking.OnConnectToGameSuccess.AddListener(OnConnectToGameSuccess);

        // coming back from an alert raised here leaves nothing to resume
        if (GlobalGameState.current != GameState.ConnectingToNetworkGame) return;

        isConnecting = true;
        if (PlatformService.networking.IsConnectedToNetwork)
        {
            OnConnectToNetworkSuccess();
        }
        else
        {
            PlatformService.networking.ConnectToNetwork();
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        isConnecting = false;
        if (PlatformService.isInitialized)
        {
            PlatformService.networking.OnConnectToNetworkSuccess.RemoveListener(OnConnectToNetworkSuccess);
            PlatformService.networking.OnConnectToNetworkFailed.RemoveListener(OnConnectToNetworkFailed);
            PlatformService.networking.OnConnectToGameSuccess.RemoveListener(OnConnectToGameSuccess);
        }
    }

    void Update()
    {
        if (UIScreenManager.activeScreen != screenType) return;

        if (isConnecting &&
            elapsedUnscaledTimeSinceScreenBecameActive >= TrailsSettings.ui.connectingToServerScreenMinimumDisplayTime &&
            InputModuleActionAdapter.uiActions.menuCancel.WasReleased)
        {
            BackButtonPressed();
        }
    }

    void OnConnectToNetworkSuccess()
    {
        if (!isConnecting) return;

        if (PlatformService.networking.IsReceivingRemoteGameInvitesSupported &&
            PlatformService.networking.RemoteInviteState == RemoteInviteState.JoiningInvite)
        {
            PlatformService.networking.JoinRemoteSession();
        }
        else
        {
            PlatformService.networking.StartMatchmakingFlow(getAverageLevelOfLocalPlayers());
        }
    }

    void OnConnectToNetworkFailed()
    {
        if (!isConnecting) return;
        isConnecting = false;

        var errorMessage = StringUtility.getLocalisedString("Connecting_Error_FailedToConnectToNetwork", CalneliaSystemLanguage.Unknown);
        var affirmativeMessage = StringUtility.getLocalisedString("General_Ok", CalneliaSystemLanguage.Unknown);
        AlertScreen.showAlertScreen(errorMessage, affirmativeMessage, goBack);
    }

    // a failed join is handled by LobbyController (back to the title screen)
    void OnConnectToGameSuccess()
    {
        if (!isConnecting) return;
        isConnecting = false;

        GlobalGameState.ChangeState(GameState.LobbyWaitingForMinimumPlayers);
    }

    public void BackButtonPressed()
    {
        PlayButtonSFX(ButtonPressType.CancelFired);
        isConnecting = false;

        if (PlatformService.networking.IsConnectedToNetwork)
        {
            PlatformService.networking.DisconnectFromNetwork();
        }
        goBack();
    }

    void goBack()
    {
        if (PlatformService.networking.IsReceivingRemoteGameInvitesSupported)
        {
            PlatformService.networking.SetRemoteInviteState(RemoteInviteState.NoInvitePending);
        }

        if (TrailsPlayerController.localHumanPlayerControllers.Count > 0)
        {
            GlobalGameState.ChangeState(GameState.NetworkGameCharacterSelect);
        }
        else
        {
            GlobalGameState.ChangeState(GameState.TitleScreen);
        }
    }
}
