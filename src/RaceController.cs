using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[DisallowMultipleComponent]
[RequireComponent(typeof(RaceControllerNetworkSync))]
public class RaceController : MonoBehaviour
{
  public static RaceController instance { get; private set; }

  public RaceControllerNetworkSync networkSync;

  public RaceControllerState state { get; private set; }
  
  // whether this player has authority over this object (which we use to determine whether we should be sending information about this over the network)
  public bool hasAuthority
  {
    get
    {
      // if we are connected to a network, only the master client (which is typically the first player to connect) has authority over the race controller, by design, in this game
      if(PlatformService.networking.IsConnectedToNetwork)
        return PlatformService.networking.IsMasterClient;

      // if we aren't connected to a network, we do, because we don't have to worry about conflicting updates with other clients
      return true;
    }
  }

  public static bool isRestartingRace = false;
  
  [NonSerialized]
  public float fastestOverallLapTime = float.MaxValue;
  
  public UnityEvent OnRaceEndTimerStarted;
  public UnityEvent OnRaceEnded;
  [NonSerialized]
  public float firstRaceCarFinishTime = -1f;

  public float timeBeforeRaceEnds
  {
    get
    {
      // if we have a finish time for the first race car, it means we should have a number:
      if(PlatformService.networking.IsConnectedToGame && firstRaceCarFinishTime >= 0f)
      {
        // subtract current time from the time the race car crossed the finish line
        float timeSincePassedFinishLine = Time.time - firstRaceCarFinishTime;

        // subtract how long we permit after the first race car crosses the finish line before we move on
        float timeBeforeRaceEnds = TrailsSettings.networking.timeAfterFirstRaceCarFinishBeforeOnlineRaceAutoEnds - timeSincePassedFinishLine;
        
        // make sure time isn't allowed to go negative
        if(timeBeforeRaceEnds < 0f)
          timeBeforeRaceEnds = 0f;
        
        return timeBeforeRaceEnds;
      }

      // return that we don't have a value
      return -1f;
    }
  }

  public void ApplyNewState(RaceControllerState newState)
  {
    Debug.Log("Applying new RaceController state with track: " + newState.track.GUID + ", race mode: " + newState.raceMode + " and team count: " + newState.teamGUIDs.Length + ".");
    state = newState;
  }
  
  public bool isRaceCarMovementAllowed
  {
    get
    {
      // permit any frontend state
      if(GlobalGameState.IsInAnyFrontendState)
        return true;

      // permit anything past countdown or when we're not paused (or we're in a network, don't pause in a network)
      if(GlobalGameState.IsInAnyBackendState && 
        (GlobalGameState.current > GameState.RacingCountdown && (PlatformService.networking.IsConnectedToGame || GlobalGameState.current != GameState.RacingPaused)))
      {
        return true;
      }

      return false;
    }
  }

  private IEnumerator preRaceIntroRoutine;
  private IEnumerator preRaceCountdownRoutine;
  
  void Awake()
  {
    instance = this;
  }
  
