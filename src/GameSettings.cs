using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Trails/GameSettings")]
public class GameSettings : TrailsSettingsBase
{ 
  /// <summary>
  /// MISC VARS
  /// </summary>
  [Header("Miscellaneous")]

  [Tooltip("How often (in secs) should the GC forcibly collect garbage? Set to -1 to disable forced collection.")]
  public float timeBetweenForcedGarbageCollections;

  [Tooltip("Path to a text file which contains the latest build number (will be inserted by the build system)")]
  public TextAsset buildIdTextFile;  

  /// <summary>
  /// CHARACTER PROFILES
  /// </summary>
  [Header("Characters")]
  public CharacterProfile[] characterProfiles;

  public CharacterProfile[] narrativeProfiles;

  /// <summary>
  /// RACE CAR PROFILES
  /// </summary>
  [Header("RaceCars")]
  public RaceCarProfile[] raceCarProfiles;

  /// <summary>
  /// RACE PARAMETERS
  /// </summary>
  [Header("Race Parameters")]
  public uint defaultNumOfLaps;
  public bool disablePaintingOnFinalLap = false;

  /// <summary>
  /// RACE MODES
  /// </summary>
  [Header("Race Event Types")]
  public RaceMode[] raceModes;

  public RaceMode raceModeForUseInFrontend;

  /// <summary>
  /// TEAM SETUP
  /// </summary>
  [Header("Team Setup")]
  public TeamSettings[] teamSettingsPairings1Team;
  public TeamSettingsPairing2Teams[] teamSettingsPairings2Teams;
  public TeamSettingsPairing3Teams[] teamSettingsPairings3Teams;
  public TeamSettingsPairing4Teams[] teamSettingsPairings4Teams;
  public TeamSettingsPairing5Teams[] teamSettingsPairings5Teams;
  public TeamSettingsPairing6Teams[] teamSettingsPairings6Teams;

  /// <summary>
  /// SCORING
  /// </summary>
  [Header("Mid Race Scoring")]

  // How long (in seconds) after earning points from one action will the system wait before allowing more points to be earned?
  // Note this only applies to PlayerAgent entities.
  public float timeBetweenPlayerPointScoring;

  // How long (in seconds) after the player has reached a scoring combo level since the last time they earned points?
  // Note that this check is only performed on DeathZone exit.
  public float timeBeforeComboIsBanked;

  public int pointsForFinishingLapIn1st;
  public int pointsForFinishingLapIn2nd;
  public int pointsForFinishingLapIn3rd;
  public int pointsForFinishingLapIn4th;
  public int pointsForFinishingLapIn5th;
  public int pointsForFinishingLapIn6th;

  public int pointsForFinishingRaceIn1st;
  public int pointsForFinishingRaceIn2nd;
  public int pointsForFinishingRaceIn3rd;
  public int pointsForFinishingRaceIn4th;
  public int pointsForFinishingRaceIn5th;
  public int pointsForFinishingRaceIn6th;

  // How many points do you earn for achieving the fastest lap?
  public int pointsForFastestLap;

  // How many points per second do you earn if you are airborne?
  public int pointsForAirtime;

  // How many points per second do you earn if you are drifting?
  public int pointsForDrifting;

  // How many points do you earn if you paint on a normal section of the track?
  public int pointsForPaintingOnNormalTrack;

  // How many points do you earn if you paint an enemy trail?
  public int pointsForPaintingOnEnemyTrail;

  // How many points do you earn if you activate a paint gate?
  [FormerlySerializedAs("pointsForActivatingTrackCaptureSwitch")]
  public int pointsForActivatingPaintGate;

  // How many points do you earn for hitting an enemy with a trail attack?
  public int pointsForHittingEnemyCarWithTrailAttack;

  // How many points per second do you earn for boosting at boost level 1?
  public int pointsForBoostingAtLevel1;

  // How many points per second do you earn for boosting at boost level 2?
  public int pointsForBoostingAtLevel2;

  // How many points per second do you earn for boosting at boost level 3?
  public int pointsForBoostingAtLevel3;

  public bool shouldCollisionsWithBarriersLoseAccumulatingCombos;
  public bool shouldCollisionsWithRaceCarsLoseAccumulatingCombos;

  // How long in seconds does the system wait after a points cancelling action (e.g. collision) before allowing the player to earn points again
  public float timeAfterPointsCancellingBeforeScoringIsAllowedAgain;

  // How much does the scoring multiplier increase by per scoring event
  public float scoringMultiplierIncrement;

  // How much is the maximum number the scoring multiplier can be?
  public float scoringMaxMultiplier;

  /// <summary>
  /// TRACK DATA
  /// </summary>
  [Header("Track data")]
  [Tooltip("A reference to all possible tracks which can be loaded")]
  public List<TrackSettings> allTracks;

  [Header("Tournament Chapters")]
  public TournamentSettings[] tournaments;

  [Header("Demo version")]
  public bool useDemoBuildFlow;
  
