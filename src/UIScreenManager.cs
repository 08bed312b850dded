using UnityEngine;
using System.Collections.Generic;


public class UIScreenManager : MonoBehaviour
{
    public static Dictionary<int, UIScreenBase> screens;

    public static UIScreen activeScreen { get; private set; }
    public static UIScreen previouslyActiveScreen { get; private set; }

    public static T getScreen<T>(UIScreen screenId) where T : UIScreenBase
    {
        if (screens == null)
        {
            return null;
        }

        UIScreenBase screen = null;
        if (!screens.TryGetValue((int)screenId, out screen))
        {
            return null;
        }

        return (T)screen;
    }

    #region References

    public static Vector3 cOffscreenPos = new Vector3(8000, 8000, 8000);
    public static int isVisibleHash = 0;
    public static int animateInHash = 0;
    public static int animateOutHash = 0;

    #endregion

    void Awake()
    {
        // cache some animator hash ids
        if (UIScreenManager.isVisibleHash == 0)
        {
            UIScreenManager.isVisibleHash = Animator.StringToHash("isVisible");
        }
        if (UIScreenManager.animateInHash == 0)
        {
            UIScreenManager.animateInHash = Animator.StringToHash("AnimateIn");
        }
        if (UIScreenManager.animateOutHash == 0)
        {
            UIScreenManager.animateOutHash = Animator.StringToHash("AnimateOut");
        }
    }

    private void OnEnable()
    {
        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
    }

