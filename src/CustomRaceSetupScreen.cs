/*
 * Lets the player choose a track, race direction, game mode, lap count and AI setting for a custom
 * race, and keeps those choices in public properties. On enable, reloadUI sets defaults once,
 * fills each slider's items with localised labels and scrolls each slider to the index that
 * matches the stored value, using the get...Index helpers. When the submit action fires,
 * StartButtonPressed reads each slider's selected index back into the properties and moves the
 * game to custom-race character select. ApplySelectedRaceOptions then packs those properties into
 * a RaceControllerState for RaceController. Sliders are switched off in Awake and OnDisable and
 * switched back on at the start of reloadUI.
 */
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomRaceSetupScreen : UIScreenBase
{
    //  Public properties

    public TrackSettings track { get; private set; }
    /// <summary>
    /// The two direction flags map to the four race-direction slider entries: neither flag set is
    /// index 0, reverse only is 1, mirror only is 2, and both are 3.
    /// </summary>
    public bool isMirrorModeEnabled { get; private set; }
    public bool isReverseModeEnabled { get; private set; }
    public RaceMode raceMode { get; private set; }
    /// <summary>
    /// When true, the slider mapping ignores numOfLaps and selects the last laps entry instead.
    /// </summary>
    public bool isInfiniteRace { get; private set; }
    public uint numOfLaps { get; private set; }
    public bool isAIDisabled { get; private set; }
    public RubberBandingSettings.AIDifficulty aiDifficulty { get; private set; }

    //  Inspector

    public Transform footerSelectPrompt;
    public Transform footerBackPrompt;

    public TextMeshProUGUI raceTrackLabel;
    public SliderSelectControl raceTrackSlider;

    public TextMeshProUGUI raceTrackTypeLabel;
    public SliderSelectControl raceTrackTypeSlider;

    public TextMeshProUGUI gameModeLabel;
    public SliderSelectControl gameModeSlider;

    public TextMeshProUGUI numOfLapsLabel;
    public SliderSelectControl numOfLapsSlider;

    public TextMeshProUGUI aiDriversLabel;
    public SliderSelectControl aiDriversSlider;

    public TextMeshProUGUI numOfLocalPlayersLabel;

    //  Privates

    private bool initialSetupDone = false;

    /// <summary>
    /// Registers this screen with the base class as UIScreen.CustomRaceSetupScreen.
    /// </summary>
    protected CustomRaceSetupScreen() : base(UIScreen.CustomRaceSetupScreen) { }

    protected override void setupLocalisation()
    {
        // Replaces the {A} and {B} placeholders in the localised prompts with the code string for
        // the matching input button.
        footerSelectPrompt.GetComponentInChildren<TextMeshProUGUI>().text
            = StringUtility.getLocalisedString("General_Select").Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));

        footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text
            = StringUtility.getLocalisedString("General_Back").Replace("{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action2));

        raceTrackLabel.text = StringUtility.getLocalisedString("CustomRace_RaceTrack");
        raceTrackTypeLabel.text = StringUtility.getLocalisedString("CustomRace_RaceDirection");
        gameModeLabel.text = StringUtility.getLocalisedString("CustomRace_GameMode");
        numOfLapsLabel.text = StringUtility.getLocalisedString("CustomRace_NumOfLaps");
        aiDriversLabel.text = StringUtility.getLocalisedString("CustomRace_AIDrivers");
    }

    protected override GameObject getInitiallySelectedGameObject()
    {
        // Focus starts on the track slider's arrow button.
        return raceTrackSlider.arrowButton.gameObject;
    }

    //  Monobehaviour Callbacks

    public override void Awake()
    {
        // Sliders are switched off before base.Awake runs; reloadUI switches them back on when the
        // screen is enabled.
        toggleSliders(false);

        base.Awake();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Entering custom race setup stops any running tournament before the UI is rebuilt.
        TournamentController.instance.stopTournament();

        reloadUI();

        TrailsPlayerController.RemoveLocalNonUIControllingLocalPlayers();
    }

    public override void OnDisable()
    {
        toggleSliders(false);

        base.OnDisable();
    }

    private void reloadUI()
    {
        toggleSliders(true);

        // Defaults are set only on the first enable; later enables keep the choices last written
        // by StartButtonPressed.
        if (initialSetupDone == false)
        {
            // Random.Range with int arguments excludes the upper bound, so with three tracks it
            // returns 0, 1 or 2.
            track = TrailsSettings.game.allTracks[Random.Range(0, TrailsSettings.game.allTracks.Count)];

            isMirrorModeEnabled = false;
            isReverseModeEnabled = false;

            raceMode = TrailsSettings.game.raceModes[0];

            isInfiniteRace = false;

            numOfLaps = TrailsSettings.game.defaultNumOfLaps;

            isAIDisabled = false;
            aiDifficulty = RubberBandingSettings.AIDifficulty.Medium;

            initialSetupDone = true;
        }

        // Track / Selection slider

        for(int i = 0; i < raceTrackSlider.content.Count; i++)
        {
            // The slider can hold more items than there are tracks, and surplus items are hidden;
            // for example, with 6 items and 4 tracks, items 4 and 5 are hidden.
            var shouldDisplayThisItem = i < TrailsSettings.game.allTracks.Count;

            var uiItem = raceTrackSlider.content[i];

            uiItem.gameObject.SetActive(shouldDisplayThisItem);

            if (shouldDisplayThisItem == false) continue;

            // This local hides the track property inside the loop, so the property still holds the
            // chosen track.
            var track = TrailsSettings.game.allTracks[i];

            uiItem.GetComponent<Image>().sprite = track.displayIcon;
            uiItem.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString(track.displayName);
            uiItem.transform.Find("TextBg").GetComponent<Image>().sprite = track.displayNameBgImage;
        }

        // The stored track is matched to a slider position by GUID, not by reference.
        var trackIndex = getTrackIndexFromTrackGUID(track.GUID);
        raceTrackSlider.selectContentWithIndex(trackIndex);
        raceTrackSlider.handleScrolling(true);

        // Race Direction slider

        var contentLabels = new string[]
        {
            "RaceDirection_Forwards",
            "RaceDirection_Backwards",
            "RaceDirection_ForwardsMirrored",
            "RaceDirection_BackwardsMirrored"
        };

        // Labels are looked up by slider position, so the order of contentLabels must match
        // getTrackTypeIndexFromMirrorReverse and the decoding in StartButtonPressed.
        for (int i = 0; i < raceTrackTypeSlider.content.Count; i++)
        {
            var uiItem = raceTrackTypeSlider.content[i];
            uiItem.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString(contentLabels[i]);
        }

        var raceDirectionIndex = getTrackTypeIndexFromMirrorReverse(isMirrorModeEnabled, isReverseModeEnabled);
        raceTrackTypeSlider.selectContentWithIndex(raceDirectionIndex);
        raceTrackTypeSlider.handleScrolling(true);

        // Game Mode slider

        for (int i = 0; i < gameModeSlider.content.Count; i++)
        {
            var uiItem = gameModeSlider.content[i];

            // Each slider item maps by index to the entry at the same position in
            // TrailsSettings.game.raceModes.
            var mode = TrailsSettings.game.raceModes[i];
            uiItem.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString(mode.displayName);
        }
        var raceModeIndex = getRaceModeIndexFromRaceMode(raceMode);
        gameModeSlider.selectContentWithIndex(raceModeIndex);
        gameModeSlider.handleScrolling(true);

        // NumOfLaps slider

        for (int i = 0; i < numOfLapsSlider.content.Count; i++)
        {
            var uiItem = numOfLapsSlider.content[i];

            string numOfLapsText;

            // Every item except the last shows its lap count as index + 1, and the last item is
            // the infinite entry; with 6 items, items 0 to 4 read 1 to 5 and item 5 reads
            // infinite.
            if (i < numOfLapsSlider.content.Count - 1)
            {
                numOfLapsText = (i + 1).ToString();
            }
            else
            {
                numOfLapsText = StringUtility.getLocalisedString("CustomRace_NumOfLaps_Infinite");
            }

            uiItem.GetComponentInChildren<TextMeshProUGUI>().text = numOfLapsText;
        }

        var numOfLapsIndex = getNumOfLapsIndex(isInfiniteRace, numOfLaps);
        numOfLapsSlider.selectContentWithIndex(numOfLapsIndex);
        numOfLapsSlider.handleScrolling(true);

        // AI Difficulty slider

        contentLabels = new string[]
        {
            "CustomRace_AIDrivers_Disabled",
            "CustomRace_AIDrivers_Easy",
            "CustomRace_AIDrivers_Medium",
            "CustomRace_AIDrivers_Hard"
        };

        // Label order (disabled, easy, medium, hard) lines up with getAIIndexFromAISettings, which
        // returns 0 for disabled and otherwise uses the AIDifficulty value as the index.
        for (int i = 0; i < aiDriversSlider.content.Count; i++)
        {
            var uiItem = aiDriversSlider.content[i];
            uiItem.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString(contentLabels[i]);
        }

        var aiDifficultyIndex = getAIIndexFromAISettings(isAIDisabled, aiDifficulty);
        aiDriversSlider.selectContentWithIndex((int)aiDifficultyIndex);
        aiDriversSlider.handleScrolling(true);

        // Number of Local Players label

        numOfLocalPlayersLabel.text = "<sprite=" + StringUtility.GetFontSpriteIndexForLocalPlayerIcon() + "> " + CharacterSelectScreen.numOfExpectedLocalPlayers;
    }

    //  Custom Race Selections

    private int getTrackIndexFromTrackGUID(string trackGUID)
    {
        for (int i = 0; i < TrailsSettings.game.allTracks.Count; i++)
        {
            var track = TrailsSettings.game.allTracks[i];

            if (track.GUID == trackGUID)
            {
                return i;
            }
        }

        // When no track has the GUID, the error is logged and the first track's index is used.
        Debug.LogError("Could not find trackIndex for trackId " + trackGUID);
        return 0;
    }

    private int getTrackTypeIndexFromMirrorReverse(bool isMirrorModeEnabled, bool isReverseModeEnabled)
    {
        // Example: mirror on and reverse off returns 2, and StartButtonPressed decodes 2 back into
        // mirror on (2 >= 2) and reverse off (2 is neither 1 nor 3).
        if (isMirrorModeEnabled == false && isReverseModeEnabled == false) return 0;
        if (isMirrorModeEnabled == false && isReverseModeEnabled == true) return 1;
        if (isMirrorModeEnabled == true && isReverseModeEnabled == false) return 2;
        return 3;
    }

    private int getRaceModeIndexFromRaceMode(RaceMode raceMode)
    {
        for (int i = 0; i < TrailsSettings.game.raceModes.Length; i++)
        {
            var mode = TrailsSettings.game.raceModes[i];

            if (mode.GUID == raceMode.GUID)
            {
                return i;
            }
        }

        Debug.LogError("Could not find raceMode with unique id " + raceMode.GUID);
        return 0;
    }

    private int getNumOfLapsIndex(bool isInfiniteRace, uint numOfLaps)
    {
        // Infinite always maps to the last item; otherwise laps count from 1, so 3 laps selects
        // index 2.
        if (isInfiniteRace) return numOfLapsSlider.content.Count - 1;
        return (int)numOfLaps-1;
    }

    private uint getAIIndexFromAISettings(bool isAIDisabled, RubberBandingSettings.AIDifficulty aiDifficulty)
    {
        if (isAIDisabled) return 0;
        // The enum's numeric value is used directly as the slider index.
        return (uint)aiDifficulty;
    }
    
    // Input updates

    private void Update()
    {
        // Input is handled only while this screen is the active one.
        if (UIScreenManager.activeScreen != screenType) return;

        handleControllingPlayerInput();
    }

    private void toggleSliders(bool isEnabled)
    {
        // A single chained assignment sets all five sliders to the same enabled state.
        raceTrackSlider.enabled = raceTrackTypeSlider.enabled
            = gameModeSlider.enabled
            = numOfLapsSlider.enabled
            = aiDriversSlider.enabled = isEnabled;
    }

    private void handleControllingPlayerInput()
    {
        if (areScreenButtonsEnabled == false) return;

        // Acts when the button is released, not when it is pressed; if submit and cancel are both
        // released in the same frame, submit wins.
        if (InputModuleActionAdapter.uiActions.menuSubmit.WasReleased)
        {
            StartButtonPressed();
        }
        else if (InputModuleActionAdapter.uiActions.menuCancel.WasReleased)
        {
            BackButtonPressed();
        }
    }

    public void ApplySelectedRaceOptions()
    {
        // Uses the property values last written by StartButtonPressed, or the reloadUI defaults,
        // not the sliders' current selection.
        var raceControllerState = new RaceControllerState(numOfLaps, isInfiniteRace,
                                                           isAIDisabled, isMirrorModeEnabled, isReverseModeEnabled,
                                                           track, raceMode, aiDifficulty);

        RaceController.instance.ApplyNewState(raceControllerState);
    }

    public void StartButtonPressed()
    {
        // This is a public entry point that can be reached without handleControllingPlayerInput,
        // so it repeats the buttons-enabled guard.
        if (areScreenButtonsEnabled == false) return;

        var currentlySelectedTrackIndex = raceTrackSlider.currentlySelectedContentIndex;
        track = TrailsSettings.game.allTracks[currentlySelectedTrackIndex];

        var directionIndex = raceTrackTypeSlider.currentlySelectedContentIndex;
        // This reverses getTrackTypeIndexFromMirrorReverse: indices 2 and 3 mean mirror, and
        // indices 1 and 3 mean reverse.
        isMirrorModeEnabled = directionIndex >= 2;
        isReverseModeEnabled = directionIndex == 1 || directionIndex == 3;

        var modeIndex = gameModeSlider.currentlySelectedContentIndex;
        raceMode = TrailsSettings.game.raceModes[modeIndex];

        var lapsIndex = numOfLapsSlider.currentlySelectedContentIndex;
        // For the last item, isInfiniteRace is set and numOfLaps is still written as lapsIndex +
        // 1.
        isInfiniteRace = lapsIndex == numOfLapsSlider.content.Count - 1;
        numOfLaps = (uint)(lapsIndex + 1);

        var aiIndex = aiDriversSlider.currentlySelectedContentIndex;
        isAIDisabled = aiIndex == 0;
        // Index 0 sets isAIDisabled, and every index is cast to AIDifficulty, reversing the cast
        // in getAIIndexFromAISettings.
        aiDifficulty = (RubberBandingSettings.AIDifficulty)aiIndex;

        PlayButtonSFX(ButtonPressType.SubmitFired);

        GlobalGameState.ChangeState(GameState.CustomRaceCharacterSelect);
    }

    public void BackButtonPressed()
    {
        if (areScreenButtonsEnabled == false) return;

        PlayButtonSFX(ButtonPressType.CancelFired);

        // The demo flow returns to the title screen instead of the main menu.
        if (TrailsSettings.game.useDemoBuildFlow == true)
        {
            GlobalGameState.ChangeState(GameState.TitleScreen);
        }
        else
        {
            GlobalGameState.ChangeState(GameState.MainMenu);
        }
    }
}
