using UnityEngine;
using System;

/// <summary>
/// Runs the tournament career: which chapter (TournamentSettings) is being played, which of its race
/// events is current, whether the player has met each of the event's three victory conditions, and
/// which of them were met over the chapter (written to the save game by TrailsPlayerSaveData).
/// A tournament is active while a chapter is set and its races are not all played; setting
/// currentTournament (TournamentSelectScreen) or calling startNewTournament starts at the first race,
/// and stopTournament or setting currentTournament to null leaves it.
/// </summary>
[DisallowMultipleComponent]
public class TournamentController : MonoBehaviour
{
  public static TournamentController instance { get; private set; }

  const int numOfVictoryConditionsPerRace = 3;

  // the text colour of the target value in the in-race objective labels
  static readonly Color32 goldTargetValueColour = new Color32(255, 204, 0, 255);

  TournamentSettings _currentTournament;
  public TournamentSettings currentTournament
  {
    get { return _currentTournament; }
    set
    {
      _currentTournament = value;

      // any change of chapter starts it again from the first race
      currentRaceIndex = 0;
      hasRecordedCurrentRace = false;
      victoryConditionsCompleted = new bool[(value != null && value.events != null) ? value.events.Length : 0][];
      for(int i = 0; i < victoryConditionsCompleted.Length; i++)
        victoryConditionsCompleted[i] = new bool[numOfVictoryConditionsPerRace];
    }
  }

  public int currentRaceIndex { get; private set; }

  // for each race of the current tournament, which of its victory conditions the player has completed (recorded by updateRaceTrophy)
  [NonSerialized]
  public bool[][] victoryConditionsCompleted = new bool[0][];

  // set once the result of the current race has been recorded, so the current race no longer counts as remaining
  bool hasRecordedCurrentRace = false;

  public bool isTournamentActive
  {
    get { return currentRaceEvent != null; }
  }

  public RaceEvent currentRaceEvent
  {
    get
    {
      if(currentTournament == null || currentTournament.events == null || currentRaceIndex < 0 || currentRaceIndex >= currentTournament.events.Length)
        return null;
      return currentTournament.events[currentRaceIndex];
    }
  }

  /// The race event before the current one; the first race of a tournament has none, so it gives the current race event then.
  public RaceEvent previousRaceEvent
  {
    get
    {
      if(currentTournament == null || currentTournament.events == null || currentTournament.events.Length == 0)
        return null;
      int index = Mathf.Clamp(currentRaceIndex - 1, 0, currentTournament.events.Length - 1);
      return currentTournament.events[index];
    }
  }

  TrailsPlayerController _playerController;
  /// The human player racing the tournament (the primary local player).
  public TrailsPlayerController playerController
  {
    get
    {
      if(!_playerController)
        _playerController = TrailsPlayerController.GetPrimaryPlayerController();
      return _playerController;
    }
  }

  void Awake()
  {
    instance = this;
  }

  void OnDestroy()
  {
    if(instance == this)
      instance = null;
  }

  void Update()
  {
    // some events (usually tutorials) finish the race as soon as every objective has been completed
    if(!isTournamentActive || !currentRaceEvent.autoFinishWhenAllObjectivesAreComplete || GlobalGameState.current != GameState.Racing)
      return;
    if(!RaceController.instance || !RaceController.instance.hasAuthority || !playerController || !playerController.raceCar)
      return;

    RaceEvent raceEvent = currentRaceEvent;
    if(hasPlayerAchievedRaceEventVictoryCondition(raceEvent.victoryCondition0, raceEvent.victoryCondition0TargetValue) &&
      hasPlayerAchievedRaceEventVictoryCondition(raceEvent.victoryCondition1, raceEvent.victoryCondition1TargetValue) &&
      hasPlayerAchievedRaceEventVictoryCondition(raceEvent.victoryCondition2, raceEvent.victoryCondition2TargetValue))
    {
      Debug.Log("All objectives of the tournament race are complete - finishing the race");
      RaceController.instance.setRaceAsFinished(true);
    }
  }

  #region Tournament flow

  public void startNewTournament(TournamentSettings tournament)
  {
    currentTournament = tournament;
    _playerController = TrailsPlayerController.GetPrimaryPlayerController();

    if(tournament != null)
      Debug.Log("Starting new tournament: " + tournament.GUID + " with " + getNumOfRacesInTournament() + " races");
  }

  /// Moves on to the next race of the tournament; after the last race the tournament is no longer active.
  public void startNextRace()
  {
    if(currentTournament == null)
      return;

    if(currentRaceIndex < getNumOfRacesInTournament())
      currentRaceIndex++;
    hasRecordedCurrentRace = false;

    Debug.Log("Tournament " + currentTournament.GUID + " moved on to race index " + currentRaceIndex + " of " + getNumOfRacesInTournament());
  }

  public void stopTournament()
  {
    if(currentTournament != null)
      Debug.Log("Stopping tournament: " + currentTournament.GUID);

    currentTournament = null;
  }

