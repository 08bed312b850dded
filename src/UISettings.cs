/*
 * Holds UI tuning values, colours, sprites and sound effect configs that are edited on an asset
 * created from the Trails/UISettings menu. LinkReferencesFromAssetBundles fills in sprite and
 * EffectConfig references that are still empty. It loads them one at a time through
 * LoadingController from the "effects", "uitextures/frontend", "uitextures/shared" and
 * "uitextures/ingame" bundles, waiting for each load before starting the next. References already
 * set on the asset are left as they are. Fields the method never mentions, such as the
 * loading-screen backgrounds, come only from the asset. The two EffectConfig arrays it fills are
 * first grown to at least three slots.
 */
using UnityEngine;
using System.Collections;

// Defines certain UI settings which can be tweaked in the inspector
[CreateAssetMenu(menuName = "Trails/UISettings")]
public class UISettings : TrailsSettingsBase
{
  /// <summary>
  /// Plain serialized values; nothing in this class clamps or checks them, so zero or negative
  /// entries pass through unchanged.
  /// </summary>
  [Header("General")]
  public float minimumTimeSavingNotificationIsOnscreen = 0f;

  /// <summary>
  /// Range(0, 1) only limits the inspector slider; a value assigned from code is not clamped.
  /// </summary>
  [Range(0, 1)] public float backgroundFadeAmount;
  public float backgroundFadeSpeed;

  [Header("Header Bar")]
  public Color breadcrumbsBarCurrentScreenColour;
  public Color breadcrumbsBarPreviousScreenColour;
  public Color breadcrumbsBarEmptyColour;

  [Header("Frontend Camera Bob")]
  public float cameraBobDisplacement;
  public float cameraBobSpeed;
  public float cameraBobMoveSpeed;

  // ---
  [Header("Audio")]

  public EffectConfig buttonPressEffect = null;
  /// <summary>
  /// Every EffectConfig in this group that defaults to null is loaded from the "effects" bundle if
  /// it is still empty when LinkReferencesFromAssetBundles runs. For example, buttonPressEffect
  /// comes from fx_ui_button_press.
  /// </summary>
  public EffectConfig buttonSelectedEffect = null;
  public EffectConfig buttonSelectedCardEffect = null;
  public EffectConfig buttonSelectedOptionsEffect = null;
  public EffectConfig buttonBackEffect = null;
  public EffectConfig dialogueNextEffect = null;
  public EffectConfig dialogueTypingOutEffect = null;
  public EffectConfig pauseEffect = null;
  public EffectConfig unpauseEffect = null;
  /// <summary>
  /// musicFadeOutSpeed and the three volume levels below are plain values and are never loaded from
  /// a bundle.
  /// </summary>
  public float musicFadeOutSpeed = 0f;

  /// <summary>
  /// The same inspector-only 0 to 1 limit as backgroundFadeAmount applies to these three volumes.
  /// </summary>
  [Range(0, 1)] public float musicVolumeForDuckedScreens;
  [Range(0, 1)] public float musicVolumeForLoadingScreens;
  [Range(0, 1)] public float musicVolumeForMainMenuScreen;

  /// <summary>
  /// The lap and finish effects load from fx_racetrack_lap_winning, fx_racetrack_lap_losing and
  /// fx_racetrack_race_finish when unset.
  /// </summary>
  public EffectConfig lapWinningEffect = null;
  public EffectConfig lapLosingEffect = null;
  public EffectConfig finishRaceEffect = null;
  public EffectConfig tournamentTokenGainedEffect = null;
  /// <summary>
  /// Slots 0 to 2 are loaded from fx_ui_token_gained_frontend_1 to _3. The array is made at least
  /// three long first, so indices 0 to 2 exist after loading.
  /// </summary>
  public EffectConfig[] tournamentTokenGainedEffectPostRace;
  /// <summary>
  /// Loaded from fx_ui_token_lost_ingame, after the post-race array has been handled.
  /// </summary>
  public EffectConfig tournamentTokenLostEffect = null;

  // ---
  [Header("Title Screen")]
  public float titleScreenFirstRunIntroDelay;
  /// <summary>
  /// Loaded from fx_ui_titlescreen_logo_intro when empty; the delay above is a plain value.
  /// </summary>
  public EffectConfig titleScreenLogoIntroSFX = null;

  // ---
  [Header("Main Menu")]
  public Sprite headerBg;
  /// <summary>
  /// Both header sprites come from the "uitextures/frontend" bundle when empty, as
  /// MainMenu_Header_Latin and MainMenu_Header_Japanese.
  /// </summary>
  public Sprite headerBgJapanese;

  // ---
  [Header("Character Select Screen")]
  public Color characterSelectPlayerCounterSelectedColour;
  public Color characterSelectPlayerCounterUnselectedColour;
  public float  characterSelectPauseBeforeProceed;

