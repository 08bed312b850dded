/*
 * Watches one racer who is human and has authority, and unlocks platform achievements when their
 * conditions hold. The checks run at lap end while racing, when the global state enters
 * RacingHumanPlayersFinished, every frame during Racing, and when
 * checkForEndOfTournamentAchievements is called from outside. Start fills
 * isAchievementUnlockedCache from the platform stats service, and every check skips entries
 * already marked true. The condition properties read the owner's save data, lap-end position
 * history and the ordered car list from RaceCarService. OnEnable and OnDisable attach and detach
 * the lap and state listeners in matching pairs.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// owner must be assigned before OnEnable runs, because OnEnable subscribes to
/// owner.state.OnLapFinished and OnDisable unsubscribes from the same event.
/// </summary>
public class TrailsPlayerStats : MonoBehaviour
{
    public TrailsPlayerController owner;

    /// <summary>
    /// Maps each achievement to whether it is known to be unlocked. It stays null until
    /// recachePlatformAchievements runs for a human owner with authority. An entry turns true
    /// locally as soon as unlockAchievement is called.
    /// </summary>
    public Dictionary<TrailsAchievementType, bool> isAchievementUnlockedCache;

    /// <summary>
    /// True when every tournament that does not let the player pick any character has at least one
    /// nonzero save value across its event and entrant slots. Tournaments that allow any character
    /// are skipped. Missing save data gives false. Example: a tournament whose only nonzero key is
    /// event 1, entrant 2 still counts as completed.
    /// </summary>
    private bool allStoryModeChaptersCompleted
    {
        get
        {
            if (owner.saveData == null || owner.saveData.saveGameData == null)
            {
                return false;
            }

            for (int tournamentIndex = 0; tournamentIndex < TrailsSettings.game.tournaments.Length; tournamentIndex++)
            {
                TournamentSettings tournament = TrailsSettings.game.tournaments[tournamentIndex];
                if (tournament.playerCanPickAnyCharacter)
                {
                    continue;
                }

                bool hasCompletedTournament = false;
                for (uint eventIndex = 0; eventIndex < tournament.events.Length; eventIndex++)
                {
                    // Three entrant slots are read for each event, and the first nonzero value
                    // ends both inner loops for this tournament.
                    for (uint entrantIndex = 0; entrantIndex < 3; entrantIndex++)
                    {
                        string key = owner.saveData.getKeyForTournamentSave(tournament, eventIndex, entrantIndex);
                        uint value = owner.saveData.saveGameData.getSavedDataForKeyAsUInt(key);
                        if (value > 0)
                        {
                            hasCompletedTournament = true;
                            break;
                        }
                    }
                    if (hasCompletedTournament)
                    {
                        break;
                    }
                }
                if (!hasCompletedTournament)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Same scan as the story check, but it covers only tournaments where playerCanPickAnyCharacter
    /// is true. If no such tournament exists, it returns true once save data is present.
    /// </summary>
    private bool allCupChaptersCompleted
    {
        get
        {
            if (owner.saveData == null || owner.saveData.saveGameData == null)
            {
                return false;
            }

            for (int tournamentIndex = 0; tournamentIndex < TrailsSettings.game.tournaments.Length; tournamentIndex++)
            {
                TournamentSettings tournament = TrailsSettings.game.tournaments[tournamentIndex];
                if (!tournament.playerCanPickAnyCharacter)
                {
                    continue;
                }

                bool hasCompletedTournament = false;
                for (uint eventIndex = 0; eventIndex < tournament.events.Length; eventIndex++)
                {
                    for (uint entrantIndex = 0; entrantIndex < 3; entrantIndex++)
                    {
                        string key = owner.saveData.getKeyForTournamentSave(tournament, eventIndex, entrantIndex);
                        uint value = owner.saveData.saveGameData.getSavedDataForKeyAsUInt(key);
                        if (value > 0)
                        {
                            hasCompletedTournament = true;
                            break;
                        }
                    }
                    if (hasCompletedTournament)
                    {
                        break;
                    }
                }
                if (!hasCompletedTournament)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Stricter than the chapter checks, because every event of every tournament needs a nonzero
    /// value in all three entrant slots. Example: two tournaments of four events each gives 24
    /// keys, and the first zero returns false at once.
    /// </summary>
    private bool allTournamentTokensUnlocked
    {
        get
        {
            if (owner.saveData == null || owner.saveData.saveGameData == null)
            {
                return false;
            }

            for (int tournamentIndex = 0; tournamentIndex < TrailsSettings.game.tournaments.Length; tournamentIndex++)
            {
                TournamentSettings tournament = TrailsSettings.game.tournaments[tournamentIndex];
                for (uint eventIndex = 0; eventIndex < tournament.events.Length; eventIndex++)
                {
                    for (uint entrantIndex = 0; entrantIndex < 3; entrantIndex++)
                    {
                        string key = owner.saveData.getKeyForTournamentSave(tournament, eventIndex, entrantIndex);
                        uint value = owner.saveData.saveGameData.getSavedDataForKeyAsUInt(key);
                        // The value is unsigned, so this test catches only zero.
                        if (value <= 0)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Reads one gold-token key per event rather than three entrant slots, and any zero fails the
    /// whole check.
    /// </summary>
    private bool allGoldTournamentTokensUnlocked
    {
        get
        {
            if (owner.saveData == null || owner.saveData.saveGameData == null)
            {
                return false;
            }

            for (int tournamentIndex = 0; tournamentIndex < TrailsSettings.game.tournaments.Length; tournamentIndex++)
            {
                TournamentSettings tournament = TrailsSettings.game.tournaments[tournamentIndex];
                for (uint eventIndex = 0; eventIndex < tournament.events.Length; eventIndex++)
                {
                    string key = owner.saveData.getKeyForGoldTournamentToken(tournament, eventIndex);
                    uint value = owner.saveData.saveGameData.getSavedDataForKeyAsUInt(key);
                    if (value <= 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Positions are zero-based here, so 1 is second place; first place is finishRacePosition 0
    /// elsewhere. Three consecutive 1s return true. Example: [1,1,0,1,1,1] counts 1 and 2, resets
    /// on 0, then counts 1, 2, 3 and returns true on the last lap.
    /// </summary>
    private bool didFinishAtLeast3SequentialLapsInSecondPlace
    {
        get
        {
            int numOfLapsInSecondPlaceInARow = 0;
            for (int lapIndex = 0; lapIndex < owner.state.racePositionsAtEndOfLaps.Count; lapIndex++)
            {
                uint racePosition = owner.state.racePositionsAtEndOfLaps[lapIndex];
                if (racePosition == 1)
                {
                    numOfLapsInSecondPlaceInARow++;
                    if (numOfLapsInSecondPlaceInARow >= 3)
                    {
                        return true;
                    }
                }
                else
                {
                    numOfLapsInSecondPlaceInARow = 0;
                    continue;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Last place is the highest zero-based index in RaceCarService.raceCarsOrdered, using the car
    /// count at the moment of reading. Example: six cars gives 5, so [5,5,5] returns true and any
    /// other value returns false. An empty position list also returns true.
    /// </summary>
    private bool didFinishAllLapsInLastPlace
    {
        get
        {
            int racerIndexInLastPlace = RaceCarService.Instance.raceCarsOrdered.Count - 1;
            for (int lapIndex = 0; lapIndex < owner.state.racePositionsAtEndOfLaps.Count; lapIndex++)
            {
                uint racePosition = owner.state.racePositionsAtEndOfLaps[lapIndex];
                if (racePosition != racerIndexInLastPlace)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Gives false until the owner has finished. Every car whose onlineUserId differs from the
    /// owner's is compared, and only a strictly higher banked total fails the check, so a tie still
    /// counts as highest.
    /// </summary>
    private bool didFinishWithTheHighestPaintPoints
    {
        get
        {
            if (owner.state.hasFinishedRace)
            {
                uint myTotalBankedPaintPoints = owner.state.totalBankedPaintPoints;
                List<RaceCar> allRaceCars = RaceCarService.Instance.raceCarsOrdered;
                for (int raceCarIndex = 0; raceCarIndex < allRaceCars.Count; raceCarIndex++)
                {
                    if (allRaceCars[raceCarIndex].playerController.state.onlineUserId != owner.state.onlineUserId && allRaceCars[raceCarIndex].playerController.state.totalBankedPaintPoints > myTotalBankedPaintPoints)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }

	/// <summary>
	/// The cache is first requested here. Checks that later find a null cache rebuild it
	/// themselves.
	/// </summary>
	void Start()
	{
        recachePlatformAchievements();
    }

	void OnEnable ()
    {
        // The handler checks lap achievements only while the global state is Racing, so laps
        // finished in other states are ignored.
        owner.state.OnLapFinished.AddListener(OnLapFinished);
        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);
	}

	void OnDisable ()
    {
        owner.state.OnLapFinished.RemoveListener(OnLapFinished);
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
	}

	/// <summary>
	/// Polls mid-race conditions every frame. checkForMidRaceAchievements does its own gating on
	/// support, game state and ownership.
	/// </summary>
	void Update ()
    {
        checkForMidRaceAchievements();
	}

    void OnLapFinished(RaceCar raceCar)
    {
        if (GlobalGameState.current == GameState.Racing)
        {
            checkForEndOfLapAchievements();
        }
    }

    /// <summary>
    /// Entering RacingHumanPlayersFinished is the only trigger for the end-of-race checks.
    /// </summary>
    void OnGlobalStateDidChange()
    {
        if (GlobalGameState.current == GameState.RacingHumanPlayersFinished)
        {
            checkForEndOfRaceAchievements();
        }
    }

    /// <summary>
    /// Does nothing unless the owner is human and has authority, which leaves the cache null for
    /// anyone else. Each entry is set to false before its platform request goes out, so lookups
    /// never miss while replies are pending. Replies arrive through cacheRequestCallback.
    /// </summary>
    void recachePlatformAchievements ()
    {
        if (!owner.state.isHuman || !owner.hasAuthority)
        {
            return;
        }
        if (isAchievementUnlockedCache == null)
        {
            isAchievementUnlockedCache = new Dictionary<TrailsAchievementType, bool>();
        }
        else
        {
            isAchievementUnlockedCache.Clear();
        }
        string onlineUserId = owner.state.onlineUserId;
        // Seeds keys for TrailsAchievementType values 0 through 11. Indexing the dictionary with
        // any other value throws KeyNotFoundException.
        for (int i = 0; i < 12; i++)
        {
            TrailsAchievementType achivementType = (TrailsAchievementType)i;
            isAchievementUnlockedCache.Add(achivementType, false);
            PlatformService.stats.isAchievementUnlocked(onlineUserId, achivementType, cacheRequestCallback);
        }
    }

    /// <summary>
    /// Ignores the echoed user id and stores the reported state under the achievement key.
    /// </summary>
    void cacheRequestCallback(string onlineUserId, TrailsAchievementType achievementType, bool isAchievementUnlocked)
    {
        isAchievementUnlockedCache[achievementType] = isAchievementUnlocked;
    }

    /// <summary>
    /// When achievements are unsupported, it returns without calling the platform and without
    /// touching the cache. Otherwise it marks the entry true right away, so the per-frame and
    /// per-lap checks stop trying to unlock it again.
    /// </summary>
    void unlockAchievement (TrailsAchievementType type)
    {
        if (!PlatformService.stats.areAchievementsSupported)
        {
            return;
        }
        Debug.Log("Unlocking achievement: " + type);
        PlatformService.stats.unlockAchievement(owner.state.onlineUserId, type);
        isAchievementUnlockedCache[type] = true;
    }

    void checkForEndOfLapAchievements ()
    {
        // AI racers and owners without authority return early, so only the locally controlled
        // human racer can unlock achievements.
        if (!PlatformService.stats.areAchievementsSupported || !owner.state.isHuman || !owner.hasAuthority)
        {
            return;
        }

        // A null cache means recaching was skipped earlier. Rebuilding here seeds every entry, so
        // the indexer lookups below do not throw.
        if (isAchievementUnlockedCache == null)
        {
            recachePlatformAchievements();
        }

        // Reads the last entry of currentRaceLapTimes, which is the lap just finished. Example:
        // 9.8 seconds unlocks the achievement, but 10.0 does not because the test is strictly less
        // than 10.
        if (!isAchievementUnlockedCache[TrailsAchievementType.Achieve10SecondLapOrFasterOnRoboRingway] && RaceController.instance.state.track.GUID == "track_roboringway")
        {
            if (owner.state.currentRaceLapTimes != null && owner.state.currentRaceLapTimes.Count > 0)
            {
                float lastLapTimeInSeconds = owner.state.currentRaceLapTimes[owner.state.currentRaceLapTimes.Count - 1];
                if (lastLapTimeInSeconds < 10)
                {
                    unlockAchievement(TrailsAchievementType.Achieve10SecondLapOrFasterOnRoboRingway);
                }
            }
        }

        // Checked only in team racing, using the lap-end position history.
        if (!isAchievementUnlockedCache[TrailsAchievementType.Finish3LapsInARowInSecondPlace] && RaceController.instance.state.raceMode.GUID == "mode_teamracing")
        {
            if (didFinishAtLeast3SequentialLapsInSecondPlace)
            {
                unlockAchievement(TrailsAchievementType.Finish3LapsInARowInSecondPlace);
            }
        }
    }

    void checkForEndOfRaceAchievements ()
    {
        if (!PlatformService.stats.areAchievementsSupported || !owner.state.isHuman || !owner.hasAuthority)
        {
            return;
        }

        if (isAchievementUnlockedCache == null)
        {
            recachePlatformAchievements();
        }

        // Skipped in time trial. It needs a finished race at zero-based position 0, which is first
        // place.
        if (!isAchievementUnlockedCache[TrailsAchievementType.FinishARaceIn1stPlace] && RaceController.instance.state.raceMode.GUID != "mode_timetrial" && owner.state.finishRacePosition == 0 && owner.state.hasFinishedRace)
        {
            unlockAchievement(TrailsAchievementType.FinishARaceIn1stPlace);
        }

        // Unlocks once the owner's count of activated paint gates in gate chase reaches 20.
        if (!isAchievementUnlockedCache[TrailsAchievementType.Activate20PaintGatesInAnyGateChaseRace] && RaceController.instance.state.raceMode.GUID == "mode_gatechase" && owner.state.numOfActivatedPaintGates >= 20)
        {
            unlockAchievement(TrailsAchievementType.Activate20PaintGatesInAnyGateChaseRace);
        }

        // Needs the Boo character GUID and last place at every lap end.
        if (!isAchievementUnlockedCache[TrailsAchievementType.FinishEveryLapInLastPlacePlayingAsBoo] && didFinishAllLapsInLastPlace && owner.state.characterGUID == "char_boo")
        {
            unlockAchievement(TrailsAchievementType.FinishEveryLapInLastPlacePlayingAsBoo);
        }

        // Needs one of the three listed modes, plus a single lap, position 0, a finished race, the
        // Volta character and the RoboRingway track.
        if (!isAchievementUnlockedCache[TrailsAchievementType.WinOneLapRaceOnRoboRingwayAsVolta])
        {
            if (RaceController.instance.state.raceMode.GUID == "mode_teamracing" || RaceController.instance.state.raceMode.GUID == "mode_partnerbattle" || RaceController.instance.state.raceMode.GUID == "mode_allvsall")
            {
                if (RaceController.instance.state.numOfLaps == 1 && owner.state.finishRacePosition == 0 && owner.state.hasFinishedRace && owner.state.characterGUID == "char_volta" && RaceController.instance.state.track.GUID == "track_roboringway")
                {
                    unlockAchievement(TrailsAchievementType.WinOneLapRaceOnRoboRingwayAsVolta);
                }
            }
        }

        // The tests are nested: a listed mode, a red team GUID for the owner, then one of three
        // city tracks. The paint-points comparison scans every car, so it runs last.
        if (!isAchievementUnlockedCache[TrailsAchievementType.TopPaintScoreAsRedTeamOnCityTrack])
        {
            if (RaceController.instance.state.raceMode.GUID == "mode_teamracing" || RaceController.instance.state.raceMode.GUID == "mode_partnerbattle" || RaceController.instance.state.raceMode.GUID == "mode_allvsall")
            {
                if (RaceController.instance.getTeamSettingsForTeamIndex(owner.state.teamIndex).GUID == "team_red")
                {
                    if (RaceController.instance.state.track.GUID == "track_towerpark" || RaceController.instance.state.track.GUID == "track_skyscrapersurfing" || RaceController.instance.state.track.GUID == "track_screwcity")
                    {
                        if (didFinishWithTheHighestPaintPoints)
                        {
                            unlockAchievement(TrailsAchievementType.TopPaintScoreAsRedTeamOnCityTrack);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Public, for callers outside this class. The result depends on the save values present in the
    /// owner's save data when it is called.
    /// </summary>
    public void checkForEndOfTournamentAchievements ()
    {
        if (!PlatformService.stats.areAchievementsSupported || !owner.state.isHuman || !owner.hasAuthority)
        {
            return;
        }

        if (isAchievementUnlockedCache == null)
        {
            recachePlatformAchievements();
        }

        if (!isAchievementUnlockedCache[TrailsAchievementType.CompleteAllStoryModeChapters] && allStoryModeChaptersCompleted)
        {
            unlockAchievement(TrailsAchievementType.CompleteAllStoryModeChapters);
        }
        if (!isAchievementUnlockedCache[TrailsAchievementType.CompleteAllCupChapters] && allCupChaptersCompleted)
        {
            unlockAchievement(TrailsAchievementType.CompleteAllCupChapters);
        }
        if (!isAchievementUnlockedCache[TrailsAchievementType.UnlockAllTournamentTokens] && allTournamentTokensUnlocked)
        {
            unlockAchievement(TrailsAchievementType.UnlockAllTournamentTokens);
        }
        if (!isAchievementUnlockedCache[TrailsAchievementType.UnlockAllGoldTournamentTokens] && allGoldTournamentTokensUnlocked)
        {
            unlockAchievement(TrailsAchievementType.UnlockAllGoldTournamentTokens);
        }
    }

    /// <summary>
    /// Runs every frame from Update, so the cheap guards come before any cache work.
    /// </summary>
    public void checkForMidRaceAchievements ()
    {
        if (!PlatformService.stats.areAchievementsSupported || GlobalGameState.current != GameState.Racing || !owner.state.isHuman || !owner.hasAuthority)
        {
            return;
        }

        if (isAchievementUnlockedCache == null)
        {
            recachePlatformAchievements();
        }

        // Unlocks while Empress is boosting and currentMaxBoostTime is above 15. owner.raceCar is
        // checked for null before its boosting data is read.
        if (!isAchievementUnlockedCache[TrailsAchievementType.MaxBoostFor15SecondsAsEmpress] && owner.state.characterGUID == "char_empress" && owner.raceCar != null && owner.raceCar.boosting.isCurrentlyBoosting && owner.raceCar.boosting.currentMaxBoostTime > 15)
        {
            unlockAchievement(TrailsAchievementType.MaxBoostFor15SecondsAsEmpress);
        }
    }
}
