/*
 * Keeps a lobby in step across Photon clients: the master client publishes lobby settings (two
 * voting options, countdown start, session handle, rating level, player count and player list) as
 * room custom properties, and the other clients read them back onto the LobbyController.
 * BroadcastState is driven by lobby and player-controller change events, while
 * processRoomProperties runs on connect and on each room property change. Local human player
 * controllers are announced to peers by RPC, and each receiver instantiates matching remote
 * controllers under the same view IDs. A joining client checks after half a second which peers
 * have no controllers yet and asks them to resend theirs. The master client also uses RPCs to
 * remove players who disconnected and to move every client into backend loading.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The RPCs below go through photonView, so the component must have a PhotonView on the same
/// GameObject.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class LobbyControllerNetworkSync : MonoBehaviour {

  /// <summary>
  /// Static, so one flag is shared by every instance; it is true only while processRoomProperties
  /// writes network values into the owner, and BroadcastState returns early while it is set, so
  /// echoed change events cannot be sent back out.
  /// </summary>
  public static bool updateFromNetworkInProgress = false;

  public LobbyController owner;

  public PhotonView photonView;

  /// <summary>
  /// Set in OnConnectedToGame from the local Photon player ID.
  /// </summary>
  public int photonPlayerId { get; private set; }
  /// <summary>
  /// True when this client owns the PhotonView that sits next to this component.
  /// </summary>
  public bool hasLocalAuthority {
    get {
      return photonView.isMine;
    }
  }

  /// <summary>
  /// Values sent by the most recent BroadcastState call, keyed by the room property keys; the
  /// change-only mode compares the owner's current values against this table.
  /// </summary>
  private Hashtable lastSyncedState = new Hashtable();

  /// <summary>
  /// Every listener added here is removed again in OnDisable, so a disabled object gets no lobby,
  /// player or network callbacks.
  /// </summary>
  void OnEnable() {
    GlobalGameState.OnStateChanged.AddListener(OnLobbyPropertiesDidChange);
    LobbyController.OnLobbyTrackIdVotingOptionsChanged.AddListener(OnLobbyPropertiesDidChange);
    LobbyController.OnLobbyCountdownStartTimeChanged.AddListener(OnLobbyPropertiesDidChange);
    LobbyController.OnMPSDSessionHandleChanged.AddListener(OnLobbyPropertiesDidChange);
    LobbyController.OnLobbyAverageEloLevelChanged.AddListener(OnLobbyPropertiesDidChange);
    LobbyController.OnLobbyNumberOfPlayersChanged.AddListener(OnLobbyPropertiesDidChange);
    TrailsPlayerController.OnPlayerControllersChanged.AddListener(OnPlayerControllersChanged);

    PlatformService.networking.OnConnectToGameSuccess.AddListener(OnConnectedToGame);
    PlatformService.networking.OnPhotonRoomPropertiesChanged.AddListener(OnPhotonCustomRoomPropertiesChanged);
  }

  void OnDisable() {
    GlobalGameState.OnStateChanged.RemoveListener(OnLobbyPropertiesDidChange);
    LobbyController.OnLobbyTrackIdVotingOptionsChanged.RemoveListener(OnLobbyPropertiesDidChange);
    LobbyController.OnLobbyCountdownStartTimeChanged.RemoveListener(OnLobbyPropertiesDidChange);
    LobbyController.OnMPSDSessionHandleChanged.RemoveListener(OnLobbyPropertiesDidChange);
    LobbyController.OnLobbyAverageEloLevelChanged.RemoveListener(OnLobbyPropertiesDidChange);
    LobbyController.OnLobbyNumberOfPlayersChanged.RemoveListener(OnLobbyPropertiesDidChange);
    TrailsPlayerController.OnPlayerControllersChanged.RemoveListener(OnPlayerControllersChanged);
    // The networking service is checked for null before its listeners are removed; the other
    // events are static and are always unsubscribed.
    if (PlatformService.networking != null) {
      PlatformService.networking.OnConnectToGameSuccess.RemoveListener(OnConnectedToGame);
      PlatformService.networking.OnPhotonRoomPropertiesChanged.RemoveListener(OnPhotonCustomRoomPropertiesChanged);
    }
  }

  // 'Sync' and 'Broadcast' are the terms we've agreed to use when we send data over the network.
  // 'Spawn' is the term we use to spawn local players for the network. Spawning handles the Photon operations to allocate ViewIds etc.
  //    This results in the processes to instantiate prefabs for each player at all the clients, so they can communicate with that player.

  public void SpawnLocalPlayersOnNetwork() {
    if (!PlatformService.networking.IsConnectedToNetwork) {
      Debug.LogError("Cannot spawn local players on network - not connected");
      return;
    }

    // Five parallel lists, where index i in each one describes the same player; the receiver reads
    // the arrays by that shared index.
    List<int> photonViewIds = new List<int>();
    List<string> onlineUserIds = new List<string>();
    List<string> displayNames = new List<string>();
    List<string> platformGUIDs = new List<string>();
    List<string> deviceIds = new List<string>();
    string userIdsString = string.Empty;

    // Spawn the local players that we control.
    for (int p = 0; p < TrailsPlayerController.playerControllers.Count; p++) {
      TrailsPlayerController playerCon = TrailsPlayerController.playerControllers[p];
      // Only human controllers are announced, and a controller already marked as spawned is
      // skipped, so calling this again sends only newly added local players.
      if (!playerCon.state.isHuman) continue;
      if (playerCon.state.networkSync.hasBeenSpawnedOnNetwork) continue;

      // Photon allocates a fresh view ID owned by this client, and it is assigned to the player's
      // own PhotonView before it is sent, so both sides bind to the same ID.
      int allocatedPhotonViewId = PhotonNetwork.AllocateViewID();
      playerCon.state.networkSync.photonView.viewID = allocatedPhotonViewId;
      photonViewIds.Add(allocatedPhotonViewId);
      onlineUserIds.Add(playerCon.state.onlineUserId);
      displayNames.Add(playerCon.state.networkSharedDisplayName);
      platformGUIDs.Add(playerCon.state.platformGUID);
      deviceIds.Add(playerCon.state.platformDeviceIdentifier);

      if (userIdsString.Length > 0) userIdsString += ", ";
      userIdsString += playerCon.state.onlineUserId;
    }
    Debug.Log("Spawning " + onlineUserIds.Count + " of our local players on the network: " + userIdsString);
    // OthersBuffered sends to every other client and keeps the call buffered in the room, so
    // clients who join later also receive it; if no players qualified, the arrays are empty and
    // the receiver loops zero times.
    photonView.RPC("RpcSpawnPlayerControllersFromNetwork", PhotonTargets.OthersBuffered, PhotonNetwork.player.ID, photonViewIds.ToArray(), onlineUserIds.ToArray(), displayNames.ToArray(), platformGUIDs.ToArray(), deviceIds.ToArray());
  }

  [PunRPC]
  void RpcSpawnPlayerControllersFromNetwork(int photonPlayerId, int[] photonViewIds, string[] onlineUserIds, string[] remoteDisplayNames, string[] remotePlatformGUIDs, string[] remoteDeviceIds, PhotonMessageInfo info) {
    // Spawns arriving after this client has left the game are dropped.
    if (!PlatformService.networking.IsConnectedToGame) return;

    // A null sender means the player who sent this, possibly a buffered call, is no longer in the
    // room, so no controllers are created for them.
    if (info.sender == null) {
      Debug.LogWarning("Ignoring network request to spawn playerControllers for a previously disconnected player");
      return;
    }
    string processedUserIdsString = string.Empty;
    for (int i = 0; i < photonViewIds.Length; i++) {
      // Apparently photon likes to call instantiation for the same data with no regard to what's going on so there is sometimes a race condition.
      // This is insane, but we're just gonna check if it's spawned  locally first then happily move on.
      if (PhotonView.Find(photonViewIds[i]) != null) continue;
      GameObject playerConPrefab = TrailsSettings.networking.playerControllerPrefab.gameObject;
      // It happens a lot that the local playerController start functions will already have run before the others would have spawned, because we're still inside the RPC receive call.
      // This doesn't happen if you spawn the player at the place that they get received from playfab.
      // Setting the gameobject to inactive fixes this, setting it active after.
      playerConPrefab.SetActive(false);
      // The copy is inactive at this point, so its Awake and Start do not run until the view ID
      // and identity fields below are set; the prefab asset is re-enabled right away.
      GameObject newPlayerObj = GameObject.Instantiate(playerConPrefab);
      playerConPrefab.SetActive(true);
      TrailsPlayerController newPlayerCon = newPlayerObj.GetComponent<TrailsPlayerController>();
      newPlayerCon.state.networkSync.photonView.viewID = photonViewIds[i];
      newPlayerCon.state.networkSync.photonPlayerId = photonPlayerId;
      newPlayerCon.state.onlineUserId = onlineUserIds[i];
      newPlayerCon.state.networkSharedDisplayName = remoteDisplayNames[i];
      newPlayerCon.state.platformGUID = remotePlatformGUIDs[i];
      newPlayerCon.state.platformDeviceIdentifier = remoteDeviceIds[i];
      newPlayerCon.state.isHuman = true;
      // Activation comes only after every field is set, so the controller's startup code already
      // sees its network identity.
      newPlayerObj.SetActive(true);
      if (processedUserIdsString.Length > 0) processedUserIdsString += ", ";
      processedUserIdsString += onlineUserIds[i];
    }
    Debug.Log("Spawned " + onlineUserIds.Length + " remote players from network: " + processedUserIdsString);
  }


  // Broadcasting sends locally changed data over the network.

  private void OnPlayerControllersChanged() {
    // A change to the set of player controllers resends every property, not just the changed ones.
    BroadcastState(onlyBroadcastChanges: false);
  }

  private void OnLobbyPropertiesDidChange() {
    // Lobby value changes send only the properties that differ from lastSyncedState.
    BroadcastState(onlyBroadcastChanges: true);
  }

  private void BroadcastState(bool onlyBroadcastChanges = true) {
    // This skip only has an effect if writes to the owner in processRoomProperties raise these
    // change events; it keeps values received from the network from being broadcast again.
    if (updateFromNetworkInProgress) return;
    // Only the master client writes room properties; every other client just reads them in
    // OnPhotonCustomRoomPropertiesChanged.
    if (!PlatformService.isInitialized || !PlatformService.networking.IsMasterClient) return;
    // We broadcast all properties from the master client only.
    // Broadcast all the new values to all clients, using Photon.
    Hashtable changedPropertiesHashtable = new Hashtable();  // Use a hashtable instead of the normal Dictionary<Object, Object> so it's easy to work with Photon via PhotonNetwork.room.SetCustomProperties
    // A key is sent when a full broadcast is asked for, when it has never been sent, or when the
    // owner value differs from the last sent one; the same test is repeated for every key below.
    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackIdVotingOption0Key) || (string)lastSyncedState[cTrackIdVotingOption0Key] != owner.trackIdVotingOption0) {
      changedPropertiesHashtable[cTrackIdVotingOption0Key] = owner.trackIdVotingOption0;
    }
    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackMirrorVotingOption0Key) || (bool)lastSyncedState[cTrackMirrorVotingOption0Key] != owner.trackMirrorVotingOption0) {
        changedPropertiesHashtable[cTrackMirrorVotingOption0Key] = owner.trackMirrorVotingOption0;
      }
    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackReversedVotingOption0Key) || (bool)lastSyncedState[cTrackReversedVotingOption0Key] != owner.trackReversedVotingOption0) {
        changedPropertiesHashtable[cTrackReversedVotingOption0Key] = owner.trackReversedVotingOption0;
      }
    // Lap counts are sent as int and turned back into uint on receive, so 3 laps goes out as int 3
    // and is read back as uint 3.
    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackNumOfLapsVotingOption0Key) || (int)lastSyncedState[cTrackNumOfLapsVotingOption0Key] != (int)owner.trackNumOfLapsVotingOption0) {
        changedPropertiesHashtable[cTrackNumOfLapsVotingOption0Key] = (int)owner.trackNumOfLapsVotingOption0;
      }
    // A race mode is sent as its GUID string, and only while the option is not null; a null option
    // never adds its key, so receivers keep their previous race mode.
    if (owner.trackRaceModeVotingOption0 != null && (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cRaceModeVotingOption0Key) || (string)lastSyncedState[cRaceModeVotingOption0Key] != owner.trackRaceModeVotingOption0.GUID)) {
        changedPropertiesHashtable[cRaceModeVotingOption0Key] = owner.trackRaceModeVotingOption0.GUID;
      }

    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackIdVotingOption1Key) || (string)lastSyncedState[cTrackIdVotingOption1Key] != owner.trackIdVotingOption1) {
      changedPropertiesHashtable[cTrackIdVotingOption1Key] = owner.trackIdVotingOption1;
    }
    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackMirrorVotingOption1Key) || (bool)lastSyncedState[cTrackMirrorVotingOption1Key] != owner.trackMirrorVotingOption1) {
        changedPropertiesHashtable[cTrackMirrorVotingOption1Key] = owner.trackMirrorVotingOption1;
      }
    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackReversedVotingOption1Key) || (bool)lastSyncedState[cTrackReversedVotingOption1Key] != owner.trackReversedVotingOption1) {
        changedPropertiesHashtable[cTrackReversedVotingOption1Key] = owner.trackReversedVotingOption1;
      }
    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackNumOfLapsVotingOption1Key) || (int)lastSyncedState[cTrackNumOfLapsVotingOption1Key] != (int)owner.trackNumOfLapsVotingOption1) {
        changedPropertiesHashtable[cTrackNumOfLapsVotingOption1Key] = (int)owner.trackNumOfLapsVotingOption1;
      }
    if (owner.trackRaceModeVotingOption1 != null && (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cRaceModeVotingOption1Key) || owner.trackRaceModeVotingOption1 == null || (string)lastSyncedState[cRaceModeVotingOption1Key] != owner.trackRaceModeVotingOption1.GUID)) {
        changedPropertiesHashtable[cRaceModeVotingOption1Key] = owner.trackRaceModeVotingOption1.GUID;
      }

    // The countdown start is compared as an exact float; any change at all, however small, causes
    // it to be resent.
    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cCountdownStartTimeKey) || (float)lastSyncedState[cCountdownStartTimeKey] != owner.countdownStartTime) {
      changedPropertiesHashtable[cCountdownStartTimeKey] = owner.countdownStartTime;
    }

    if (!onlyBroadcastChanges  || !lastSyncedState.ContainsKey(cMPSDSessionHandleKey) || (string)lastSyncedState[cMPSDSessionHandleKey] != owner.MPSDSessionHandle) {
      changedPropertiesHashtable[cMPSDSessionHandleKey] = owner.MPSDSessionHandle;
    }

    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cPhotonRoomEloProperty) || (int)lastSyncedState[cPhotonRoomEloProperty] != owner.currentAverageLevelForElo) {
      changedPropertiesHashtable[cPhotonRoomEloProperty] = owner.currentAverageLevelForElo;
    }

    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cPhotonRoomPlayerCountProperty) || (int)lastSyncedState[cPhotonRoomPlayerCountProperty] != owner.currentNumberOfPlayersInLobby) {
      changedPropertiesHashtable[cPhotonRoomPlayerCountProperty] = owner.currentNumberOfPlayersInLobby;
    }

    if (!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cPhotonRoomPlayerListProperty) || (string)lastSyncedState[cPhotonRoomPlayerListProperty] != owner.currentPlayersInLobby) {
      changedPropertiesHashtable[cPhotonRoomPlayerListProperty] = owner.currentPlayersInLobby;
    }

    // The master sets the room properties even when the table is empty; the others receive them
    // through OnPhotonRoomPropertiesChanged.
    PhotonNetwork.room.SetCustomProperties(changedPropertiesHashtable, null, false);
    // After this line, lastSyncedState holds only the keys sent in this call, not the full lobby
    // state.
    lastSyncedState = changedPropertiesHashtable;
  }

  /// <summary>
  /// Senders and receivers must agree on these key strings, so renaming one means clients on
  /// different builds no longer read each other's values.
  /// </summary>
  private const string cTrackIdVotingOption0Key = "trackIdVotingOption0";
  private const string cTrackMirrorVotingOption0Key = "trackMirrorVotingOption0Key";
  private const string cTrackReversedVotingOption0Key = "trackReversedVotingOption0Key";
  private const string cTrackNumOfLapsVotingOption0Key = "trackNumOfLapsVotingOption0Key";
  private const string cRaceModeVotingOption0Key = "gameModeVotingOption0Key";

  private const string cTrackIdVotingOption1Key = "trackIdVotingOption1";
  private const string cTrackMirrorVotingOption1Key = "trackMirrorVotingOption1Key";
  private const string cTrackReversedVotingOption1Key = "trackReversedVotingOption1Key";
  private const string cTrackNumOfLapsVotingOption1Key = "trackNumOfLapsVotingOption1Key";
  private const string cRaceModeVotingOption1Key = "gameModeVotingOption1Key";

  private const string cCountdownStartTimeKey = "countdownStartTime";
  private const string cMPSDSessionHandleKey = "MPSDSessionDescriptor";



  /// <summary>
  /// These three keys are public, unlike the private ones above, so code outside this class can
  /// refer to them.
  /// </summary>
  public const string cPhotonRoomEloProperty = "C0";
  public const string cPhotonRoomPlayerCountProperty = "C1";
  public const string cPhotonRoomPlayerListProperty = "C2";

  /// <summary>
  /// When a game is joined, the local Photon ID is recorded and the room's current properties are
  /// applied at once, because later callbacks bring only changes.
  /// </summary>
  void OnConnectedToGame () {
    photonPlayerId = PhotonNetwork.player.ID;
    processRoomProperties(PhotonNetwork.room.CustomProperties);

    // The error check for missing peers runs on a coroutine, half a second after connecting.
    StartCoroutine(waitBeforeAssessingRoomState());
  }

  void OnPhotonCustomRoomPropertiesChanged (Hashtable props) {
    // The master writes these properties itself, so it ignores this callback and never overwrites
    // its own lobby state.
    if (PlatformService.networking.IsMasterClient) return;

    processRoomProperties(props);
  }

  /// <summary>
  /// Each known key found in props is cast to the type the master sent and written to the owner;
  /// keys missing from props leave the owner's value unchanged, so a partial change table updates
  /// only its own fields.
  /// </summary>
  public void processRoomProperties(Hashtable props) {
    // The flag stays set until the end of the method, so owner writes made while applying these
    // values do not start a BroadcastState.
    updateFromNetworkInProgress = true;

    if (props.ContainsKey(cTrackIdVotingOption0Key)) {
      string option0TrackId = (string)props[cTrackIdVotingOption0Key];
      owner.trackIdVotingOption0 = option0TrackId;
    }
    if (props.ContainsKey(cTrackMirrorVotingOption0Key)) {
      owner.trackMirrorVotingOption0 = (bool)props[cTrackMirrorVotingOption0Key];
    }
    if (props.ContainsKey(cTrackReversedVotingOption0Key)) {
      owner.trackReversedVotingOption0 = (bool)props[cTrackReversedVotingOption0Key];
    }
    if (props.ContainsKey(cTrackNumOfLapsVotingOption0Key)) {
      int option0TrackNumLaps = (int)props[cTrackNumOfLapsVotingOption0Key];
      owner.trackNumOfLapsVotingOption0 = (uint)option0TrackNumLaps;
    }
    if (props.ContainsKey(cRaceModeVotingOption0Key)) {
      String option0GameMode = (string)props[cRaceModeVotingOption0Key];
      // The GUID is matched against the configured matchmaking race modes; an unknown GUID matches
      // none, and the current option stays as it was.
      for (int i = 0; i < TrailsSettings.networking.matchmakingRaceModes.Length; i++) {
        if (option0GameMode == TrailsSettings.networking.matchmakingRaceModes[i].GUID) {
          owner.trackRaceModeVotingOption0 = TrailsSettings.networking.matchmakingRaceModes[i];
          break;
        }
      }
    }


    if (props.ContainsKey(cTrackIdVotingOption1Key)) {
      string option1TrackId = (string)props[cTrackIdVotingOption1Key];
      owner.trackIdVotingOption1 = option1TrackId;
    }
    if (props.ContainsKey(cTrackMirrorVotingOption1Key)) {
      owner.trackMirrorVotingOption1 = (bool)props[cTrackMirrorVotingOption1Key];
    }
    if (props.ContainsKey(cTrackReversedVotingOption1Key)) {
      owner.trackReversedVotingOption1 = (bool)props[cTrackReversedVotingOption1Key];
    }
    if (props.ContainsKey(cTrackNumOfLapsVotingOption1Key)) {
      int option1TrackNumLaps = (int)props[cTrackNumOfLapsVotingOption1Key];
      owner.trackNumOfLapsVotingOption1 = (uint)option1TrackNumLaps;
    }
    if (props.ContainsKey(cRaceModeVotingOption1Key)) {
      String option1GameMode = (string)props[cRaceModeVotingOption1Key];
      for (int i = 0; i < TrailsSettings.networking.matchmakingRaceModes.Length; i++) {
        if (option1GameMode == TrailsSettings.networking.matchmakingRaceModes[i].GUID) {
          owner.trackRaceModeVotingOption1 = TrailsSettings.networking.matchmakingRaceModes[i];
          break;
        }
      }
    }

    if (props.ContainsKey(cCountdownStartTimeKey)) {
      owner.countdownStartTime = (float)props[cCountdownStartTimeKey];
    }

    if (props.ContainsKey(cMPSDSessionHandleKey)) {
      owner.MPSDSessionHandle = (string)props[cMPSDSessionHandleKey];
    }

    if (props.ContainsKey(cPhotonRoomEloProperty)) {
      owner.currentAverageLevelForElo = (int)props[cPhotonRoomEloProperty];
    }

    if (props.ContainsKey(cPhotonRoomPlayerCountProperty)) {
      owner.currentNumberOfPlayersInLobby = (int)props[cPhotonRoomPlayerCountProperty];
    }

    if (props.ContainsKey(cPhotonRoomPlayerListProperty)) {
      owner.currentPlayersInLobby = (string)props[cPhotonRoomPlayerListProperty];
    }

    // The flag is cleared only after every property has been applied.
    updateFromNetworkInProgress = false;
  }

  /// <summary>
  /// Only the master client may start a removal, and it names the player by the view ID of that
  /// player's PhotonView.
  /// </summary>
  public void HandlePlayerDisconnection (TrailsPlayerController disconnectedPlayer) {
    if (!PlatformService.networking.IsMasterClient) {
      Debug.LogError("Cannot handle player lobby disconnection - we are not the host");
      return;
    }
    Debug.Log("Player disconnected: " + disconnectedPlayer.gameObject.name + ". As master client we are removing them from the game");
    int photonViewId = disconnectedPlayer.state.networkSync.photonView.viewID;
    // PhotonTargets.All includes the master itself, so its own copy is destroyed by the same RPC
    // as everyone else's.
    photonView.RPC("RpcPlayerControllerDestroyedOnNetwork", PhotonTargets.All, photonViewId);
  }

  [PunRPC]
  void RpcPlayerControllerDestroyedOnNetwork(int destroyedPlayerViewId) {
    // The loop scans the static controller list for the first view ID that matches, destroys that
    // object and stops; if none matches, it falls through to the error log.
    for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++) {
      TrailsPlayerController playerCon = TrailsPlayerController.playerControllers[i];
      // Locate the playerController who has logged out, and delete it from the scene.
      if (playerCon.state.networkSync.photonView.viewID == destroyedPlayerViewId) {
        Debug.Log("Destroying playerController with viewId " + destroyedPlayerViewId);
        GameObject.Destroy(playerCon.gameObject);
        return;
      }
    }
    Debug.LogError("Could not destroy player locally who was destroyed on network - can't find playerController with viewId " + destroyedPlayerViewId);
  }

  // Initiate a message to tell all remote clients to start loading to the backends and moving towards matchmaking-complete state.
  public void BroadcastStartLoadingToBackend() {
    if (!PlatformService.networking.IsMasterClient) {
      Debug.LogError("Cannot broadcast start loading message - we are not the master client");
      return;
    }

    // The master's current race controller state travels with the RPC, so every client, the master
    // included, applies the same state before it changes game state.
    photonView.RPC("RpcStartLoadingToBackend", PhotonTargets.All, RaceController.instance.state);
  }

  [PunRPC]
  void RpcStartLoadingToBackend (RaceControllerState newState) {
    // The message is ignored outside a lobby, so a late or repeated message cannot restart
    // loading.
    if (!GlobalGameState.IsInAnyLobbyState) {
      Debug.LogWarning("StartLoadingToBackend message received, but not currently in a lobby");
      return;
    }
    // The order matters: the race state is applied first, then the block list is saved, then the
    // game state changes, and only after that is the lobby countdown marked as not relevant.
    RaceController.instance.ApplyNewState(newState);
    LobbyController.saveChangesToCrossPlatformBlockList();
    GlobalGameState.ChangeState(GameState.LoadingStartLoadingToBackend, false);
    owner.countdownStartTimeRelevantForUpcomingEvent = false;
  }

  // tell remote clients to reset their countdown timers so that they don't skip into loading again once we're done loading.
  public void BroadcastResetCountdownTimer() {
    if (!PlatformService.networking.IsMasterClient) {
      Debug.LogError("Cannot broadcast reset countdown timer message - we are not the master client");
      return;
    }

    // Every client, the master included, runs the reset.
    photonView.RPC("RpcResetCountdownTimer", PhotonTargets.All);
  }

  [PunRPC]
  void RpcResetCountdownTimer () {
    if (!GlobalGameState.IsInAnyLobbyState) {
      Debug.LogWarning("StartLoadingToBackend message received, but not currently in a lobby");
      return;
    }
    // The countdown is restarted from the shared Photon server time, which is the same on all
    // clients, so every client counts from the same moment.
    owner.countdownStartTime = (float)PhotonNetwork.time;
  }


  // broadcast the handle from the client that created the session to the master client, who will add the new session to PSN.
  public void BroadcastMPSDSessionHandleToMasterClient(string MPSDHandle) {
    Debug.LogWarning("BroadcastMPSDSessionHandleToMasterClient:" + MPSDHandle);
    // Only the master client receives this; it stores the handle on its own owner.
    photonView.RPC("RpcSetSessionMPSDHandle", PhotonTargets.MasterClient, MPSDHandle);
  }

  [PunRPC]
  void RpcSetSessionMPSDHandle (string MPSDhandleToSet) {
    // On the master this write can go on to reach other clients through BroadcastState, but only
    // if setting the handle raises OnMPSDSessionHandleChanged.
    owner.MPSDSessionHandle = MPSDhandleToSet;
  }


  IEnumerator waitBeforeAssessingRoomState () {
    // A real-time wait, not affected by Time.timeScale, gives the buffered spawn RPCs time to
    // arrive before peers are checked.
    yield return new WaitForSecondsRealtime(0.5f);

    // If you're in a lobby, begin a unityEvent. Object's list for OnConnectedAndCanReceiveData gets wiped after Connected, so just use an IEnumerator instead.
    if (PlatformService.networking.IsConnectedToNetwork && GlobalGameState.IsInAnyLobbyState) {
      evaluateExistingPlayerControllersToDetectErrors();
    }
  }

  void evaluateExistingPlayerControllersToDetectErrors () {
    // For each Photon player in the room, a matching photonPlayerId is searched for among the
    // human controllers; any player with no match is asked by a targeted RPC to resend their
    // controllers to this client.
    for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
      PhotonPlayer remotePlayer = PhotonNetwork.playerList[i];
      bool foundInLocalPlayerControllers = false;
      for (int p = 0; p < TrailsPlayerController.humanPlayerControllers.Count; p++) {
        TrailsPlayerController localPlayerController = TrailsPlayerController.humanPlayerControllers[p];
        if (localPlayerController.state.networkSync.photonPlayerId == remotePlayer.ID) {
          foundInLocalPlayerControllers = true;
          break;
        }
      }
      if (!foundInLocalPlayerControllers) {
        photonView.RPC("RpcRequestSpawnOfLocalPlayerControllers", remotePlayer, PhotonNetwork.player.ID);
      }
    }
  }

  [PunRPC]
  void RpcRequestSpawnOfLocalPlayerControllers (int senderId) {
    Debug.Log("Received request to spawn local playercontrollers for Photon player with Id:" + senderId);
    // The sender is looked up by ID; if that player has already left, Find returns null and
    // nothing is sent.
    PhotonPlayer photonPlayer = PhotonPlayer.Find(senderId);

    if (photonPlayer != null) {
      SpawnAlreadyExistingLocalPlayersForSpecficPeer(photonPlayer);
    }
  }

  /// <summary>
  /// Unlike SpawnLocalPlayersOnNetwork, this allocates no new view IDs and reuses the ones the
  /// local players already have; it sends to just one peer, and the call is not buffered.
  /// </summary>
  void SpawnAlreadyExistingLocalPlayersForSpecficPeer (PhotonPlayer playerToSpawnOn) {
    if (!PlatformService.networking.IsConnectedToNetwork) {
      Debug.LogError("Cannot spawn local players on network - not connected");
      return;
    }

    List<int> photonViewIds = new List<int>();
    List<string> onlineUserIds = new List<string>();
    List<string> displayNames = new List<string>();
    List<string> platformGUIDs = new List<string>();
    List<string> deviceIds = new List<string>();
    string userIdsString = string.Empty;

    // Spawn the local players that we control.
    for (int p = 0; p < TrailsPlayerController.localHumanPlayerControllers.Count; p++) {
      TrailsPlayerController playerCon = TrailsPlayerController.localHumanPlayerControllers[p];
      photonViewIds.Add(playerCon.state.networkSync.photonView.viewID);
      onlineUserIds.Add(playerCon.state.onlineUserId);
      displayNames.Add(playerCon.state.networkSharedDisplayName);
      platformGUIDs.Add(playerCon.state.platformGUID);
      deviceIds.Add(playerCon.state.platformDeviceIdentifier);

      if (userIdsString.Length > 0) userIdsString += ", ";
      userIdsString += playerCon.state.onlineUserId;
    }
    Debug.Log("Spawning " + onlineUserIds.Count + " of our local players for player with id (" + playerToSpawnOn.ID +
              ") on the network: " + userIdsString);
    // The receiver skips view IDs it already knows, so resending players it already has does not
    // duplicate them.
    photonView.RPC("RpcSpawnPlayerControllersFromNetwork", playerToSpawnOn, PhotonNetwork.player.ID, photonViewIds.ToArray(), onlineUserIds.ToArray(),
      displayNames.ToArray(), platformGUIDs.ToArray(), deviceIds.ToArray());
  }
}

// Change it so the listener function only needs an int passed in instead of a (string, hashtable) arg list
public class UnityEventWithInt : UnityEvent<int> { }
/// <summary>
/// Unity serializes only concrete, non-generic UnityEvent subclasses, which is why these empty
/// subclasses exist; each fixes the argument types its listeners receive.
/// </summary>
public class UnityEventWithHashtable : UnityEvent<Hashtable> { }
public class RemoteSessionDataEvent : UnityEvent<String, String, String> { }