  [Header("Tournament Select Screen")]

  public float tournamentSelectUnlockAnimTimeBeforeScroll;
  public float tournamentSelectUnlockAnimTimeAfterScroll;
  public float tournamentSelectUnlockAnimTimeBeforeInteractionAllowed;
  public float tournamentSelectUnlockAnimFillSpeed;

  // ---
  [Header("Connecting To Server Screen")]

  [Tooltip("The minimum time the connection screen must be visible for before the user can cancel")]
  public float connectingToServerScreenMinimumDisplayTime;

  // ---
  [Header("Lobby Screen")]
  public string[] lobbyPlayerPropertiesTitles;
  public string[] lobbyPlayerPropertiesValues;

  // ---
  [Header("Options Screen")]
  public float optionsScreenAutoScrollSpeed;

  // ---
  [Header("Loading Screen")]
  [UnityEngine.Serialization.FormerlySerializedAs("preGameLoadingBackground")]
  public Sprite preGameLoadingBackground_Latin;

  /// <summary>
  /// The Japanese loading backgrounds have no former name and are not loaded from any bundle, so
  /// they must be set on the asset.
  /// </summary>
  public Sprite preGameLoadingBackground_Japanese;

  /// <summary>
  /// FormerlySerializedAs makes Unity load data stored under unloadingScreenBackground into this
  /// field, just as preGameLoadingBackground maps to preGameLoadingBackground_Latin above.
  /// </summary>
  [UnityEngine.Serialization.FormerlySerializedAs("unloadingScreenBackground")]
  public Sprite unloadingScreenBackground_Latin;

  public Sprite unloadingScreenBackground_Japanese;

  /// <summary>
  /// This value and the other timing floats through the credits group are read only from the asset;
  /// the loader sets none of them.
  /// </summary>
  public float timeBeforeLoadingScreenStalls;

  // ---
  [Header("Track Intro Screen")]
  public float minimumTimeTrackIntroIsVisibleFor;

  // ---
  [Header("In-Game Screen")]
  public float preRaceIntroDuration;
  public float preRaceCountdownDuration;
  public float postRaceOrbitCameraDuration;
  public float postRaceGameplayAudioVolume;

  // ---
  [Header("Story Dialogue Screen")]

  public float textTypeSpeed;

  // ---
  [Header("In-Game Tutorial")]

  public float tutorialPromptFlashSpeed;

  public float idleTimeBeforePaintTutorialPromptIsShown;
  /// <summary>
  /// The two activation thresholds are declared as float, so a count entered in the inspector is
  /// stored as a float.
  /// </summary>
  public float numOfPaintActivationsBeforeTutorialDisabled;

  public float idleTimeBeforePaintAttackTutorialPromptIsShown;
  public float numOfPaintAttackActivationsBeforeTutorialDisabled;

  // ---
  [Header("Race Results Screen")]
  public float raceResultsScreenTimeBeforeGraphAnimatesIn;
  public float raceResultsScreenTimeBeforeProceedingToNextScreen;

  /// <summary>
  /// Made at least three long, then filled from fx_ui_scorescreen_graph_addpoints_1 to _3. The
  /// three raceResultsScreen effects below come from fx_ui_scorescreen_pretransition,
  /// fx_ui_scorescreen_team_winners and fx_ui_scorescreen_team_losers.
  /// </summary>
  public EffectConfig[] graphAddPointsEffects;
  public EffectConfig raceResultsScreenPreTransitionEffect = null;
  public EffectConfig raceResultsScreenPostTransitionEffectWinners = null;
  public EffectConfig raceResultsScreenPostTransitionEffectLosers = null;

  // ---
  [Header("Race Finish Screen")]

  public float minimumTimeRaceFinishScreenIsVisibleFor;

  /// <summary>
  /// The same inspector-only 0 to 1 limit applies here.
  /// </summary>
  [Range(0, 1)] public float raceFinishGlowAlpha;

  // ---
  [Header("Level Up Screen")]

  public float minimumTimeLevelUpIsVisibleFor;
  public float xpPointsCountupSpeed;
  public float levelUpScreenDelayBeforeAnimationStarts;
  public float levelUpScreenTimeBetweenSFXTicks;

  /// <summary>
  /// Loaded from fx_ui_scorescreen_exp_points and fx_ui_scorescreen_exp_levelup when empty.
  /// </summary>
  public EffectConfig levelUpScreenTickEffect = null;
  public EffectConfig levelUpScreenLevelUpEffect = null;

  // ---
  [Header("Credits Screen")]
  public float creditsScreenTimeBeforeScrollingStarts;
  public float creditsScreenScrollSpeed;
  public float creditsScreenUserScrollSpeed;

