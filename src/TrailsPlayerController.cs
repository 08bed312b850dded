using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System;
using System.Collections.Generic;
using Calnelia;
using InControl;

[RequireComponent( typeof( TrailsPlayerState ) )]
public class TrailsPlayerController : MonoBehaviour
{
    public static UnityEvent OnPlayerControllersChanged = new UnityEvent();
	public static UnityEvent OnLocalHumanPlayerControllersChanged = new UnityEvent();
	public static UnityEvent OnHumanPlayerControllersChanged = new UnityEvent();

	public static List< TrailsPlayerController > playerControllers = new List< TrailsPlayerController >();
	public static List< TrailsPlayerController > localHumanPlayerControllers = new List< TrailsPlayerController >();
	public static List< TrailsPlayerController > humanPlayerControllers = new List< TrailsPlayerController >();

	public TrailsPlayerState state;
	public TrailsPlayerInput input;
	public TrailsPlayerSaveData saveData;
	public TrailsPlayerStats stats;
	public TrailsPlayerRaceScoring scoring;
	public TrailsPlayerLinkedResources linkedResources;

	[NonSerialized] public RaceCar raceCar;

	private static TrailsPlayerController playerWithUIControl;

	public bool hasPrepopulatedOnlineUserId { get; private set; }
	public string displayName { get { return linkedResources.displayName; } }

	public string addIconsToDisplayName( string displayName ) {
		string nameToReturn = string.Empty;

		// If the player is a human player on this device, add the local player icon
		// ( Need to check hasAuthority TOO in case they've already disconnected from the game, and their icons shouldn't show )
		// ( Becomes unreliable to check authority after object is destroyed )
		bool shouldHaveLocalPlayerIcon = state.isHuman && hasAuthority;
		if( shouldHaveLocalPlayerIcon ) nameToReturn += "<sprite=" + StringUtility.GetFontSpriteIndexForLocalPlayerIcon() + ">";

		// If the player is another human, on another device, add the cross platform icon
		if( PlatformService.networking.IsConnectedToGame ) {
			bool shouldHaveCrossPlatformIcon = state.isHuman && hasAuthority == false && state.platformGUID != PlatformService.instance.GUID;
			if( shouldHaveCrossPlatformIcon ) nameToReturn += " <sprite={ICONINDEX}>".Replace( "{ICONINDEX}", StringUtility.GetFontSpriteIndexForCrossPlatformIcon().ToString() );
		}

		// Append icons to name
		nameToReturn += " " + displayName;

		return nameToReturn;
	}

    public static TrailsPlayerController addNewLocalPlayerControllerForDevice( InputDevice device ) {
		for( int i = 0; i < localHumanPlayerControllers.Count; i++ ) {
			if( localHumanPlayerControllers[ i ].input.inputDevice == device ) {
				Debug.LogWarning( "PlayerController already exists for inputDevice " + device );
				return localHumanPlayerControllers[ i ];
			}
		}

		Debug.Log( "Adding new PlayerInput for inputDevice " + device.Name );
		GameObject playerControllerPrefab = TrailsSettings.networking.playerControllerPrefab.gameObject;
        playerControllerPrefab.SetActive(false);

        GameObject newPlayerControllerGameObject = MonoBehaviour.Instantiate( playerControllerPrefab );
        playerControllerPrefab.SetActive(true);

		TrailsPlayerController newPlayerController = newPlayerControllerGameObject.GetComponent< TrailsPlayerController >();
		newPlayerController.input.inputDevice = device;
		newPlayerController.state.isHuman = true;
		newPlayerController.state.localPlayerIndex = ( short )TrailsPlayerController.localHumanPlayerControllers.Count;
		newPlayerController.state.platformGUID = PlatformService.instance.GUID;
		newPlayerController.state.platformDeviceIdentifier = PlatformService.hardware.UniqueDeviceIdentifier;
		newPlayerController.randomiseLobbyPropertySeed();

        newPlayerControllerGameObject.SetActive( true );

		return newPlayerController;
	}

    public static TrailsPlayerController GetPlayerControllerWithInputDevice(InputDevice inputDevice)
    {
        if (inputDevice == null)
        {
            Debug.LogError("Cannot get playerController - supplied inputDevice is null");
            return null;
        }

        for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
        {
            TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];
            if (playerController.input.inputDevice == inputDevice) return playerController;
        }