  public int getNumOfRacesInTournament()
  {
    if(currentTournament == null || currentTournament.events == null)
      return 0;
    return currentTournament.events.Length;
  }

  /// The races still to be played, counting the current race until its result has been recorded.
  public int getNumOfRacesRemainingInTournament()
  {
    int remaining = getNumOfRacesInTournament() - currentRaceIndex;
    if(hasRecordedCurrentRace && isTournamentActive)
      remaining--;
    return Mathf.Max(remaining, 0);
  }

  #endregion

  #region Trophies

  /// Records which victory conditions of the current race the player has completed; a condition completed once stays completed.
  public void updateRaceTrophy()
  {
    RaceEvent raceEvent = currentRaceEvent;
    if(raceEvent == null)
      return;

    bool[] completed = victoryConditionsCompleted[currentRaceIndex];
    completed[0] |= hasPlayerAchievedRaceEventVictoryCondition(raceEvent.victoryCondition0, raceEvent.victoryCondition0TargetValue);
    completed[1] |= hasPlayerAchievedRaceEventVictoryCondition(raceEvent.victoryCondition1, raceEvent.victoryCondition1TargetValue);
    completed[2] |= hasPlayerAchievedRaceEventVictoryCondition(raceEvent.victoryCondition2, raceEvent.victoryCondition2TargetValue);
    hasRecordedCurrentRace = true;

    Debug.Log("Tournament race " + currentRaceIndex + " trophy: " + completed[0] + ", " + completed[1] + ", " + completed[2]);
  }

  /// The number of victory conditions the player with UI control has completed over every tournament, read from their save game.
  public int getNumOfTournamentTrophiesObtained()
  {
    TrailsPlayerController player = TrailsPlayerController.GetPlayerControllerWithUIControl();
    if(player == null || player.saveData == null || player.saveData.saveGameData == null)
      return 0;

    int numOfTrophies = 0;
    TournamentSettings[] tournaments = TrailsSettings.game.tournaments;
    for(int i = 0; i < tournaments.Length; i++)
    {
      for(int j = 0; j < tournaments[i].events.Length; j++)
      {
        for(int k = 0; k < numOfVictoryConditionsPerRace; k++)
        {
          string key = player.saveData.getKeyForTournamentSave(tournaments[i], (uint)j, (uint)k);
          if(player.saveData.saveGameData.getSavedDataForKeyAsUInt(key) > 0)
            numOfTrophies++;
        }
      }
    }
    return numOfTrophies;
  }

  #endregion

  #region Victory conditions

  public bool hasPlayerAchievedRaceEventVictoryCondition(RaceEventVictoryCondition condition, float targetValue)
  {
    TrailsPlayerController player = playerController;
    if(!player)
      return false;

    TrailsPlayerState state = player.state;
    switch(condition)
    {
      case RaceEventVictoryCondition.FinishInTargetRacePosition:
        // the target is a place counted from 1 (1st, 2nd, ...)
        return getRacePosition(state) + 1 <= targetValue;
      case RaceEventVictoryCondition.FinishAheadOfTargetRacer:
      {
        TrailsPlayerController targetRacer = getTargetRacer(targetValue);
        return targetRacer != null && isAheadInRace(state, targetRacer.state);
      }
      case RaceEventVictoryCondition.BeOnTheWinningTeam:
        return RaceController.instance != null && RaceController.instance.getWinningTeamIndex() == state.teamIndex;
      case RaceEventVictoryCondition.BeatTheTargetRaceTime:
      {
        float raceTime = state.hasFinishedRace ? state.lapTimesTotal : (player.raceCar ? player.raceCar.progress.elapsedRaceTime : -1f);
        return raceTime >= 0f && raceTime <= targetValue;
      }
      case RaceEventVictoryCondition.FinishTargetNumOfLapsIn1stPosition:
      {
        int numOfLapsIn1st = 0;
        for(int i = 0; i < state.racePositionsAtEndOfLaps.Count; i++)
        {
          if(state.racePositionsAtEndOfLaps[i] == 0)
            numOfLapsIn1st++;
        }
        return numOfLapsIn1st >= targetValue;
      }
      case RaceEventVictoryCondition.ScoreTheTargetTotalBankedPoints:
        return state.totalBankedPoints >= targetValue;
      case RaceEventVictoryCondition.ScoreTheTargetRacePoints:
        return state.totalBankedRacePoints >= targetValue;
      case RaceEventVictoryCondition.ScoreTheTargetPaintPoints:
        return state.totalBankedPaintPoints >= targetValue;
      case RaceEventVictoryCondition.ScoreTheTargetBoostPoints:
        return state.totalBankedBoostPoints >= targetValue;
      case RaceEventVictoryCondition.ScoreFewerThanTheTargetTotalBankedPoints:
        return state.totalBankedPoints < targetValue;
      case RaceEventVictoryCondition.ScoreFewerThanTheTargetRacePoints:
        return state.totalBankedRacePoints < targetValue;
      case RaceEventVictoryCondition.ScoreFewerThanTheTargetPaintPoints:
        return state.totalBankedPaintPoints < targetValue;
      case RaceEventVictoryCondition.ScoreFewerThanTheTargetBoostPoints:
        return state.totalBankedBoostPoints < targetValue;
      case RaceEventVictoryCondition.ActivateTheTargetNumberOfPaintGates:
        return state.numOfActivatedPaintGates >= targetValue;
      case RaceEventVictoryCondition.HitTheTargetNumOfOpponentsWithTrailAttack:
        return state.attackCount >= targetValue;
      case RaceEventVictoryCondition.BankTheMostPoints:
        return hasBankedTheMostPoints(state, false);
      case RaceEventVictoryCondition.BankTheMostPointsOnYourTeam:
        return hasBankedTheMostPoints(state, true);
      case RaceEventVictoryCondition.PaintForTargetNumOfSeconds:
        return state.totalPaintDuration >= targetValue;
      case RaceEventVictoryCondition.BoostContinuouslyForTargetNumOfSeconds:
        return Mathf.Max(state.longestSingleBoostDuration, state.lengthOfLastBoost) >= targetValue;
      case RaceEventVictoryCondition.ReachTargetBoostLevel:
        // the target is a boost level counted from 1 (BoostLevel.Level1 is 0)
        return player.raceCar && (int)player.raceCar.boosting.highestBoostLevelAchieved + 1 >= targetValue;
      case RaceEventVictoryCondition.BeatTheTargetLapTime:
      {
        float fastestLapTime = state.fastestLapTime;
        return fastestLapTime > 0f && fastestLapTime <= targetValue;
      }
      default:
        Debug.LogError("Uncaught race event victory condition: " + condition);
        return false;
    }
  }