  // ---

  [Header("Icons")]
  public Sprite victoryConditionAchievedGoldIcon; //Victory Condition achieved icon [Gold]
  /// <summary>
  /// The three token icons load from the "uitextures/shared" bundle as TrailTokenGold, TrailToken
  /// and TrailTokenEmpty when unset.
  /// </summary>
  public Sprite victoryConditionAchievedIcon; //Victory Condition Achieved icon [Silver/Bronze]
  public Sprite victoryConditionUnachievedIcon; //Victory Condition unachieved icon [Empty Token]

  public Sprite tickboxFilledIcon; //Tickbox icon for use in other menus [Filled, Numbers OFF]
  public Sprite tickboxUnfilledIcon; //Tickbox icon for use in other menus [Unfilled, Numbers ON]

  /// <summary>
  /// The three Win Targets icons load from "uitextures/ingame"; the tickbox icons and both stars
  /// load from "uitextures/shared".
  /// </summary>
  public Sprite tournamentTargetPermanentlyAchievedIcon; //Icon used in the tournament's Win Targets UI widget (permanently complete)
  public Sprite tournamentTargetAchievedIcon; //Icon used in the tournament's Win Targets UI widget (temporarily achieved)
  public Sprite tournamentTargetUnachievedIcon; //Icon used in the tournament's Win Targets UI widget (NOT achieved)

  // ---
  [Header("Stars")]
  public Sprite statsStarUnfilled;
  public Sprite statsStarFilled;

  // ---
  [Header("Audio Stuff")]

  // Controls how fast SFX volume is interpolated to a ducked level when DuckSFX(true) is called
  public float sfxVolumeDuckSpeed;

  // ---
  [Header("UI Graphs")]
  [Range(0f, 1f)]
  public float graphDarkeningAmountPerStack;
  /// <summary>
  /// None of the graph values below are loaded; they come only from the asset.
  /// </summary>
  public bool shouldAnimateStacksInRandomOrder;

  //The underlying duration (in seconds) of each UI animation. Some Graphs will apply an extra duration randomness depending in the graph
  public float baseBarAnimationDuration;

  // The maximum extra amount of time to be added on top of the base animation duration
  public float barAnimationDurationRandomExtraDuration;

  // The maximum amount of time between small graph animations
  public float timeBetweenStackAnimations;

  protected override void ValidateReferences()
  {
  }

  /// <summary>
  /// Each yield return of a nested StartCoroutine suspends this coroutine until that load finishes.
  /// As a result, assets are requested strictly in the written order, and the method ends only
  /// after the last star sprite. Each load hands its asset back through a lambda that stores it in
  /// the matching field.
  /// </summary>
  protected override IEnumerator LinkReferencesFromAssetBundles()
  {
    Debug.Log("Loading asset references for " + nameof(UISettings));

    // ---
    if (!buttonPressEffect)
    {
      // The negated test skips the load when the field already holds a reference, so anything
      // assigned on the asset overrides the bundle default.
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_button_press", (result) => buttonPressEffect = result));
    }

    if (!buttonSelectedEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_button_selected", (result) => buttonSelectedEffect = result));
    }

    if (!buttonSelectedCardEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_button_selected_card", (result) => buttonSelectedCardEffect = result));
    }

    if (!buttonSelectedOptionsEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_button_selected_options", (result) => buttonSelectedOptionsEffect = result));
    }

    if (!buttonBackEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_button_back", (result) => buttonBackEffect = result));
    }

    if (!dialogueNextEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_dialogue_next", (result) => dialogueNextEffect = result));
    }

    if (!dialogueTypingOutEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_dialogue_typing", (result) => dialogueTypingOutEffect = result));
    }

    if (!pauseEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_pause_game", (result) => pauseEffect = result));
    }

    if (!unpauseEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_unpause_game", (result) => unpauseEffect = result));
    }

    if (!lapWinningEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_racetrack_lap_winning", (result) => lapWinningEffect = result));
    }

    if (!lapLosingEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_racetrack_lap_losing", (result) => lapLosingEffect = result));
    }

    if (!finishRaceEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_racetrack_race_finish", (result) => finishRaceEffect = result));
    }

    if (!tournamentTokenGainedEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_token_gained_ingame", (result) => tournamentTokenGainedEffect = result));
    }

    // Array.Resize creates a new three-slot array when the field is null. When the array is
    // shorter, it copies the existing entries and pads with nulls. An array longer than three is
    // left as it is, and only its first three slots are checked. Example: a one-element array
    // holding an asset becomes three long, keeps slot 0, and loads _2 and _3.
    if (tournamentTokenGainedEffectPostRace == null || tournamentTokenGainedEffectPostRace.Length < 3)
      System.Array.Resize(ref tournamentTokenGainedEffectPostRace, 3);

    for (int i = 0; i < 3; i++)
    {
      // Only empty slots are loaded, so a partly filled array keeps its assigned entries.
      if (!tournamentTokenGainedEffectPostRace[i])
      {
        // Adding one maps slots 0, 1 and 2 to names ending in 1, 2 and 3.
        string assetName = "fx_ui_token_gained_frontend_" + (i + 1);

        yield return LoadingController.instance.StartCoroutine(
              LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
                "effects", assetName, (result) => tournamentTokenGainedEffectPostRace[i] = result));
      }
    }