  void OnEnable()
  {
    if(!PlatformService.isInitialized)
    {
      Debug.LogError("No PlatformService is setup - turning off RaceController");
      gameObject.SetActive(false);
      return;
    }
    
    // networking:
    PlatformService.networking.OnDisconnectedFromNetwork.AddListener(OnDisconnectedFromNetwork);
    PlatformService.networking.OnDisconnectedFromGame.AddListener(OnDidLeaveGame);
    PlatformService.networking.OnBecameNewMasterClient.AddListener(OnBecameMasterClient);
    PlatformService.playerInfo.OnPlayerControllerProfileSignedOut.AddListener(OnPlayerProfileDisconnected);

    // listen for changes to global game state
    GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);
    InputDeviceDisconnectionHandler.OnPlayerInputDeviceOrProfileWasDisconnected.AddListener(OnPlayerInputDeviceWasDisconnected);
    InputDeviceDisconnectionHandler.OnPlayerInputDeviceAndProfileWasReconnected.AddListener(OnPlayerProfileAndDeviceReconnected);
  }
  
  void OnDisable()
  {
    if(PlatformService.isInitialized)
    {
      PlatformService.networking.OnDisconnectedFromNetwork.RemoveListener(OnDisconnectedFromNetwork);
      PlatformService.networking.OnDisconnectedFromGame.RemoveListener(OnDidLeaveGame);
      PlatformService.networking.OnBecameNewMasterClient.RemoveListener(OnBecameMasterClient);
      PlatformService.playerInfo.OnPlayerControllerProfileSignedOut.RemoveListener(OnPlayerProfileDisconnected);
    }

    GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
    InputDeviceDisconnectionHandler.OnPlayerInputDeviceOrProfileWasDisconnected.RemoveListener(OnPlayerInputDeviceWasDisconnected);
    InputDeviceDisconnectionHandler.OnPlayerInputDeviceAndProfileWasReconnected.RemoveListener(OnPlayerProfileAndDeviceReconnected);
  }
  
  public void setRaceAsFinished(bool forceFinishRaceForHumans = false)
  {
    if(!hasAuthority || GlobalGameState.current != GameState.Racing)
      return;
    Debug.Log("Setting race as finished");

    // update the race positions before the race results are displayed:
    updateRaceCarRacePositionOrder();

    // only the master network controller should call this and it should be broadcast to all clients
    GlobalGameState.ChangeState(GameState.RacingHumanPlayersFinished, PlatformService.networking.IsConnectedToGame);

    // move any incomplete (i.e. 'AIs') to the end of the race and auto-calculate their score:
    float averageLapTime = getAverageLapTimeForAllCars();
    RaceCarService carService = RaceCarService.Instance;
    for(int i=0; i<carService.raceCarsOrdered.Count; i++)
    {
      RaceCar raceCar = carService.raceCarsOrdered[i];

      // skip human players UNLESS we're forcing this
      if ( !forceFinishRaceForHumans && raceCar.playerController.state.isHuman || raceCar.playerController.state.hasFinishedRace)
        continue;

      raceCar.playerController.state.currentRacePosition = (uint)i;
      raceCar.playerController.state.finishRacePosition = (uint)i;

      // don't do this in infinite races (as there's no set finish)
      if(!state.isInfiniteRace)
      {
        // using the average lap time, push these race times out into the future until they're crossing the finish line:
        float remainingTimeBeforeFinishingCurrentLap = (1f - raceCar.progress.currentLapProgress) * averageLapTime;
        float remainingLapsNeeded = state.numOfLaps - (uint)raceCar.playerController.state.currentLapNum - 1;
        float firstLapCrossingFinishTime = Time.time + remainingTimeBeforeFinishingCurrentLap;
        // define a bonus multiplier that is between 1 to 2x depending on how close vs far the car was from completing the race:
        float totalRaceProgress = raceCar.progress.currentTotalDistance / (float)state.numOfLaps; // between 0 and 1
        // note, we let the player controller object handle updating their own lap list, so they can track how many points we add during this method execution
        raceCar.progress.setNewLapStarted(firstLapCrossingFinishTime);
        for(int j=0; j<remainingLapsNeeded; j++)
        {
          firstLapCrossingFinishTime += averageLapTime;
          raceCar.progress.setNewLapStarted(firstLapCrossingFinishTime);
        }

        float bonusPointAmount = 1f - totalRaceProgress; // .2f when close, .8 when far
        float bonusMultiplier = 1f + bonusPointAmount; // 1.2 => 1.8
        
        // add bonus paint and boost points converted to paint and boost score
        uint finalBankedPaintPoints = (uint)(raceCar.playerController.state.totalBankedPaintPoints * bonusMultiplier);
        Debug.Log("Auto-adding " + finalBankedPaintPoints + " paint points to " + raceCar.playerController.gameObject.name);
        raceCar.playerController.state.totalBankedPaintPoints = finalBankedPaintPoints;

        uint finalBankedBoostPoints = (uint)(raceCar.playerController.state.totalBankedBoostPoints * bonusMultiplier);
        Debug.Log("Auto-adding " + finalBankedBoostPoints + " boost points to " + raceCar.playerController.gameObject.name);
        raceCar.playerController.state.totalBankedBoostPoints = finalBankedBoostPoints;
      }
    }

    calculateEndOfRaceScoring();
    AnalyticsManager.LogRaceFinished();

    OnRaceEnded.Invoke();
    StartCoroutine(doPostRaceDelay());
  }

  private void calculateEndOfRaceScoring()
  {
    if(!hasAuthority)
      return;
    
    Debug.Log("Calculating end of race scoring");
    for(int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
    {
      TrailsPlayerController playerController1 = TrailsPlayerController.playerControllers[i];

      // if we're playing a network match, add/subtract matchmaking score
      if(PlatformService.networking.IsConnectedToGame && playerController1.state.isHuman && !playerController1.state.isGuest)
      {
        // find all human opponents on opposing teams and add/subtract XP based on our performance, their performance and our current league
        int finalXpEarningsSum = 0;
        int numOfOpponentsFound = 0;

        // make a copy of these variables to prevent them from being modified during matchmaking score update
        uint player1Level = playerController1.state.matchmakingLevel;
        for(int j = 0; j < TrailsPlayerController.playerControllers.Count; j++)
        {
          TrailsPlayerController playerController2 = TrailsPlayerController.playerControllers[j];

          // skip the player controller we're currently looking at and ignore on my team
          if(playerController1 == playerController2 || !playerController2.state.isHuman || playerController2.state.isGuest || playerController1.state.teamIndex == playerController2.state.teamIndex)
            continue;

          numOfOpponentsFound++;

          uint player2Level = playerController2.state.matchmakingLevel;
          int levelDifference = Mathf.Abs((int)(player1Level - player2Level));
          levelDifference = Mathf.Clamp(levelDifference, 0, TrailsSettings.networking.matchmakingXPExchangeByLevelDifference.Length - 1);

          bool isPlayer1HighLevel = player1Level > player2Level;

          if(playerController1.state.totalBankedPoints > playerController2.state.totalBankedPoints)
          {
            // difference should be between 0 and 1, where 1 is 100% points of possible
            float winPercentage = 1f;
            if(player1Level < TrailsSettings.networking.matchmakingXPWinFactorPerLevel.Length)
              winPercentage = TrailsSettings.networking.matchmakingXPWinFactorPerLevel[player1Level];
            winPercentage = Mathf.Clamp01(winPercentage);
            
            float highestGainPossibleCoefficient = winPercentage;

            if(isPlayer1HighLevel)
              finalXpEarningsSum += Mathf.FloorToInt(TrailsSettings.networking.matchmakingXPExchangeByLevelDifference[levelDifference].higherWin * highestGainPossibleCoefficient);
            else
              finalXpEarningsSum += Mathf.FloorToInt(TrailsSettings.networking.matchmakingXPExchangeByLevelDifference[levelDifference].lowerWin * highestGainPossibleCoefficient);
          }
          else
          {
            // difference should be between 0 and 1, where 1 is 100% points of possible            
            float lossPercentage = 1f;
            if(player1Level < TrailsSettings.networking.matchmakingXPLossFactorPerLevel.Length)
              lossPercentage = TrailsSettings.networking.matchmakingXPLossFactorPerLevel[player1Level];
            lossPercentage = Mathf.Clamp01(lossPercentage);

            float highestLossPossibleCoefficient = lossPercentage;

            if(isPlayer1HighLevel)
              finalXpEarningsSum -= Mathf.FloorToInt(TrailsSettings.networking.matchmakingXPExchangeByLevelDifference[levelDifference].higherLoss * highestLossPossibleCoefficient);
            else
              finalXpEarningsSum -= Mathf.FloorToInt(TrailsSettings.networking.matchmakingXPExchangeByLevelDifference[levelDifference].lowerLoss * highestLossPossibleCoefficient);
          }
        }

        // find average of XP across all humans we played against, making sure we don't divide by 0
        if(numOfOpponentsFound > 0)
        {
          // find the average XP against these human players
          float averageXP = (float)finalXpEarningsSum / numOfOpponentsFound;
          int averageFinalXP = Mathf.FloorToInt(averageXP);
          playerController1.state.matchmakingXPEarnedDuringRace = averageFinalXP;

          // update the player controllers matchmaking XP:
          int maxPossibleMatchmakingXP = TrailsSettings.networking.matchmakingLevelBoundaries[TrailsSettings.networking.matchmakingLevelBoundaries.Length - 1];
          int finalMatchmakingXP = 0;

          // keep from overflow if we've won the most possible:
          if(averageFinalXP >= 0 || playerController1.state.matchmakingXP >= Mathf.Abs(averageFinalXP))
            finalMatchmakingXP = (int)Mathf.Clamp(playerController1.state.matchmakingXP + averageFinalXP, 0f, maxPossibleMatchmakingXP);
          
          playerController1.state.matchmakingXP = (uint)finalMatchmakingXP;
        }
      }
    }
  }

  private IEnumerator doPostRaceDelay()
  {
    if(!hasAuthority || GlobalGameState.current != GameState.RacingHumanPlayersFinished)
      yield break;
    Debug.Log("Starting post race delay timer");

    // use the setting for this and we'll ensure the game can end
    float delayTime = TrailsSettings.ui.postRaceOrbitCameraDuration;
    
    // cut the post-race orbit camera time in half for the condensed flow
    bool skipPostRaceDelay = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.doCondensedUIFlow;
    if(skipPostRaceDelay)
      delayTime *= 0.5f;
    
    yield return new WaitForSeconds(delayTime);

    Debug.Log("Post race delay timer finished");

    // if we're doing a Tournament, go to the Target screen, which is what is expected by the game flow
    if(TournamentController.instance.isTournamentActive)
    {      
      // in the condensed flow, skip the post-race target and go right to the next screen
      if(TournamentController.instance.currentRaceEvent.doCondensedUIFlow)
      {
        TournamentTargetScreen targetScreen = UIScreenManager.getScreen<TournamentTargetScreen>(UIScreen.TournamentTargetScreen);
        targetScreen.proceedToNextScreen();
      }
      else
        GlobalGameState.ChangeState(GameState.TournamentPostRaceTarget, false);
    }
    else
      GlobalGameState.ChangeState(GameState.RaceResults, PlatformService.networking.IsMasterClient);
  }

  /// Calculate average lap time for all cars - used to auto-calculate lap/race times in the event the human player leaves before their race crossing
  public float getAverageLapTimeForAllCars()
  {
    // make sure we have authority, because we won't be able to tell the remote clients about our new total score otherwise
    if(!hasAuthority)
      return float.MaxValue;
    
    float totalLapTime = 0f;
    int totalValidLaps = 0;

    RaceCarService carService = RaceCarService.Instance;
    for (int i = 0; i < carService.raceCarsOrdered.Count; i++)
    {
      float raceCarAverageLapTime = carService.raceCarsOrdered[i].playerController.state.averageLapTime;
      if(raceCarAverageLapTime > 0f)
      {
        totalLapTime += raceCarAverageLapTime;
        totalValidLaps++;
      }
    }

    // if no cars have completed their lap yet, just return a high number
    if(totalValidLaps <= 0)
    {
      return 90f;
    }

    return totalLapTime / totalValidLaps;
  }
  
  public void checkForNewFastestLap()
  {
    // make sure we have authority, because we won't be able to tell the remote clients about our new total score otherwise
    if(!hasAuthority)
      return;
    
    TrailsPlayerController newFastestLapPlayerController = null;
    RaceCarService raceCarService = RaceCarService.Instance;
    for(int i = 0; i < raceCarService.raceCars.Count; i++)
    {
      TrailsPlayerController playerController = raceCarService.raceCars[i].playerController;

      float playerFastestLapTime = playerController.state.fastestLapTime;
      if(playerFastestLapTime > 0f && playerFastestLapTime < fastestOverallLapTime)
      {
        fastestOverallLapTime = playerFastestLapTime;
        newFastestLapPlayerController = playerController;
      }
    }

    // since we were able to spot a record, raise an event to let other classes know
    if(newFastestLapPlayerController != null)
    {
      OnNewFastestLap.Invoke(newFastestLapPlayerController);
    }
  }

  [Serializable]
  public class UnityEventWithTrailsPlayerController : UnityEvent<TrailsPlayerController>
  {
  };

  public UnityEventWithTrailsPlayerController OnNewFastestLap = new UnityEventWithTrailsPlayerController(); // only called when a new lap is crossed

  // won't return a race car that isn't a human player:
  public RaceCar findLeadingHumanCar()
  {
    for(int i = 0; i < RaceCarService.Instance.raceCarsOrdered.Count; i++)
    {
      if(!RaceCarService.Instance.raceCarsOrdered[i].playerController.state.isHuman)
        continue;

      return RaceCarService.Instance.raceCarsOrdered[i];
    }

    return null;
  }
  
  private uint numOfFinishedRacers
  {
    get
    {
      // add up the number of racers from each team that have finished the race:
      uint totalFinishedRacers = 0;
      for(int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
      {
        TrailsPlayerController playerController = TrailsPlayerController.playerControllers[i];
        if(playerController.state.hasFinishedRace)
          totalFinishedRacers++;
      }
      
      return totalFinishedRacers;
    }
  }

  private void checkForRaceTimerExpiring()
  {
    // should only be on the host client
    if(!hasAuthority || GlobalGameState.current != GameState.Racing)
      return;

    // if we have a finish time for the first race car, it means we should have a number:
    if(PlatformService.networking.IsConnectedToGame && timeBeforeRaceEnds == 0f)
    {
      setRaceAsFinished(forceFinishRaceForHumans: true);
    }
  }

  // finish the race once every human player has crossed the finish line
  public void checkForRaceFinished()
  {
    if(!hasAuthority || GlobalGameState.current == GameState.RaceFinished || state.isInfiniteRace)
      return;

    RaceCarService raceCarService = RaceCarService.Instance;
    for(int i = 0; i < raceCarService.raceCars.Count; i++)
    {
      RaceCar raceCar = raceCarService.raceCars[i];
      if(!raceCar.playerController.state.isHuman)
        continue;

      if(!raceCar.playerController.state.hasFinishedRace)
        return;
    }

    setRaceAsFinished(false);
  }
  
  // called whenever a race car completes a lap
  public void RaceCarDidFinishLap(RaceCar raceCar)
  {
    // only the host handles this
    if(!hasAuthority)
      return;

    // if this is the first race car to finish this race, kick off the countdown timer for other AIs and humans to finish (in networked race only):
    TrailsPlayerState playerState = raceCar.playerController.state;
    if(firstRaceCarFinishTime < 0f && playerState.isHuman && playerState.hasFinishedRace)
    {
      if(PlatformService.networking.IsConnectedToGame && hasAuthority)
        networkSync.photonView.RPC("RpcFirstRaceCarDidFinish", PhotonTargets.All);
      else
        FirstRaceCarDidFinish();
    }

    float playerLapTime = playerState.currentRaceLapTimes[playerState.currentRaceLapTimes.Count - 1];
    if(playerState.hasFinishedRace)
    {
      // set race finish state
      playerState.finishRacePosition = getFinishPositionForRaceCar(raceCar);
      raceCar.playerController.scoring.bankAllAccumulatingCombos();

      Debug.Log(raceCar.playerController.gameObject.name + " finished the race in " + StringUtility.getNumberWithOrdinal((int)playerState.finishRacePosition + 1) + " position with a lap time of " + playerLapTime + ", total race time of " + playerState.lapTimesTotal + " and " + playerState.totalBankedPoints + " points.");
    }
    else
    {
      // ok, this is when a lap was completed
      string lapNumber = playerState.currentLapNum.ToString();
      Debug.Log(raceCar.playerController.gameObject.name + " finished lap " + lapNumber + " in " + StringUtility.getNumberWithOrdinal((int)playerState.currentRacePosition + 1) + " position with a lap time of " + playerLapTime + ", total race time of " + playerState.lapTimesTotal + " and " + playerState.totalBankedPoints + " points.");
    }

    // check for new lap time records
    checkForNewFastestLap();

    // exit race if all players have finished the race (call this after the record lap issue has been resolved)
    checkForRaceFinished();
  }

  [NonSerialized]
  public bool didChooseToDisconnect = false;
  [NonSerialized]
  public bool lostProfileWhileOnline = false;

  void Update()
  {
    if(!hasAuthority || GlobalGameState.current != GameState.Racing)
      return;
    
    updateRaceCarRacePositionOrder();
    checkForRaceTimerExpiring();
  }
  
  void OnGlobalStateDidChange()
  {
    // if we're paused, freeze the game. if we're unpausing, restore the timeScale.
    bool wasPaused = GlobalGameState.current == GameState.AlertBackend && GlobalGameState.previous == GameState.RacingPaused;
    if((GlobalGameState.current == GameState.RacingPaused && GlobalGameState.previous != GameState.AlertBackend) || wasPaused)
    {
      Time.timeScale = PlatformService.networking.IsConnectedToGame ? 1f : 0f; // only freeze time in non-networked games
      cacheRaceCarTransformsAndVelocities();
    }
    else if(Time.timeScale != 1f && GlobalGameState.current != GameState.RacingPaused && GlobalGameState.current != GameState.AlertBackend)
    {
      Time.timeScale = 1f;
      restoreRaceCarTransformsAndVelocitiesFromCache();
    }

    // cache this if we're restarting the race:
    if(GlobalGameState.current == GameState.RacingPreRaceIntro)
    {
      isRestartingRace = false;
      
      // stop any current routine and cache the handle in case we need to kill it early
      if(preRaceIntroRoutine != null)
        StopCoroutine(preRaceIntroRoutine);
      preRaceIntroRoutine = handlePreRaceIntro();
      StartCoroutine(preRaceIntroRoutine);
    }
    else if(preRaceIntroRoutine != null) // kill this coroutine if it's not in use anymore for some reason
      StopCoroutine(preRaceIntroRoutine);

    // cache this if we're restarting the race:
    if(GlobalGameState.current == GameState.RacingCountdown)
    {      
      // stop any current routine and cache the handle in case we need to kill it early
      if(preRaceCountdownRoutine != null)
        StopCoroutine(preRaceCountdownRoutine);
      preRaceCountdownRoutine = handlePreRaceCountdown();
      StartCoroutine(preRaceCountdownRoutine);
    }
    else if(preRaceCountdownRoutine != null) // kill this coroutine if it's not in use anymore for some reason
      StopCoroutine(preRaceCountdownRoutine);

    // if we're transitioning out of a networked game, remove the AI entities we had created during a previous race:
    if(PlatformService.networking.IsConnectedToNetwork && !TournamentController.instance.isTournamentActive &&
      GlobalGameState.WasInAnyBackendState && !GlobalGameState.IsInAnyBackendState &&
      GlobalGameState.current != GameState.AlertBackend && GlobalGameState.current != GameState.LoadingToNextTournamentTrack)
    {
      networkSync.DestroyAIPlayerControllers();
    }
  }
  
  private void OnPlayerInputDeviceWasDisconnected()
  {
    if(GlobalGameState.current == GameState.Racing)
      GlobalGameState.ChangeState(GameState.RacingPaused, false);
  }
  
  void OnPlayerProfileDisconnected(string onlineUserId)
  {
    // check for human player disconnection during online game:
    if(GlobalGameState.IsInAnyBackendState && PlatformService.networking.IsConnectedToGame)
    {
      for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
      {
        if(TrailsPlayerController.localHumanPlayerControllers[i].state.onlineUserId == onlineUserId)
        {
          // invalid profile change detected during online race - freeze the game
          Time.timeScale = 0f;

          // setup a special handler that will pop up an error message when and if the server auto-disconnects
          didChooseToDisconnect = true;
          PlatformService.networking.DisconnectFromNetwork();
          lostProfileWhileOnline = true;
          
          break;
        }
      }
    }
  }
  
  void OnPlayerProfileAndDeviceReconnected()
  {
    if(GlobalGameState.IsInAnyBackendState && lostProfileWhileOnline)
    {
      bool didEveryHumanPlayerReconnect = true;
      for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
      {
        TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];
        if(playerController.input.inputDevice == null)
        {
          didEveryHumanPlayerReconnect = false;
          break;
        }
      }

      if(didEveryHumanPlayerReconnect)
        showProfileDisconnectionAlert();
    }
  }

  public void DestroyAllRaceCars()
  {
    Debug.Log("Destroying all RaceCars");

    RaceCarService raceCarService = RaceCarService.Instance;
    if(raceCarService.raceCars == null)
      return;

    // unload car audio in advance:
    for(int i = raceCarService.raceCars.Count - 1; i >= 0; i--)
      raceCarService.raceCars[i].raceCarCosmetics.audioManager.OnUnload();

    // destroy game objects
    for(int i = raceCarService.raceCars.Count - 1; i >= 0; i--)
    {
      Debug.Log("Destroying RaceCar " + raceCarService.raceCars[i].gameObject.name);
      Destroy(raceCarService.raceCars[i].gameObject);
    }
  }

  // check for disconnection:
  void OnDisconnectedFromNetwork()
  {
    if(!GlobalGameState.IsInAnyBackendState || didChooseToDisconnect)
      return;
    showDisconnectionAlert();
  }
  void OnDidLeaveGame()
  {
    if(!GlobalGameState.IsInAnyBackendState || didChooseToDisconnect)
      return;
    
    // are we waiting to actually confirm disconnection?
    if(!PlatformService.networking.IsConnectedToNetwork)
      return;
    
    Debug.LogWarning("We were disconnected from the room - we likely timed out and were kicked");
    showDisconnectionAlert();
  }

  void showDisconnectionAlert()
  {
    // freeze the game and show an alert, which will kick us to the main menu after it's dismissed:
    Time.timeScale = 0f;
    
    // kill the pre-race intro to prevent conflicting state changes:
    if(preRaceIntroRoutine != null)
      StopCoroutine(preRaceIntroRoutine);
    if(preRaceCountdownRoutine != null)
      StopCoroutine(preRaceCountdownRoutine);
    
    string message = StringUtility.getLocalisedString("Alert_DisconnectedFromMatch", CalneliaSystemLanguage.Unknown);
    string buttonText = StringUtility.getLocalisedString("General_Ok", CalneliaSystemLanguage.Unknown);

    AlertScreen.showAlertScreen(message, buttonText, errorAlertDismissed);
  }

  void errorAlertDismissed()
  {
    // completely unload the level
    GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToMainMenu, false);
  }

  void showProfileDisconnectionAlert()
  {
    // kill the pre-race intro to prevent conflicting state changes:
    if(preRaceIntroRoutine != null)
      StopCoroutine(preRaceIntroRoutine);
    if(preRaceCountdownRoutine != null)
      StopCoroutine(preRaceCountdownRoutine);
    
    string message = StringUtility.getLocalisedString("Alert_InvalidProfileChangeDetected", CalneliaSystemLanguage.Unknown);
    string buttonText = StringUtility.getLocalisedString("General_Ok", CalneliaSystemLanguage.Unknown);
    AlertScreen.showAlertScreen(message, buttonText, showProfileDisconnectedAlertDismissed);
  }
  
  void showProfileDisconnectedAlertDismissed()
  {
    lostProfileWhileOnline = false;
    didChooseToDisconnect = true;
    if(PlatformService.networking.IsConnectedToGame)
      PlatformService.networking.DisconnectFromNetwork();

    GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTitleScreen, false);
  }
  
  // MasterClient Transfer:
  private void OnBecameMasterClient()
  {
    // if this happens in the middle of pre-race, cut to the track intro to unfreeze the state machine
    if(GlobalGameState.IsInAnyRacingState)
    {
      Debug.Log("Became Master Client during race state:" + GlobalGameState.current);
      if(GlobalGameState.current == GameState.RacingCountdown || GlobalGameState.current == GameState.RacingPreRaceIntro)
        GlobalGameState.ChangeState(GameState.RacingTrackIntro, false);
    }
  }
  
  // State
  public TeamSettings getTeamSettingsForTeamIndex(int teamIndex)
  {
    string teamGUID = state.teamGUIDs[teamIndex];
    return TrailsSettings.game.getTeamSettingsFromGUID(teamGUID);
  }

  public float getTotalRaceTimeForTeam(int teamIndex)
  {
    // find score for all players on team as one
    float totalTime = 0f;
    for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
    {
      TrailsPlayerController playerController = TrailsPlayerController.playerControllers[i];
      if (playerController.state.teamIndex != teamIndex)
        continue;

      totalTime += playerController.state.lapTimesTotal;
    }

    return totalTime;
  }

  public uint getRaceScoreForTeam(int teamIndex)
  {
    // find score for all players on team as one
    uint totalScore = 0;
    for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++)
    {
      TrailsPlayerController playerController = TrailsPlayerController.playerControllers[i];
      if (playerController.state.teamIndex != teamIndex)
        continue;

      totalScore += playerController.state.totalBankedPoints;
    }

    return totalScore;
  }

  /// Which team won?
  public int getWinningTeamIndex()
  {
    RaceMode raceMode = instance.state.raceMode;

    if (raceMode.raceType == RaceType.TimeTrial)
      return instance.getWinningTeamIndexByTime();
    else if (raceMode.raceType == RaceType.Race)
      return instance.getWinningTeamIndexByScore();
    else
      Debug.LogError("Uncaught race type: " + raceMode.raceType);

    return 0;
  }

  private int getWinningTeamIndexByScore()
  {
    int teamIndex = 0;
    uint highestTeamScore = 0;
    for (int i = 0; i < state.raceMode.numOfTeams; i++)
    {
      uint teamScore = getRaceScoreForTeam(i);
      if (teamScore > highestTeamScore)
      {
        teamIndex = i;
        highestTeamScore = teamScore;
      }
    }

    return teamIndex;
  }

  private int getWinningTeamIndexByTime()
  {
    int teamIndex = 0;
    float lowestRaceTime = float.MaxValue;
    for (int i = 0; i < state.raceMode.numOfTeams; i++)
    {
      float teamRaceTime = getTotalRaceTimeForTeam(i);
      if (teamRaceTime < lowestRaceTime)
      {
        teamIndex = i;
        lowestRaceTime = teamRaceTime;
      }
    }

    return teamIndex;
  }
  
  public uint getFinishPositionForRaceCar(RaceCar raceCar)
  {
    uint racePosition = raceCar.playerController.state.hasFinishedRace ? numOfFinishedRacers - 1 : 0;
    return racePosition;
  }

  public void FirstRaceCarDidFinish()
  {
    // only send this command to the remote clients, since the master calls it:
    if(PlatformService.networking.IsConnectedToGame)
      networkSync.photonView.RPC("RpcFirstRaceCarDidFinish", PhotonTargets.Others);

    firstRaceCarFinishTime = Time.time;
    OnRaceEndTimerStarted.Invoke();
  }

  // keep a cache in-case we pause during countdown mode (not yet ready to go - unfrozen will call this routine again)
  private IEnumerator handlePreRaceIntro()
  {
    // don't run on the client, as the client is supposed to wait for the host to send this
    if(!hasAuthority)
      yield break;

    // only the master network controller should call this and it should be broadcast to all clients
    if(PlatformService.networking.IsConnectedToNetwork)
      yield return StartCoroutine(GlobalGameState.WaitForAllRemoteClientsToReachState(GameState.RacingPreRaceIntro));

    // now that everyone has caught up, we'll wait for our timer
    while(GlobalGameState.timeSinceLastStateChange < TrailsSettings.ui.preRaceIntroDuration)
      yield return 0;

    // only the master network controller should call this and it should be broadcast to all clients
    GlobalGameState.ChangeState(GameState.RacingCountdown, PlatformService.networking.IsMasterClient);
  }

  // keep a cache in-case we pause during final race intro (not yet ready to go - unfrozen will call this routine again)
  private IEnumerator handlePreRaceCountdown()
  {
    // don't run on the client, as the client is supposed to wait for the host to send this
    if(!hasAuthority)
      yield break;

    // only the master network controller should call this and it should be broadcast to all clients
    if(PlatformService.networking.IsConnectedToNetwork)
      yield return StartCoroutine(GlobalGameState.WaitForAllRemoteClientsToReachState(GameState.RacingCountdown));

    // now that everyone has caught up, we'll wait for our timer
    while(GlobalGameState.timeSinceLastStateChange < TrailsSettings.ui.preRaceCountdownDuration)
      yield return 0;

    // only the master network controller should call this and it should be broadcast to all clients
    GlobalGameState.ChangeState(GameState.Racing, PlatformService.networking.IsMasterClient);
  }
  
  public void updateRaceCarRacePositionOrder()
  {
    // in a networked game only the master client orders the race cars
    if(PlatformService.networking.IsConnectedToGame && !PlatformService.networking.IsMasterClient)
      return;

    RaceCarService carService = RaceCarService.Instance;
		if (carService.raceCarsOrdered == null || carService.raceCarsOrdered.Count <= 0)
			return;

    carService.raceCarsOrdered.Sort((RaceCar x, RaceCar y) => y.progress.currentTotalDistance.CompareTo(x.progress.currentTotalDistance));

    // track racer positions:
    for(int i = 0; i < carService.raceCarsOrdered.Count; i++)
    {
      RaceCar checkCar = carService.raceCarsOrdered[i];
      uint newPosition = (uint)i;
      bool didPositionChange = checkCar.playerController.state.currentRacePosition != newPosition;
      checkCar.playerController.state.currentRacePosition = newPosition;

      if(didPositionChange)
        checkCar.playerController.state.OnRacePositionDidChange.Invoke(newPosition);
    }
  }
  
  private Vector3[] raceCarPositionCache;
  private Quaternion[] raceCarRotationCache;
  private Vector3[] raceCarVelocityCache;
  private Vector3[] raceCarAngularVelocityCache;
  void cacheRaceCarTransformsAndVelocities()
  {
    // only uncached/restore when we're in single player
    if(!GlobalGameState.IsInAnyBackendState || PlatformService.networking.IsConnectedToGame)
      return;

    // record the car transform, rotation and velocity for when we come back
    raceCarPositionCache = new Vector3[RaceCarService.Instance.raceCars.Count];
    raceCarRotationCache = new Quaternion[RaceCarService.Instance.raceCars.Count];
    raceCarVelocityCache = new Vector3[RaceCarService.Instance.raceCars.Count];
    raceCarAngularVelocityCache = new Vector3[RaceCarService.Instance.raceCars.Count];
    for(int i = 0; i < RaceCarService.Instance.raceCars.Count; i++)
    {
      RaceCar raceCar = RaceCarService.Instance.raceCars[i];

      raceCarPositionCache[i] = raceCar.transform.position;
      raceCarRotationCache[i] = raceCar.transform.rotation;
      raceCarVelocityCache[i] = raceCar.rigidbodyRef.velocity;
      raceCarAngularVelocityCache[i] = raceCar.rigidbodyRef.angularVelocity;

      raceCar.movement.setRaceCarFrozen(true);
      
      // note: this is super critical, as a very tiny force will build up during pause, with the rigid body shifting just enough to trigger a new brake spot (weird)
      raceCar.rigidbodyRef.isKinematic = true;
    }
  }
  
  void restoreRaceCarTransformsAndVelocitiesFromCache()
  {
    // only restore when we're unpausing from single player
    if(!GlobalGameState.IsInAnyBackendState || GlobalGameState.current <= GameState.RacingCountdown || 
      raceCarPositionCache == null || raceCarPositionCache.Length != RaceCarService.Instance.raceCars.Count ||
      PlatformService.networking.IsConnectedToGame)
    {
      return;
    }
    
    for(int i = 0; i < RaceCarService.Instance.raceCars.Count; i++)
    {
      RaceCar raceCar = RaceCarService.Instance.raceCars[i];
      
      raceCar.movement.setRaceCarFrozen(false);
      raceCar.rigidbodyRef.isKinematic = false;

      raceCar.transform.position = raceCarPositionCache[i];
      raceCar.transform.rotation = raceCarRotationCache[i];

      raceCar.rigidbodyRef.velocity = raceCarVelocityCache[i];
      raceCar.rigidbodyRef.angularVelocity = raceCarAngularVelocityCache[i];
    }
  }
}
