/*
 * Links a RaceController to Photon networking. It registers binary encoders for two spawn-info
 * structs and RaceControllerState under custom type codes, and sends or receives RPCs that spawn
 * AI player controllers and race cars, move ownership when a player leaves, and report finishes
 * and laps. The sending side allocates view IDs and sends RPCs. Each receiver instantiates a
 * deactivated prefab copy, fills in the view ID and state, then activates it. Registration in
 * Start has to happen on every peer before any of these types arrive, and the static scratch
 * buffers are locked while they are filled or read.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;

[RequireComponent(typeof(PhotonView))]
public class RaceControllerNetworkSync : MonoBehaviour {
	/// <summary>
	/// RaceController whose state the RPCs read (race mode team sizes) and update (finish time, lap
	/// callbacks).
	/// </summary>
	public RaceController owner;
	public PhotonView photonView;
	
	/// <summary>
	/// True when this client owns this object's PhotonView.
	/// </summary>
	public bool hasLocalAuthority {
		get {
			return this.photonView.isMine;
		}
	}
	
	/// <summary>
	/// Scratch buffer shared by all instances. SerializeRaceCarSpawnInfo and
	/// DeserializeRaceCarSpawnInfo lock it for the whole fill-and-copy, so two calls never
	/// interleave writes into the same array.
	/// </summary>
	public readonly static byte[] memRaceCarSpawnInfo = new byte[RaceControllerNetworkSync.cSizeOfRaceCarSpawnInfo];
	/// <summary>
	/// Used as the byte count written, the byte count read and the returned length, so the
	/// serializer and deserializer stay in step.
	/// </summary>
	const int cSizeOfRaceCarSpawnInfo = 40;
	/// <summary>
	/// The delegates are kept in static fields so registerNetworkSerialisationTypes can pass these
	/// same instances to Photon.
	/// </summary>
	static SerializeStreamMethod raceCarSpawnInfoSerializer = new SerializeStreamMethod(SerializeRaceCarSpawnInfo);
	static DeserializeStreamMethod raceCarSpawnInfoDeserializer = new DeserializeStreamMethod(DeserializeRaceCarSpawnInfo);

	/// <summary>
	/// Writes position x, y, z, then rotation x, y, z, w, then the view ID.
	/// DeserializeRaceCarSpawnInfo reads them back in exactly this order, so reordering one side
	/// alone would swap fields.
	/// </summary>
	static short SerializeRaceCarSpawnInfo(StreamBuffer outStream, object customobject)
	{
		RaceControllerNetworkSync.RaceCarSpawnInfo spawnInfo = (RaceControllerNetworkSync.RaceCarSpawnInfo) customobject;
		int index = 0;
		lock(memRaceCarSpawnInfo)
		{
			byte[] bytes = memRaceCarSpawnInfo;
			Protocol.Serialize(spawnInfo.position.x, bytes,	ref index);
			Protocol.Serialize(spawnInfo.position.y, bytes,	ref index);
			Protocol.Serialize(spawnInfo.position.z, bytes,	ref index);
			Protocol.Serialize(spawnInfo.rotation.x, bytes, ref index);
			Protocol.Serialize(spawnInfo.rotation.y, bytes, ref index);
			Protocol.Serialize(spawnInfo.rotation.z, bytes, ref index);
			Protocol.Serialize(spawnInfo.rotation.w, bytes, ref index);
			Protocol.Serialize(spawnInfo.photonViewId,bytes, ref index);
			outStream.Write(bytes, 0, cSizeOfRaceCarSpawnInfo);
		}
		return cSizeOfRaceCarSpawnInfo;
	}

	/// <summary>
	/// Reads a fixed cSizeOfRaceCarSpawnInfo bytes whatever length says, then decodes the fields in
	/// write order into a new struct.
	/// </summary>
	static object DeserializeRaceCarSpawnInfo(StreamBuffer inStream, short length)
	{
		RaceControllerNetworkSync.RaceCarSpawnInfo result;
		result = new RaceControllerNetworkSync.RaceCarSpawnInfo();
		lock(memRaceCarSpawnInfo)
		{
			inStream.Read(memRaceCarSpawnInfo, 0, cSizeOfRaceCarSpawnInfo);
			int index = 0;
			Protocol.Deserialize(out result.position.x, memRaceCarSpawnInfo, ref index);
			Protocol.Deserialize(out result.position.y, memRaceCarSpawnInfo, ref index);
			Protocol.Deserialize(out result.position.z, memRaceCarSpawnInfo, ref index);
			Protocol.Deserialize(out result.rotation.x, memRaceCarSpawnInfo, ref index);
			Protocol.Deserialize(out result.rotation.y, memRaceCarSpawnInfo, ref index);
			Protocol.Deserialize(out result.rotation.z, memRaceCarSpawnInfo, ref index);
			Protocol.Deserialize(out result.rotation.w, memRaceCarSpawnInfo, ref index);
			Protocol.Deserialize(out result.photonViewId, memRaceCarSpawnInfo, ref index);
		}
		return result;
	}
	
	/// <summary>
	/// Scratch buffer for PlayerControllerSpawnInfo, locked the same way as memRaceCarSpawnInfo.
	/// </summary>
	public readonly static byte[] memPlayerControllerSpawnInfo = new byte[RaceControllerNetworkSync.cSizeOfPlayerControllerSpawnInfo];
	const int cSizeOfPlayerControllerSpawnInfo = 15;
	static SerializeStreamMethod playerControllerSpawnInfoSerializer = new SerializeStreamMethod(SerializePlayerControllerSpawnInfo);
	static DeserializeStreamMethod playerControllerSpawnInfoDeserializer = new DeserializeStreamMethod(DeserializePlayerControllerSpawnInfo);

	/// <summary>
	/// Sends the character GUID string as its stable hash code, so the record has a fixed size. The
	/// receiver maps the hash back to a profile.
	/// </summary>
	static short SerializePlayerControllerSpawnInfo(StreamBuffer outStream, object customobject)
	{
		RaceControllerNetworkSync.PlayerControllerSpawnInfo spawnInfo = (RaceControllerNetworkSync.PlayerControllerSpawnInfo) customobject;
		int index = 0;
		lock(memPlayerControllerSpawnInfo)
		{
			byte[] bytes = memPlayerControllerSpawnInfo;
			Protocol.Serialize(spawnInfo.characterGUID.GetStableHashCode(),	bytes, ref index);
			Protocol.Serialize(spawnInfo.teamIndex, bytes,	ref index);
			Protocol.Serialize(spawnInfo.photonViewId,bytes, ref index);
			outStream.Write(bytes, 0, cSizeOfPlayerControllerSpawnInfo);
		}
		return cSizeOfPlayerControllerSpawnInfo;
	}

	static object DeserializePlayerControllerSpawnInfo(StreamBuffer inStream, short length)
	{
		RaceControllerNetworkSync.PlayerControllerSpawnInfo result;
		result = new RaceControllerNetworkSync.PlayerControllerSpawnInfo();
		lock(memPlayerControllerSpawnInfo)
		{
			inStream.Read(memPlayerControllerSpawnInfo, 0, cSizeOfPlayerControllerSpawnInfo);
			int index = 0;
			int hashForCharacterGUID;
			Protocol.Deserialize(out hashForCharacterGUID, memPlayerControllerSpawnInfo, ref index);
			// If no local CharacterProfile has this hash, characterGUID becomes null, and
			// RpcAddAIPlayerControllersFromNetwork then skips that entry with a log.
			CharacterProfile characterProfile = CharacterProfile.getCharacterProfileWithHashCode(hashForCharacterGUID);
			result.characterGUID = characterProfile != null ? characterProfile.GUID : null;
			Protocol.Deserialize(out result.teamIndex, memPlayerControllerSpawnInfo,ref index);
			Protocol.Deserialize(out result.photonViewId, memPlayerControllerSpawnInfo,ref index);
		}
		return result;
	}
	
	/// <summary>
	/// Scratch buffer for RaceControllerState, locked by its serializer and deserializer.
	/// </summary>
	public readonly static byte[] memRaceControllerState = new byte[RaceControllerNetworkSync.cSizeOfRaceControllerState];
	const int cSizeOfRaceControllerState = 58;
	/// <summary>
	/// Shared by all instances. Once it is set, later Start calls return without registering the
	/// types again.
	/// </summary>
	static bool hasRegisteredNetworkSerialisationTypes = false;
	static SerializeStreamMethod raceControllerStateSerializer = new SerializeStreamMethod(SerializeRaceControllerState);
	static DeserializeStreamMethod raceControllerStateDeserializer = new DeserializeStreamMethod(DeserializeRaceControllerState);

	static short SerializeRaceControllerState(StreamBuffer outStream, object customobject)
	{
		Debug.Log("Serialising RaceController state to network");
		global::RaceControllerState raceControllerState = (RaceControllerState) customobject;
		int index = 0;
		lock(memRaceControllerState)
		{
			byte[] bytes = memRaceControllerState;
			// Each boolean is sent as an int, 1 or 0, and the receiver treats any value above 0 as
			// true.
			Protocol.Serialize((int)raceControllerState.numOfLaps, bytes,	ref index);
			Protocol.Serialize(raceControllerState.isInfiniteRace ? 1 : 0, bytes,	ref index);
			Protocol.Serialize(raceControllerState.isAIDisabled ? 1 : 0, bytes,	ref index);
			// Always writes exactly six team slots. With four teams, slots 4 and 5 are sent as 0.
			// Team GUIDs past the sixth are not sent.
			for (int i=0; i<6; i++)
			{
				int hashCode = i < raceControllerState.teamGUIDs.Length ? raceControllerState.teamGUIDs[i].GetStableHashCode() : 0;
				Protocol.Serialize(hashCode,	bytes, ref index);
			}
			Protocol.Serialize(raceControllerState.isMirrorModeEnabled ? 1 : 0, bytes, ref index);
			Protocol.Serialize(raceControllerState.isReverseModeEnabled ? 1 : 0, bytes,ref index);
			// Track and race mode go out as GUID hashes, and the receiver resolves them through
			// TrailsSettings.game lookups.
			Protocol.Serialize(raceControllerState.track.GUID.GetStableHashCode(), bytes, ref index);
			Protocol.Serialize(raceControllerState.raceMode.GUID.GetStableHashCode(), bytes,ref index);
			Protocol.Serialize((int)raceControllerState.aiDifficulty, bytes,	ref index);
			outStream.Write(bytes, 0, cSizeOfRaceControllerState);
		}
		return cSizeOfRaceControllerState;
	}
	
	static object DeserializeRaceControllerState(StreamBuffer inStream, short length)
	{
		Debug.Log("Deserialising RaceController state from network");
		global::RaceControllerState result;
		lock(memRaceControllerState)
		{
			inStream.Read(memRaceControllerState, 0, cSizeOfRaceControllerState);
			int index = 0;
			int numOfLaps = (int)TrailsSettings.game.defaultNumOfLaps;
			Protocol.Deserialize(out numOfLaps, memRaceControllerState, ref index);
			int isInfiniteRace;
			Protocol.Deserialize(out isInfiniteRace, memRaceControllerState, ref index);
			int isAIDisabled;
			Protocol.Deserialize(out isAIDisabled, memRaceControllerState, ref index);
			List<string> teamGUIDs = new List<string>();
			for (int i=0; i<6; i++)
			{
				int hashForTeamGUID;
				Protocol.Deserialize(out hashForTeamGUID, memRaceControllerState, ref index);
				// A zero hash marks an empty slot. Hashes with no matching TeamSettings are also
				// dropped, so the result can hold fewer teams than the sender had. For example,
				// [a, b, 0, 0, 0, 0] gives two GUIDs.
				if (hashForTeamGUID != 0)
				{
					TeamSettings teamSettings = TrailsSettings.game.getTeamSettingsWithHashCode(hashForTeamGUID);
					if (teamSettings != null) {
						teamGUIDs.Add(teamSettings.GUID);
					}
				}
			}
			int isMirrorModeEnabled;
			Protocol.Deserialize(out isMirrorModeEnabled, memRaceControllerState,	ref index);
			int isReverseModeEnabled;
			Protocol.Deserialize(out isReverseModeEnabled, memRaceControllerState,	ref index);
			int hashForTrack;
			Protocol.Deserialize(out hashForTrack, memRaceControllerState,	ref index);
			TrackSettings trackFromHash = TrailsSettings.game.getTrackFromHashCode(hashForTrack);
			int hashForRaceMode;
			Protocol.Deserialize(out hashForRaceMode, memRaceControllerState,	ref index);
			RaceMode raceMode = TrailsSettings.game.getRaceModeFromHashCode(hashForRaceMode);
			int aiDifficulty;
			Protocol.Deserialize(out aiDifficulty, memRaceControllerState, ref index);
			// Rebuilds the state from the decoded ints: laps cast to uint, flags compared with 0,
			// and difficulty cast back to the enum.
			result = new RaceControllerState((uint)numOfLaps, isInfiniteRace > 0, isAIDisabled > 0, isMirrorModeEnabled > 0, isReverseModeEnabled > 0, trackFromHash, raceMode, (RubberBandingSettings.AIDifficulty)aiDifficulty, teamGUIDs.ToArray());
		}
		return result;
	}
	
	/// <summary>
	/// Registration is guarded by a static flag, so every instance can call it safely.
	/// </summary>
	void Start () {
		registerNetworkSerialisationTypes();
	}
	
	/// <summary>
	/// Binds each struct or state type to a Photon type code (65, 66, 68). Every peer must register
	/// the same codes before an RPC carrying these types arrives, or the payload can't be decoded.
	/// </summary>
	static void registerNetworkSerialisationTypes()
	{
		if (hasRegisteredNetworkSerialisationTypes) {
			return;
		}
			
		PhotonPeer.RegisterType(typeof(RaceControllerNetworkSync.RaceCarSpawnInfo), (byte)65,	RaceControllerNetworkSync.raceCarSpawnInfoSerializer, RaceControllerNetworkSync.raceCarSpawnInfoDeserializer);
		PhotonPeer.RegisterType(typeof(RaceControllerNetworkSync.PlayerControllerSpawnInfo), (byte)66,	RaceControllerNetworkSync.playerControllerSpawnInfoSerializer, RaceControllerNetworkSync.playerControllerSpawnInfoDeserializer);
		PhotonPeer.RegisterType(typeof(global::RaceControllerState), (byte)68,	RaceControllerNetworkSync.raceControllerStateSerializer, RaceControllerNetworkSync.raceControllerStateDeserializer);
		hasRegisteredNetworkSerialisationTypes = true;
	}
	
	/// <summary>
	/// One AI controller to create, as carried in the array argument of
	/// RpcAddAIPlayerControllersFromNetwork.
	/// </summary>
	struct PlayerControllerSpawnInfo
	{
		public string characterGUID;
		public int teamIndex;
		public int photonViewId;
	}
	
	/// <summary>
	/// Position, rotation and view ID of a race car, encoded by SerializeRaceCarSpawnInfo.
	/// </summary>
	struct RaceCarSpawnInfo
	{
		public Vector3 position;
		public Quaternion rotation;
		public int photonViewId;
	}
	
	/// <summary>
	/// For each AI it allocates a view ID, picks a character from the shuffled list and places it
	/// in the first team with room. It then sends the whole batch to all clients, this one
	/// included, so the sender also creates them through the RPC. playerCountPerTeam is updated in
	/// place. Example: with two cars per team and counts [2,1,0], the first AI joins team 1 (counts
	/// become [2,2,0]) and the second joins team 2.
	/// </summary>
	public void AddAIPlayerControllers(uint numOfAIToAdd, ref List<int> shuffledCharacters, ref int[] playerCountPerTeam)
	{
		if (!PlatformService.networking.IsConnectedToGame) {
			return;
		}
		
		int teamIndex = 0;
		List<RaceControllerNetworkSync.PlayerControllerSpawnInfo> spawnInfos = new List<RaceControllerNetworkSync.PlayerControllerSpawnInfo>();
		for (int i=0; i<numOfAIToAdd; i++)
		{
			RaceControllerNetworkSync.PlayerControllerSpawnInfo playerControllerSpawnInfo = new RaceControllerNetworkSync.PlayerControllerSpawnInfo();
			playerControllerSpawnInfo.photonViewId = PhotonNetwork.AllocateViewID();
			// Wraps around the profile count. With five profiles, AI number 5 reuses
			// shuffledCharacters[0], so shuffledCharacters needs at least that many entries.
			int characterProfileIndex = i % TrailsSettings.game.characterProfiles.Length;
			int characterProfileIndexShuffled = shuffledCharacters[characterProfileIndex];
			CharacterProfile characterProfile = CharacterProfile.getCharacterProfileFromLocalIndex(characterProfileIndexShuffled);
			playerControllerSpawnInfo.characterGUID = characterProfile.GUID;
			// teamIndex is not reset between AIs, so the search for a team with room carries on
			// from the last team used.
			while (playerCountPerTeam[teamIndex] >= owner.state.raceMode.numOfCarsPerTeam)
			{
				teamIndex++;
			}
			playerControllerSpawnInfo.teamIndex = teamIndex;
			playerCountPerTeam[teamIndex]++;
			spawnInfos.Add(playerControllerSpawnInfo);
		}
		
		// The cast to object sends the array as a single RPC argument instead of spreading it as
		// separate parameters.
		this.photonView.RPC("RpcAddAIPlayerControllersFromNetwork", PhotonTargets.All, (object) spawnInfos.ToArray());
	}
	
	[PunRPC]
	void RpcAddAIPlayerControllersFromNetwork(RaceControllerNetworkSync.PlayerControllerSpawnInfo[] spawnInfos)
	{
		if (!PlatformService.networking.IsConnectedToGame) {
			return;
		}
		
		// The prefab is deactivated first so that clones start inactive. Their Unity
		// initialisation then runs only once the view ID, team and character are set. The prefab
		// is reactivated after the loop.
		GameObject playerControllerPrefab = TrailsSettings.networking.playerControllerPrefab.gameObject;
		playerControllerPrefab.SetActive(false);
		
		for (int i=0; i<spawnInfos.Length; i++)
		{
			// A null GUID means the character hash did not resolve on this client.
			if (spawnInfos[i].characterGUID == null) {
				Debug.Log("Cannot add AI playerController with viewID "+spawnInfos[i].photonViewId+" - unknown character");
				continue;
			}
			GameObject playerControllerObj = Object.Instantiate(playerControllerPrefab);
			TrailsPlayerController playerController = playerControllerObj.GetComponent<TrailsPlayerController>();
			playerController.state.networkSync.photonView.viewID = spawnInfos[i].photonViewId;
			playerController.state.teamIndex = spawnInfos[i].teamIndex;
			playerController.state.characterGUID = spawnInfos[i].characterGUID;
			playerControllerObj.SetActive(true);
		}
		
		playerControllerPrefab.SetActive(true);
	}

	/// <summary>
	/// Only the master client may call this. It allocates a view ID for the local car and assigns
	/// it locally, then sends to Others only, because the car already exists here.
	/// </summary>
	public void SpawnRaceCarOnNetwork(TrailsPlayerController localPlayerController, RaceCar localRaceCar)
	{
		if (!PlatformService.networking.IsConnectedToNetwork) {
			Debug.LogError("Cannot spawn RaceCar on network - not connected");
			return;
		}
		
		if (!PlatformService.networking.IsMasterClient) {
			Debug.LogError("Cannot spawn RaceCar on network - we are not the master client");
			return;
		}
		
		int raceCarViewId = PhotonNetwork.AllocateViewID();
		localRaceCar.networkSync.photonView.viewID = raceCarViewId;
		int playerControllerViewId = localPlayerController.state.networkSync.photonView.viewID;
		// Receivers find the car's parent controller by its view ID.
		this.photonView.RPC("RpcSpawnRaceCarFromNetwork", PhotonTargets.Others, playerControllerViewId, raceCarViewId);
	}
	
	[PunRPC]
	void RpcSpawnRaceCarFromNetwork(int playerControllerViewId, int raceCarViewId) {
		if (!PlatformService.networking.IsConnectedToGame) {
			return;
		}
		
		// Ignores a repeat spawn for a view ID that already exists on this client.
		if (PhotonView.Find(raceCarViewId) != null) {
			Debug.Log("Cannot spawn RaceCar with viewID "+raceCarViewId+" - it already exists");
			return;
		}
		
		PhotonView playerControllerPhotonView = PhotonView.Find(playerControllerViewId);
		if (playerControllerPhotonView == null) {
			Debug.Log("Cannot spawn RaceCar with parent playerController with viewID "+playerControllerViewId+" - the parent doesn't exist");
			return;
		}
		
		TrailsPlayerController playerController = playerControllerPhotonView.GetComponent<TrailsPlayerController>();
		if (playerController == null) {
			Debug.Log("Cannot spawn RaceCar with parent viewID "+playerControllerViewId+" - it is not a playerController");
			return;
		}
		
		GameObject raceCarPrefab = TrailsSettings.networking.raceCarPrefab.gameObject;
		// The same inactive-clone pattern as the AI spawn: the clone stays inactive until it is
		// wired up and activated at the end, and the prefab is reactivated straight away.
		raceCarPrefab.SetActive(false);
		GameObject raceCarObj = Object.Instantiate(raceCarPrefab);
		raceCarPrefab.SetActive(true);
		
		RaceCar raceCar = raceCarObj.GetComponent<RaceCar>();
		raceCar.networkSync.photonView.viewID = raceCarViewId;
		// Links car and controller both ways, then calls configureProfileDependencies.
		raceCar.playerController = playerController;
		playerController.raceCar = raceCar;
		raceCar.configureProfileDependencies();
		
		// We load animations when the race begins, so at this time they are not loaded
		// So while spawning race cars don't perform this action
		if (!LoadingController.isCurrentlyLoading) {
			// Passing true includes inactive children, which matters because raceCarObj is still
			// inactive at this point.
			Component[] components = raceCar.GetComponentsInChildren<Component>(true);
			foreach(Component component in components) {
				if (component is ILoadingEvents) {
					(component as ILoadingEvents).OnLoaded();
				}
			}
		}
		
		// If this client owns the parent controller, it makes that controller's view owner the
		// owner of the car's view as well.
		if (playerController.state.networkSync.hasLocalAuthority) {
			int master = playerController.state.networkSync.photonView.ownerId;
			Debug.Log("Assuming ownership of RaceCar "+raceCar.gameObject.name);
			raceCar.networkSync.photonView.TransferOwnership(master);
		}
	
		raceCarObj.SetActive(true);
	}
	
	/// <summary>
	/// Only the master client acts, and only outside frontend states. It takes over the leaving
	/// player's controller view and, if present, their car view, then switches the controller to AI
	/// control.
	/// </summary>
	public void HandlePlayerDisconnection(TrailsPlayerController disconnectedPlayer)
	{
		if (GlobalGameState.IsInAnyFrontendState) {
			Debug.Log("Cannot Handle Player Disconnection, state:"+GlobalGameState.current.ToString());
			return;
		}
				
		if (!PlatformService.networking.IsMasterClient) {
			Debug.LogError("Cannot handle player race disconnection - we are not the host");
			return;
		}
		
		Debug.Log("Player disconnected: "+disconnectedPlayer.gameObject.name+". As master client we are taking ownership of their orphaned objects");
		
		disconnectedPlayer.state.networkSync.photonView.TransferOwnership(PhotonNetwork.masterClient);
		
		// The player may leave before their car has been spawned.
		if (disconnectedPlayer.raceCar != null) {
			disconnectedPlayer.raceCar.networkSync.photonView.TransferOwnership(PhotonNetwork.masterClient);
		}
		
		disconnectedPlayer.state.networkSync.MakeAIControlled();
	}
	
	/// <summary>
	/// Destroys every non-human controller. It walks the list from the end so that entries removed
	/// during the loop do not cause others to be skipped.
	/// </summary>
	public void DestroyAIPlayerControllers()
	{
		for (int i = TrailsPlayerController.playerControllers.Count-1; i>=0; i--) {
			TrailsPlayerController playerController = TrailsPlayerController.playerControllers[i];
			if (playerController.state.isHuman) {
				continue;
			}
			Debug.Log("Removing AI playerController: "+playerController.gameObject.name);
			Object.Destroy(playerController.gameObject);
		}
	}
	
	[PunRPC]
	public void RpcFirstRaceCarDidFinish()
	{
		// Each client that receives the RPC records its own local Time.time as the time the first
		// car finished, then raises the race-end timer event.
		this.owner.firstRaceCarFinishTime = Time.time;
		this.owner.OnRaceEndTimerStarted.Invoke();
	}
	
	[PunRPC]
	public void RpcRaceCarDidFinishLap(int raceCarViewId)
	{
		// Resolves the car from its view ID and passes the lap to the owner only on the client
		// with authority over that car, so just one client acts on each lap.
		PhotonView photonView = PhotonView.Find(raceCarViewId);
		if (photonView == null) {
			Debug.Log("Cannot finish lap for RaceCar with viewID "+raceCarViewId+" - it doesn't exist");
			return;
		}
		RaceCarNetworkSync networkSync = photonView.GetComponent<RaceCarNetworkSync>();
		if (networkSync == null) {
			Debug.Log("Cannot finish lap for viewID "+raceCarViewId+" - it is not a RaceCar");
			return;
		}
		if (!networkSync.hasLocalAuthority) {
			return;
		}
		this.owner.RaceCarDidFinishLap(networkSync.owner);
	}
}