  protected override void ValidateReferences()
  {
    
  }

  protected override IEnumerator LinkReferencesFromAssetBundles()
  {
    Debug.Log("Loading asset references for GameSettings");

    string[] characterProfileNames =
    { 
      "Jetstream",
      "Kiara",
      "Lucas",
      "Volta",
      "Boo",
      "Sid",
      "Empress",
      "Galaxos"
    };

    for (int i = 0; i < characterProfileNames.Length; i++)
    {
      if (characterProfiles[i])
      {
        continue;
      }

      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("settings", characterProfileNames[i], (CharacterProfile result) =>
      {
        characterProfiles[i] = result;
      }, false));
    }

    string[] narrativeProfileNames =
    {
      "Mahrrk",
      "BoosDad",
      "Gilgamax",
      "VoltaB",
      "Queenie",
      "Sally-E",
      "VoltaBUndead",
      "VoltaC",
      "VoltaD",
      "VoltaE",
      "VoltaSquad"
    };

    for (int i = 0; i < narrativeProfileNames.Length; i++)
    {
      if (narrativeProfiles[i])
      {
        continue;
      }

      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("settings", narrativeProfileNames[i], (CharacterProfile result) =>
      {
        narrativeProfiles[i] = result;
      }, false));
    }

    string[] raceCarProfileNames =
    {
      "RaceCarArrow",
      "RaceCarBuggy",
      "RaceCarCaddie",
      "RaceCarHotRod",
      "RaceCarMuscle",
      "RaceCarPickup",
      "RaceCarRegal",
      "RaceCarSpeedster"
    };

    for (int i = 0; i < raceCarProfileNames.Length; i++)
    {
      if (raceCarProfiles[i])
      {
        continue;
      }

      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("settings", raceCarProfileNames[i], (RaceCarProfile result) =>
      {
        raceCarProfiles[i] = result;
      }, false));
    }

    string[] trackSettingsNames =
    {
      "BouncePlains",
      "CanyonRun",
      "WastelandsOval",
      "DesertRun",
      "TreeStumps",
      "Climber",
      "GoliathGraveyard",
      "SplitEight",
      "DenseCity",
      "SkyscraperSurfing"
    };

    for (int i = 0; i < trackSettingsNames.Length && i < allTracks.Count; i++)
    {
      if (allTracks[i])
      {
        continue;
      }

      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("settings", trackSettingsNames[i], (TrackSettings result) =>
      {
        allTracks[i] = result;
      }, false));
    }
  }

  public TrackSettings getTrackFromGUID(string trackGUID)
  {
    for(int i = 0; i < allTracks.Count; i++)
    {
      if(allTracks[i].GUID.Equals(trackGUID))
      {
        return allTracks[i];
      }
    }

    Debug.LogError("Could not find TrackSettings for GUID: " + trackGUID);
    return null;
  }

  public TrackSettings getTrackFromHashCode(int hashCode)
  {
    for(int i = 0; i < allTracks.Count; i++)
    {
      if(allTracks[i].GUID.GetStableHashCode() == hashCode)
      {
        return allTracks[i];
      }
    }

    Debug.LogError("Could not find TrackSettings for hashCode " + hashCode + ".");
    return null;
  }

  public RaceMode getRaceModeFromGUID(string raceModeGUID)
  {
    for (int i = 0; i < TrailsSettings.game.raceModes.Length; i++)
    {
      RaceMode raceMode = TrailsSettings.game.raceModes[i];
      if (raceMode.GUID == raceModeGUID)
      {
        return raceMode;
      }
    }

    Debug.LogError("Could not find RaceMode with GUID " + raceModeGUID);
    return null;
  }

  public RaceMode getRaceModeFromHashCode(int hashCode)
  {
    for (int i = 0; i < TrailsSettings.game.raceModes.Length; i++)
    {
      RaceMode raceMode = TrailsSettings.game.raceModes[i];
      if (raceMode.GUID.GetStableHashCode() == hashCode)
      {
        return raceMode;
      }
    }

    Debug.LogError("Could not find RaceMode with hashCode " + hashCode);
    return null;
  }

  public TeamSettings getTeamSettingsFromGUID(string teamGUID)
  {
    for (int i = 0; i < teamSettingsPairings1Team.Length; i++)
    {
      if (teamSettingsPairings1Team[i].GUID == teamGUID)
      {
        return teamSettingsPairings1Team[i];
      }
    }

    Debug.LogError("Could not find team settings with teamGUID " + teamGUID);
    return null;
  }

  public TeamSettings getTeamSettingsWithHashCode(int hashCode)
  {
    for (int i = 0; i < teamSettingsPairings1Team.Length; i++)
    {
      if (teamSettingsPairings1Team[i].GUID.GetStableHashCode() == hashCode)
      {
        return teamSettingsPairings1Team[i];
      }
    }

    Debug.LogError("Could not find team settings with hashCode " + hashCode);
    return null;
  }
}
