/*
 * Runs the lobby state machine on every client, with the master client making the decisions. When
 * the host joins, and after each race, it rolls two random race options, and every player state
 * change recounts the votes into the current track, laps, mode and mirror/reverse flags. Each
 * frame, once all clients reach a lobby state, Update moves the lobby through intermission,
 * waiting for minimum players and waiting for a full game, timing both countdowns from a Photon
 * server timestamp kept in countdownStartTime and countdownStartTimeRelevantForUpcomingEvent. When
 * the countdown ends or the room fills, startMatchFlow locks the room, splits players into teams
 * and pushes the chosen options to RaceController. The disconnect, sign-out and permission
 * handlers share didChooseToDisconnect, so a deliberate exit shows no alert.
 */
using System;
using System.Collections.Generic;
using Calnelia;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A single component per object, always paired with LobbyControllerNetworkSync, which it uses to
/// spawn players, broadcast timer resets and start loading.
/// </summary>
[DisallowMultipleComponent()]
[RequireComponent(typeof(LobbyControllerNetworkSync))]

public class LobbyController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this component, so a
    /// newer instance is not cleared by an older one being destroyed.
    /// </summary>
    public static LobbyController instance;

    /// <summary>
    /// Static events fired by the property setters below, only when a value really changes, so
    /// listeners can refresh the lobby UI without polling.
    /// </summary>
    public static UnityEvent OnLobbyTrackIdVotingOptionsChanged = new UnityEvent();
    public static UnityEvent OnLobbyCountdownStartTimeChanged = new UnityEvent();
    public static UnityEvent OnMPSDSessionHandleChanged = new UnityEvent();
    public static UnityEvent OnLobbyAverageEloLevelChanged = new UnityEvent();
    public static UnityEvent OnLobbyNumberOfPlayersChanged = new UnityEvent();

    /// <summary>
    /// Used for every network broadcast this controller makes; it must be assigned, because the
    /// required component is not looked up in code.
    /// </summary>
    public LobbyControllerNetworkSync networkSync;
    /// <summary>
    /// Set true just before a deliberate disconnect so the disconnect handlers skip the alert;
    /// cleared again on connect success or failure.
    /// </summary>
    [NonSerialized]
    public bool didChooseToDisconnect = false;
    /// <summary>
    /// Marks whether countdownStartTime belongs to the countdown now running. While it is false,
    /// the host restarts the timer when it enters an intermission or full-game wait;
    /// handleIntermission needs it true before it can fire.
    /// </summary>
    [NonSerialized]
    public bool countdownStartTimeRelevantForUpcomingEvent = false;
    /// <summary>
    /// Static, so it lasts across instances; cleared on lobby entry and after the block list is
    /// saved.
    /// </summary>
    public static bool blockListDidChangeThisSession = false;

    /// <summary>
    /// Backing fields for the two voting options; option 0 is also the default selection until
    /// votes say otherwise.
    /// </summary>
    string _trackIdVotingOption0;
    bool _trackMirrorVotingOption0, _trackReversedVotingOption0;
    uint _trackNumOfLapsVotingOption0;
    RaceMode _trackRaceModeVotingOption0;
    string _trackIdVotingOption1;
    bool _trackMirrorVotingOption1, _trackReversedVotingOption1;
    uint _trackNumOfLapsVotingOption1;
    RaceMode _trackRaceModeVotingOption1;
    /// <summary>
    /// Photon server time, in seconds, at which the current countdown began; 0 means no countdown,
    /// and both countdown handlers ignore it.
    /// </summary>
    float _countdownStartTime = 0f;
    private string _MPSDSessionHandle = null;

    /// <summary>
    /// Published lobby stats, set by the host in CheckForLobbyStateChange; they fire change events
    /// and have no other use in this class.
    /// </summary>
    private int _currentAverageLevelForElo;
    private int _currentNumberOfPlayersInLobby;
    private string _currentPlayersInLobby;

    /// <summary>
    /// Groups human players by the Photon owner id of their network view, so players sharing one
    /// machine are kept together when teams are built.
    /// </summary>
    private class MatchmakingPlayerPot
    {
        public List<TrailsPlayerController> players;
        public int ownerId;

        /// <summary>
        /// Mean matchmakingXP of the pot, used to sort pots from strongest to weakest. A null list
        /// returns 0. Example: players with 100 and 300 XP give 200.
        /// </summary>
        public float averageXP
        {
            get
            {
                if (players == null)
                {
                    return 0f;
                }

                float total = 0f;

                for (int i = 0; i < players.Count; i++)
                {
                    total += (float)players[i].state.matchmakingXP;
                }

                return total / (float)players.Count;
            }
        }
    }

    /// <summary>
    /// True only while connected to a game, with enough human players for the configured minimum
    /// and more than one Photon player in the room. Several local players on one machine still
    /// count as one Photon player, so a single machine can never start a match.
    /// </summary>
    bool isGameReadyToStart
    {
        get
        {
            if (!PlatformService.networking.IsConnectedToGame)
            {
                Debug.LogError("Cannot check game ready state - not connected to an online lobby");
                return false;
            }

            bool hasMinimumPlayers = ((TrailsPlayerController.humanPlayerControllers.Count) >= TrailsSettings.networking.matchmakingMinimumPlayerCount);
            bool isMatchmaking = PhotonNetwork.playerList.Length > 1;

            return (hasMinimumPlayers && isMatchmaking);
        }
    }

    /// <summary>
    /// Exact equality with the maximum player count; a full room makes the host start the match
    /// early in CheckForLobbyStateChange.
    /// </summary>
    bool isGameSessionFull
    {
        get
        {
            return (TrailsPlayerController.humanPlayerControllers.Count == TrailsSettings.networking.matchmakingMaximumPlayerCount);
        }
    }

    /// <summary>
    /// True if any signed-in local player has cross-platform play disabled or has never set the
    /// preference, which counts as disabled. Guests and players with no loaded save data are
    /// skipped, so a lobby of only guests returns false.
    /// </summary>
    public bool hasAnyLocalPlayerDisabledCrossPlatformPlay
    {
        get
        {
            for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
            {
                TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];

                if (playerController.state.isGuest || playerController.saveData == null || playerController.saveData.saveGameData == null)
                {
                    continue;
                }

                // Reads the stored preference as a uint, with NoPreferenceSet as the fallback when the key
                // is missing.
                CrossPlatformPlayType playType = (CrossPlatformPlayType)playerController.saveData.saveGameData.getSavedDataForKeyAsUInt (
                    TrailsSettings.saveGame.keyForCrossPlatformPlayType,
                    (uint)CrossPlatformPlayType.NoPreferenceSet);

                if (playType == CrossPlatformPlayType.NoPreferenceSet)
                {
                    Debug.Log ("User has not yet set a cross platform play preference, so assuming disabled: " + playerController.displayName);
                    return true;
                }
                else if (playType == CrossPlatformPlayType.Disabled)
                {
                    Debug.Log ("User has disabled cross platform play: " + playerController.displayName);
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Each voting option setter ignores unchanged values and fires
    /// OnLobbyTrackIdVotingOptionsChanged once per real change, so rolling new options can fire it
    /// several times.
    /// </summary>
    public string trackIdVotingOption0
    {
        get
        {
            return _trackIdVotingOption0;
        }
        set
        {
            if (_trackIdVotingOption0 != value)
            {
                _trackIdVotingOption0 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public bool trackMirrorVotingOption0
    {
        get
        {
            return _trackMirrorVotingOption0;
        }
        set
        {
            if (_trackMirrorVotingOption0 != value)
            {
                _trackMirrorVotingOption0 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public bool trackReversedVotingOption0
    {
        get
        {
            return _trackReversedVotingOption0;
        }
        set
        {
            if (_trackReversedVotingOption0 != value)
            {
                _trackReversedVotingOption0 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public uint trackNumOfLapsVotingOption0
    {
        get
        {
            return _trackNumOfLapsVotingOption0;
        }
        set
        {
            if (_trackNumOfLapsVotingOption0 != value)
            {
                _trackNumOfLapsVotingOption0 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public RaceMode trackRaceModeVotingOption0
    {
        get
        {
            return _trackRaceModeVotingOption0;
        }
        set
        {
            if (_trackRaceModeVotingOption0 != value)
            {
                _trackRaceModeVotingOption0 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public string trackIdVotingOption1
    {
        get
        {
            return _trackIdVotingOption1;
        }
        set
        {
            if (_trackIdVotingOption1 != value)
            {
                _trackIdVotingOption1 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public bool trackMirrorVotingOption1
    {
        get
        {
            return _trackMirrorVotingOption1;
        }
        set
        {
            if (_trackMirrorVotingOption1 != value)
            {
                _trackMirrorVotingOption1 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public bool trackReversedVotingOption1
    {
        get
        {
            return _trackReversedVotingOption1;
        }
        set
        {
            if (_trackReversedVotingOption1 != value)
            {
                _trackReversedVotingOption1 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public uint trackNumOfLapsVotingOption1
    {
        get
        {
            return _trackNumOfLapsVotingOption1;
        }
        set
        {
            if (_trackNumOfLapsVotingOption1 != value)
            {
                _trackNumOfLapsVotingOption1 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    public RaceMode trackRaceModeVotingOption1
    {
        get
        {
            return _trackRaceModeVotingOption1;
        }
        set
        {
            if (_trackRaceModeVotingOption1 != value)
            {
                _trackRaceModeVotingOption1 = value;

                OnLobbyTrackIdVotingOptionsChanged.Invoke ();
            }
        }
    }

    /// <summary>
    /// Besides firing the change event, the setter marks the new time as belonging to the upcoming
    /// event, but only on the host or once all clients are in a lobby state. A time received
    /// earlier leaves the flag unset.
    /// </summary>
    public float countdownStartTime
    {
        get
        {
            return _countdownStartTime;
        }
        set
        {
            if (_countdownStartTime != value)
            {
                _countdownStartTime = value;

                // On non-host clients this keeps a timestamp that arrived while others were still
                // loading from counting as the live countdown.
                if (PlatformService.networking.IsMasterClient || GlobalGameState.HaveAllClientsReachedLobbyState ())
                {
                    countdownStartTimeRelevantForUpcomingEvent = true;
                }

                OnLobbyCountdownStartTimeChanged.Invoke ();
            }
        }
    }

    /// <summary>
    /// Fires OnMPSDSessionHandleChanged only when the handle really changes.
    /// </summary>
    public string MPSDSessionHandle
    {
        get
        {
            return _MPSDSessionHandle;
        }
        set
        {
            if (_MPSDSessionHandle != value)
            {
                _MPSDSessionHandle = value;

                OnMPSDSessionHandleChanged.Invoke ();
            }
        }
    }

    public int currentAverageLevelForElo
    {
        get
        {
            return _currentAverageLevelForElo;
        }
        set
        {
            if (_currentAverageLevelForElo != value)
            {
                _currentAverageLevelForElo = value;

                OnLobbyAverageEloLevelChanged.Invoke ();
            }
        }
    }

    public int currentNumberOfPlayersInLobby
    {
        get
        {
            return _currentNumberOfPlayersInLobby;
        }
        set
        {
            if (_currentNumberOfPlayersInLobby != value)
            {
                _currentNumberOfPlayersInLobby = value;

                OnLobbyNumberOfPlayersChanged.Invoke ();
            }
        }
    }

    /// <summary>
    /// Shares OnLobbyNumberOfPlayersChanged with the player count, so listeners of that event see
    /// changes to either value.
    /// </summary>
    public string currentPlayersInLobby
    {
        get
        {
            return _currentPlayersInLobby;
        }
        set
        {
            if (_currentPlayersInLobby != value)
            {
                _currentPlayersInLobby = value;

                OnLobbyNumberOfPlayersChanged.Invoke ();
            }
        }
    }

    /// <summary>
    /// The race options that will be played; setLobbySettings and applyPlayerVotingSelections write
    /// them, and ApplySelectedRaceOptions sends them to RaceController.
    /// </summary>
    public TrackSettings track { get; private set; }

    public bool isMirrorModeEnabled { get; private set; }

    public bool isReverseModeEnabled { get; private set; }

    public RaceMode raceMode { get; private set; }

    public bool isInfiniteRace { get; private set; }

    public uint numOfLaps { get; private set; }

    public bool isAIDisabled { get; private set; }

    public RubberBandingSettings.AIDifficulty aiDifficulty { get; private set; }

    /// <summary>
    /// Set in setLobbySettings from the race mode of the default option.
    /// </summary>
    [NonSerialized]
    public string[] teamGUIDs;

    void Awake ()
    {
        instance = this;
    }

    /// <summary>
    /// Without an initialised PlatformService the whole object is switched off, because every
    /// handler below uses it.
    /// </summary>
    void OnEnable ()
    {
        if (!PlatformService.isInitialized)
        {
            Debug.LogError ("No PlatformService is setup - turning off LobbyController");
            gameObject.SetActive (false);
            return;
        }

        GlobalGameState.OnStateChanged.AddListener (OnGlobalStateDidChange);
        // Any player state change, such as a vote, recounts the votes on the host.
        TrailsPlayerState.OnAnyPlayerStateChanged.AddListener (applyPlayerVotingSelections);

        PlatformService.networking.OnConnectToGameSuccess.AddListener (OnConnectToGameSuccess);
        PlatformService.networking.OnConnectToGameFailed.AddListener (OnConnectToGameFailed);
        PlatformService.networking.OnDisconnectedFromNetwork.AddListener (OnDisconnectedFromNetwork);
        PlatformService.networking.OnDisconnectedFromGame.AddListener (OnDidLeaveGame);
        PlatformService.playerInfo.OnPlayerControllerProfileSignedOut.AddListener(OnPlayerProfileDisconnected);
        // Needs RaceController.instance to exist before this component is enabled.
        RaceController.instance.OnRaceEnded.AddListener (OnRaceEnded);
    }

    /// <summary>
    /// PlatformService listeners are removed only while it is initialised, and the room is reported
    /// as not joinable. The RaceController check covers that controller being destroyed first.
    /// </summary>
    void OnDisable ()
    {
        if (PlatformService.isInitialized)
        {
            PlatformService.networking.OnConnectToGameSuccess.RemoveListener (OnConnectToGameSuccess);
            PlatformService.networking.OnConnectToGameFailed.RemoveListener (OnConnectToGameFailed);
            PlatformService.networking.OnDisconnectedFromNetwork.RemoveListener (OnDisconnectedFromNetwork);
            PlatformService.networking.OnDisconnectedFromGame.RemoveListener (OnDidLeaveGame);
            PlatformService.playerInfo.OnPlayerControllerProfileSignedOut.RemoveListener(OnPlayerProfileDisconnected);
            PlatformService.networking.UpdateRichPresence (RichPresenceState.NotJoinable);
        }

        GlobalGameState.OnStateChanged.RemoveListener (OnGlobalStateDidChange);
        TrailsPlayerState.OnAnyPlayerStateChanged.RemoveListener (applyPlayerVotingSelections);

        if (RaceController.instance != null)
        {
            RaceController.instance.OnRaceEnded.RemoveListener (OnRaceEnded);
        }
    }

    /// <summary>
    /// Local players are spawned first, then the host rolls fresh lobby options. The reset clears
    /// votes and runs the first lobby state check.
    /// </summary>
    void OnConnectToGameSuccess ()
    {
        didChooseToDisconnect = false;

        networkSync.SpawnLocalPlayersOnNetwork ();

        if (PlatformService.networking.IsMasterClient)
        {
            resetLobbyToDefaults ();
        }
    }

    /// <summary>
    /// Clears the deliberate-disconnect flag, drops any remaining network link and returns to the
    /// title screen, not the main menu.
    /// </summary>
    void OnConnectToGameFailed (int errorCode)
    {
        didChooseToDisconnect = false;

        if (PlatformService.networking.IsConnectedToNetwork)
        {
            PlatformService.networking.DisconnectFromNetwork ();
        }

        GlobalGameState.ChangeState (GameState.TitleScreen, false);
    }

    /// <summary>
    /// Network loss always ends the current countdown. The alert is shown only while in a lobby and
    /// only when the disconnect was not chosen.
    /// </summary>
    void OnDisconnectedFromNetwork ()
    {
        countdownStartTimeRelevantForUpcomingEvent = false;

        if (!GlobalGameState.IsInAnyLobbyState || didChooseToDisconnect)
        {
            return;
        }

        showDisconnectionAlert ();
    }

    /// <summary>
    /// Handles leaving the room while the network link is still up. If the link is gone too, this
    /// returns and the alert is left to OnDisconnectedFromNetwork.
    /// </summary>
    void OnDidLeaveGame ()
    {
        countdownStartTimeRelevantForUpcomingEvent = false;

        if (!GlobalGameState.IsInAnyLobbyState || didChooseToDisconnect)
        {
            return;
        }

        if (!PlatformService.networking.IsConnectedToNetwork)
        {
            return;
        }

        Debug.LogWarning ("We were disconnected from the room - we likely timed out and were kicked");

        showDisconnectionAlert ();
    }

    /// <summary>
    /// Rechecks the lobby state so that no alert appears after the game has moved on.
    /// </summary>
    void showDisconnectionAlert ()
    {
        if (!GlobalGameState.IsInAnyLobbyState)
        {
            return;
        }

        string alertText = StringUtility.getLocalisedString ("Alert_DisconnectedFromMatch", CalneliaSystemLanguage.Unknown);
        string alertDismissText = StringUtility.getLocalisedString ("General_Ok", CalneliaSystemLanguage.Unknown);

        // The dismiss callback drops the network link and goes to the main menu.
        AlertScreen.showAlertScreen (alertText, alertDismissText, disconnectionAlertDismissed, String.Empty, null, false, false);
    }

    void disconnectionAlertDismissed ()
    {
        if (PlatformService.networking.IsConnectedToNetwork)
        {
            PlatformService.networking.DisconnectFromNetwork ();
        }

        GlobalGameState.ChangeState (GameState.MainMenu, false);
    }

    /// <summary>
    /// Only changes state, because the permission failure path has already disconnected.
    /// </summary>
    void onlineUserErrorDismissed ()
    {
        GlobalGameState.ChangeState (GameState.MainMenu, false);
    }

    void OnDestroy ()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Host only. Clears every human player's vote to 0 (no vote) and unlocks the room for new
    /// joiners. It then rolls new voting options and runs the lobby state check at once rather than
    /// waiting for the next frame.
    /// </summary>
    public void resetLobbyToDefaults ()
    {
        if (!PlatformService.networking.IsMasterClient)
        {
            Debug.LogError ("Cannot reset lobby to default settings - we are not the master client");
            return;
        }

        Debug.Log ("Resetting lobby to default settings");

        if ((TrailsPlayerController.humanPlayerControllers != null))
        {
            for (int i = 0; i < TrailsPlayerController.humanPlayerControllers.Count; i++)
            {
                TrailsPlayerController.humanPlayerControllers [i].state.trackVotingSelection = 0;
            }
        }

        if (PlatformService.isInitialized)
        {
            PlatformService.networking.UnlockCurrentGame ();
        }

        setLobbySettings ();

        CheckForLobbyStateChange ();
    }

    /// <summary>
    /// Runs every frame on all clients, but does nothing until all clients have reached a lobby
    /// state, so late loaders don't trigger countdowns or transitions.
    /// </summary>
    void Update ()
    {
        if (!(PlatformService.networking.IsConnectedToGame && GlobalGameState.IsInAnyLobbyState))
        {
            return;
        }

        if (GlobalGameState.HaveAllClientsReachedLobbyState ())
        {
            CheckForLobbyStateChange ();

            handleIntermission ();
            handleWaitingForFullGame ();
        }
    }

    /// <summary>
    /// Host only, and only before the game state reaches LoadingStartLoadingToBackend; this relies
    /// on the GameState order, where later values mean the match has started.
    /// </summary>
    public void startMatchFlow ()
    {
        if (!PlatformService.networking.IsMasterClient)
        {
            Debug.LogError ("Cannot start match flow - this machine is not the host");
            return;
        }

        if (GlobalGameState.current >= GameState.LoadingStartLoadingToBackend)
        {
            Debug.LogWarning ("Cannot start match flow - the match has already started");
            return;
        }

        if (!isGameReadyToStart)
        {
            Debug.LogWarning ("Cannot start match flow - the game is not ready to start");
            return;
        }

        Debug.Log ("Starting online match flow...");

        // Locking comes first so no one can join while teams are being fixed.
        PlatformService.networking.LockCurrentGame ();

        // Teams use raceMode, the vote-leading mode at this point, so voting must be settled
        // before this runs.
        assignTeamsForMatchmaking ();

        ApplySelectedRaceOptions ();

        // In a room, loading starts through a network broadcast. The else path saves the block
        // list and changes state locally.
        if (PlatformService.networking.IsConnectedToGame)
        {
            networkSync.BroadcastStartLoadingToBackend ();
        }
        else
        {
            saveChangesToCrossPlatformBlockList ();

            GlobalGameState.ChangeState (GameState.LoadingStartLoadingToBackend, false);
        }
    }

    /// <summary>
    /// Writes pending save data for the player with UI control at most once per change, then clears
    /// the flag.
    /// </summary>
    public static void saveChangesToCrossPlatformBlockList ()
    {
        if (blockListDidChangeThisSession)
        {
            TrailsPlayerController localPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl ();
            localPlayer.saveData.writeAnyPendingSaveGameData ();

            blockListDidChangeThisSession = false;
        }
    }

    /// <summary>
    /// Host only. Shuffles an index array so the two options get tracks from two different list
    /// positions. This needs at least two matchmaking tracks, race modes and lap options, or the
    /// [1] lookups go out of range.
    /// </summary>
    void setLobbySettings ()
    {
        if (!PlatformService.networking.IsMasterClient)
        {
            return;
        }

        int trackGUIDarraySize = TrailsSettings.networking.matchmakingTracks.Count;
        int[] trackGUIDpositions = new int[trackGUIDarraySize];
        for (int i = 0; i < trackGUIDarraySize; i++)
        {
            trackGUIDpositions [i] = i;
        }
        // Shuffling indices, not the track list, leaves the settings list order alone.
        Calnelia.Arrayx.shuffleArray (ref trackGUIDpositions);
        TrackSettings trackVotingOption0 = TrailsSettings.networking.matchmakingTracks [trackGUIDpositions [0]];
        TrackSettings trackVotingOption1 = TrailsSettings.networking.matchmakingTracks [trackGUIDpositions [1]];

        RaceMode[] raceModes = TrailsSettings.networking.matchmakingRaceModes;
        Calnelia.Arrayx.shuffleArray (ref raceModes);

        // Random.Range with int bounds excludes the upper bound, so each flag is a fair coin: 0
        // gives true, 1 gives false.
        trackMirrorVotingOption0 = UnityEngine.Random.Range (0, 2) == 0;
        trackReversedVotingOption0 = UnityEngine.Random.Range (0, 2) == 0;
        trackMirrorVotingOption1 = UnityEngine.Random.Range (0, 2) == 0;
        trackReversedVotingOption1 = UnityEngine.Random.Range (0, 2) == 0;

        uint[] numOfLapsOptions = TrailsSettings.networking.matchmakingNumOfLapsOptions;
        Calnelia.Arrayx.shuffleArray (ref numOfLapsOptions);

        trackIdVotingOption0 = trackVotingOption0.GUID;
        trackNumOfLapsVotingOption0 = numOfLapsOptions [0];
        trackRaceModeVotingOption0 = raceModes [0];

        trackIdVotingOption1 = trackVotingOption1.GUID;
        trackNumOfLapsVotingOption1 = numOfLapsOptions [1];
        trackRaceModeVotingOption1 = raceModes [1];

        // Option 0 becomes the current selection until applyPlayerVotingSelections counts a vote
        // for option 1. Infinite races and disabled AI are never offered online.
        track = trackVotingOption0;
        isMirrorModeEnabled = trackMirrorVotingOption0;
        isReverseModeEnabled = trackReversedVotingOption0;
        raceMode = trackRaceModeVotingOption0;
        isInfiniteRace = false;
        numOfLaps = trackNumOfLapsVotingOption0;
        isAIDisabled = false;
        teamGUIDs = RaceControllerState.getNewTeamGUIDs (raceMode);
    }

    /// <summary>
    /// Copies the current selection into a new RaceControllerState. The last argument is passed as
    /// null.
    /// </summary>
    void ApplySelectedRaceOptions ()
    {
        RaceController.instance.ApplyNewState (new RaceControllerState (numOfLaps, isInfiniteRace, isAIDisabled, isMirrorModeEnabled, isReverseModeEnabled, track, raceMode, aiDifficulty, null));
    }

    /// <summary>
    /// Transitions out of character select change nothing here except rich presence.
    /// </summary>
    void OnGlobalStateDidChange ()
    {
        if (GlobalGameState.previous != GameState.LobbyCharacterSelect)
        {
            if (PlatformService.networking.IsMasterClient)
            {
                // Entering intermission or the full-game wait restarts the shared countdown on the
                // host, but only when no countdown already applies to it. Clients are told to
                // reset through the network sync.
                if (GlobalGameState.current == GameState.LobbyIntermission || GlobalGameState.current == GameState.LobbyWaitingForFullGame)
                {
                    if (GlobalGameState.HaveAllClientsReachedLobbyState () && !countdownStartTimeRelevantForUpcomingEvent)
                    {
                        countdownStartTime = (float)PhotonNetwork.time;
                        networkSync.BroadcastResetCountdownTimer ();
                    }
                }
            }

            // Only on the first lobby entry after loading are online permissions checked again.
            // Both handlers remove both listeners, so one result is handled once.
            if (GlobalGameState.previous == GameState.LoadingToLobbyScreenFinished && GlobalGameState.current == GameState.LobbyIntermission)
            {
                PlatformService.networking.PermissionsCheckSuccess.AddListener(OnLoadingToLobbyPermissionsCheckSucceeded);
                PlatformService.networking.PermissionsCheckFailed.AddListener(OnLoadingToLobbyPermissionsPermissionsCheckFailed);
                PlatformService.networking.CheckOnlinePermissions ();
            }
        }

        UpdateRichPresence ();

    }

    void OnLoadingToLobbyPermissionsCheckSucceeded()
    {
        Debug.Log("Reevaluation of Online Permissions successful");
        PlatformService.networking.PermissionsCheckSuccess.RemoveListener(OnLoadingToLobbyPermissionsCheckSucceeded);
        PlatformService.networking.PermissionsCheckFailed.RemoveListener(OnLoadingToLobbyPermissionsPermissionsCheckFailed);
    }

    /// <summary>
    /// Flags the disconnect as deliberate before dropping the link, so the disconnect handlers stay
    /// silent and only the permission alert shows. Dismissing it goes to the main menu.
    /// </summary>
    void OnLoadingToLobbyPermissionsPermissionsCheckFailed()
    {
        didChooseToDisconnect = true;
        PlatformService.networking.DisconnectFromNetwork ();

        Debug.LogError("Not all signed in users have permissions to play");
        string alertText = StringUtility.getLocalisedString("Connecting_Error_NetworkErrorOccurred", CalneliaSystemLanguage.Unknown);
        string alertDismissText = StringUtility.getLocalisedString("General_Ok", CalneliaSystemLanguage.Unknown);

        AlertScreen.showAlertScreen(alertText, alertDismissText, onlineUserErrorDismissed, String.Empty, null, false, false);

        PlatformService.networking.PermissionsCheckSuccess.RemoveListener(OnLoadingToLobbyPermissionsCheckSucceeded);
        PlatformService.networking.PermissionsCheckFailed.RemoveListener(OnLoadingToLobbyPermissionsPermissionsCheckFailed);
    }

    /// <summary>
    /// Host only. Recounts votes on every player state change, and does nothing until both option
    /// track ids are set.
    /// </summary>
    void applyPlayerVotingSelections ()
    {
        if (!PlatformService.networking.IsMasterClient)
        {
            return;
        }

        if (String.IsNullOrEmpty (trackIdVotingOption0) || String.IsNullOrEmpty (trackIdVotingOption1))
        {
            Debug.LogWarning ("Cannot apply player voting selections - options not yet downloaded");
            return;
        }

        // Index 0 counts votes for option 0 and index 1 for option 1; a player's
        // trackVotingSelection is 1 or 2 for a vote and 0 for none.
        int[] playerVotingSelections = new int[2];

        for (int i = 0; i < TrailsPlayerController.humanPlayerControllers.Count; i++)
        {
            int trackSelection = TrailsPlayerController.humanPlayerControllers [i].state.trackVotingSelection;

            // Values outside 1..2, including the 0 set by resetLobbyToDefaults, are not counted.
            if (trackSelection <= 0 || trackSelection > playerVotingSelections.Length)
            {
                continue;
            }

            int votingOption = trackSelection - 1;

            playerVotingSelections [votingOption]++;
        }

        int leadingVotedOption = 0;
        int leadingVotedOptionCount = 0;

        // Strict greater-than means ties and no votes go to option 0. Example: counts [2,2] pick
        // option 0, and [1,3] pick option 1.
        for (int i = 0; i < playerVotingSelections.Length; i++)
        {
            if (playerVotingSelections [i] > leadingVotedOptionCount)
            {
                leadingVotedOption = i;
                leadingVotedOptionCount = playerVotingSelections [i];
            }
        }

        leadingVotedOption = Mathf.Clamp (leadingVotedOption, 0, 2);

        // Any leading index other than 0 picks option 1.
        string trackGUID = (leadingVotedOption == 0) ? trackIdVotingOption0 : trackIdVotingOption1;
        TrackSettings newTrack = TrailsSettings.game.getTrackFromGUID (trackGUID);

        if (newTrack != null)
        {
            // The chosen option's mirror, reverse, laps and mode are copied only when the leading
            // track differs from the current one. A track GUID that doesn't resolve leaves the
            // selection as it was.
            if (track == null || track.GUID != newTrack.GUID)
            {
                Debug.Log ("New Track Vote Leader: " + newTrack.displayName);

                track = newTrack;
                isMirrorModeEnabled = (leadingVotedOption == 0) ? trackMirrorVotingOption0 : trackMirrorVotingOption1;
                isReverseModeEnabled = (leadingVotedOption == 0) ? trackReversedVotingOption0 : trackReversedVotingOption1;
                numOfLaps = (leadingVotedOption == 0) ? trackNumOfLapsVotingOption0 : trackNumOfLapsVotingOption1;
                raceMode = (leadingVotedOption == 0) ? trackRaceModeVotingOption0 : trackRaceModeVotingOption1;
            }
        }
    }

    /// <summary>
    /// Host only, with at least one human player. Builds pots of players sharing a machine, caps
    /// their size, orders pots by average XP, then deals players onto teams, skipping teams that
    /// are full.
    /// </summary>
    void assignTeamsForMatchmaking ()
    {
        if (!PlatformService.networking.IsMasterClient)
        {
            Debug.LogError ("Cannot assign teams for matchmaking - we are not the host");
            return;
        }

        if (TrailsPlayerController.humanPlayerControllers.Count <= 0)
        {
            Debug.LogError ("Cannot assign teams for matchmaking - no players in the game");
            return;
        }

        int numOfCarsPerTeam = raceMode.numOfCarsPerTeam;
        int numOfTeams = raceMode.numOfTeams;

        // A working copy, so removing entries here leaves the shared humanPlayerControllers list
        // untouched.
        List<TrailsPlayerController> finalPlayerControllers = new List<TrailsPlayerController>(TrailsPlayerController.humanPlayerControllers);
        List<MatchmakingPlayerPot> playerPots = new List<MatchmakingPlayerPot>() ;

        //Break up clients into different pots based on client ids, further splitting them up if there are more than fit on a team.
        for (int i = finalPlayerControllers.Count - 1; i >= 0; i--)
        {
            // Every team index is cleared to -1 first, so getNumOfHumanPlayersOnTeam counts only
            // players assigned in this pass.
            TrailsPlayerController playerController = finalPlayerControllers[i];
            playerController.state.teamIndex = -1;

            bool isPOtMember = false;
            for (int k = 0; k < playerPots.Count; k++)
            {
                if (playerPots[k].ownerId == playerController.state.networkSync.photonView.ownerId)
                {
                    playerPots[k].players.Add(playerController);
                    isPOtMember = true;
                    break;
                }
            }

            if (!isPOtMember)
            {
                MatchmakingPlayerPot newMPp = new MatchmakingPlayerPot();
                newMPp.ownerId = playerController.state.networkSync.photonView.ownerId;
                newMPp.players = new List<TrailsPlayerController>();
                newMPp.players.Add(playerController);
                playerPots.Add(newMPp);
            }
            
            // Walking backwards lets the current entry be removed without skipping any; the copy
            // is empty when the loop ends.
            finalPlayerControllers.Remove(playerController);
        }

        for (int i = 0; i < playerPots.Count; i++)
        {
            // Shuffling inside each pot makes it random which same-machine players are split off
            // below.
            Arrayx.shuffleArray<TrailsPlayerController>(ref playerPots[i].players);
        }

        // Players are moved off the end of an oversized pot into a new pot with the same owner id.
        // New pots go on the end of the list, so this loop visits them too.
        for (int i = 0; i < playerPots.Count; i++)
        {
            if (playerPots[i].players.Count > numOfCarsPerTeam)
            {
                MatchmakingPlayerPot newMPp = new MatchmakingPlayerPot();
                newMPp.ownerId = playerPots[i].ownerId;
                newMPp.players = new List<TrailsPlayerController>();
                for (int k = playerPots[i].players.Count - 1; k >= numOfCarsPerTeam; k--)
                {
                    TrailsPlayerController playerController = playerPots[i].players[k];
                    newMPp.players.Add(playerController);
                    playerPots[i].players.Remove(playerController);
                }
                playerPots.Add(newMPp);
            }
        }

        // The comparison has its arguments swapped, which sorts highest average XP first, so the
        // strongest pots pick teams first.
        playerPots.Sort((MatchmakingPlayerPot potA, MatchmakingPlayerPot potB) => potB.averageXP.CompareTo(potA.averageXP));

        int teamIndex = 0;
        for (int i = 0; i < playerPots.Count; i++)
        {
            for (int k = 0; k < playerPots[i].players.Count; k++)
            {
                TrailsPlayerController playerController = playerPots[i].players[k];
                {
                    // Before each placement, the index moves past every team that has reached
                    // numOfCarsPerTeam, wrapping by subtracting numOfTeams.
                    for (int t = 0; t < numOfTeams && getNumOfHumanPlayersOnTeam (teamIndex) >= numOfCarsPerTeam; t++)
                    {
                        teamIndex++;

                        if (teamIndex >= numOfTeams)
                        {
                            teamIndex -= numOfTeams;
                        }
                    }

                    Debug.Log("Assigning " + playerController.gameObject.name + " to team " + teamIndex);

                    // Set locally first, and also sent through the player's network sync while in
                    // a room.
                    playerController.state.teamIndex = teamIndex;

                    if (PlatformService.networking.IsConnectedToGame)
                    {
                        playerController.state.networkSync.SetTeamIndex (teamIndex);
                    }
                }
            }
            // Each new pot starts one team further on, which spreads the pots across teams in XP
            // order.
            teamIndex++;
            if (teamIndex >= numOfTeams)
            {
                teamIndex -= numOfTeams;
            }
        }
    }

    /// <summary>
    /// Host only, during intermission. Once the intermission duration has passed since the
    /// countdown started, the lobby moves to waiting for minimum players. Clearing the flag lets
    /// the next full-game wait start a fresh countdown.
    /// </summary>
    void handleIntermission ()
    {
        if (!PlatformService.networking.IsMasterClient || GlobalGameState.current != GameState.LobbyIntermission)
        {
            return;
        }

        float timeSinceCountdownStarted = (float)PhotonNetwork.time - countdownStartTime;
        // Example: with a countdown started at server time 100 and a 10-second intermission, the
        // change happens on the first frame where PhotonNetwork.time is at least 110.
        if (countdownStartTimeRelevantForUpcomingEvent && countdownStartTime > 0f && timeSinceCountdownStarted >= TrailsSettings.networking.matchmakingIntermissionDuration)
        {
            GlobalGameState.ChangeState (GameState.LobbyWaitingForMinimumPlayers, true);
            countdownStartTimeRelevantForUpcomingEvent = false;
        }
    }

    /// <summary>
    /// The state check runs on every client, but only the host starts the match once the lobby
    /// countdown duration has passed. startMatchFlow repeats its own host and readiness checks.
    /// </summary>
    void handleWaitingForFullGame ()
    {
        if (GlobalGameState.current != GameState.LobbyWaitingForFullGame)
        {
            return;
        }

        double timeSinceCountdownStarted = (float)PhotonNetwork.time - countdownStartTime;
        if (countdownStartTime > 0f && PlatformService.networking.IsMasterClient && timeSinceCountdownStarted > TrailsSettings.networking.matchmakingLobbyCountdownDuration)
        {
            startMatchFlow ();
        }
    }

    /// <summary>
    /// The host restarts a missing intermission countdown, publishes lobby stats and starts the
    /// match if the room is full. All clients then move between waiting states based on
    /// isGameReadyToStart.
    /// </summary>
    void CheckForLobbyStateChange ()
    {
        if (PlatformService.networking.IsMasterClient && GlobalGameState.IsInAnyLobbyState)
        {
            if (GlobalGameState.current == GameState.LobbyIntermission)
            {
                if (!countdownStartTimeRelevantForUpcomingEvent)
                {
                    countdownStartTime = (float)PhotonNetwork.time;
                    networkSync.BroadcastResetCountdownTimer ();
                }
            }

            currentAverageLevelForElo = (int)ConnectingToServerScreen.getAverageLevelOfLocalPlayers ();
            currentNumberOfPlayersInLobby = TrailsPlayerController.humanPlayerControllers.Count;
            currentPlayersInLobby = getCommaSeparatedStringOfAllPlayersInLobby();

            if (isGameSessionFull)
            {
                // A full room starts the match at once unless it is still in intermission; it
                // starts once intermission ends.
                if (GlobalGameState.current != GameState.LobbyIntermission)   // don't waste time on start match flow at the start
                    startMatchFlow();
            }
        }

        // Ready lobbies move from waiting for minimum players to waiting for a full game, where
        // OnGlobalStateDidChange starts the countdown.
        if (GlobalGameState.current == GameState.LobbyWaitingForMinimumPlayers && isGameReadyToStart)
        {
            GlobalGameState.ChangeState (GameState.LobbyWaitingForFullGame, false);
        }
        else if (GlobalGameState.current == GameState.LobbyWaitingForFullGame || GlobalGameState.current == GameState.LobbyIntermission)
        {
            // Losing readiness in either later state goes back to waiting for minimum players, and
            // the countdown stops applying so a fresh one starts next time.
            if (!isGameReadyToStart)
            {
                countdownStartTimeRelevantForUpcomingEvent = false;
                GlobalGameState.ChangeState (GameState.LobbyWaitingForMinimumPlayers, false);
            }
        }

        // Clears the block list change flag on the first check after entering the lobby from
        // outside it.
        if (!GlobalGameState.WasInAnyLobbyState && GlobalGameState.IsInAnyLobbyState)
        {
            blockListDidChangeThisSession = false;
        }
    }

    /// <summary>
    /// Maps the global state to joinability for the platform: the three lobby waiting states are
    /// joinable, loading into a race reports in-race, and everything else is not joinable.
    /// </summary>
    void UpdateRichPresence ()
    {
        RichPresenceState currentState = RichPresenceState.NotJoinable;

        switch (GlobalGameState.current)
        {
        case GameState.LobbyWaitingForFullGame:
        case GameState.LobbyIntermission:
            currentState = RichPresenceState.Joinable;
            break;

        case GameState.LobbyWaitingForMinimumPlayers:
            currentState = RichPresenceState.Joinable;
            break;

        case GameState.LoadingStartLoadingToBackend:
            currentState = RichPresenceState.NotJoinableInRace;
            break;

        // The break keeps the initial NotJoinable value, so an alert shown over the frontend is
        // not joinable either.
        case GameState.AlertFrontend:
            break;

        default:
            currentState = RichPresenceState.NotJoinable;
            break;
        }

        PlatformService.networking.UpdateRichPresence (currentState);
    }

    /// <summary>
    /// Counts over all human players, local and remote, comparing their teamIndex.
    /// </summary>
    public int getNumOfHumanPlayersOnTeam (int teamIndex)
    {
        int numOfPlayers = 0;

        for (int i = 0; i < TrailsPlayerController.humanPlayerControllers.Count; i++)
        {
            TrailsPlayerController pc = TrailsPlayerController.humanPlayerControllers [i];

            if (pc.state.teamIndex == teamIndex)
            {
                numOfPlayers++;
            }
        }

        return numOfPlayers;
    }

    /// <summary>
    /// Acts only while in a lobby and connected to a game. If the signed-out user is one of the
    /// local players, it marks the disconnect as deliberate, drops the network link and shows the
    /// disconnection alert.
    /// </summary>
    void OnPlayerProfileDisconnected(string onlineUserId)
    {
        if (GlobalGameState.IsInAnyLobbyState && PlatformService.networking.IsConnectedToGame)
        {
            for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; ++i)
            {
                if (TrailsPlayerController.localHumanPlayerControllers[i].state.onlineUserId == onlineUserId)
                {
                    didChooseToDisconnect = true;

                    if (PlatformService.networking.IsConnectedToGame)
                    {
                        PlatformService.networking.DisconnectFromNetwork();
                    }

                    string alertText = StringUtility.getLocalisedString("Alert_DisconnectedFromMatch", CalneliaSystemLanguage.Unknown);
                    string alertDismissText = StringUtility.getLocalisedString("General_Ok", CalneliaSystemLanguage.Unknown);

                    AlertScreen.showAlertScreen(alertText, alertDismissText, disconnectionAlertDismissed, String.Empty, null, false, false);
                }
            }
        }
    }

    /// <summary>
    /// After each race the host starts a fresh lobby round: new options, cleared votes and an
    /// unlocked room.
    /// </summary>
    void OnRaceEnded ()
    {
        if (PlatformService.networking.IsMasterClient)
        {
            resetLobbyToDefaults ();
        }
    }

    /// <summary>
    /// Builds "onlineUserId|platformGUID" entries joined by commas, for example "a|x,b|y" for two
    /// players; an empty lobby gives an empty string.
    /// </summary>
    string getCommaSeparatedStringOfAllPlayersInLobby()
    {
        string allPlayersInLobby = string.Empty;

        for (int i = 0; i < TrailsPlayerController.humanPlayerControllers.Count; i++)
        {
            TrailsPlayerController pc = TrailsPlayerController.humanPlayerControllers[i];
            allPlayersInLobby += ((i > 0) ? (',').ToString() : string.Empty) + pc.state.onlineUserId + '|' + pc.state.platformGUID;
        }

        return allPlayersInLobby;
    }
}
