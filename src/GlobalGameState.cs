/*
 * Holds the single process-wide game state and the game type the player picked, and keeps
 * connected clients in step with it. ChangeState records the previous and current state and the
 * time of the change, fires OnStateChanged and updates gameTypeSelection. When in a networked game
 * it then publishes the new state as a Photon custom player property; if asked, and this client is
 * master, it also raises an event that makes other clients call ChangeState. The wait, check and
 * kick helpers read every player's published property and compare enum values, so they rely on the
 * declaration order of GameState members. The Is/Was predicates classify states by enum ranges or
 * explicit lists.
 */
using UnityEngine;
using UnityEngine.Events;

class GlobalGameState
{
    /// <summary>
    /// Set by registerEventListeners so the Photon event handler is subscribed once. Until
    /// ChangeState first runs, no state-change events are received.
    /// </summary>
    static bool hasRegisteredEventListeners = false;

    /// <summary>
    /// Stays 0 until the first change, so timeSinceLastStateChange equals Time.time before then.
    /// </summary>
    static float timeOfLastStateChange;

    public const string cTrailsGameplayStateKey = "tState";     // network property key
    /// <summary>
    /// Photon event code used both when raising and when filtering received state-change events;
    /// the event content is a boxed GameState.
    /// </summary>
    private const byte cStateChangeEventCode = 0;               // camera state change message code

    public static GameState current { get; private set; }
    public static GameState previous { get; private set; }

    /// <summary>
    /// Invoked after current and previous are updated but before gameTypeSelection is reassigned,
    /// so listeners see the new state together with the old game type selection.
    /// </summary>
    public static UnityEvent OnStateChanged = new UnityEvent();

    public static GameTypeSelection gameTypeSelection { get; private set; }

    public static void ChangeState(GameState newState, bool alsoChangeStateOnConnectedClients = false)
    {
        // Runs on every call but subscribes only the first time, so the first state change also
        // arms reception of remote state changes.
        registerEventListeners();

        // Returning here also skips the network work, so repeating the current state neither
        // republishes the property nor raises the event.
        if (current == newState) return;           // don't switch to the same state

        Debug.Log("Changing global state to " + newState);

        previous = current;
        current = newState;
        timeOfLastStateChange = Time.time;

        OnStateChanged.Invoke();

        // set game type select when appropriate
        switch (current)
        {
            // States not listed leave gameTypeSelection unchanged, so it persists through loading,
            // lobby and racing states until the title screen or main menu resets it to NotSet.
            case GameState.TournamentSelect:
                gameTypeSelection = GameTypeSelection.TournamentMode;
                break;
            case GameState.CustomRaceSetup:
                gameTypeSelection = GameTypeSelection.CustomRace;
                break;
            case GameState.JoinRemoteSessionScreen:
            case GameState.NetworkGameCharacterSelect:
            case GameState.ConnectingToNetworkGame:
                gameTypeSelection = GameTypeSelection.OnlineRace;
                break;
            case GameState.TitleScreen:
            case GameState.MainMenu:
                gameTypeSelection = GameTypeSelection.NotSet;
                break;
        }

        bool isInAnyNetwork = PlatformService.networking.IsConnectedToGame;

        // broadcast state to the network
        if (isInAnyNetwork)
        {
            // Publishes through a custom player property rather than an event, so code polling
            // HaveAllClientsReachedState sees each client's latest state.
            BroadcastCurrentState();
        }

        // also change state on remote players?
        if (alsoChangeStateOnConnectedClients)
        {
            // These checks run after the local change has already happened, so a failed check
            // still leaves this client in the new state; only the remote push is skipped.
            if (isInAnyNetwork == false)
            {
                Debug.LogError("Cannot change state of connected clients - we are not connected to a lobby");
                return;
            }
            if (PlatformService.networking.IsMasterClient == false)
            {
                Debug.LogError("Cannot change state of connected clients - we are not the master client");
                return;
            }

            bool reliable = true;       // use TCP?
            // Reliable delivery keeps the command from being dropped. Receivers accept it only
            // from the master client, which is why only the master may send it.
            PhotonNetwork.RaiseEvent(
                cStateChangeEventCode,   // code
                newState,                // content
                reliable,
                null
            );
        }
    }