        return null;
    }

    public static TrailsPlayerController GetPlayerControllerWithUIControl() {
		// Return cached one if there is one
		if( playerWithUIControl != null ) return playerWithUIControl;

		InputDevice inputDeviceWithUIControl = InputModuleActionAdapter.uiActions.Device;
		if( inputDeviceWithUIControl == null ) return null;

		// Return the playerController whose inputDevice currently has UI control from the playerInput assets
		TrailsPlayerController playerControllerWithUIControl = GetPlayerControllerWithInputDevice( inputDeviceWithUIControl );
		if( playerControllerWithUIControl != null ) return playerControllerWithUIControl;

		// Otherwise return the first playerController we know of that has an inputDevice
		if( TrailsPlayerController.localHumanPlayerControllers.Count > 0 ) return TrailsPlayerController.localHumanPlayerControllers[ 0 ];

		// Otherwise there are no players connected to the game
		return null;
	}

	public static void SetPlayerControllerWithUIControl( TrailsPlayerController playerController ) {
		if( playerController == null ) {
			playerWithUIControl = null;
			InputModuleActionAdapter.uiActions.Device = null;
			return;
		}

		if( playerController.state.isHuman == false ) {
			Debug.LogError( "Cannot set playerController to have UI control: it is an AI. " + playerController.gameObject.name );
			return;
		}

		if( playerController.hasAuthority == false ) {
			Debug.LogError( "Cannot set playerController to have UI control: it does not have local authority. " + playerController.gameObject.name );
			return;
		}

		playerWithUIControl = playerController;
		InputModuleActionAdapter.uiActions.Device = playerController.input.inputDevice;
	}

	public static TrailsPlayerController GetPrimaryPlayerController() {
		// Return the playerController who currently has UI control, if they exist
		TrailsPlayerController playerControllerWithUIControl = GetPlayerControllerWithUIControl();
		if( playerControllerWithUIControl != null ) return playerControllerWithUIControl;

		// Otherwise return the first non-guest player controller we know about
		TrailsPlayerController playerController = GetFirstNonGuestPlayerController();
		if( playerController != null ) return playerController;

		// Otherwise return the first human playerController
		for( int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++ ) {
			TrailsPlayerController playerIterator = TrailsPlayerController.localHumanPlayerControllers[ i ];
			if( playerIterator.state.isHuman ) return playerIterator;
		}

		Debug.LogError( "Could not find primary playerController - no players have been registered" );
		return null;
	}

	public static TrailsPlayerController GetFirstNonGuestPlayerController() {
		for( int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++ ) {
			TrailsPlayerController playerIterator = TrailsPlayerController.localHumanPlayerControllers[ i ];
			if( playerIterator.state.isHuman && playerIterator.state.isGuest == false ) return playerIterator;
		}

		Debug.LogError( "Could not find non-guest playerController" );
		return null;
	}

	public static TrailsPlayerController GetPlayerControllerWithOnlineUserId( string onlineUserId ) {
		for( int i = 0; i < humanPlayerControllers.Count; i++ ) {
			TrailsPlayerController playerController = humanPlayerControllers[ i ];
			if( playerController.state.onlineUserId == onlineUserId ) return playerController;
		}

		Debug.LogWarning( "Could not find playerController with onlineUserId: " + onlineUserId );
		return null;
	}

	public static void RemoveLocalNonUIControllingLocalPlayers() {
		// Do not remove the player who is controlling the UI
		// ( We rely on the UI controller to be able to signin, and he/anyone can choose to/not to signin other players after yes )
		Debug.Log( "Removing all local human PlayerControllers who are not controlling the UI" );
		TrailsPlayerController playerWhoIsControllingUI = GetPlayerControllerWithUIControl();
		for( int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++ ) {
			if( TrailsPlayerController.localHumanPlayerControllers[ i ] == playerWhoIsControllingUI ) continue;
			Debug.Log( "Removing PlayerController " + TrailsPlayerController.localHumanPlayerControllers[ i ].gameObject.name );
			GameObject.Destroy( TrailsPlayerController.localHumanPlayerControllers[ i ].gameObject );
		}
	}

	public static void RemoveLocalHumanPlayerControllers() {
		Debug.Log( "Removing all local human PlayerControllers" );
		for( int i = TrailsPlayerController.localHumanPlayerControllers.Count - 1; i >= 0; i-- ) {
			GameObject.Destroy( TrailsPlayerController.localHumanPlayerControllers[ i ].gameObject );
		}
	}

	public static void RemoveAIPlayerControllers() {
		Debug.Log( "Removing all AI PlayerControllers" );
		for( int i = TrailsPlayerController.playerControllers.Count - 1; i >= 0; i-- ) {
			if( TrailsPlayerController.playerControllers[ i ].state.isHuman == false ) {
				Debug.Log( "Destroying PlayerController " + TrailsPlayerController.playerControllers[ i ].gameObject.name );
				GameObject.Destroy( TrailsPlayerController.playerControllers[ i ].gameObject );
			}
		}
	}

	public bool hasAuthority {
		get {
			// By default, all player controllers have authority if there is no networking
			if( PlatformService.isInitialized && PlatformService.networking.IsConnectedToGame ) {
				// AI players are controlled locally while in the frontend or when not loading to the backend
				bool isInFrontendOrNotLoading = GlobalGameState.IsInAnyFrontendState || LoadingController.isLoadingToBackend == false;
				if( isInFrontendOrNotLoading && state.isHuman == false ) return true;

				// Otherwise return the actual authority
				return state.networkSync.hasLocalAuthority;
			}

			return true;
		}
	}

	public PlayerSetupSucceededUnityEvent OnPlayerSetupComplete = new PlayerSetupSucceededUnityEvent();
    public PlayerSetupFailedUnityEvent OnPlayerSetupFailed = new PlayerSetupFailedUnityEvent();
    public class PlayerSetupSucceededUnityEvent : UnityEvent< TrailsPlayerController > { }
    public class PlayerSetupFailedUnityEvent : UnityEvent< TrailsPlayerController, PlayerSetupResult, string > { }
	private List< IPlayerSetupRequired > playerSetupComponentsToEvaluate = new List< IPlayerSetupRequired >();

    public interface IPlayerSetupRequired {
        void BeginSetup();
        bool IsInSetupCurrently();
        void TerminateSetupProcesses();
    }

    private void Awake() {
        // Re-parent player controllers non-destructively, so one can be restarted and kept around
        Transform playerControllersParentTransform = PersistentObjects.instance.transform.Find( "PlayerControllers" );
        if( playerControllersParentTransform == null ) {
            playerControllersParentTransform = new GameObject( "PlayerControllers" ).transform;
            playerControllersParentTransform.gameObject.name = "PlayerControllers";
            playerControllersParentTransform.SetParent( PersistentObjects.instance.transform );
        }
        transform.SetParent( playerControllersParentTransform );

        // Store
        bool didAdd_playerControllers = false;
        if( playerControllers.Contains( this ) == false ) {
            playerControllers.Add( this );
            didAdd_playerControllers = true;
        }

        bool didAdd_localHumanPlayerControllers = false;
        bool didAdd_humanPlayerControllers = false;
        if( state.isHuman ) {
            if( hasAuthority && localHumanPlayerControllers.Contains( this ) == false ) {
                localHumanPlayerControllers.Add( this );
                didAdd_localHumanPlayerControllers = true;
            }

            if( humanPlayerControllers.Contains( this ) == false ) {
                humanPlayerControllers.Add( this );
                didAdd_humanPlayerControllers = true;
            }
        }

        // Invoke
        if( didAdd_playerControllers ) OnPlayerControllersChanged.Invoke();
        if( didAdd_localHumanPlayerControllers ) OnLocalHumanPlayerControllersChanged.Invoke();
        if( didAdd_humanPlayerControllers ) OnHumanPlayerControllersChanged.Invoke();
    }
    
    private void OnDestroy() {
        // Remove
        bool didRemove_playerControllers = false;
        if( playerControllers != null && playerControllers.Contains( this ) ) {
            playerControllers.Remove( this );
            didRemove_playerControllers = true;
        }

        bool didRemove_localHumanPlayerControllers = false;
        if( localHumanPlayerControllers != null && localHumanPlayerControllers.Contains( this ) ) {
            localHumanPlayerControllers.Remove( this );
            didRemove_localHumanPlayerControllers = true;
        }

        bool didRemove_humanPlayerControllers = false;
        if( humanPlayerControllers != null && humanPlayerControllers.Contains( this ) ) {
            humanPlayerControllers.Remove( this );
            didRemove_humanPlayerControllers = true;
        }

        // Invoke
        if( didRemove_playerControllers ) OnPlayerControllersChanged.Invoke();
        if( didRemove_localHumanPlayerControllers ) OnLocalHumanPlayerControllersChanged.Invoke();
        if( didRemove_humanPlayerControllers ) OnHumanPlayerControllersChanged.Invoke();
    }
    
    private void OnEnable() {
        // Subscriptions
        GlobalGameState.OnStateChanged.AddListener( OnGlobalStateChanged );
        state.OnPlayerStateChanged.AddListener( updateGameObjectName );
        PlatformService.networking.OnConnectToGameSuccess.AddListener( OnDidConnectToGame );
        
        // Link to platform profile and initialise data saved / stats etc.
        beginPlayerSetup();

        // Ensure the player is named correctly
        updateGameObjectName();
        state.resetForRaceStart();
    }

    private void OnDisable() {
        // Subscriptions
        GlobalGameState.OnStateChanged.RemoveListener( OnGlobalStateChanged );
        state.OnPlayerStateChanged.RemoveListener( updateGameObjectName );

        if( PlatformService.instance ) {
            PlatformService.networking.OnConnectToGameSuccess.RemoveListener( OnDidConnectToGame );
        }

        StopAllCoroutines();
    }

    private IEnumerator setupEvaluationRoutine;
     private const float setupAssessmentTimeout = 10f;
     private const float setupAssessmentCheckInterval = 0.25f; // Check every X seconds
	private void beginPlayerSetup() {
		// If the player is a bot or remote player on another machine they don't need to be linked to a platform profile, nor do they need their own save data
		bool setupForMultiplayerClient = PlatformService.networking.IsConnectedToGame && state.networkSync.hasLocalAuthority == false;

        if( state.isHuman ) {
            // Human players can log into a platform profile or use the guest profile
            if( setupForMultiplayerClient == false && hasPrepopulatedOnlineUserId == false ) {
                linkToPlatformProfile();
            }

            // All human players have save data, stats and linked resources associated with their platform profile
            if( setupForMultiplayerClient == false ) AddPlayerSetupComponentToEvaluate( saveData );
            AddPlayerSetupComponentToEvaluate( linkedResources );

            // However we only setup stats and save systems if the human player isn't a remote player on another machine
            if( setupForMultiplayerClient == false ) saveData.BeginSetup();
            linkedResources.BeginSetup();
            if( setupForMultiplayerClient == false ) PlatformService.stats.initialiseAchievementsForPlayer( state.onlineUserId );

            BeginContinuousEvaluationOfSetup();
        }
        else {
            // Use the characterProfile.displayName
            linkedResources.displayName = state.characterProfile.displayName;
        }
    }

    private void linkToPlatformProfile() {
		// Clear the online user id
		state.onlineUserId = string.Empty;
		state.isGuest = false;

        if( PlatformService.isInitialized ) {
        	bool isLastSignedInPlayer = localHumanPlayerControllers.Count == 1;

            string assignedUserId = string.Empty;

            if (isLastSignedInPlayer || PlatformService.playerInfo.CanMultipleProfilesBeSignedInSimultaneously) {
				// Try to get an onlineUserId which hasn't yet been assigned
	            if( PlatformService.playerInfo.GetUnusedOnlineUserId( input.inputDevice, out assignedUserId ) ) {
		            state.onlineUserId = assignedUserId;
		            state.isGuest = false;
	            }
            }

            if( state.onlineUserId == string.Empty ) {
                if( isLastSignedInPlayer == false ) {
                    TrailsPlayerController firstNonGuestPlayerController = GetFirstNonGuestPlayerController();
                    state.onlineUserId = firstNonGuestPlayerController.state.onlineUserId;
                    state.isGuest = true;
                }
                else {
                    Debug.LogError( "Cannot login as a guest as there is no primary player" );
                    state.onlineUserId = string.Empty;
                    state.isGuest = true;
                }
            }
        }
        else {
            Debug.LogError( "Link To Platform profile failed (Platform service not initialised) setting player's userId to empty" );
            state.onlineUserId = string.Empty;
            state.isGuest = false;
        }
    }

    private void OnGlobalStateChanged() {
        // We reset specific state info only when specifically relevant, and we're the local authority, and racing in a race
        if( hasAuthority == false ) return;
        
        // When leaving the lobby
        if( GlobalGameState.IsInAnyLobbyState == false && GlobalGameState.WasInAnyLobbyState ) state.resetForLeavingLobby();

        // When starting a new race
        else if( GlobalGameState.IsInAnyRacingState && GlobalGameState.WasInAnyRacingState == false && GlobalGameState.previous != GameState.RacingPaused && GlobalGameState.previous != GameState.AlertBackend ) state.resetForRaceStart();
    }

    private void OnDidConnectToGame() {
        randomiseLobbyPropertySeed();
    }

    public long RandomRangeLong( long min, long max ) {
        // Seed based on this object
        int seed = Mathf.FloorToInt( Time.time + state.localPlayerIndex );
        if( string.IsNullOrEmpty( state.onlineUserId ) == false ) seed += state.onlineUserId.GetHashCode();

        // Randomise
        var rng = new System.Random( seed );
        if( max <= min ) throw new ArgumentOutOfRangeException( "max", "max must be > min!" );

        ulong uRange = ( ulong )( max - min );

        // Create ulong directly from 8 random bytes, rejecting values that would bias the modulo
        ulong ulongRand;
        do {
            byte[] buf = new byte[8];
            rng.NextBytes( buf );
            ulongRand = ( ulong )BitConverter.ToInt64( buf, 0 );
        } while( ulongRand > ulong.MaxValue - ( ( ulong.MaxValue % uRange + 1 ) % uRange ) );

        return ( long )( ulongRand % uRange ) + min;
    }

    private void randomiseLobbyPropertySeed() {
        state.lobbyPropertySeed = RandomRangeLong( 0, long.MaxValue );
    }

    public void updateGameObjectName() {
        // Create a prefix
        string playerControllerType = "PlayerController_";
        playerControllerType += hasAuthority ? "Local_" : "Network_";
        playerControllerType += state.isHuman ? "Human_" : "AI_";
        string playerControllerTypeExtra = state.teamIndex >= 0 ? "Team" + state.teamIndex : "NoTeam";
        string playerControllerSetup = playerControllerTypeExtra + "_";

        // End with the displayName
        gameObject.name = playerControllerType + playerControllerSetup + displayName;

        // Also update race car name if it exists
        if( raceCar != null ) raceCar.state.updateGameObjectName();
    }

    private void BeginContinuousEvaluationOfSetup() {
        if( setupEvaluationRoutine != null ) {
            StopCoroutine( setupEvaluationRoutine );
            setupEvaluationRoutine = null;
        }

        setupEvaluationRoutine = ContinuouslyAssessSetupStatus();
        StartCoroutine( setupEvaluationRoutine );
    }

    //! Check repeatedly till setup is okay or until timeout
    //! Log diagnostic whether user login/linked to platform first
    // or if timeout occurred to check components
    private IEnumerator ContinuouslyAssessSetupStatus() {
        Debug.Log("Starting continuous assessment of setup status");

        // Evaluate playerController setup
        float timeAtStart = Time.unscaledTime;
        float timeAtLastCheck = Time.unscaledTime;
        while( Time.unscaledTime - timeAtStart < setupAssessmentTimeout ) {

            // Perform the check
            if( Time.unscaledTime - timeAtLastCheck > setupAssessmentCheckInterval ) {
                timeAtLastCheck = Time.unscaledTime;

                // Fail if the player became a guest without a primary player to share a profile with
                if( state.isGuest && state.onlineUserId == string.Empty ) {
                    setComponentSetupError( PlayerSetupResult.FailedSignIn, "Cannot login as a guest as there is no primary player" );
                    yield break;
                }

                // Check for other components
                bool setupCompleted = true;
                for( int i = 0; i < playerSetupComponentsToEvaluate.Count; i++ ) {
                    if( playerSetupComponentsToEvaluate[ i ].IsInSetupCurrently() ) {
                        setupCompleted = false;
                        break;
                    }
                }

                // Terminate routine
                if( setupCompleted ) {
                    OnPlayerSetupComplete.Invoke( this );
                    playerSetupComponentsToEvaluate.Clear();
                    yield break;
                }
            }

            yield return 0;
        }

        // Timeout occured
        string componentsStillBeingSetup = string.Empty;
        for( int i = 0; i < playerSetupComponentsToEvaluate.Count; i++ ) {
            if( playerSetupComponentsToEvaluate[ i ].IsInSetupCurrently() ) componentsStillBeingSetup += ( i > 0 ? ", " : string.Empty ) + playerSetupComponentsToEvaluate[ i ].ToString();
        }

        Debug.LogWarning( "Failed Player setup on components:" + componentsStillBeingSetup ) ;
        setComponentSetupError( PlayerSetupResult.FailedTimeout, "The playercontroller failed setup because of a " + setupAssessmentTimeout + "s timeout" );

    }

    public void AddPlayerSetupComponentToEvaluate( IPlayerSetupRequired componentToEvaluate ) {
        if( playerSetupComponentsToEvaluate.IndexOf( componentToEvaluate ) < 0 ) {
            playerSetupComponentsToEvaluate.Add( componentToEvaluate );
        }
    }

    public void setComponentSetupError( PlayerSetupResult failureType, string message ) {
        for( int i = 0; i < playerSetupComponentsToEvaluate.Count; i++ ) {
            playerSetupComponentsToEvaluate[ i ].TerminateSetupProcesses();
        }

        playerSetupComponentsToEvaluate.Clear();
        OnPlayerSetupFailed.Invoke( this, failureType, message );
    }
}
