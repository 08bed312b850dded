/*
 * Wraps the Photon connection as a scene singleton. It connects with a version string that encodes
 * cross-platform preferences, matches players into rooms through an SQL lobby, and turns Photon
 * callbacks into UnityEvents for other systems. Matchmaking starts in StartMatchmakingFlow, which
 * stores the average level and resets the attempt counter. AttemptToJoinRandomRoom builds a filter
 * from those two fields. Each failed random join increments the counter and retries with a wider
 * level range until the multiplier table runs out, and then a new room is created instead.
 * Locking, master-client checks and disconnection handling all depend on being in a room.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

/// <summary>
/// Must sit on an active GameObject: OnEnable adds that object to Photon's message targets, which
/// is how the overridden callbacks below are reached.
/// </summary>
public class PhotonNetworkManager : Photon.PunBehaviour
{
	public UnityEvent OnDidConnectSuccess;
	public UnityEvent OnDidConnectFailed;
	public UnityEvent OnDidDisconnect;

	public UnityEvent OnDidLeaveRoom;

	public UnityEvent OnConnectToRoomSuccess;

	/// <summary>
	/// Carries the Photon error code from a failed join or create, taken from element 0 of the
	/// callback's codeAndMsg array.
	/// </summary>
	public UnityEventWithInt OnConnectToRoomFailed = new UnityEventWithInt();

	public UnityEvent OnPlayerConnectedToRoom;
	public UnityEvent OnPlayerDisconnectedFromRoom;
	public UnityEvent OnBecameNewMasterClient;

	/// <summary>
	/// Passes on the hashtable of changed custom room properties as received.
	/// </summary>
	public UnityEventWithHashtable OnRoomPropertiesChanged = new UnityEventWithHashtable();

	public ServerSettings photonServerSettings;

	/// <summary>
	/// Shared by random joins and room creation, so rooms created after matchmaking fails are in
	/// the same lobby that later SQL filters search.
	/// </summary>
	public const string photonRoomEloTypeName = "TrailsEloLobby";
	/// <summary>
	/// Zero-based index into levelDifferenceMultiplierPerAttempt; reset by StartMatchmakingFlow and
	/// incremented on every failed random join.
	/// </summary>
	private int currentMatchmakingAttempt;
	/// <summary>
	/// Set once per matchmaking flow and reused for every widened attempt.
	/// </summary>
	private uint currentAverageLocalPlayerLevel;

	/// <summary>
	/// Appended to the version string when play is limited to PS4 and PC, so those players only
	/// meet others whose version carries the same suffix.
	/// </summary>
	public const string ps4CrossPlatformPlayModifier = "_ps4Cross";

	/// <summary>
	/// Set in Awake and cleared in OnDestroy only if it still points to this object, so a newer
	/// instance that replaced it keeps its reference.
	/// </summary>
	public static PhotonNetworkManager instance;


	//
	// 	Unity callbacks
	//
	void Awake ()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if( instance == this )
		{
			instance = null;
		}
	}

	void OnApplicationQuit()
	{
		// Checked first because DisconnectFromService logs an error when called while not
		// connected.
		if( IsConnectedToService )
		{
			DisconnectFromService();
		}
	}

	void OnEnable ()
	{
		if( PhotonNetwork.SendMonoMessageTargets == null )
		{
			// not sure why this needs to be done here, but photon will throw an exception if this is null in its OnGUI function.
			PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
		}

		// Without this registration the overridden Photon callbacks in this class are not
		// delivered.
		PhotonNetwork.SendMonoMessageTargets.Add( gameObject );

		// configuration
		PhotonNetwork.UseRpcMonoBehaviourCache = true;
		// Objects a player instantiated are not destroyed by Photon when that player leaves.
		PhotonNetwork.autoCleanUpPlayerObjects = false;

		TrailsSettings.OnSettingsDidLoad.AddListener( OnSettingsLoaded );
	}

	private void OnSettingsLoaded ()
	{
		// setting these values in the awake/start function does not work, because those are evaluated before the 
		// TrailsSettings are loaded. This causes the settings to revert to the default values from photon's
		// serversettings object.
		PhotonNetwork.sendRate = TrailsSettings.networking.photonSendRate;
		PhotonNetwork.sendRateOnSerialize = TrailsSettings.networking.photonSendRateOnSerialize;
	}

	void OnDisable ()
	{
		PhotonNetwork.SendMonoMessageTargets.Remove( gameObject );
	}


	/// <summary>
	/// Requires a service connection and no current room; otherwise it only logs, leaving the
	/// stored level and attempt count unchanged.
	/// </summary>
	public void StartMatchmakingFlow( uint averageMatchmakingLevelOfLocalPlayers )
	{
		if( !IsConnectedToService )
		{
			Debug.LogError( "Cannot start matchmaking flow - not connected to PhotonNetwork!" );
			return;
		}

		if( IsConnectedToRoom )
		{
			Debug.LogError( "Cannot start matchmaking flow - already in a room" );
			return;
		}

		// Resets the widening sequence so the first try uses the multiplier at index 0.
		currentMatchmakingAttempt = 0;
		currentAverageLocalPlayerLevel = averageMatchmakingLevelOfLocalPlayers;

		AttemptToJoinRandomRoom();
	}

	public void JoinRoom( string roomName )
	{
		if( string.IsNullOrEmpty( roomName ) )
		{
			Debug.LogError( "Cannot join room - no room name provided!" );
			return;
		}

		// The hash is only logged; the join uses the Unicode-normalized (form C) name, so
		// differently composed but equal names reach the same room.
		Debug.Log( "Attempting to join room with name " + roomName + ", (roomNameHash: " + roomName.GetHashCode() +")");


		PhotonNetwork.JoinRoom( roomName.Normalize() );
	}


	// 
	// 	Photon connection and matchmaking
	//
	public string FormNetworkVersion ()
	{
		// Builds the Photon game version; peers only meet others with an identical string, so each
		// suffix forms a separate pool. With cross-play unsupported or disabled by any local
		// player, the platform GUID is appended, so version 12 becomes "12_" plus the GUID. With
		// PS4/PC-only play it becomes "12_ps4Cross", and otherwise the bare "12" is used.
		string networkVersion = PlatformService.networking.NetworkingSettingsVersion.ToString();

		if( !PlatformService.networking.IsCrossPlatformPlaySupported || LobbyController.instance.hasAnyLocalPlayerDisabledCrossPlatformPlay )
		{
			Debug.Log( "Cross platform play is disabled" );
			networkVersion = networkVersion + "_" + PlatformService.instance.GUID;
		}
		else
		{
			// The preference is read from the save of the player holding UI control.
			TrailsPlayerController localPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl();
			SavedData saveData = localPlayer.saveData.saveGameData;

			CrossPlatformPlayType crossPlatformPlayType = (CrossPlatformPlayType)saveData.getSavedDataForKeyAsUInt( TrailsSettings.saveGame.keyForCrossPlatformPlayType );
			if( crossPlatformPlayType == CrossPlatformPlayType.EnabledAgainstPS4AndPCOnly )
			{
				networkVersion += ps4CrossPlatformPlayModifier;
			}
		}

		return networkVersion;
	}

	// ONLY call this function on new connections to photon, not rejoining hosted games. The player having a different
	// cross platform setting would could us issues when rebuilding the player list using this function.
	public CrossPlatformPlayType GetCrossPlatformPlayTypeFromCurrentConnection ()
	{
		// Reverses FormNetworkVersion by searching the active version for its suffixes; the GUID
		// is checked first, and a version with neither suffix means play against all.
		string currentConnectionVersion = PhotonNetwork.gameVersion;

		if( currentConnectionVersion.Contains( PlatformService.instance.GUID ) )
		{
			return CrossPlatformPlayType.Disabled;
		}
		else if( currentConnectionVersion.Contains( ps4CrossPlatformPlayModifier ) )
		{
			return CrossPlatformPlayType.EnabledAgainstPS4AndPCOnly;
		}

		return CrossPlatformPlayType.EnabledAgainstAll;
	}

	public void ConnectToService ( CloudRegionCode regionOverride = CloudRegionCode.none, string version = null )
	{
		if( PhotonNetwork.connected )
		{
			Debug.LogError( "Cannot connect to Photon - already connected" );
			return;
		}


		var protocol = ConnectionProtocol.Udp;
		Debug.Log( "Switching to protocol " + protocol.ToString() );
		// Forces UDP before any connect call.
		PhotonNetwork.SwitchToProtocol( protocol );

		// Needed for the stored matchmaking region read below.
		TrailsPlayerController localPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl();
		SavedData saveData = localPlayer.saveData.saveGameData;

		
		// we do not auto-join a lobby, we want to get the best region first
		PhotonNetwork.autoJoinLobby = false;

		// we also do not automatically sync the rooms scene - matches start from the title screen,
		// so most might be on the title screen still.
		PhotonNetwork.automaticallySyncScene = false;

		// override version string if custom
		if( String.IsNullOrEmpty( version ) )
		{
			version = FormNetworkVersion();
		}

		// clean version string
		version = version.TrimEnd('\r', '\n');
		version = new string(version.Where(c => !char.IsControl(c)).ToArray());

		// find region to connect to
		CloudRegionCode savedRegion = (CloudRegionCode)saveData.getSavedDataForKeyAsUInt( TrailsSettings.saveGame.keyForMatchmakingRegion, (uint)CloudRegionCode.none );
		CloudRegionCode regionToConnectTo = savedRegion;
		if( regionOverride != CloudRegionCode.none ) // overrides pass a specific region code to use from the override function. if it IS not none, use the override
		{
			regionToConnectTo = regionOverride;
		}

		if( regionToConnectTo == CloudRegionCode.none ) // no region stored or given: connect to the best region
		{
			Debug.Log( "Connecting to Photon network with version string " + version + " and the best region..." );
			if( !PhotonNetwork.ConnectUsingSettings( version ) )
			{
				// A connect call Photon rejects at once is reported one frame later through
				// OnFailedToConnectToPhoton, so OnDidConnectFailed listeners run outside this
				// call, as they do for asynchronous failures.
				StartCoroutine( WaitOneFrameBeforeDelcaringConnectionFailed() );
			}
		}
		else
		{
			Debug.Log( "Connecting to Photon network with version string " + version + " and region " + regionToConnectTo + "..." );
			if( !PhotonNetwork.ConnectToRegion( regionToConnectTo, version ) )
			{
				StartCoroutine( WaitOneFrameBeforeDelcaringConnectionFailed() );
			}
		}
	}

	public void DisconnectFromService ()
	{
		if( !PhotonNetwork.connected )
		{
			Debug.LogError( "Cannot disconnect from Photon network - not connected" );
			return;
		}

		Debug.Log( "Disconnecting from Photon network..." );
		PhotonNetwork.Disconnect();
	}

	public void DisconnectFromRoom ()
	{
		// Both a live connection and a known master client are required before leaving.
		if( !PhotonNetwork.connected || !IsConnectedToRoom )
		{
			Debug.LogError( "Cannot disconnect from Photon room - not connected to room" );
			return;
		}

		Debug.Log( "Disconnecting from active Photon room..." );
		// Passes true for becomeInactive; the outcome arrives in OnLeftRoom.
		PhotonNetwork.LeaveRoom( true );
	}


	// connection and room queries
	
	public bool IsConnectedToService
	{
		get
		{
			return PhotonNetwork.connected;
		}
	}

	public bool IsConnectedToRoom
	{
		get
		{
			// Treats any known master client as proof of being in a room.
			return PhotonNetwork.masterClient != null;
		}
	}

	public bool IsMasterClient
	{
		get
		{
			return PhotonNetwork.isMasterClient;
		}
	}

	public CloudRegionCode CurrentRegion
	{
		get
		{
			return PhotonNetwork.CloudRegion;
		}
	}


	// room lock functionality
	public void LockCurrentRoom ()
	{
		// Only the master client may change IsOpen here; a closed room keeps its members but
		// rejects new joins, including random matchmaking.
		if( !instance.IsConnectedToRoom )
		{
			Debug.LogWarning( "Could not lock room - we're not in an active room" );
			return;
		}

		if( !instance.IsMasterClient )
		{
			Debug.LogWarning( "Could not lock room - we are not the master client" );
			return;
		}

		if( PhotonNetwork.room != null )
		{
			PhotonNetwork.room.IsOpen = false;
		}
	}

	public void UnlockCurrentRoom ()
	{
		if( !instance.IsConnectedToRoom )
		{
			Debug.LogWarning( "Could not unlock room - we're not in an active room" );
			return;
		}

		if( !instance.IsMasterClient )
		{
			Debug.LogWarning( "Could not unlock room - we are not the master client" );
			return;
		}

		if( PhotonNetwork.room != null )
		{
			PhotonNetwork.room.IsOpen = true;
		}
	}

	public bool IsCurrentRoomLocked
	{
		get
		{
			// Reports unlocked whenever there is no room or no room object.
			if( !instance.IsConnectedToRoom )
			{
				Debug.LogWarning( "Could not check room lock state - we're not in an active room" );
				return false;
			}

			if( PhotonNetwork.room != null )
			{
				return !PhotonNetwork.room.IsOpen;
			}

			return false;
		}
	}


	//
	// 	Photon helper functions
	//

	public void DeallocatePhotonViewId ( int viewId )
	{
		// The ID is released on the next frame, not during this call.
		StartCoroutine( WaitOneFrameBeforeDeallocatingViewId( viewId ) );
	}


	//
	// 	Private functions
	//

	public void AttemptToJoinRandomRoom ()
	{
		// set matchmaking string and start matchmaking
		TypedLobby lobby = new TypedLobby( PhotonNetworkManager.photonRoomEloTypeName, LobbyType.SqlLobby );

		string matchmakingString = GetSQLMatchmakingString( currentAverageLocalPlayerLevel, currentMatchmakingAttempt );


		// Shown 1-based against the table length, which is the number of random joins tried before
		// a room is created.
		Debug.Log( "Attempting (" + (currentMatchmakingAttempt + 1) + " of " + TrailsSettings.networking.levelDifferenceMultiplierPerAttempt.Length + ") to join random room of type:" + lobby.Name + " with SQL filter: " + matchmakingString );


		// No expected properties or users are passed, so only the SQL filter and the maximum
		// player count narrow the choice of room.
		PhotonNetwork.JoinRandomRoom(
									null,
									(byte)TrailsSettings.networking.matchmakingMaximumPlayerCount,
									MatchmakingMode.FillRoom,
									lobby,
									matchmakingString,
									null
									);
	}

	// SQL string format:
	// 
	// ((C0, C1, C2 are the room properties. They count from 0 in the order that you add
	// them to the exposedRoomProperties list, so our avgLevel = C0, currentPlayerCount = C1))
	// 
	// e.g.:	"C0 >= 5 AND C0 <= 15 AND C4 == 3"
	public string GetSQLMatchmakingString ( uint averagePlayerLevel, int matchMakingAttemptCount )
	{
		// calculate the range of acceptable levels for rooms this local player could join.
		// increase the range every time we fail
		int levelDifferenceRange = TrailsSettings.networking.maximumLevelDifferenceBetweenMatchmadePlayers[averagePlayerLevel];

		// multiply the range by the modifier for the attempt count
		if( matchMakingAttemptCount < TrailsSettings.networking.levelDifferenceMultiplierPerAttempt.Length )
		{
			// The cast truncates, so a range of 4 with multiplier 1.25 becomes 5.
			levelDifferenceRange = (int)( (float)TrailsSettings.networking.levelDifferenceMultiplierPerAttempt[matchMakingAttemptCount] * (float)levelDifferenceRange );
		}


		int minLevel = ( averagePlayerLevel >= levelDifferenceRange ) ? (int)( averagePlayerLevel - levelDifferenceRange ) : 0;
		int maxLevel = ( ( averagePlayerLevel + levelDifferenceRange ) <= 49 ) ? (int)( averagePlayerLevel + levelDifferenceRange ) : 49;

		// get number of local players, because we do not want to join rooms that cannot accept all the local players as well.
		int localPlayerCount = TrailsPlayerController.localHumanPlayerControllers.Count;

		// corresponds to:
		// (TrailsSettings.networking.matchmakingMaximumPlayerCount - localPlayerCount) <= currentPlayerCount
		// Put differently - localCount + currentCount <= maxCount;
		int minPlayerCount = TrailsSettings.networking.matchmakingMaximumPlayerCount - localPlayerCount;


		string matchmakingString = "C0 >= " + minLevel;
		matchmakingString += " AND C0 <= " + maxLevel;
		matchmakingString += " AND C1 <= " + minPlayerCount;


		// Tracks entries already added so each blocked connection adds one NOT LIKE clause, even
		// when several local players or both sources list it.
		List<string> knownBlockedPlayerConnection = new List<string>();
		for( int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++ )
		{
			TrailsPlayerController currentLocalPlayerController = TrailsPlayerController.localHumanPlayerControllers[ i ];

			// guest have no local blocking and do not save data on disk to block anyone.
			if( currentLocalPlayerController.state.isGuest )
			{
				continue;
			}

			string playerBlockList;
			playerBlockList = currentLocalPlayerController.saveData.saveGameData.crossPlatformBlockList;

			if( !string.IsNullOrEmpty( playerBlockList ) )
			{
				string[] playerConnectionStrings = playerBlockList.Split( new char[] { ',' } );
				for( int c = 0; c < playerConnectionStrings.Length; c++ )
				{
					if( !knownBlockedPlayerConnection.Contains( playerConnectionStrings[ c ] ) )
					{
						knownBlockedPlayerConnection.Add( playerConnectionStrings[ c ] );
						// Single quotes are doubled to escape them inside the SQL literal; the
						// surrounding % wildcards match the entry anywhere in C2.
						matchmakingString += " AND C2 NOT LIKE '%" + playerConnectionStrings[ c ].Replace( "'", "''" ) + "%'";
					}
				}
			}
		}

		// do not join rooms with players that are on the block list registered with the local player platform (console)
		if( PlatformService.playerInfo.IsPlatformPlayerBlockingSupported() && PlatformService.LocalPlayerPlatformBlockList != null )
		{
			for( int i = 0; i < PlatformService.LocalPlayerPlatformBlockList.Length; i++ )
			{
				// Each platform entry is joined to this platform's GUID with '|' before being
				// deduplicated and matched against C2.
				string playerOnLocalPlatformBlockList = PlatformService.LocalPlayerPlatformBlockList[ i ] + '|' + PlatformService.instance.GUID;
				if( !knownBlockedPlayerConnection.Contains( playerOnLocalPlatformBlockList ) )
				{
					knownBlockedPlayerConnection.Add( playerOnLocalPlatformBlockList );
					matchmakingString += " AND C2 NOT LIKE '%" + playerOnLocalPlatformBlockList.Replace( "'", "''" ) + "%'";
				}
			}
		}

		return matchmakingString;
	}
		

	
	//
	// 	Coroutines
	// 
	private IEnumerator WaitOneFrameBeforeDelcaringConnectionFailed ()
	{
		// Reports DisconnectCause.Exception through the same handler Photon uses for asynchronous
		// connection failures.
		yield return null;
		Debug.Log( "Failed to connect to photon" );
		OnFailedToConnectToPhoton( DisconnectCause.Exception );
	}	

	private IEnumerator WaitOneFrameBeforeDeallocatingViewId ( int viewId )
	{
		yield return null;
		Debug.Log( "Unallocating photon view ID:" + viewId );
		PhotonNetwork.UnAllocateViewID( viewId );
	}
	
//
	// 	Photon connection callbacks
	//
	public override void OnConnectedToMaster()
	{
		OnDidConnectSuccess.Invoke();
	}

	/// <summary>
	/// Shares OnDidConnectFailed with OnConnectionFail and OnCustomAuthenticationFailed, so
	/// listeners can only tell them apart through the logged cause.
	/// </summary>
	public override void OnFailedToConnectToPhoton( DisconnectCause cause )
	{
		Debug.LogError( "OnFailedToConnectToPhoton called with cause: " + cause.ToString() );

		OnDidConnectFailed.Invoke();
	}

	public override void OnConnectionFail( DisconnectCause cause )
	{
		Debug.LogError( "OnConnectionFail called with cause: " + cause.ToString() );

		OnDidConnectFailed.Invoke();
	}

	public override void OnDisconnectedFromPhoton()
	{
		OnDidDisconnect.Invoke();
	}

	//
	// 	Matchmaking callbacks
	//
	public override void OnLeftRoom()
	{
		OnDidLeaveRoom.Invoke();
	}

	public override void OnPhotonRandomJoinFailed( object[] codeAndMsg )
	{
		// Each failure moves to the next multiplier, widening the level range for the next try.
		currentMatchmakingAttempt++;

		// increase matchmaking width here and try to find another
		if( currentMatchmakingAttempt < TrailsSettings.networking.levelDifferenceMultiplierPerAttempt.Length )
		{
			AttemptToJoinRandomRoom();
		}
		else // create our own room with the desired properties and join it
		{
			TypedLobby lobby = new TypedLobby( PhotonNetworkManager.photonRoomEloTypeName, LobbyType.SqlLobby );


			RoomOptions roomOptions = new RoomOptions();

			// these are the properties that will be visible to the lobby users, they will not
			// see room properties that are not listed here.

			roomOptions.CustomRoomPropertiesForLobby = new string[] { LobbyControllerNetworkSync.cPhotonRoomEloProperty, LobbyControllerNetworkSync.cPhotonRoomPlayerCountProperty, LobbyControllerNetworkSync.cPhotonRoomPlayerListProperty };
			Debug.Log( "No random room found to join, creating a new room..." );
			roomOptions.MaxPlayers = (byte)TrailsSettings.networking.matchmakingMaximumPlayerCount;

			// A null name lets the server assign a unique name; success arrives in OnJoinedRoom
			// and failure in OnPhotonCreateRoomFailed.
			PhotonNetwork.CreateRoom( null, roomOptions, lobby );
		}
	}

	public override void OnPhotonJoinRoomFailed( object[] codeAndMsg )
	{
		// codeAndMsg holds the error code at index 0.
		int errorCode = Convert.ToInt32( codeAndMsg[ 0 ] );

		OnConnectToRoomFailed.Invoke( errorCode );
	}

	public override void OnJoinedRoom()
	{
		Debug.Log( "Connected to Photon room with name " + PhotonNetwork.room.Name );

		OnConnectToRoomSuccess.Invoke();
	}
	
	public override void OnPhotonCreateRoomFailed( object[] codeAndMsg )
	{
		int errorCode = Convert.ToInt32( codeAndMsg[ 0 ] );

		OnConnectToRoomFailed.Invoke( errorCode );
	}

	//
	// 	Room callbacks
	//

	public override void OnPhotonPlayerDisconnected( PhotonPlayer disconnectedPlayer )
	{
		OnPlayerDisconnectedFromRoom.Invoke();

		// ensuring that we are the master client to handle the player disconnection.
		// This should always happen.
		if( !IsMasterClient )
		{
			return;
		}

		int numberOfDisconnectedPlayers = 0;
		// One Photon player can own several human controllers, so every match is handled, not just
		// the first; the count only feeds the log.
		for( int i = TrailsPlayerController.humanPlayerControllers.Count - 1; i >= 0; i-- )
		{
			var currentPlayerController = TrailsPlayerController.humanPlayerControllers[ i ];

			if( currentPlayerController.state.networkSync.photonPlayerId == disconnectedPlayer.ID )
			{
				// Lobby and race states each use their own network sync for the removal.
				if( GlobalGameState.IsInAnyLobbyState )
				{
					LobbyController.instance.networkSync.HandlePlayerDisconnection( currentPlayerController );
				}
				else
				{
					RaceController.instance.networkSync.HandlePlayerDisconnection( currentPlayerController );
				}

				numberOfDisconnectedPlayers++;
			}
		}

		if( numberOfDisconnectedPlayers == 0 )
		{
			Debug.LogError( "Could not find playerController for disconnected player with id " + disconnectedPlayer.ID );
		}
		else
		{
			Debug.Log( "Detected photon player disconnection, handling " + numberOfDisconnectedPlayers + " TrailsPlayerControllers to disconnect" );
		}
	}

	public override void OnPhotonPlayerConnected( PhotonPlayer newPlayer )
	{
		OnPlayerConnectedToRoom.Invoke();
	}

	public override void OnMasterClientSwitched( PhotonPlayer newMasterClient )
	{
		// Only the client that became master raises OnBecameNewMasterClient.
		if( newMasterClient.ID == PhotonNetwork.player.ID )
		{
			OnBecameNewMasterClient.Invoke();
		}

		Debug.Log( "New master client detected with id: " + newMasterClient.ID );
	}

	//
	// 	Internal custom Trails connection methods
	//

	// this function will be called only on clients, not on the server
	public override void OnCustomAuthenticationFailed ( string debugMessage )
	{
		Debug.LogWarning( "OnCustomAuthenticationFailed:" + debugMessage );

		OnDidConnectFailed.Invoke();
	}

	public override void OnPhotonCustomRoomPropertiesChanged( ExitGames.Client.Photon.Hashtable propertiesThatChanged )
	{
		OnRoomPropertiesChanged.Invoke( propertiesThatChanged );
	}
}
