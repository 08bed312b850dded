using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class TrailsPlayerState : MonoBehaviour {
    // weak references
    public TrailsPlayerController           owner;
    public TrailsPlayerStateNetworkSync     networkSync;

    // configuration for player

    string _characterGUID;                          // the guid of the profile character for this driver
    public string characterGUID {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _characterGUID;
        }
        set {
            if (_characterGUID != value) {
                _characterGUID = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }
    int _teamIndex = 0;                             // set to -1 to place onto no team
    public int teamIndex {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _teamIndex;
        }
        set {
            if (_teamIndex != value) {
                _teamIndex = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    #region Player Identity

    string _onlineUserId;                           // this is the ID that is used when entering into online matches; null for local users
    public string onlineUserId {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _onlineUserId;
        }
        set {
            if (_onlineUserId != value) {
                _onlineUserId = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    string _networkSharedDisplayName;               // this field stores the name that other players see; the backing for this is set to photonPlayer.NickName
    public string networkSharedDisplayName {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _networkSharedDisplayName;
        }
        set {
            if (_networkSharedDisplayName != value) {
                _networkSharedDisplayName = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    string _platformGUID;                           // set to the platform's enum string, indicating the player's platform (this is expected to save for backwards-compatibility)
    public string platformGUID {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _platformGUID;
        }
        set {
            if (_platformGUID != value) {
                _platformGUID = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    string _platformDeviceIdentifier;               // this is an online service identifier that identifies the user, distinct from onlineUserId

    public string platformDeviceIdentifier {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _platformDeviceIdentifier;
        }
        set {
            if (_platformDeviceIdentifier != value) {
                _platformDeviceIdentifier = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    bool _isGuest;                                  // false unless this is a guest player
    public bool isGuest {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _isGuest;
        }
        set {
            if (_isGuest != value) {
                _isGuest = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    bool _isHuman;                                  // if false, this player is driven by AI
    public bool isHuman {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _isHuman;
        }
        set {
            if (_isHuman != value) {
                _isHuman = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    short _localPlayerIndex;                        // this identifies the ordered index in the overall local+remote player list
    public short localPlayerIndex {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty
            return _localPlayerIndex;
        }
        set {
            if (_localPlayerIndex != value) {
                _localPlayerIndex = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    uint _matchmakingXP;                            // this is the value the player has for online competitive ranking
    public uint matchmakingXP {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty
            return _matchmakingXP;
        }
        set {
            if (_matchmakingXP != value) {
                _matchmakingXP = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    int _matchmakingXPEarnedDuringRace;         // Queue this up for after the race is complete so we don't get XP before the race is over!
    public int matchmakingXPEarnedDuringRace {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty
            return _matchmakingXPEarnedDuringRace;
        }
        set {
            if (_matchmakingXPEarnedDuringRace != value) {
                _matchmakingXPEarnedDuringRace = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    int _trackVotingSelection;                      // set to the index per the track voting index specified in TrailsSettings.tracksVotingModeGUIDs
    public int trackVotingSelection {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _trackVotingSelection;
        }
        set {
            if (_trackVotingSelection != value) {
                _trackVotingSelection = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }
    int _startingGridIndex;                         // can be used to lock the player into a special starting position; -1 to remove

    public int startingGridIndex {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty
            return _startingGridIndex;
        }
        set {
            if (_startingGridIndex != value) {
                _startingGridIndex = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    long _lobbyPropertySeed;

    public long lobbyPropertySeed {
        get { // NOTE: the network version has a custom serializer defined in TrailsPlayerStateNetworkSync.SerializeStateProperty()
            return _lobbyPropertySeed;
        }
        set {
            if (_lobbyPropertySeed != value) {
                _lobbyPropertySeed = value;
                OnPlayerStateChanged.Invoke();
                OnAnyPlayerStateChanged.Invoke();
            }
        }
    }

    #endregion

    #region In-race properties

    [NonSerialized] public uint currentRacePosition;                // the current position in the race
    [NonSerialized] public uint finishRacePosition;                 // the position the player ended the race in.  0 for ongoing race

    [NonSerialized] public int currentLapNum;                       // how many laps they have completed
    [NonSerialized] public int highestLapNumRecorded;               // the highest lap we've recorded for the current player

    [NonSerialized] public List<float> currentRaceLapTimes = new List<float>();
    [NonSerialized] public List<uint> racePositionsAtEndOfLaps = new List<uint>();
    
    [NonSerialized] public float totalPaintDuration;                // the amount of time spent painting the last race
    [NonSerialized] public float totalBoostDuration;                // the amount of time spent boosting during the last race
    [NonSerialized] public float longestSingleBoostDuration;        // the longest single boost the player hit during the last race
    [NonSerialized] public float lengthOfLastBoost;                 // the amount of time elapsed during the last boost

    [NonSerialized] public uint collisionCount;                     // how many APCs the player has hit in the race
    [NonSerialized] public uint staggerCount;                       // how many times the player has staggered
    [NonSerialized] public uint attackCount;                        // how many attacks the player has issued
    
    [NonSerialized] public uint numOfActivatedPaintGates;           // how many times the player activated paint gates
    
    // race points    
    [NonSerialized] public uint totalBankedRacePoints;              // the amount of banked race points this player has accumulated this race
    [NonSerialized] public uint totalBankedPaintPoints;             // the amount of banked paint points this player has accumulated this race
    [NonSerialized] public uint totalBankedBoostPoints;             // the amount of banked boost points this player has accumulated this race

    [NonSerialized] public List<RacePointsCombo> raceCombos = new List<RacePointsCombo>();
    public UnityEventWithRacePointsCombo OnRacePointsComboStarted = new UnityEventWithRacePointsCombo();
    public UnityEventWithRacePointsCombo OnRacePointsBanked = new UnityEventWithRacePointsCombo();
    public UnityEventWithRacePointsCombo OnRacePointsCancelled = new UnityEventWithRacePointsCombo();

    public uint totalBankedPoints {
        get { return totalBankedRacePoints + totalBankedPaintPoints + totalBankedBoostPoints; }
    }

    #endregion

    #region events

    public UnityEventWithRaceCar OnLapFinished;                     // this event fires whenever a player completes a lap around the track (does not fire for lap 0)
    public UnityEventWithUInt OnRacePositionDidChange;              // this event fires whenever the race position changes (sent in position)
    public UnityEvent OnPlayerStateChanged;                         // this event fires whenever a property of this player state changes
    public static UnityEvent OnAnyPlayerStateChanged = new UnityEvent();    // this event fires whenever a property of any player state changes
    
    #endregion

    #region computed properties

    public int playerGUID {
        get {
            if (PlatformService.isInitialized && PlatformService.networking.IsConnectedToGame) {
                // just share our photonView's viewID directly
                return networkSync.photonView.viewID;
            } else {
                // only 1 guy can play in single player, so we give him the player0 mask
                return localPlayerIndex;
            }
        }
    }

    public CharacterProfile characterProfile {
        get {
            return CharacterProfile.getCharacterProfileWithGUID(characterGUID);
        }
    }

    public uint matchmakingLevel {
        get {
            return getMatchmakingLevel(matchmakingXP);
        }
    }

    public static uint getMatchmakingLevel(uint matchmakingXP) {
        if (matchmakingXP <= 0) {
            return 0;
        }

        for (uint i = 0; i < TrailsSettings.networking.matchmakingLevelBoundaries.Length; i++) {
            if (matchmakingXP < TrailsSettings.networking.matchmakingLevelBoundaries[i]) {
                return i;
            }
        }

        return ((uint)TrailsSettings.networking.matchmakingLevelBoundaries.Length-1);
    }

    public bool hasFinishedRace {
        get { return RaceController.instance != null && !RaceController.instance.state.isInfiniteRace && this.currentLapNum >= RaceController.instance.state.numOfLaps; }
    }

    /// <summary>Returns -1 if no lap has been completed so far</summary>
    public float lapTimesTotal {
        get {
            if (currentRaceLapTimes.Count <= 0) {
                return -1f;
            }
            float total = 0f;
            for (int i = 0; i < currentRaceLapTimes.Count; i++) {
                total += currentRaceLapTimes[i];
            }
            return total;
        }
    }

    /// <summary>Returns -1 if no lap has been completed so far</summary>
    public float averageLapTime {
        get {
            if (currentRaceLapTimes.Count <= 0) {
                return -1f;
            }
            float total = 0f;
            for (int i = 0; i < currentRaceLapTimes.Count; i++) {
                total += currentRaceLapTimes[i];
            }
            return total / currentRaceLapTimes.Count;
        }
    }

    /// <summary>Returns -1 if no lap has been completed so far</summary>
    public float fastestLapTime {
        get {
            if (currentRaceLapTimes.Count <= 0) {
                return -1f;
            }
            float fastest = float.MaxValue;
            for (int i = 0; i < currentRaceLapTimes.Count; i++) {
                if (currentRaceLapTimes[i] < fastest) {
                    fastest = currentRaceLapTimes[i];
                }
            }
            return fastest;
        }
    }

    /// <summary>The player's current position among the players on their team</summary>
    public int currentTeamRacePosition {
        get {
            int outrank = 0;
            for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++) {
                TrailsPlayerController toCheck = TrailsPlayerController.playerControllers[i];
                if (this.teamIndex != toCheck.state.teamIndex || toCheck.state == this) {
                    continue;
                }
                uint theirRacePos = toCheck.state.currentRacePosition;
                if (theirRacePos < this.currentRacePosition) {
                    outrank++;
                }
            }
            return outrank;
        }
    }

    /// <summary>The player's final position among the players on their team</summary>
    public int finishTeamRacePosition {
        get {
            int outrank = 0;
            for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++) {
                TrailsPlayerController toCheck = TrailsPlayerController.playerControllers[i];
                if (this.teamIndex != toCheck.state.teamIndex || toCheck.state == this || !toCheck.state.hasFinishedRace) {
                    continue;
                }
                uint theirRacePos = toCheck.state.finishRacePosition;
                if (theirRacePos < this.finishRacePosition) {
                    outrank++;
                }
            }
            return outrank;
        }
    }

    #endregion

    #region per-server-phase actions

    public void resetForLeavingLobby() {
        this.trackVotingSelection = 0;
    }

    public void resetForRaceStart() {
        // reset race position
        highestLapNumRecorded = -1;

        // reset lap times
        currentRaceLapTimes.Clear();
        racePositionsAtEndOfLaps.Clear();
        
        // reset stats
        this.totalPaintDuration = this.totalBoostDuration = this.longestSingleBoostDuration = this.lengthOfLastBoost = 0;
        this.collisionCount = 0;
        this.staggerCount = 0;
        this.attackCount = 0;
        numOfActivatedPaintGates = 0;
    }
    #endregion

    #region getters

    /// <summary>
    /// Returns the number of opponents behind this player. Note that this does not need to be recomputed per frame, only per PlayerController.FixedUpdate().
    /// </summary>
    public int getNumOfOpponentsBehind() {
        int outrank = 0;
        for (int i = 0; i < RaceCarService.Instance.raceCars.Count; i++) {
            TrailsPlayerController toCheck = RaceCarService.Instance.raceCars[i].playerController;
            if (this.teamIndex == toCheck.state.teamIndex) {
                continue;
            }
            bool selfFin = this.hasFinishedRace;
            bool theirFin = toCheck.state.hasFinishedRace;
            if (selfFin && !theirFin) {
                outrank++;
            } else if (selfFin && theirFin) {
                if (this.finishRacePosition < toCheck.state.finishRacePosition) {
                    outrank++;
                }
            } else if (!selfFin && !theirFin) {
                if (this.currentRacePosition < toCheck.state.currentRacePosition) {
                    outrank++;
                }
            } else {
                // toCheck is the one that finished
            }
        }
        return outrank;
    }

    #endregion


    #region Unity events

    [Serializable] public class UnityEventWithRacePointsCombo : UnityEvent<RacePointsCombo> {};
    [Serializable] public class UnityEventWithRaceCar : UnityEvent<RaceCar> {};
    [Serializable] public class UnityEventWithUInt : UnityEvent<uint> {};

    #endregion
}