    if (!tournamentTokenLostEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_token_lost_ingame", (result) => tournamentTokenLostEffect = result));
    }

    if (!titleScreenLogoIntroSFX)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_titlescreen_logo_intro", (result) => titleScreenLogoIntroSFX = result));
    }

    // Sprites are requested as Sprite from a uitextures bundle, while every effect uses the
    // "effects" bundle.
    if (!headerBg)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/frontend", "MainMenu_Header_Latin", (result) => headerBg = result));
    }

    if (!headerBgJapanese)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/frontend", "MainMenu_Header_Japanese", (result) => headerBgJapanese = result));
    }

    // Follows the same resize rule as tournamentTokenGainedEffectPostRace: null or shorter than
    // three becomes exactly three, keeping existing entries.
    if (graphAddPointsEffects == null || graphAddPointsEffects.Length < 3)
      System.Array.Resize(ref graphAddPointsEffects, 3);

    for (int i = 0; i < 3; i++)
    {
      if (!graphAddPointsEffects[i])
      {
        // Slots 0 to 2 map to fx_ui_scorescreen_graph_addpoints_1 to _3.
        string assetName = "fx_ui_scorescreen_graph_addpoints_" + (i + 1);

        yield return LoadingController.instance.StartCoroutine(
              LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
                "effects", assetName, (result) => graphAddPointsEffects[i] = result));
      }
    }

    if (!raceResultsScreenPreTransitionEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_scorescreen_pretransition", (result) => raceResultsScreenPreTransitionEffect = result));
    }

    if (!raceResultsScreenPostTransitionEffectWinners)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_scorescreen_team_winners", (result) => raceResultsScreenPostTransitionEffectWinners = result));
    }

    if (!raceResultsScreenPostTransitionEffectLosers)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_scorescreen_team_losers", (result) => raceResultsScreenPostTransitionEffectLosers = result));
    }

    if (!levelUpScreenTickEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_scorescreen_exp_points", (result) => levelUpScreenTickEffect = result));
    }

    if (!levelUpScreenLevelUpEffect)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<EffectConfig>(
              "effects", "fx_ui_scorescreen_exp_levelup", (result) => levelUpScreenLevelUpEffect = result));
    }

    // ---
    if (!victoryConditionAchievedGoldIcon)
    {
      // The icon loads from here on follow the same skip-if-set pattern, with the asset name
      // passed exactly as written.
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/shared", "TrailTokenGold",
              (result) => victoryConditionAchievedGoldIcon = result));
    }

    if (!victoryConditionAchievedIcon)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/shared", "TrailToken",
              (result) => victoryConditionAchievedIcon = result));
    }

    if (!victoryConditionUnachievedIcon)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/shared", "TrailTokenEmpty",
              (result) => victoryConditionUnachievedIcon = result));
    }

    if (!tickboxFilledIcon)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/shared", "TickBox_Filled",
              (result) => tickboxFilledIcon = result));
    }

    if (!tickboxUnfilledIcon)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/shared", "Tickbox_Unfilled",
              (result) => tickboxUnfilledIcon = result));
    }

    // The tournament target icons are the only assets taken from the "uitextures/ingame" bundle.
    if (!tournamentTargetPermanentlyAchievedIcon)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/ingame", "InGame_Objective_Completed",
              (result) => tournamentTargetPermanentlyAchievedIcon = result));
    }

    if (!tournamentTargetAchievedIcon)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/ingame", "InGame_Objective_Currently_Completed",
              (result) => tournamentTargetAchievedIcon = result));
    }

    if (!tournamentTargetUnachievedIcon)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/ingame", "InGame_Objective_Not_Completed",
              (result) => tournamentTargetUnachievedIcon = result));
    }

    if (!statsStarUnfilled)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/shared", "StarUnfilled", (result) => statsStarUnfilled = result));
    }

    // This is the last load; the coroutine completes once it has finished.
    if (!statsStarFilled)
    {
      yield return LoadingController.instance.StartCoroutine(
            LoadingController.instance.LoadAssetFromBundle<Sprite>(
              "uitextures/shared", "StarFilled", (result) => statsStarFilled = result));
    }
  }
}