    public static float timeSinceLastStateChange { get { return Time.time - timeOfLastStateChange; } }

    // ---------------------------------------------------------------

    static void registerEventListeners()
    {
        if (hasRegisteredEventListeners == false)
        {
            PhotonNetwork.OnEventCall += OnEventReceived;
            hasRegisteredEventListeners = true;
        }
    }

    private static void OnEventReceived(byte eventCode, object content, int senderId)
    {
        if (eventCode == cStateChangeEventCode)
        {
            // only the master client changes the state of connected clients
            PhotonPlayer masterClient = PhotonNetwork.masterClient;
            // Drops the event if there is no master client or it came from another player, so
            // non-master clients cannot drive each other's state.
            if (masterClient == null || masterClient.ID != senderId) return;

            GameState newState = (GameState)content;
            // Called without the flag, so a receiving client republishes its own property but
            // never raises the event again.
            ChangeState(newState);
        }
    }

    // ---------------------------------------------------------------

    public static void BroadcastCurrentState()
    {
        if (PlatformService.networking.IsConnectedToGame == false) return;

        // SetCustomProperties takes Photon's Hashtable type. The enum is stored under
        // cTrailsGameplayStateKey and cast back to GameState by the readers below.
        ExitGames.Client.Photon.Hashtable states = new ExitGames.Client.Photon.Hashtable();
        states.Add(cTrailsGameplayStateKey, current);
        PhotonNetwork.player.SetCustomProperties(states);
    }

    // ---------------------------------------------------------------

    public static System.Collections.IEnumerator WaitForAllRemoteClientsToReachState(GameState stateToWaitFor)
    {
        // Polls once per frame until every player's published state has reached stateToWaitFor.
        // The timeout comes from TrailsSettings.ui.timeBeforeLoadingScreenStalls and is measured
        // from when the coroutine starts.
        float startTime = Time.time;

        while (HaveAllClientsReachedState(stateToWaitFor) == false)
        {
            bool didTimeout = (Time.time - startTime > TrailsSettings.ui.timeBeforeLoadingScreenStalls);
            if (didTimeout)
            {
                if (PlatformService.networking.IsMasterClient)
                {
                    Debug.LogError("Some players took too long to reach loading state: " + stateToWaitFor + ". Continuing regardless...");
                    // The master disconnects the players still behind and ends the wait, so its
                    // caller carries on with the remaining players.
                    KickAllPlayersThatDidntReachState(stateToWaitFor);
                    yield break;
                }
                else
                {
                    Debug.LogError("The game took too long to start (wait state: " + stateToWaitFor + "). Going back to menu...");
                    // A non-master client leaves the network and, once the alert is confirmed,
                    // goBackToMainMenu switches to the unloading state.
                    PlatformService.networking.DisconnectFromNetwork();
                    string title = StringUtility.getLocalisedString("Alert_ConnectionTimedOut");
                    string button1 = StringUtility.getLocalisedString("General_Ok");
                    AlertScreen.showAlertScreen(title, button1, goBackToMainMenu);
                    yield break;
                }
            }

            yield return 0;
        }
    }

    static void goBackToMainMenu()
    {
        ChangeState(GameState.LoadingStartUnloadingToMainMenu);
    }

    public static bool HaveAllClientsReachedState(GameState gameplayState)
    {
        // Returns true on an empty player list. A player with no published state fails; otherwise
        // any state at or past the target in enum order passes, so a player already in a later
        // state counts as arrived.
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            PhotonPlayer player = PhotonNetwork.playerList[i];
            if (player.CustomProperties.ContainsKey(cTrailsGameplayStateKey) == false) return false;
            if ((GameState)player.CustomProperties[cTrailsGameplayStateKey] < gameplayState) return false;
        }

