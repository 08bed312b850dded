/*
 * Gathers the prefab references, Photon send rates, matchmaking timings, level and XP tables, and
 * dead reckoning threshold used in online play. Reset seeds the two send rates when the asset is
 * created or reset in the editor. LinkReferencesFromAssetBundles loads the player controller and
 * race car prefabs only when they are unassigned, and waits for the first load to finish before
 * starting the second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Trails/NetworkingSettings")]
public class NetworkingSettings : TrailsSettingsBase
{
  [Header("Prefab Linkage")]

  [FormerlySerializedAs("playerPrefab")]
  public TrailsPlayerController playerControllerPrefab;

  public RaceCar raceCarPrefab;

  /// <summary>
  /// LinkReferencesFromAssetBundles does not fill this field, so it must be set on the asset
  /// itself.
  /// </summary>
  public GameObject dissonancePrefab;

  [Header("Networking")]

  [Tooltip("How many times per second Photon sends a package across the network. Default value is 20.")]
  public int photonSendRate;

  [Tooltip("How many times per second Photon asks its views to serialize. Default Photon value is 10.")]
  public int photonSendRateOnSerialize;


  [Header("Matchmaking")]
  public int matchmakingMinimumPlayerCount;
  public int matchmakingMaximumPlayerCount;

  [Tooltip("Countdown time between minimum number of players joining lobby and match starting")]
  public float matchmakingLobbyCountdownDuration;

  [Tooltip("How long after the first human player has finished the race will the race continue for (before auto ending)?")]
  public float timeAfterFirstRaceCarFinishBeforeOnlineRaceAutoEnds;

  [Tooltip("How long after returning to the lobby before the next game begins?")]
  public float matchmakingIntermissionDuration;

  [Tooltip("How long, after all remote players are ready, will the track intro screen proceed?")]
  public float matchmakingTrackIntroScreenAutoCountdownDuration;

  public float matchmakingRaceFinishScreenAutoCountdownDuration;
  public float matchmakingLevelUpScreenAutoCountdownDuration;

  public List<TrackSettings> matchmakingTracks;


  [Header("Matchmaking Level & XP")]
  
  public int[] maximumLevelDifferenceBetweenMatchmadePlayers;

  public float[] levelDifferenceMultiplierPerAttempt;
  
  public int[] matchmakingLevelBoundaries;

  /// <summary>
  /// Serializable so Unity can show and save an array of these in the inspector. The four fields
  /// split the amounts by higher or lower side and by win or loss.
  /// </summary>
  [Serializable]
  public struct XPExchange 
  {
    public int higherWin;
    public int higherLoss;
    public int lowerWin;
    public int lowerLoss;
  }

  public XPExchange[] matchmakingXPExchangeByLevelDifference;
  
  [FormerlySerializedAs("matchmakingXPPointsLossFactorPerLevel")]
  public float[] matchmakingXPLossFactorPerLevel;

  [FormerlySerializedAs("matchmakingXPPointsLossFactorPerLevel")]
  public float[] matchmakingXPWinFactorPerLevel;

  public Sprite[] matchmakingLevelIcons;
  
  public RaceMode[] matchmakingRaceModes;

  /// <summary>
  /// These use uint, like the lap count in GameSettings, so a negative value cannot be entered.
  /// </summary>
  public uint[] matchmakingNumOfLapsOptions;

  [Header("Dead Reckoning")]
  public float deadReckoningSnapThreshold;

  //--------------------------------------------
  // Unity Framework
  //--------------------------------------------
  private void Reset()
  {
    // Set all vars to their most likely setting
    photonSendRate = 20;  // Default Photon Value
    photonSendRateOnSerialize = 10;    // Default Photon Value
  }

  protected override void ValidateReferences()
  {
    
  }

  protected override IEnumerator LinkReferencesFromAssetBundles()
  {
    Debug.Log("Loading asset references for NetworkingSettings");

    // Both prefabs come out of their bundles as GameObjects, and the needed component is taken
    // with GetComponent. A prefab without that component leaves the field null.
    if(!playerControllerPrefab)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("prefabs", "TrailsPlayerController", (GameObject result) =>
      {
        playerControllerPrefab = result.GetComponent<TrailsPlayerController>();
      }, false));
    }

    if(!raceCarPrefab)
    {
      yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle("racecars", "RaceCar", (GameObject result) =>
      {
        raceCarPrefab = result.GetComponent<RaceCar>();
      }, false));
    }
  }
}
