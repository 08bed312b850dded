/*
 * Runs the main menu. It localises the button and footer text, resets network and tournament
 * state, and picks a random character each time it is enabled. It also manages two fold-out panels
 * that choose how many local players join a custom or online race. A private state value records
 * which panel is open: ChangeState shows and hides buttons, drives the panel animators and raycast
 * blocking, and moves the event-system selection, while each button handler checks that state
 * before acting. A polling coroutine, started in OnEnable and stopped in OnDisable, re-highlights
 * a button when keyboard selection strays outside the visible set. Online play may first ask for a
 * cross-platform preference, stored in the UI-controlling player's save data, before going to
 * character select or showing a connection error.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using InControl;
using CalneliaUtilities;

public class MainMenuScreen : UIScreenBase {

    /// <summary>
    /// Which fold-out panel is open. ChangeState is the only writer of currentState; the button
    /// handlers and the selection checker read it to decide what is allowed.
    /// </summary>
    private enum MainMenuState {
        NoFoldOuts,
        CustomRaceFoldedOut,
        PlayOnlineFoldedOut
    }

    public Button tournamentModeButton;
    public Transform tutorialContainer;
    public TextMeshProUGUI tutorialLabel;
    public Button customRaceButton;
    public Animator customRacePlayerButtonContainer;
    /// <summary>
    /// Zero-based: button i stands for i+1 local players. When the panel opens, entries at or past
    /// the hardware's local-player maximum are hidden and entry 0 receives focus, so the array must
    /// not be empty.
    /// </summary>
    public Button[] customRacePlayerButtons;
    public Button playOnlineButton;
    public Animator playOnlinePlayerButtonContainer;
    /// <summary>
    /// Same layout as the custom race buttons: index i means i+1 local players, and entry 0 is
    /// focused when the online panel opens.
    /// </summary>
    public Button[] playOnlinePlayerButtons;
    public Button optionsButton;
    public Button quitButton;

    public Image characterIdleImage;

    public Transform footerSelectPrompt;
    public Transform footerBackPrompt;

    public Transform changeProfilePrompt;

    public TextMeshProUGUI crossPlatformPlayLabel;

    /// <summary>
    /// True while no tournament trophies have been obtained; it decides whether the tutorial
    /// container shows in the no-fold-out state.
    /// </summary>
    private bool isFirstRun;

    /// <summary>
    /// Handle for the selection-polling coroutine, kept so OnDisable can stop it; null when it is
    /// not running.
    /// </summary>
    private Coroutine mainMenuButtonSelectionChecker;

    private MainMenuState currentState;

    /// <summary>
    /// Registers this screen under its UIScreen identifier, which Update and the selection checker
    /// compare with UIScreenManager.activeScreen.
    /// </summary>
    protected MainMenuScreen() : base(UIScreen.MainMenuScreen) { }

    /// <summary>
    /// Fills every label from localised strings and substitutes placeholders. For example, the
    /// third player-count button (index 2) gets "3" in place of {PLAYERINDEX}, and both race
    /// buttons receive the hardware's local-player maximum.
    /// </summary>
    protected override void setupLocalisation() {
        var maxNumberOfLocalPlayers = PlatformService.hardware.MaxNumOfLocalPlayers.ToString();

        tournamentModeButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("MainMenu_StoryMode", CalneliaSystemLanguage.Unknown);
        customRaceButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("MainMenu_CustomRace", CalneliaSystemLanguage.Unknown).Replace("{MAXNUMOFLOCALPLAYERS}", maxNumberOfLocalPlayers);
        for (var i = 0; i < customRacePlayerButtons.Length; i++) {
            var numString = (i + 1).ToString();
            customRacePlayerButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("MainMenu_PlayerIndex", CalneliaSystemLanguage.Unknown).Replace("{PLAYERINDEX}", numString);
        }

        playOnlineButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("MainMenu_OnlineRace", CalneliaSystemLanguage.Unknown).Replace("{MAXNUMOFLOCALPLAYERS}", maxNumberOfLocalPlayers);
        for (var i = 0; i < playOnlinePlayerButtons.Length; i++) {
            var numString = (i + 1).ToString();
            playOnlinePlayerButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("MainMenu_PlayerIndex", CalneliaSystemLanguage.Unknown).Replace("{PLAYERINDEX}", numString);
        }

        optionsButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("MainMenu_Options", CalneliaSystemLanguage.Unknown);
        quitButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("MainMenu_Quit", CalneliaSystemLanguage.Unknown);

        // The {A} and {B} placeholders become the string codes for the submit and cancel input
        // buttons, so the footers show the matching controller glyphs.
        footerSelectPrompt.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("General_Select",  CalneliaSystemLanguage.Unknown).Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));
        footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text   = StringUtility.getLocalisedString("General_Back",    CalneliaSystemLanguage.Unknown).Replace("{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action2));

        var playerControllerWithUIControl = TrailsPlayerController.GetPlayerControllerWithUIControl();

        // Matchmaking data is available in the global save
        var globalSaveDataIsAvailable = playerControllerWithUIControl != null && playerControllerWithUIControl.saveData != null && playerControllerWithUIControl.saveData.saveGameData != null;

        // Cross platform play label

        var crossPlatformPromptText = string.Empty;

        // Cross-platform text is produced only when the platform supports it and no local player
        // in the lobby has turned it off.
        var crossPlatformPlayIsSupported = PlatformService.networking.IsCrossPlatformPlaySupported && !LobbyController.instance.hasAnyLocalPlayerDisabledCrossPlatformPlay;
        if (crossPlatformPlayIsSupported) {
            // Builds an inline TextMeshPro sprite tag; an icon index of 5, for example, yields
            // "<sprite=5>".
            var crossTexIconCodeForMultiplayerTab = "<sprite={ICONINDEX}>".Replace("{ICONINDEX}", StringUtility.GetFontSpriteIndexForCrossPlatformIcon().ToString());

            // Without save data the preference is treated as NoPreferenceSet, so the general
            // "enabled" wording is used rather than the PS4-and-PC wording.
            var crossPlatformPlayType = globalSaveDataIsAvailable ? (CrossPlatformPlayType)(int)playerControllerWithUIControl.saveData.saveGameData.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForCrossPlatformPlayType) : CrossPlatformPlayType.NoPreferenceSet;
            if (crossPlatformPlayType == CrossPlatformPlayType.EnabledAgainstPS4AndPCOnly) {
                crossPlatformPromptText = $"{crossTexIconCodeForMultiplayerTab} {StringUtility.getLocalisedString("General_CrossPlatformPS4Enabled", CalneliaSystemLanguage.Unknown)}";
            } else {
                crossPlatformPromptText = $"{crossTexIconCodeForMultiplayerTab} {StringUtility.getLocalisedString("General_CrossPlatformEnabled", CalneliaSystemLanguage.Unknown)}";
            }
        }

        // With save data, the label shows the region line, then the cross-platform line if there
        // is one, then the help text, each on its own line. Otherwise the label holds only the
        // cross-platform text, which may be empty.
        if (globalSaveDataIsAvailable) {
            var cloudRegionCodeKeyForPlayerOne = playerControllerWithUIControl.saveData.saveGameData;
            // CloudRegionCode.none is passed as the fallback value; the code then maps to a region
            // name that forms part of a localisation key.
            var regionCode = (CloudRegionCode)(int)cloudRegionCodeKeyForPlayerOne.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForMatchmakingRegion, (uint)CloudRegionCode.none);
            var regionName = StringUtility.getLocalisedString($"Options_MatchmakingRegionOption_{OptionsScreen.ConvertFromCloudRegionToRegionName(regionCode)}", CalneliaSystemLanguage.Unknown);

            var matchmakingRegionText = StringUtility.getLocalisedString("MainMenu_MatchmakingRegion", CalneliaSystemLanguage.Unknown).Replace("{NAMEOFREGION}", regionName);
            var regionCrossPlatformHelp = StringUtility.getLocalisedString("MainMenu_RegionCrossPlatformHelp", CalneliaSystemLanguage.Unknown);

            // The newline is added only when cross-platform text exists, so no blank line appears
            // before the help text.
            if (!string.IsNullOrEmpty(crossPlatformPromptText)) {
                crossPlatformPromptText = $"{crossPlatformPromptText}{System.Environment.NewLine}";
            }

            crossPlatformPlayLabel.text = $"{matchmakingRegionText}{System.Environment.NewLine}{crossPlatformPromptText}{regionCrossPlatformHelp}";
        } else {
            crossPlatformPlayLabel.text = crossPlatformPromptText;
        }


        // {A} is replaced with nothing, so this start prompt shows no button glyph.
        tutorialLabel.text = StringUtility.getLocalisedString("Title_Start", CalneliaSystemLanguage.Unknown).Replace("{A}", string.Empty);
    }

    /// <summary>
    /// The story-mode button is the default focus. The selection checker also falls back to it when
    /// the current selection becomes invalid.
    /// </summary>
    override protected GameObject getInitiallySelectedGameObject() {
        return tournamentModeButton.gameObject;
    }

    /// <summary>
    /// The change-profile prompt is hidden before the base class runs its own Awake.
    /// </summary>
    public override void Awake() {
        changeProfilePrompt.gameObject.SetActive(false);

        base.Awake();
    }

    /// <summary>
    /// Order matters here. The network is dropped and the tournament stopped before the trophy
    /// count is read, and the screen bails out early if the UI player's save data is missing.
    /// </summary>
    public override void OnEnable() {
        base.OnEnable();

        if (PlatformService.networking.IsConnectedToNetwork) {
            Debug.LogError("Forcibly disconnecting from network on main menu - this should have happened already earlier in the flow");
            PlatformService.networking.DisconnectFromNetwork();
        }

        TournamentController.instance.stopTournament();
        // This is read after stopTournament, so the first-run flag reflects trophies already
        // obtained.
        isFirstRun = TournamentController.instance.getNumOfTournamentTrophiesObtained() == 0;

        tutorialContainer.gameObject.SetActive(isFirstRun);

        // The integer Random.Range overload excludes its upper bound, so the index is valid for
        // any non-empty profile array.
        var randomCharacterIndex = Random.Range(0, TrailsSettings.game.characterProfiles.Length);
        characterIdleImage.sprite = TrailsSettings.game.characterProfiles[randomCharacterIndex].bodyShotIdle;

        // The chosen character's confident effect plays about a second later, matching the idle
        // image just set.
        StartCoroutine(playCharacterSFXAfterDelay(charIndex: randomCharacterIndex));

        // Playing the animate-out state at normalised time 1 snaps both panels to their hidden end
        // pose, with no visible animation on entry.
        customRacePlayerButtonContainer.Play(UIScreenManager.animateOutHash, 0, 1);
        playOnlinePlayerButtonContainer.Play(UIScreenManager.animateOutHash, 0, 1);

        TrailsPlayerController.RemoveLocalNonUIControllingLocalPlayers();

        var playerControllerWithUIControl = TrailsPlayerController.GetPlayerControllerWithUIControl();
        // With no UI-controlling player, or no save data, the return to the title screen is
        // deferred one frame. The options refresh, the selection checker and the state reset are
        // then skipped.
        if (playerControllerWithUIControl == null || playerControllerWithUIControl.saveData.saveGameData == null) {
            Debug.LogWarning("UI Controlling player found to have null saved data - going back to Title screen");

            // If playerController is null it means the UI Supremo needs to choose a new profile (due to a recent tournament completion triggering an account change)
            // Since that requires OnEnable etc, we need to wait for the next frame so go back to the Title screen that next frame and then decide what to do
            StartCoroutine(goBackToTitleScreenNextFrame());
            return;
        }

        // Force an update of the settings
        if (GlobalGameState.current == GameState.MainMenu && GlobalGameState.previous == GameState.TitleScreen) {
            var optionsScreen = UIScreenManager.getScreen<OptionsScreen>(UIScreen.OptionsScreen);
            optionsScreen.initialiseDataFromSave();
        }

        // CHeck if we need to highlight a different button. Occurs when using keyboard. Coroutine doesn't end until OnDisable
        mainMenuButtonSelectionChecker = StartCoroutine(CheckThatMainMenuButtonSelectionIsValid());

        // Picking a player count leaves currentState folded out. Re-entering the menu therefore
        // passes that old state to ChangeState, which puts focus back on the custom race or online
        // button that opened the panel.
        ChangeState(MainMenuState.NoFoldOuts);
    }

    /// <summary>
    /// Both panels are hidden and polling is stopped before the base class disables the screen.
    /// </summary>
    public override void OnDisable() {
        customRacePlayerButtonContainer.SetBool(UIScreenManager.isVisibleHash, false);
        playOnlinePlayerButtonContainer.SetBool(UIScreenManager.isVisibleHash, false);

        if (mainMenuButtonSelectionChecker != null) {
            StopCoroutine(mainMenuButtonSelectionChecker);
            mainMenuButtonSelectionChecker = null;
        }

        base.OnDisable();
    }

    // Start is called before the first frame update
    void Start() {
        // only show quit if actually relevant
        quitButton.gameObject.SetActive(PlatformService.hardware.IsQuitAllowed);
    }

    /// <summary>
    /// Yielding 0 waits a single frame before the global state changes to the title screen.
    /// </summary>
    IEnumerator goBackToTitleScreenNextFrame() {
        yield return 0;

        GlobalGameState.ChangeState(GameState.TitleScreen);
    }

    // Bodge it using a coroutine function to check every 0.1 seconds that a selection is valid when using the keyboard. Mouse is handled via callbacks, but the keyboard is a bit awkward
    // The StopCoroutine is called in different places, sometimes the disable for this script hasn't happened yet but the current screen is in a transition state. This can cause unwanted highlighting of a button
    // so extra safety by comparing the enabled status of this script and the current screen
    IEnumerator CheckThatMainMenuButtonSelectionIsValid() {
        // The loop ends on its own once the component is disabled, and OnDisable also stops it
        // directly.
        while (enabled) {
            var currentEventSystem = PersistentObjects.eventSystem;
            // Checks run only when this is the active screen, the event system and UGUI navigation
            // are both on, and something is selected.
            if (UIScreenManager.activeScreen == screenType && currentEventSystem.enabled && isUGUINavigationEnabled && currentEventSystem.currentSelectedGameObject != null) {
                var currentlySelectedObjectParent = currentEventSystem.currentSelectedGameObject.transform.parent;

                var requiresNewHighlight = false;
                // In the top-level state, any selection inside either panel is invalid; in a
                // fold-out state, any selection outside that panel is invalid. For example, with
                // the custom race panel open and Options selected, a new highlight is needed.
                if (currentState == MainMenuState.NoFoldOuts && (currentlySelectedObjectParent == customRacePlayerButtonContainer.transform || currentlySelectedObjectParent == playOnlinePlayerButtonContainer.transform)) {
                    requiresNewHighlight = true;
                } else if (currentState == MainMenuState.CustomRaceFoldedOut && currentlySelectedObjectParent != customRacePlayerButtonContainer.transform) {
                    requiresNewHighlight = true;
                } else if (currentState == MainMenuState.PlayOnlineFoldedOut && currentlySelectedObjectParent != playOnlinePlayerButtonContainer.transform) {
                    requiresNewHighlight = true;
                }

                if (requiresNewHighlight) {
                    // The remembered selection is pointed at the story-mode button before the base
                    // highlight routine runs.
                    lastSelectedObject = getInitiallySelectedGameObject();
                    highlightInitiallySelectedGameObject();
                }
            }

            // A realtime wait keeps polling every 0.1 seconds even when the time scale is zero.
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    void Update() {
        // Only the active screen reacts to input, so a cancel press while another screen is in
        // front is ignored.
        if (UIScreenManager.activeScreen != screenType) {
            return;
        }

        if (areScreenButtonsEnabled) {
            // Send B / East / Backspace to UI Screen back button           
            if (InputModuleActionAdapter.uiActions.menuCancel.WasReleased) {
                BackButtonPressed();
            }
        }
    }

    private IEnumerator playCharacterSFXAfterDelay(int charIndex) {
        // This wait uses scaled time, unlike the realtime wait used by the selection poll.
        yield return new WaitForSeconds(seconds: 1.0f);

        Effect.PlayOneShot(TrailsSettings.game.characterProfiles[charIndex].confidentEffect);
    }

    /// <summary>
    /// The old state is kept so that closing a panel can hand focus back to the button that opened
    /// it.
    /// </summary>
    void ChangeState (MainMenuState newState) {
        var oldState = currentState;
        currentState = newState;

        switch (currentState) {
            case MainMenuState.NoFoldOuts:
            // The default label shares this branch, so any unlisted state value lays out the menu
            // as top-level.
            default: {
                customRacePlayerButtonContainer.SetBool(UIScreenManager.isVisibleHash, false);
                // Turning off raycast blocking stops a hidden panel from taking mouse clicks.
                customRacePlayerButtonContainer.GetComponent<CanvasGroup>().blocksRaycasts = false;

                playOnlinePlayerButtonContainer.SetBool(UIScreenManager.isVisibleHash, false);
                playOnlinePlayerButtonContainer.GetComponent<CanvasGroup>().blocksRaycasts = false;

                tournamentModeButton.gameObject.SetActive(true);
                tutorialContainer.gameObject.SetActive(isFirstRun);

                customRaceButton.gameObject.SetActive(true);

                playOnlineButton.gameObject.SetActive(true);

                optionsButton.gameObject.SetActive(true);

                quitButton.gameObject.SetActive(PlatformService.hardware.IsQuitAllowed);

                // Re-enables the two parent buttons, which are disabled while their panel is open.
                customRaceButton.enabled = true;
                playOnlineButton.enabled = true;

                // Moving from top-level to top-level leaves the selection as it is; only closing a
                // panel moves focus.
                if (oldState == MainMenuState.CustomRaceFoldedOut) {
                    PersistentObjects.eventSystem.SetSelectedGameObject(null);
                    PersistentObjects.eventSystem.SetSelectedGameObject(customRaceButton.gameObject);
                } else if (oldState == MainMenuState.PlayOnlineFoldedOut) {
                    PersistentObjects.eventSystem.SetSelectedGameObject(null);
                    PersistentObjects.eventSystem.SetSelectedGameObject(playOnlineButton.gameObject);
                }

                break;
            }

            case MainMenuState.CustomRaceFoldedOut: {
                customRacePlayerButtonContainer.SetBool(UIScreenManager.isVisibleHash, true);
                customRacePlayerButtonContainer.GetComponent<CanvasGroup>().blocksRaycasts = true;

                playOnlinePlayerButtonContainer.SetBool(UIScreenManager.isVisibleHash, false);
                playOnlinePlayerButtonContainer.GetComponent<CanvasGroup>().blocksRaycasts = false;

                // For example, if the hardware allows 2 local players, only buttons 0 and 1 are
                // shown.
                for (var i = 0; i < customRacePlayerButtons.Length; i++) {
                    customRacePlayerButtons[i].gameObject.SetActive(i < PlatformService.hardware.MaxNumOfLocalPlayers);
                }

                tournamentModeButton.gameObject.SetActive(false);
                tutorialContainer.gameObject.SetActive(false);
                customRaceButton.gameObject.SetActive(true);
                playOnlineButton.gameObject.SetActive(false);
                optionsButton.gameObject.SetActive(false);
                quitButton.gameObject.SetActive(false);

                PersistentObjects.eventSystem.SetSelectedGameObject(null);
                PersistentObjects.eventSystem.SetSelectedGameObject(customRacePlayerButtons[0].gameObject);

                // The parent button stays visible but its Button component is disabled, so it
                // cannot be pressed again while its panel is open.
                customRaceButton.enabled = false;
                playOnlineButton.enabled = false;

                break;
            }

            case MainMenuState.PlayOnlineFoldedOut: {
                customRacePlayerButtonContainer.SetBool(UIScreenManager.isVisibleHash, false);
                customRacePlayerButtonContainer.GetComponent<CanvasGroup>().blocksRaycasts = false;

                playOnlinePlayerButtonContainer.SetBool(UIScreenManager.isVisibleHash, true);
                playOnlinePlayerButtonContainer.GetComponent<CanvasGroup>().blocksRaycasts = true;

                for (var i = 0; i < playOnlinePlayerButtons.Length; i++) {
                    playOnlinePlayerButtons[i].gameObject.SetActive(i < PlatformService.hardware.MaxNumOfLocalPlayers);
                }

                tournamentModeButton.gameObject.SetActive(false);
                tutorialContainer.gameObject.SetActive(false);
                customRaceButton.gameObject.SetActive(false);
                playOnlineButton.gameObject.SetActive(true);
                optionsButton.gameObject.SetActive(false);
                quitButton.gameObject.SetActive(false);

                PersistentObjects.eventSystem.SetSelectedGameObject(null);
                PersistentObjects.eventSystem.SetSelectedGameObject(playOnlinePlayerButtons[0].gameObject);

                customRaceButton.enabled = false;
                playOnlineButton.enabled = false;

                break;
            }
        }

        // The region and cross-platform label is visible only while the online panel is open.
        crossPlatformPlayLabel.enabled = currentState == MainMenuState.PlayOnlineFoldedOut;
    }

    /// <summary>
    /// The quit-allowed check is repeated here because this method runs later, as the confirm
    /// callback of the quit alert.
    /// </summary>
    private void quitGame() {
        if (!PlatformService.hardware.IsQuitAllowed) {
            return;
        }
        Application.Quit();
    }

    private void stayOnMainMenu() {
        // The decline callback of the quit alert: it restores the previous global state.
        GlobalGameState.ChangeState(GlobalGameState.previous);
    }

    private void onlineUserErrorDismissed() {
        // Runs when the connection-error alert is dismissed and re-enters the main menu state.
        GlobalGameState.ChangeState(GameState.MainMenu);
    }

    private void enableCrossPlatformThenProceed() {
        var playerControllerWithUIControl = TrailsPlayerController.GetPlayerControllerWithUIControl();
        // A "yes" answer to the cross-platform prompt saves EnabledAgainstAll; the matching "no"
        // handler below saves Disabled. Both then continue to online play.
        playerControllerWithUIControl.saveData.writeCrossPlatformPlayType(CrossPlatformPlayType.EnabledAgainstAll);

        proceedToPlayOnline();
    }

    private void disableCrossPlatformThenProceed() {
        var playerControllerWithUIControl = TrailsPlayerController.GetPlayerControllerWithUIControl();
        playerControllerWithUIControl.saveData.writeCrossPlatformPlayType(CrossPlatformPlayType.Disabled);

        proceedToPlayOnline();
    }

    private void proceedToPlayOnline() {
        // The game moves to network character select only when it is online; otherwise it shows an
        // error alert whose dismissal re-enters the main menu.
        if (PlatformService.networking.IsConnectedOnline) {
            PersistentObjects.eventSystem.SetSelectedGameObject(null);
            GlobalGameState.ChangeState(GameState.NetworkGameCharacterSelect);
        } else {
            var errorMessage = StringUtility.getLocalisedString("Connecting_Error_FailedToConnectToNetwork", CalneliaSystemLanguage.Unknown);
            var affirmativeMessage = StringUtility.getLocalisedString("General_Ok", CalneliaSystemLanguage.Unknown);
            AlertScreen.showAlertScreen(errorMessage, affirmativeMessage, onlineUserErrorDismissed);
        }
    }

    // this has to manually set the triggers as Unity seems to have broken this
    public override void ButtonSelectionChanged() {
        base.ButtonSelectionChanged();

        // set animation triggers for buttons
        var mainButtons = new Button[] {
            tournamentModeButton,
            customRaceButton,
            playOnlineButton,
            optionsButton,
            quitButton
        };

        // Each visible main button that is not selected is disabled and re-enabled, and its
        // animator gets the "Normal" trigger, resetting its look. The selected button and hidden
        // buttons are left alone.
        for (var i = 0; i < mainButtons.Length; i++) {
            if (mainButtons[i].gameObject.activeSelf && PersistentObjects.eventSystem.currentSelectedGameObject != mainButtons[i].gameObject) {
                @mainButtons[i].enabled = false;
                @mainButtons[i].enabled = true;
                @mainButtons[i].GetComponent < Animator>().SetTrigger("Normal");
            }
        }
    }

    public void BackButtonPressed() {
        if (!areScreenButtonsEnabled) {
            return;
        }

        PlayButtonSFX(ButtonPressType.CancelFired);
        // At the top level, back returns to the title screen; with a panel open, it only closes
        // the panel.
        if (currentState == MainMenuState.NoFoldOuts) {
            GlobalGameState.ChangeState(GameState.TitleScreen);
        } else {
            ChangeState(MainMenuState.NoFoldOuts);
        }
    }

    public void PlayOnlineButtonPressed() {
        // The online panel opens only when matchmaking is supported and no panel is already open.
        if (!areScreenButtonsEnabled || !PlatformService.networking.IsMatchmakingSupported || currentState != MainMenuState.NoFoldOuts) {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);
        ChangeState(MainMenuState.PlayOnlineFoldedOut);
    }

    public void PlayOnlinePlayerButtonPressed(int buttonIndex) {
        if (!areScreenButtonsEnabled || !PlatformService.networking.IsMatchmakingSupported || currentState != MainMenuState.PlayOnlineFoldedOut) {
            return;
        }

        // buttonIndex is zero-based, so button 0 means one expected local player.
        CharacterSelectScreen.numOfExpectedLocalPlayers = buttonIndex+1;

        // Cross platform request if unset
        if (PlatformService.networking.IsCrossPlatformPlaySupported) {
            var playerControllerWithUIControl = TrailsPlayerController.GetPlayerControllerWithUIControl();
            var saveData = playerControllerWithUIControl.saveData.saveGameData;
            var crossPlatformPlayType = (CrossPlatformPlayType)(int)saveData.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForCrossPlatformPlayType);

            var crossPlayNoPreferenceHasYetToBeSelected = crossPlatformPlayType == CrossPlatformPlayType.NoPreferenceSet;
            // With no preference saved, the method shows a yes/no alert and returns. Going online
            // then happens in the chosen callback, and the submit sound is not played here.
            if (crossPlayNoPreferenceHasYetToBeSelected) {
                var crossPlatformPrompt = StringUtility.getLocalisedString("MainMenu_EnableCrossPlatformPrompt", CalneliaSystemLanguage.Unknown);
                var affirmativeMessage = StringUtility.getLocalisedString("General_Yes", CalneliaSystemLanguage.Unknown);
                var declineMessage = StringUtility.getLocalisedString("General_No", CalneliaSystemLanguage.Unknown);
                AlertScreen.showAlertScreen(crossPlatformPrompt, affirmativeMessage, enableCrossPlatformThenProceed, declineMessage, disableCrossPlatformThenProceed, true, false);
                return;
            }
        }

        // Reached when cross-platform play is unsupported or a preference is already saved, so the
        // method goes straight to the online check.
        PlayButtonSFX(ButtonPressType.SubmitFired);
        proceedToPlayOnline();
    }

    public void CareerModeButtonPressed() {
        if (!areScreenButtonsEnabled) {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);
        GlobalGameState.ChangeState(GameState.TournamentSelect);
    }

    public void CustomRaceButtonPressed() {
        // The custom race panel opens only from the top-level state.
        if (!areScreenButtonsEnabled || currentState != MainMenuState.NoFoldOuts) {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);
        ChangeState(MainMenuState.CustomRaceFoldedOut);
    }

    public void CustomRacePlayerButtonPressed(int buttonIndex) {
        if (!areScreenButtonsEnabled || currentState != MainMenuState.CustomRaceFoldedOut) {
            return;
        }

        // Same index-to-count mapping as for online play. The selection is cleared before the
        // global state changes to custom race setup.
        CharacterSelectScreen.numOfExpectedLocalPlayers = buttonIndex+1;
        PersistentObjects.eventSystem.SetSelectedGameObject(null);

        PlayButtonSFX(ButtonPressType.SubmitFired);
        GlobalGameState.ChangeState(GameState.CustomRaceSetup);
    }

    public void OptionsButtonPressed() {
        if (!areScreenButtonsEnabled) {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);
        GlobalGameState.ChangeState(GameState.Options);
    }

    public void QuitButtonPressed() {
        if (!areScreenButtonsEnabled) {
            return;
        }

        // This blocks only when the platform service is initialised and disallows quitting;
        // quitGame checks again before calling Application.Quit.
        if (PlatformService.isInitialized && !PlatformService.hardware.IsQuitAllowed) {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);
        var areYouSureYouWantToQuitMessage = StringUtility.getLocalisedString("Alert_AreYouSureYouWantToQuit", CalneliaSystemLanguage.Unknown);
        var affirmativeMessage = StringUtility.getLocalisedString("General_Yes", CalneliaSystemLanguage.Unknown);
        var cancelMessage = StringUtility.getLocalisedString("General_No", CalneliaSystemLanguage.Unknown);
        // Confirming calls quitGame and declining calls stayOnMainMenu.
        AlertScreen.showAlertScreen(areYouSureYouWantToQuitMessage, affirmativeMessage, quitGame, cancelMessage, stayOnMainMenu);
    }
}