        return true;
    }

    public static bool HaveAllClientsReachedLobbyState()
    {
        // Unlike HaveAllClientsReachedState this tests set membership, not order: every player
        // must have published a state and it must be one of the lobby states.
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            PhotonPlayer player = PhotonNetwork.playerList[i];
            if (player.CustomProperties.ContainsKey(cTrailsGameplayStateKey) == false) return false;
            if (IsLobbyState((GameState)player.CustomProperties[cTrailsGameplayStateKey]) == false) return false;
        }

        return true;
    }

    public static void KickAllPlayersThatDidntReachState(GameState gameplayState)
    {
        // Walks the list from the end, using the same test as HaveAllClientsReachedState to pick
        // who is disconnected.
        for (int i = PhotonNetwork.playerList.Length - 1; i >= 0; i--)
        {
            PhotonPlayer player = PhotonNetwork.playerList[i];
            if (player.CustomProperties.ContainsKey(cTrailsGameplayStateKey) == false || (GameState)player.CustomProperties[cTrailsGameplayStateKey] < gameplayState)
            {
                Debug.Log("Forcibly disconnecting player with ID " + player.ID);
                PhotonNetwork.CloseConnection(player);
            }
        }
    }

    // ---------------------------------------------------------------

    public static bool IsInAnyLoadingState { get { return IsLoadingState(current); } }
    public static bool WasInAnyLoadingState { get { return IsLoadingState(previous); } }

    public static bool IsLoadingState(GameState state)
    {
        // Three ranges, inclusive at both ends; the order of GameState members decides which
        // states fall inside them.
        return (state >= GameState.StartupStartLoadingToFirstScreen && state <= GameState.LoadingToCustomRaceFinished) ||
            (state >= GameState.LoadingStartLoadingToBackend && state <= GameState.LoadingToBackendFinished) ||
            (state >= GameState.LoadingToNextTournamentTrack && state <= GameState.LoadingStartUnloadingToTitleScreen);
    }

    // ---------------------------------------------------------------

    public static bool IsInAnyLobbyState { get { return IsLobbyState(current); } }
    public static bool WasInAnyLobbyState { get { return IsLobbyState(previous); } }

    public static bool IsLobbyState(GameState state)
    {
        // AlertFrontend counts here too, so a player on that state passes
        // HaveAllClientsReachedLobbyState.
        return state == GameState.LobbyWaitingForMinimumPlayers ||
            state == GameState.LobbyWaitingForFullGame ||
            state == GameState.LobbyCharacterSelect ||
            state == GameState.LobbyIntermission ||
            state == GameState.AlertFrontend;
    }

    // ---------------------------------------------------------------

    public static bool IsInAnyFrontendState { get { return IsFrontendState(current); } }
    public static bool WasInAnyFrontendState { get { return IsFrontendState(previous); } }

    public static bool IsFrontendState(GameState state)
    {
        // Half-open range: TitleScreen is included and LoadingStartLoadingToBackend is not.
        return state >= GameState.TitleScreen && state < GameState.LoadingStartLoadingToBackend;     // before loading is entered
    }

    // ---------------------------------------------------------------

    public static bool IsInAnyBackendState { get { return IsBackendState(current); } }
    public static bool WasInAnyBackendState { get { return IsBackendState(previous); } }

    public static bool IsBackendState(GameState state)
    {
        // Inclusive at both ends.
        return state >= GameState.RacingTrackIntro && state <= GameState.LevelUpScreen;
    }

    // ---------------------------------------------------------------

    public static bool IsInAnyRacingState { get { return IsRacingState(current); } }
    public static bool WasInAnyRacingState { get { return IsRacingState(previous); } }

    public static bool IsRacingState(GameState state)
    {
        // True for any state in either the frontend range or the backend range.
        return IsFrontendState(state) || IsBackendState(state);
    }
}