    private void OnDisable()
    {
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);
    }

    private void OnDestroy()
    {
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);
    }

    void OnGlobalStateChanged()
    {
        switch (GlobalGameState.current)
        {
            case GameState.NotSet: ChangeScreen(UIScreen.None); break;


            // FRONTEND
            
            // startup/title screen
            case GameState.TitleScreen: ChangeScreen(UIScreen.TitleScreen); break;

            // remote game setup and character select screens come AFTER the loading screen because
            // they go straight into network game setup
            case GameState.JoinRemoteSessionScreen: ChangeScreen(UIScreen.JoinRemoteSessionScreen); break;

            // main menu
            case GameState.MainMenu: ChangeScreen(UIScreen.MainMenuScreen); break;
            

            // Custom Race Screen 

            case GameState.CustomRaceSetup: ChangeScreen(UIScreen.CustomRaceSetupScreen); break;

            // Options / Controls
            case GameState.Options: ChangeScreen(UIScreen.OptionsScreen); break;

            // Credits
            case GameState.Credits: ChangeScreen(UIScreen.CreditsScreen); break;

            // character select
            case GameState.CustomRaceCharacterSelect:
            case GameState.TournamentCharacterSelect:
            case GameState.NetworkGameCharacterSelect:
            case GameState.LobbyCharacterSelect:
                ChangeScreen(UIScreen.CharacterSelectScreen);
                break;

            // Tournament Screen

            case GameState.TournamentSelect: ChangeScreen(UIScreen.TournamentSelectScreen); break;
            case GameState.TournamentConfirm: ChangeScreen(UIScreen.TournamentConfirmScreen); break;

            // network
            case GameState.ConnectingToNetworkGame: ChangeScreen(UIScreen.ConnectingToServerScreen); break;
            case GameState.LobbyWaitingForMinimumPlayers:
            case GameState.LobbyWaitingForFullGame:
            case GameState.LobbyIntermission:
                ChangeScreen(UIScreen.LobbyScreen);
                break;

            // LOADING SCREEN - this needs to be above in case we came from either one of the above screens
            case GameState.StartupStartLoadingToFirstScreen:
            case GameState.LoadingStartLoadingToBackend:

            case GameState.LoadingStartUnloadingToJoinRemoteSessionScreen:
            case GameState.LoadingStartUnloadingToMainMenu:
            case GameState.LoadingStartUnloadingToLobby:
            case GameState.LoadingStartUnloadingToTournamentSelect:
            case GameState.LoadingStartUnloadingToCustomRace:
            case GameState.LoadingStartUnloadingToTitleScreen:
                // if the screen is already active make sure we animate the loading screen so that
                // the look is refreshed before starting the level loading and it doesn't look like nothing
                // happened initially
                bool screenIsAlreadyActive = (activeScreen == UIScreen.LoadingScreen);
                ChangeScreen(UIScreen.LoadingScreen);
                if (screenIsAlreadyActive)
                {
                    var loadingScreen = (LoadingScreen)screens[(int)UIScreen.LoadingScreen];
                    loadingScreen.OnEnable();
                }
                break;

            case GameState.LoadingToTitleScreenFinished:
            case GameState.LoadingToJoinRemoteSessionScreenFinished:
            case GameState.LoadingToMainMenuFinished:
            case GameState.LoadingToLobbyScreenFinished:
            case GameState.LoadingToTournamentSelectFinished:
            case GameState.LoadingToCustomRaceFinished:
            case GameState.LoadingFinishedLoadingLevel:
            case GameState.LoadingHasSpawnedPlayerControllers:
            case GameState.LoadingHasSpawnedRaceCars:
            case GameState.LoadingToBackendFinished:
            case GameState.LoadingToNextTournamentTrack:
                ChangeScreen(UIScreen.LoadingScreen);
                break;

            // TOURNAMENT DIALOGUE / TARGETS
            case GameState.TournamentPreRaceTarget:
            case GameState.TournamentPostRaceTarget:
                ChangeScreen(UIScreen.TournamentTargetScreen);
                break;

            // TRACK INTRO
            case GameState.RacingTrackIntro:
                ChangeScreen(UIScreen.TrackIntroScreen);
                break;

            // TOURNAMENT DIALOGUE
            case GameState.TournamentPreRaceDialogue:
            case GameState.TournamentPostRaceDialogue:
                ChangeScreen(UIScreen.StoryDialogueScreen);
                break;

            // RACING
            case GameState.RacingPreRaceIntro:
            case GameState.RacingCountdown:
            case GameState.Racing:
            case GameState.RacingHumanPlayersFinished:
                ChangeScreen(UIScreen.InGameScreen);
                break;

            // PAUSE
            case GameState.RacingPaused:
                ChangeScreen(UIScreen.PauseScreen);
                break;

            // RESULTS / CREDITS
            case GameState.RaceResults:
                ChangeScreen(UIScreen.RaceResultsScreen);
                break;

            // RACE FINISH
            case GameState.RaceFinished:
                ChangeScreen(UIScreen.RaceFinishScreen);
                break;

            // LEVEL UP
            case GameState.LevelUpScreen:
                ChangeScreen(UIScreen.LevelUpScreen);
                break;

            // MISC.
            case GameState.AlertFrontend:
            case GameState.AlertBackend:
                ChangeScreen(UIScreen.AlertScreen);
                break;

            default:
                Debug.LogError("Uncaught global state in Screen Manager: " + GlobalGameState.current);
                break;
        }
    }

    float lastInactiveScreenCheckTime = 0;
    private const float timeBetweenInactiveScreenChecks = 1.0f;

    void Update()
    {
        // wait until loaded
        if (!LoadingController.instance)
        {
            return;
        }

        // avoid stalling UI framerate during loading, so we avoid stalling the loading process
        if (GlobalGameState.IsInAnyLoadingState)
        {
            return;
        }

        // check framerate
        if (screens != null && activeScreen != UIScreen.None && activeScreen != UIScreen.LoadingScreen && screens.ContainsKey((int)activeScreen))
        {
            screens[(int)activeScreen].updateAverageFramerate();
        }

        // disable inactive screen animators
        if (screens != null && Time.time - lastInactiveScreenCheckTime > timeBetweenInactiveScreenChecks)
        {
            for (int screenType = 1; screenType < 22; ++screenType)
            {
                if (screens.ContainsKey(screenType) &&
                    !screens[screenType].enabled &&
                    screens[screenType].animator &&
                    screens[screenType].animator.enabled &&
                    screens[screenType].elapsedUnscaledTimeSinceScreenBecameInactive > 0.5f)
                {
                    // only disable the animator after the animation has ended fully
                    if (screens[screenType].animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f &&
                        !screens[screenType].animator.IsInTransition(0))
                    {
                        screens[screenType].disableAnimatorAndChildren();
                    }
                }
            }
            lastInactiveScreenCheckTime = Time.time;
        }

        // check for remote game invite
        if ((int)GlobalGameState.current == 0)
        {
            return;
        }
        handleRemoteGameInvite();
    }

    public static void addNewScreenReference(UIScreen screenType, UIScreenBase screenRef)
    {
        if (screens == null)
        {
            screens = new Dictionary<int, UIScreenBase>();
        }

        if (screens.ContainsKey((int)screenType))
        {
            Debug.LogError("Multiple screens defined for " + screenType + " - there should only ever be one");
        }
        else
        {
            screens.Add((int)screenType, screenRef);
        }
    }

    public static void removeScreenReference(UIScreen screenType)
    {
        screens.Remove((int)screenType);
    }

    static void ChangeScreen(UIScreen newScreen)
    {
        if (screens == null || newScreen == activeScreen)
        {
            return;
        }

        Debug.Log("Changing to new UI screen: " + newScreen.ToString());
        for (int i = 1; i < 22; ++i)
        {
            if (!screens.ContainsKey(i) || screens[i].screenType == newScreen)
            {
                continue;
            }
            screens[i].enabled = false;
        }

        if (screens.ContainsKey((int)newScreen))
        {
            // enable the screen if it's not active
            screens[(int)newScreen].enableAnimatorAndChildren();
            screens[(int)newScreen].enabled = true;
        }

        previouslyActiveScreen = activeScreen;
        activeScreen = newScreen;

        if (PlatformService.isInitialized)
        {
            PlatformService.instance.DoPeriodicHousekeeping();
        }
    }

    /// <summary>
    /// Handles either opening up the Join Remote Game Screen, or changing to a screen where you can display
    /// a remote game invite acceptance dialog.
    /// </summary>
    public static void handleRemoteGameInvite()
    {
        if (!PlatformService.isInitialized ||
            !PlatformService.networking.IsReceivingRemoteGameInvitesSupported ||
            GlobalGameState.current == GameState.JoinRemoteSessionScreen ||
            GlobalGameState.IsInAnyLoadingState)
        {
            return;
        }

        // if we have an acceptance, head to the invite state
        if (PlatformService.networking.RemoteInviteState != RemoteInviteState.NewInvitePending)
        {
            return;
        }

        Debug.Log("Remote invite acceptance detected - changing to JoinRemoteSessionScreen");

        // if the state is new, change to accepted so that platform doesn't do a callback itself
        if (PlatformService.networking.RemoteInviteState == RemoteInviteState.NewInvitePending)
        {
            PlatformService.networking.SetRemoteInviteState(RemoteInviteState.JoiningInvite);
        }

        // clear the frontend state and ignore the remote race
        // (this is so the remote game can be the only game active on those PCs in the lobby)
        if (GlobalGameState.IsInAnyBackendState)
        {
            if (PlatformService.networking.IsConnectedToGame)
            {
                PlatformService.networking.DisconnectFromNetwork();
            }

            if (TournamentController.instance.isTournamentActive)
            {
                TournamentController.instance.currentTournament = null;
            }

            GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToJoinRemoteSessionScreen);
        }
        else
        {
            GlobalGameState.ChangeState(GameState.JoinRemoteSessionScreen);
        }
    }

    private static void acceptRemoteGameInvite()
    {
        // set default to 1 active player as remote invites don't support more than one yet
        CharacterSelectScreen.numOfExpectedLocalPlayers = 1;

        // we change to the character select screen - launch to the network game as the next state will load the lobby
        GlobalGameState.ChangeState(GameState.NetworkGameCharacterSelect);
    }

    private static void stayInPreviousState()
    {
        GlobalGameState.ChangeState(GlobalGameState.previous);
    }
}
