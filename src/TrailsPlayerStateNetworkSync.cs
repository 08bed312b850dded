/*
 * Keeps one player's lobby and race state in step across a Photon room by sending values as a
 * Hashtable RPC to the other clients and applying received tables to the TrailsPlayerState in
 * owner. Owner events, controller-list changes, lap finishes and race-position changes all funnel
 * into BroadcastState. That method gathers identity, vote and points only on the client owning the
 * PhotonView, and race progress only on the master client. The receiving RPC raises a flag while
 * it writes, so the change events it triggers do not echo a broadcast back. Separate all-target
 * RPCs set the grid index, team index and AI control on every client.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

[DisallowMultipleComponent()]
[RequireComponent(typeof(PhotonView))]
public class TrailsPlayerStateNetworkSync : MonoBehaviour {

	/// <summary>
	/// State that broadcasts read from and incoming RPCs write into; owner.owner is the controller
	/// object whose race car, state and game object are used below.
	/// </summary>
	public TrailsPlayerState owner;

	/// <summary>
	/// Replaced at runtime in OnDisconnectedFromNetwork, so always read it through this field
	/// rather than caching it.
	/// </summary>
	public PhotonView photonView;

	int _photonPlayerId;
	/// <summary>
	/// The setter broadcasts only when the value actually changes, and even then only changed keys.
	/// While an incoming RPC is being applied, the broadcast is suppressed by
	/// updateFromNetworkInProgress.
	/// </summary>
	public int photonPlayerId {
		get {
			return _photonPlayerId;
		}
		set {
			if(_photonPlayerId != value) {
				_photonPlayerId = value;

				BroadcastState(true);
			}
		}
	}

	/// <summary>
	/// True on the client that owns the view; this gates the local-state half of each broadcast.
	/// </summary>
	public bool hasLocalAuthority {
		get {
			return photonView.isMine;
		}
	}

	/// <summary>
	/// A view id of 0 means no id is assigned, so BroadcastState does nothing and OnDestroy
	/// releases nothing until one exists.
	/// </summary>
	public bool hasBeenSpawnedOnNetwork {
		get {
			return photonView.viewID != 0;
		}
	}

	/// <summary>
	/// Set only for the duration of RpcOnPlayerStateChangedOnNetwork; while it is true,
	/// BroadcastState returns at once.
	/// </summary>
	bool updateFromNetworkInProgress = false;

	/// <summary>
	/// Remembered so lap and position listeners can later be removed from the same car they were
	/// added to.
	/// </summary>
	RaceCar listenedRaceCar;

	/// <summary>
	/// These keys must match between sender and receiver. Each value's boxed type (string, bool,
	/// int, long or float[]) must also match the receiver's cast, because unboxing an object to a
	/// different type throws InvalidCastException.
	/// </summary>
	const string cCharacterIdentifierKey = "characterIdentifier";
	const string cIsGuestKey = "isGuest";
	const string cIsHumanKey = "isHuman";
	const string cMatchmakingXPKey = "matchmakingXP";
	const string cChangedMatchmakingXPKey = "changedMatchmakingXP";
	const string cTrackVotingSelectionKey = "trackVotingSelection";
	const string cStartingGridIndexKey = "startingGridIndex";
	const string cLobbyPropertySeedKey = "lobbyPropertySeed";
	const string cPhotonPlayerIdKey = "photonPlayerId";
	const string cCurrentRaceLapTimesKey = "currentRaceLapTimes";
	const string cCurrentRacePositionKey = "currentRacePosition";
	const string cFinishRacePositionKey = "finishRacePosition";
	const string cCurrentLapNumKey = "currentLapNum";
	const string cHighestLapNumRecordedKey = "highestLapNumRecorded";
	const string cTotalBankedRacePointsKey = "totalBankedRacePts";
	const string cTotalBankedPaintPointsKey = "totalBankedPaintPts";
	const string cTotalBankedBoostPointsKey = "totalBankedBoostPts";

	/// <summary>
	/// The table sent by the previous broadcast; change-only broadcasts compare current values
	/// against it.
	/// </summary>
	Hashtable lastSyncedState = new Hashtable();

	/// <summary>
	/// Re-attaches to listenedRaceCar when re-enabled after a car was already picked, then sends a
	/// change-only broadcast.
	/// </summary>
	void OnEnable() {
		PlatformService.networking.OnConnectToGameSuccess.AddListener(OnConnectedToLobby);
		PlatformService.networking.OnDisconnectedFromNetwork.AddListener(OnDisconnectedFromNetwork);
		owner.OnPlayerStateChanged.AddListener(OnPlayerStateChanged);
		TrailsPlayerController.OnPlayerControllersChanged.AddListener(OnPlayerControllersChanged);
		owner.OnRacePointsBanked.AddListener(OnRacePointsBanked);
		GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);

		if(listenedRaceCar != null) {
			listenedRaceCar.playerController.state.OnLapFinished.AddListener(OnLapFinished);
			listenedRaceCar.playerController.state.OnRacePositionDidChange.AddListener(OnRacePositionDidChange);
		}

		BroadcastState(true);
	}

	void OnDisable() {
		// The networking listeners are removed only while PlatformService reports itself
		// initialized; every other listener is removed unconditionally, mirroring OnEnable.
		if(PlatformService.isInitialized) {
			PlatformService.networking.OnConnectToGameSuccess.RemoveListener(OnConnectedToLobby);
			PlatformService.networking.OnDisconnectedFromNetwork.RemoveListener(OnDisconnectedFromNetwork);
		}

		owner.OnPlayerStateChanged.RemoveListener(OnPlayerStateChanged);
		owner.OnRacePointsBanked.RemoveListener(OnRacePointsBanked);
		TrailsPlayerController.OnPlayerControllersChanged.RemoveListener(OnPlayerControllersChanged);
		GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);

		if(listenedRaceCar != null) {
			listenedRaceCar.playerController.state.OnLapFinished.RemoveListener(OnLapFinished);
			listenedRaceCar.playerController.state.OnRacePositionDidChange.RemoveListener(OnRacePositionDidChange);
		}
	}

	void OnDestroy() {
		// Releases the view id only if one was assigned and the manager still exists.
		if(photonView != null && photonView.viewID != 0 && PhotonNetworkManager.instance != null) {
			PhotonNetworkManager.instance.DeallocatePhotonViewId(photonView.viewID);
		}
	}

	/// <summary>
	/// Moves the lap and position subscriptions when the controller's car is replaced or cleared.
	/// If both the old and the new car are null, or they are the same car, nothing happens.
	/// </summary>
	void OnGlobalStateDidChange() {
		//resubscribe to car events if the player car changed

		if(listenedRaceCar != owner.owner.raceCar) {
			//unsubscribe old events
			if(listenedRaceCar != null) {
				listenedRaceCar.playerController.state.OnLapFinished.RemoveListener(OnLapFinished);
				listenedRaceCar.playerController.state.OnRacePositionDidChange.RemoveListener(OnRacePositionDidChange);
			}

			listenedRaceCar = owner.owner.raceCar;

			//subscribe to new events
			if(listenedRaceCar != null) {
				listenedRaceCar.playerController.state.OnLapFinished.AddListener(OnLapFinished);
				listenedRaceCar.playerController.state.OnRacePositionDidChange.AddListener(OnRacePositionDidChange);
			}
		}
	}

	void OnConnectedToLobby() {
		// The setter triggers a broadcast only if this ID differs from the stored one.
		photonPlayerId = PhotonNetwork.player.ID;
	}

	void OnDisconnectedFromNetwork() {

		// Decides local versus remote by comparing this player's id with the one held by the lobby
		// controller's sync component.
		int localPhotonPlayerId = LobbyController.instance.networkSync.photonPlayerId;
		if(photonPlayerId != localPhotonPlayerId) {
			//if this isn't the local player, destroy the controller
			Debug.Log("Destroying playerController of remote player " + owner.owner.gameObject.name);
			Destroy(owner.owner.gameObject);
		} else {
			//if this is the local player, destroy and regenerate the photon view
			//because we're coming back from a disconnect that destroyed all of the network views

			int oldViewID = photonView.viewID;
			// The old id is read first so it can be released after the component is swapped; a
			// freshly added PhotonView has no id, so broadcasts stay off until one is assigned.
			Destroy(photonView);
			photonView = gameObject.AddComponent<PhotonView>();
#pragma warning disable CS0618 // Type or member is obsolete.
			PhotonNetworkManager.instance.DeallocatePhotonViewId(oldViewID);
#pragma warning restore CS0618 // Type or member is obsolete.
		}

		// Runs in both branches, clearing the vote whatever the player's kind.
		owner.trackVotingSelection = 0;
	}

	void OnPlayerControllersChanged() {
		// Passes false, so every key this client is responsible for is sent whether or not it
		// changed.
		BroadcastState(false);
	}

	void OnPlayerStateChanged() {
		// This and the two handlers below send only keys whose values changed.
		BroadcastState();
	}

	void OnRacePointsBanked(RacePointsCombo bankedCombo) {
		BroadcastState();
	}

	void OnLapFinished(RaceCar raceCar) {
		BroadcastState();
	}

	void OnRacePositionDidChange(uint newRacePosition) {
		BroadcastState();
	}

	void BroadcastState(bool onlyBroadcastChanges = true) {
		// Nothing is sent unless the platform is up, the game is connected, a view id exists and
		// no incoming update is being applied.
		if(!PlatformService.isInitialized || !PlatformService.networking.IsConnectedToGame || !owner.networkSync.hasBeenSpawnedOnNetwork || updateFromNetworkInProgress) {
			return;
		}

		// The local and master halves add disjoint key sets, so Hashtable.Add never sees a
		// duplicate key even when one client owns the view and is also master.
		Hashtable changed = new Hashtable();

		addLocalStateToBroadcast(onlyBroadcastChanges, ref changed);
		addMasterClientStateToBroadcast(onlyBroadcastChanges, ref changed);

		// Sent to Others only, because the sender already holds these values.
		photonView.RPC("RpcOnPlayerStateChangedOnNetwork", PhotonTargets.Others, changed);
		lastSyncedState = changed;
	}

	/// <summary>
	/// Runs only on the owning client. Each key is added on a full broadcast, when it was absent
	/// from the last table, or when its value differs from the one sent last.
	/// </summary>
	void addLocalStateToBroadcast(bool onlyBroadcastChanges, ref Hashtable changed) {
		//send the broadcast of the local state from the local client
		if(!hasLocalAuthority) {
			return;
		}

		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cCharacterIdentifierKey) || (string)lastSyncedState[cCharacterIdentifierKey] != owner.characterGUID) {
			changed.Add(cCharacterIdentifierKey, owner.characterGUID);
		}

		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cIsGuestKey) || (bool)lastSyncedState[cIsGuestKey] != owner.isGuest) {
			changed.Add(cIsGuestKey, owner.isGuest);
		}

		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cIsHumanKey) || (bool)lastSyncedState[cIsHumanKey] != owner.isHuman) {
			changed.Add(cIsHumanKey, owner.isHuman);
		}

		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTrackVotingSelectionKey) || (int)lastSyncedState[cTrackVotingSelectionKey] != owner.trackVotingSelection) {
			changed.Add(cTrackVotingSelectionKey, owner.trackVotingSelection);
		}

		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cStartingGridIndexKey) || (int)lastSyncedState[cStartingGridIndexKey] != owner.startingGridIndex) {
			changed.Add(cStartingGridIndexKey, owner.startingGridIndex);
		}

		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cLobbyPropertySeedKey) || (long)lastSyncedState[cLobbyPropertySeedKey] != owner.lobbyPropertySeed) {
			changed.Add(cLobbyPropertySeedKey, owner.lobbyPropertySeed);
		}

		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cPhotonPlayerIdKey) || (int)lastSyncedState[cPhotonPlayerIdKey] != photonPlayerId) {
			changed.Add(cPhotonPlayerIdKey, photonPlayerId);
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		long serializedTotalBankedRacePoints = System.Convert.ToInt64(owner.totalBankedRacePoints);
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTotalBankedRacePointsKey) || (long)lastSyncedState[cTotalBankedRacePointsKey] != serializedTotalBankedRacePoints) {
			changed.Add(cTotalBankedRacePointsKey, serializedTotalBankedRacePoints);
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		long serializedTotalBankedPaintPoints = System.Convert.ToInt64(owner.totalBankedPaintPoints);
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTotalBankedPaintPointsKey) || (long)lastSyncedState[cTotalBankedPaintPointsKey] != serializedTotalBankedPaintPoints) {
			changed.Add(cTotalBankedPaintPointsKey, serializedTotalBankedPaintPoints);
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		long serializedTotalBankedBoostPoints = System.Convert.ToInt64(owner.totalBankedBoostPoints);
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cTotalBankedBoostPointsKey) || (long)lastSyncedState[cTotalBankedBoostPointsKey] != serializedTotalBankedBoostPoints) {
			changed.Add(cTotalBankedBoostPointsKey, serializedTotalBankedBoostPoints);
		}
	}

	/// <summary>
	/// Runs only on the master client, which sends race progress for every player's component,
	/// including ones it does not own.
	/// </summary>
	void addMasterClientStateToBroadcast(bool onlyBroadcastChanges, ref Hashtable changed) {
		//in team races, this will be sent redundantly by each client in a team
		//but this is a simple way to ensure that this is synced, and the penalty
		//is only in terms of network bandwidth, which should be ok for the num of players in the game
		//send the broadcast of the remote state from the photon master client

		if(!PlatformService.networking.IsMasterClient) {
			return;
		}

		// The array always has numOfLaps entries, and laps not yet recorded are padded with 0. For
		// example, with 3 laps and one time of 52.1, it sends [52.1, 0, 0].
		uint numOfLaps = RaceController.instance.state.numOfLaps;
		float[] serializableLapTimes = new float[numOfLaps];
		for(int i = 0; i < serializableLapTimes.Length; i++) {
			float time = (i < owner.owner.state.currentRaceLapTimes.Count) ? owner.owner.state.currentRaceLapTimes[i] : 0;
			serializableLapTimes[i] = time;
		}
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cCurrentRaceLapTimesKey) || (float[])lastSyncedState[cCurrentRaceLapTimesKey] != serializableLapTimes) {
			changed.Add(cCurrentRaceLapTimesKey, serializableLapTimes);
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		long serializedCurrentRacePosition = System.Convert.ToInt64(owner.owner.state.currentRacePosition);
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cCurrentRacePositionKey) || (long)lastSyncedState[cCurrentRacePositionKey] != serializedCurrentRacePosition) {
			changed.Add(cCurrentRacePositionKey, serializedCurrentRacePosition);
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		long serializedFinishRacePosition = System.Convert.ToInt64(owner.owner.state.finishRacePosition);
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cFinishRacePositionKey) || (long)lastSyncedState[cFinishRacePositionKey] != serializedFinishRacePosition) {
			changed.Add(cFinishRacePositionKey, serializedFinishRacePosition);
		}

		// Lap numbers go as boxed int, and the receiver casts them back to int.
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cCurrentLapNumKey) || (int)lastSyncedState[cCurrentLapNumKey] != owner.currentLapNum) {
			changed.Add(cCurrentLapNumKey, owner.currentLapNum);
		}


		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cHighestLapNumRecordedKey) || (int)lastSyncedState[cHighestLapNumRecordedKey] != owner.highestLapNumRecorded) {
			changed.Add(cHighestLapNumRecordedKey, owner.highestLapNumRecorded);
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		long serializedMatchmakingXP = System.Convert.ToInt64(owner.matchmakingXP);
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cMatchmakingXPKey) || (long)lastSyncedState[cMatchmakingXPKey] != serializedMatchmakingXP) {
			changed.Add(cMatchmakingXPKey, serializedMatchmakingXP);
		}

		// Sent as an int, unlike matchmakingXP above, which goes as a long.
		if(!onlyBroadcastChanges || !lastSyncedState.ContainsKey(cChangedMatchmakingXPKey) || (int)lastSyncedState[cChangedMatchmakingXPKey] != owner.matchmakingXPEarnedDuringRace) {
			changed.Add(cChangedMatchmakingXPKey, owner.matchmakingXPEarnedDuringRace);
		}
	}

	[PunRPC]
	void RpcOnPlayerStateChangedOnNetwork(Hashtable props) {
		if(!PlatformService.networking.IsConnectedToGame) {
			return;
		}

		bool changed = false;
		// Both the photonPlayerId setter and this component's OnPlayerStateChanged handler call
		// BroadcastState, which returns while this flag is set, so applied values do not bounce
		// back to the room.
		updateFromNetworkInProgress = true;

		if(props.ContainsKey(cCharacterIdentifierKey)) {
			owner.characterGUID = (string)props[cCharacterIdentifierKey];
			changed = true;
		}

		if(props.ContainsKey(cIsGuestKey)) {
			owner.isGuest = (bool)props[cIsGuestKey];
			changed = true;
		}

		if(props.ContainsKey(cIsHumanKey)) {
			owner.isHuman = (bool)props[cIsHumanKey];
			changed = true;
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		if(props.ContainsKey(cMatchmakingXPKey)) {
			long serializedMatchmakingXP = (long)props[cMatchmakingXPKey];
			owner.matchmakingXP = System.Convert.ToUInt32(serializedMatchmakingXP);
			changed = true;
		}

		if(props.ContainsKey(cChangedMatchmakingXPKey)) {
			owner.matchmakingXPEarnedDuringRace = (int)props[cChangedMatchmakingXPKey];
			changed = true;
		}

		if(props.ContainsKey(cTrackVotingSelectionKey)) {
			owner.trackVotingSelection = (int)props[cTrackVotingSelectionKey];
			changed = true;
		}

		if(props.ContainsKey(cStartingGridIndexKey)) {
			owner.startingGridIndex = (int)props[cStartingGridIndexKey];
			changed = true;
		}

		if(props.ContainsKey(cLobbyPropertySeedKey)) {
			owner.lobbyPropertySeed = (long)props[cLobbyPropertySeedKey];
			changed = true;
		}

		if(props.ContainsKey(cPhotonPlayerIdKey)) {
			// Goes through the property, whose broadcast is blocked by the flag set above.
			photonPlayerId = (int)props[cPhotonPlayerIdKey];
			changed = true;
		}

		// Drops non-positive entries, so the padded [52.1, 0, 0] becomes a new list holding only
		// 52.1, which replaces the old list.
		if(props.ContainsKey(cCurrentRaceLapTimesKey)) {
			float[] serializableLapTimes = (float[])props[cCurrentRaceLapTimesKey];
			List<float> lapTimes = new List<float>();
			for(int i = 0; i < serializableLapTimes.Length; i++) {
				if(serializableLapTimes[i] <= 0) {
					continue;
				}

				lapTimes.Add(serializableLapTimes[i]);
			}
			owner.currentRaceLapTimes = lapTimes;
			changed = true;
		}

		if(props.ContainsKey(cCurrentRacePositionKey)) {
			long serializedCurrentRacePosition = (long)props[cCurrentRacePositionKey];
			owner.currentRacePosition = System.Convert.ToUInt32(serializedCurrentRacePosition);
			changed = true;
		}

		if(props.ContainsKey(cFinishRacePositionKey)) {
			long serializedFinishRacePosition = (long)props[cFinishRacePositionKey];
			owner.finishRacePosition = System.Convert.ToUInt32(serializedFinishRacePosition);
			changed = true;
		}

		if(props.ContainsKey(cCurrentLapNumKey)) {
			owner.currentLapNum = (int)props[cCurrentLapNumKey];
			changed = true;
		}

		if(props.ContainsKey(cHighestLapNumRecordedKey)) {
			owner.highestLapNumRecorded = (int)props[cHighestLapNumRecordedKey];
			changed = true;
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		if(props.ContainsKey(cTotalBankedRacePointsKey)) {
			long serializedTotalBankedRacePoints = (long)props[cTotalBankedRacePointsKey];
			owner.totalBankedRacePoints = System.Convert.ToUInt32(serializedTotalBankedRacePoints);
			changed = true;
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		if(props.ContainsKey(cTotalBankedPaintPointsKey)) {
			long serializedTotalBankedPaintPoints = (long)props[cTotalBankedPaintPointsKey];
			owner.totalBankedPaintPoints = System.Convert.ToUInt32(serializedTotalBankedPaintPoints);
			changed = true;
		}

		//use longs for serializable race points because photon serializes int as INT32 instead of VarInt
		if(props.ContainsKey(cTotalBankedBoostPointsKey)) {
			long serializedTotalBankedBoostPoints = (long)props[cTotalBankedBoostPointsKey];
			owner.totalBankedBoostPoints = System.Convert.ToUInt32(serializedTotalBankedBoostPoints);
			changed = true;
		}

		if(changed) {
			// Invoked while the flag is still true, so listeners react locally without this
			// component rebroadcasting.
			owner.OnPlayerStateChanged.Invoke();
		}

		updateFromNetworkInProgress = false;
	}

	public void SetStartingGridIndex(int newStartingGridIndex) {
		// PhotonTargets.All includes the caller, so its own copy is updated through the same RPC
		// rather than set directly.
		photonView.RPC("RpcSetStartingGridIndexFromNetwork", PhotonTargets.All, newStartingGridIndex);
	}

	[PunRPC]
	void RpcSetStartingGridIndexFromNetwork(int newStartingGridIndex) {
		owner.startingGridIndex = newStartingGridIndex;
	}

	public void SetTeamIndex(int newTeamIndex) {
		// Like SetStartingGridIndex, every client, including the caller, applies the team index
		// through the RPC.
		photonView.RPC("RpcSetTeamIndexFromNetwork", PhotonTargets.All, newTeamIndex);
	}

	[PunRPC]
	void RpcSetTeamIndexFromNetwork(int newTeamIndex) {
		owner.teamIndex = newTeamIndex;
	}

	public void MakeAIControlled() {
		// Every client runs the handover below, including the one that calls this.
		photonView.RPC("RpcWasMadeAIControlledOnNetwork", PhotonTargets.All);
	}

	[PunRPC]
	void RpcWasMadeAIControlledOnNetwork() {
		Debug.Log("Player disconnected and is now being controlled by AI: " + owner.owner.gameObject.name);

		// Marks the player non-human, forces the car's AI override when a car exists, and drops
		// the controller from both human lists.
		owner.isHuman = false;

		if(owner.owner.raceCar != null) {
			owner.owner.raceCar.state.forceAIOverride = true;
		}

		if(TrailsPlayerController.humanPlayerControllers.Contains(owner.owner)) {
			TrailsPlayerController.humanPlayerControllers.Remove(owner.owner);
		}

		if(TrailsPlayerController.localHumanPlayerControllers.Contains(owner.owner)) {
			TrailsPlayerController.localHumanPlayerControllers.Remove(owner.owner);
		}

		// Names are refreshed after the human flag changes; the car's name is refreshed too when a
		// car exists.
		owner.owner.updateGameObjectName();

		if(owner.owner.raceCar != null) {
			owner.owner.raceCar.state.updateGameObjectName();
		}
	}
}