  /// The localised text of a victory condition (the term "TournamentTarget_" + condition), with {TARGETVALUE} replaced by the target; gold shows the target in gold.
  public string getRaceEventTargetDisplayName(RaceEventVictoryCondition condition, float targetValue, bool gold)
  {
    string targetValueString;
    switch(condition)
    {
      case RaceEventVictoryCondition.FinishInTargetRacePosition:
        targetValueString = StringUtility.getNumberWithOrdinal(Mathf.RoundToInt(targetValue));
        break;
      case RaceEventVictoryCondition.FinishAheadOfTargetRacer:
      {
        TournamentRacerSlot racer = getTargetRacerSlot(targetValue);
        targetValueString = (racer != null && racer.character != null) ? StringUtility.getLocalisedString(racer.character.displayName) : string.Empty;
        break;
      }
      case RaceEventVictoryCondition.BeatTheTargetRaceTime:
      case RaceEventVictoryCondition.BeatTheTargetLapTime:
        targetValueString = StringUtility.getFormattedTime(targetValue);
        break;
      default:
        targetValueString = Mathf.RoundToInt(targetValue).ToString();
        break;
    }

    if(gold)
      targetValueString = "<color=#" + StringUtility.GetHexCodeFromColour(goldTargetValueColour) + ">" + targetValueString + "</color>";

    return StringUtility.getLocalisedString("TournamentTarget_" + condition.ToString()).Replace("{TARGETVALUE}", targetValueString);
  }

  // the position of the player in the race, counted from 0: the finishing position once finished
  uint getRacePosition(TrailsPlayerState state)
  {
    return state.hasFinishedRace ? state.finishRacePosition : state.currentRacePosition;
  }

  bool isAheadInRace(TrailsPlayerState state, TrailsPlayerState otherState)
  {
    bool hasFinished = state.hasFinishedRace;
    bool otherHasFinished = otherState.hasFinishedRace;
    if(hasFinished != otherHasFinished)
      return hasFinished;
    return getRacePosition(state) < getRacePosition(otherState);
  }

  bool hasBankedTheMostPoints(TrailsPlayerState state, bool onlyOnTeam)
  {
    for(int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
    {
      TrailsPlayerState otherState = TrailsPlayerController.playerControllers[i].state;
      if(otherState == state || (onlyOnTeam && otherState.teamIndex != state.teamIndex))
        continue;
      if(otherState.totalBankedPoints >= state.totalBankedPoints)
        return false;
    }
    return true;
  }

  // the target of FinishAheadOfTargetRacer is the index of a racer in the race event's racers
  TournamentRacerSlot getTargetRacerSlot(float targetValue)
  {
    RaceEvent raceEvent = currentRaceEvent;
    int racerIndex = Mathf.RoundToInt(targetValue);
    if(raceEvent == null || raceEvent.racers == null || racerIndex < 0 || racerIndex >= raceEvent.racers.Length)
      return null;
    return raceEvent.racers[racerIndex];
  }

  TrailsPlayerController getTargetRacer(float targetValue)
  {
    TournamentRacerSlot racer = getTargetRacerSlot(targetValue);
    if(racer == null || racer.character == null)
      return null;

    for(int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
    {
      TrailsPlayerController other = TrailsPlayerController.playerControllers[i];
      if(other != playerController && other.state.characterGUID == racer.character.GUID)
        return other;
    }
    return null;
  }

  #endregion
}
