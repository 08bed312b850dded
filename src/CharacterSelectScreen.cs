/*
 * Drives the local multiplayer character picker. Each slider slot is bound to one local human
 * player controller, shows a scrollable row of character portraits, and holds that player's
 * highlighted character, confirmation and team. Lifecycle hooks bind controllers to slots and
 * subscribe to player change events, and those events call refreshAll, which copies controller
 * state into the slots and then redraws them. Each frame, Update polls for new devices joining
 * offline, keeps the lobby countdown current and animates the cards, while per-player input
 * arrives through handleExistingPlayerInput. Once every expected slot is confirmed, a coroutine
 * waits, corrects team overflow and changes the global game state according to the current select
 * flow; the back path picks a prior state the same way. The isProceeding and
 * isPlayerJoinInProgress flags block input while these asynchronous steps are pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Calnelia.Localisation;
using InControl;

/// <summary>
/// Slider i normally belongs to local controller i. On enable, slots at or beyond
/// numOfExpectedLocalPlayers are hidden.
/// </summary>
public class CharacterSelectScreen : UIScreenBase
{
    /// <summary>
    /// setupLocalisation fills the back, select, move and team prompt labels. Awake hides the grip
    /// prompt, and OnEnable shows the team prompt only when canChangeTeam holds.
    /// </summary>
    public Transform footerBackPrompt;
    public Transform footerSelectPrompt;
    public Transform footerMovePrompt;
    public Transform footerChangeGripPrompt;
    public Transform footerChangeTeamPrompt;
    /// <summary>
    /// setupCharacterPortraits requires each slider's content list to have at least one entry per
    /// character profile, in the same order as TrailsSettings.game.characterProfiles.
    /// </summary>
    public CharacterSelectSlider[] characterSliders;
    
    /// <summary>
    /// Holds the controller that had UI control when the screen was enabled. Control is cleared
    /// while the screen is open so each player drives their own slot, and OnDisable hands it back.
    /// A cancel from this controller's device backs out of the screen.
    /// </summary>
    TrailsPlayerController previouslyControllingPlayer;
    
    /// <summary>
    /// Drives which slots are visible, where dividers appear, the cap on local joins and how many
    /// slots must confirm before proceeding.
    /// </summary>
    public static int numOfExpectedLocalPlayers;

    // This allows us to track the gamestate we were in before going to Character Select.
    private GameState priorToLobbyPlayerSelectNonAlertGameState;

    /// <summary>
    /// Used to prevent players from being able to change the team of a player that is in the process of being added.
    /// </summary>
    bool isProceeding;
    
    /// <summary>
    /// Used to prevent a race condition caused by player entry being asynchronous.
    /// </summary>
    bool isPlayerJoinInProgress;

    /// <summary>
    /// The screen id passed to the base becomes screenType, which the Update and event guards
    /// compare against UIScreenManager.activeScreen.
    /// </summary>
    protected CharacterSelectScreen()
        : base(UIScreen.CharacterSelectScreen)
    {
    }

    /// <summary>
    /// Team changes are allowed only in custom race character select, with at least two expected
    /// local players and a race mode that has more than one team and more than one car per team. It
    /// is false when the setup screen or its race mode is missing. For example, 2 players, 2 teams
    /// and 1 car per team gives false.
    /// </summary>
    bool canChangeTeam
    {
        get
        {
            var customRaceSetupScreen = UIScreenManager.getScreen<CustomRaceSetupScreen>(UIScreen.CustomRaceSetupScreen);
            if (!customRaceSetupScreen || !customRaceSetupScreen.raceMode)
                return false;

            int numOfTeams = customRaceSetupScreen.raceMode.numOfTeams;
            int numOfCarsPerTeam = customRaceSetupScreen.raceMode.numOfCarsPerTeam;
            return GlobalGameState.current == GameState.CustomRaceCharacterSelect
                && numOfExpectedLocalPlayers > 1
                && numOfTeams > 1
                && numOfCarsPerTeam > 1;
        }
    }

    protected override void setupLocalisation()
    {
        // Each prompt is a localised string whose placeholder, such as "{B}", is replaced by the
        // glyph code of the matching button.
        footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text =
            StringUtility.getLocalisedString("General_Back", CalneliaSystemLanguage.Unknown).Replace("{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action2));
        footerSelectPrompt.GetComponentInChildren<TextMeshProUGUI>().text =
            StringUtility.getLocalisedString("General_Select", CalneliaSystemLanguage.Unknown).Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));
        footerMovePrompt.GetComponentInChildren<TextMeshProUGUI>().text =
            StringUtility.getLocalisedString("CharacterSelect_ChangeRacer", CalneliaSystemLanguage.Unknown).Replace("{MOVEX}", StringUtility.getStringCodeForInputButton(InputControlType.MoveX));
        footerChangeTeamPrompt.GetComponentInChildren<TextMeshProUGUI>().text =
            StringUtility.getLocalisedString("CharacterSelect_ChangeTeam", CalneliaSystemLanguage.Unknown).Replace("{X}", StringUtility.getStringCodeForInputButton(InputControlType.Action3));

        // The join prompt is built once and the same text is shared by every slider.
        string actionButtonCode = StringUtility.getStringCodeForInputButton(InputControlType.Action1);
        string joinPromptLabelStr = StringUtility.getLocalisedString("CharacterSelect_JoinPrompt", CalneliaSystemLanguage.Unknown).Replace("{A}", actionButtonCode);
        for (int i = 0; i < characterSliders.Length; ++i)
            characterSliders[i].joinLabel.text = joinPromptLabelStr;
    }

    protected override GameObject getInitiallySelectedGameObject()
    {
        // Nothing is selected through event-system navigation; each player's input reaches their
        // own slot through handleExistingPlayerInput.
        return null;
    }
    
    public override void Awake()
    {
        // Select controls stay off until refreshUIElements enables them for occupied slots.
        for (int i = 0; i < characterSliders.Length; ++i)
            characterSliders[i].sliderSelectControl.enabled = false;
        
        footerChangeGripPrompt.gameObject.SetActive(false);

        // Listeners are added here and removed in OnDestroy, so they stay registered while the
        // screen is disabled; both handlers return early unless this screen is active.
        TrailsPlayerController.OnLocalHumanPlayerControllersChanged.AddListener(OnPlayersDidChange);
        TrailsPlayerState.OnAnyPlayerStateChanged.AddListener(OnPlayersStateDidChange);

        base.Awake();
    }

    public override void OnDestroy()
    {
        TrailsPlayerController.OnLocalHumanPlayerControllersChanged.RemoveListener(OnPlayersDidChange);
        TrailsPlayerState.OnAnyPlayerStateChanged.RemoveListener(OnPlayersStateDidChange);

        base.OnDestroy();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // UI control is taken from whichever controller had it and remembered, so OnDisable can
        // restore it.
        var playerControllingUI = TrailsPlayerController.GetPlayerControllerWithUIControl();
        if (playerControllingUI != null)
        {
            previouslyControllingPlayer = playerControllingUI;
            TrailsPlayerController.SetPlayerControllerWithUIControl(null);
        }

        // Controllers are bound to slots by list position; unbound slots are set to null so
        // refreshPlayerData can hand them to late joiners.
        for (int i = 0; i < characterSliders.Length; ++i)
        {
            if (i < TrailsPlayerController.localHumanPlayerControllers.Count)
                characterSliders[i].linkedPlayerController = TrailsPlayerController.localHumanPlayerControllers[i];
            else
                characterSliders[i].linkedPlayerController = null;
        }

        setupCharacterPortraits();

        for (int i = 0; i < characterSliders.Length; ++i)
            characterSliders[i].gameObject.SetActive(i < numOfExpectedLocalPlayers);

        // Clearing to -1 before refreshAll makes refreshPlayerData rewrite each bound slot's
        // character and team from controller state, and every visit starts with no confirmations.
        resetPlayerConfirmations();
        refreshAll();

        // Passing true makes each card update immediately instead of animating, so the portraits
        // snap to the synced selection on entry.
        for (int i = 0; i < characterSliders.Length; ++i)
            characterSliders[i].sliderSelectControl.handleScrolling(true);

        footerChangeTeamPrompt.gameObject.SetActive(canChangeTeam);
        
        // The prior state is recorded only when lobby select was entered from one of the three
        // lobby waiting states. Otherwise the field keeps its old value, and the proceed and back
        // paths fall back to LobbyWaitingForMinimumPlayers unless it is one of those three.
        if (GlobalGameState.current == GameState.LobbyCharacterSelect)
        {
            if (GlobalGameState.previous == GameState.LobbyIntermission
                || GlobalGameState.previous == GameState.LobbyWaitingForFullGame
                || GlobalGameState.previous == GameState.LobbyWaitingForMinimumPlayers)
            {
                priorToLobbyPlayerSelectNonAlertGameState = GlobalGameState.previous;
            }
        }

        // Cleared on each entry so a visit that ended while proceeding does not leave input
        // blocked on the next visit.
        isProceeding = false;
    }
    
    public override void OnDisable()
    {
        for (int i = 0; i < characterSliders.Length; ++i)
            characterSliders[i].enabled = false;
        
        // Hands UI control back to the controller that had it before this screen opened.
        if (previouslyControllingPlayer != null)
            TrailsPlayerController.SetPlayerControllerWithUIControl(previouslyControllingPlayer);

        isProceeding = false;
        
        base.OnDisable(); 
    }

    /// <summary>
    /// For every character profile i and every slider, fills the portrait at content index i. It
    /// sets the idle card sprite, the localised name and descriptor, and three labelled rows of
    /// five stars for painting, boosting and handling in that order.
    /// </summary>
    void setupCharacterPortraits()
    {
        for (int i = 0; i < TrailsSettings.game.characterProfiles.Length; ++i)
        {
            var characterProfile = TrailsSettings.game.characterProfiles[i];
            for (int j = 0; j < characterSliders.Length; ++j)
            {
                var characterSlider = characterSliders[j];
                var portrait = characterSlider.sliderSelectControl.content[i].GetComponent<CharacterSelectPortrait>();

                portrait.characterInfoCard.sprite = characterProfile.cardIdle;
                portrait.characterNameLabel.text = StringUtility.getLocalisedString(characterProfile.displayName, CalneliaSystemLanguage.Unknown);
                portrait.characterInfoStatsTitle.text = StringUtility.getLocalisedString(characterProfile.carProfile.displayDescriptor, CalneliaSystemLanguage.Unknown);
                var statRows = new[] { portrait.statsStars0, portrait.statsStars1, portrait.statsStars2 };
                var raceCarDesctriptorLabels = new[] { portrait.raceCarStatsLabel0, portrait.raceCarStatsLabel1, portrait.raceCarStatsLabel2 };
                var raceCarDesctriptorLabelKeys = new[] { "TournamentConfirm_PaintingStatLabel", "TournamentConfirm_BoostingStatLabel", "TournamentConfirm_HandlingStatLabel" };
                for (int statsStarIndex = 0; statsStarIndex < statRows.Length; ++statsStarIndex)
                {
                    raceCarDesctriptorLabels[statsStarIndex].text = StringUtility.getLocalisedString(raceCarDesctriptorLabelKeys[statsStarIndex], CalneliaSystemLanguage.Unknown);
                    
                    for (int starIndex = 0; starIndex < 5; ++starIndex)
                    {
                        int stat;
                        // statsStarIndex picks the stat for the row: 0 is painting, 1 is boosting
                        // and anything else is handling.
                        if (statsStarIndex == 0)
                            stat = characterProfile.carProfile.displayPaintingStats;
                        else if (statsStarIndex == 1)
                            stat = characterProfile.carProfile.displayBoostingStats;
                        else
                            stat = characterProfile.carProfile.displayHandlingStats;
                        
                        // A star is filled when starIndex is at most stat. For example, stat 2
                        // fills stars 0, 1 and 2 and leaves stars 3 and 4 unfilled.
                        bool isFilled = stat + 1 > starIndex;
                        statRows[statsStarIndex][starIndex].sprite = isFilled ? TrailsSettings.ui.statsStarFilled : TrailsSettings.ui.statsStarUnfilled;
                    }
                }
            }
        }
    }

    void OnPlayersDidChange()
    {
        // Player list changes that arrive while another screen is active are ignored; OnEnable
        // rebinds the slots anyway when the screen next opens.
        if (UIScreenManager.activeScreen != screenType)
            return;
        
        refreshAll();
    }

    void OnPlayersStateDidChange()
    {
        // Same guard as OnPlayersDidChange; any player state change redraws every slot.
        if (UIScreenManager.activeScreen != screenType)
            return;
        
        refreshAll();
    }

    void resetPlayerConfirmations()
    {
        for (int i = 0; i < characterSliders.Length; ++i)
        {
            var characterSlider = characterSliders[i];
            // The value -1 marks no character and no team; refreshUIElements skips drawing
            // character details for a slot whose index is below zero.
            characterSlider.highlightedCharacterIndex = -1;
            characterSlider.didConfirmCharacterSelection = false;
            characterSlider.playerTeamIndex = -1;
        }
    }

    void refreshAll()
    {
        // Data must be synced first, because refreshUIElements only reads the slider fields that
        // refreshPlayerData writes.
        refreshPlayerData();
        refreshUIElements();
    }
    
    /// <summary>
    /// For each local controller, finds its slot or claims the first unbound one. It gives the
    /// controller a character GUID if it has none, maps that GUID to a portrait index, and
    /// normalises the team index before copying it to the slot.
    /// </summary>
    void refreshPlayerData()
    {
        for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; ++i)
        {
            var playerController = TrailsPlayerController.localHumanPlayerControllers[i];
            var characterSlider = getSliderForPlayerController(playerController);
            if (!characterSlider)
            {
                for (int j = 0; j < characterSliders.Length; ++j)
                {
                    // Setup slider for new player
                    if (characterSliders[j].linkedPlayerController == null)
                    {
                        characterSliders[j].linkedPlayerController = playerController;
                        characterSlider = characterSliders[j];
                        break;
                    }
                }
            }
            // A player without a character gets a random profile, and the slot is marked
            // unconfirmed so the random pick must still be accepted.
            if (string.IsNullOrEmpty(playerController.state.characterGUID))
            {
                var randomProfile = TrailsSettings.game.characterProfiles[Random.Range(0, TrailsSettings.game.characterProfiles.Length)]; 
                playerController.state.characterGUID = randomProfile.GUID;
                characterSlider.didConfirmCharacterSelection = false;
            }
            
            // Sync state with UI
            var characterIndex = CharacterProfile.getCharacterLocalIndexFromGUID(playerController.state.characterGUID);
            // The highlighted index is updated only when the GUID resolves to a known profile;
            // otherwise the slot keeps its previous value.
            if (characterIndex >= 0)
                characterSlider.highlightedCharacterIndex = Mathf.Clamp(characterIndex, 0, TrailsSettings.game.characterProfiles.Length);


            if (GlobalGameState.current == GameState.CustomRaceCharacterSelect)
            {
                var customRaceSetupScreen = UIScreenManager.getScreen<CustomRaceSetupScreen>(UIScreen.CustomRaceSetupScreen);
                // Pulls the team index into the valid range. For example, with 2 teams an index of
                // 5 becomes 1 and an index of -1 becomes 0.
                playerController.state.teamIndex = Mathf.Clamp(playerController.state.teamIndex, 0, customRaceSetupScreen.raceMode.numOfTeams - 1);
            }
            else // default: all the same team
            {
                // Every flow other than custom race puts all local players on team 0.
                playerController.state.teamIndex = 0;
            }
            characterSlider.playerTeamIndex = playerController.state.teamIndex;
        }
    }
    
    /// <summary>
    /// Switches each slot between the join prompt and the occupied-slot view, then draws the player
    /// name, confirmation state, selected card and team label for slots that have a resolved
    /// character.
    /// </summary>
    void refreshUIElements()
    {
        // Swap sliders between PLAYER JOIN mode and slot mode
        for (int i = 0; i < characterSliders.Length; ++i)
        {
            var characterSlider = characterSliders[i];
            bool showSlot = characterSlider.linkedPlayerController != null;
            // Captured before the select control is toggled below, so it reflects whether the
            // slot's select control was inactive at the start of this refresh.
            bool showJoinPrompt = characterSlider.sliderSelectControl.gameObject.activeSelf == false;
        
            // Show the initial join UI in the remaining slots
            characterSlider.joinLabel.enabled = !showSlot;
            var showTeam = showSlot && canChangeTeam;
            characterSlider.teamLabelBg.enabled = showTeam;
            characterSlider.teamLabel.enabled = showTeam;
        
            characterSlider.playerCounter.gameObject.SetActive(showSlot);
            characterSlider.sliderSelectControl.slider.gameObject.SetActive(showSlot);
            characterSlider.sliderSelectControl.enabled = showSlot;
            characterSlider.arrowButton.gameObject.SetActive(showSlot);
            // Dividers separate visible slots, so only the last expected slot has none. For
            // example, with 3 expected players the dividers on slots 0 and 1 are shown.
            characterSlider.divider.enabled = i < (numOfExpectedLocalPlayers - 1);
        
            // Unbound slots show only the join label.
            if (!characterSlider.linkedPlayerController)
                continue;
        
            int characterIndex = characterSlider.highlightedCharacterIndex;
            int team = characterSlider.playerTeamIndex;
            
            if (characterIndex < 0)
                continue;
            
            // The counter is turned on again here because the player's name is written below.
            characterSlider.playerCounter.gameObject.SetActive(true);
            characterSlider.playerCounter.setIconVisible(false);
            var decoratedName = characterSlider.linkedPlayerController.addIconsToDisplayName(characterSlider.linkedPlayerController.displayName);
            characterSlider.playerCounter.setName(decoratedName);
            characterSlider.playerCounter.setConfirmationStatus(characterSlider.didConfirmCharacterSelection);
            
            // Move the slider to reflect the characterIndex
            characterSlider.sliderSelectControl.selectContentWithIndex(characterIndex);
            // A slot whose select control was inactive at the start of the refresh, as with a late
            // joiner, has its card snapped into place instead of animated.
            if (showJoinPrompt)
            {
                characterSlider.sliderSelectControl.handleScrolling(true);//NOTE: Forces the card to update immediately rather than animate, in the cause of a player late join
            }
            
            //Team toggle in custom race mode
            if (canChangeTeam)
            {
                // Team indices are stored from 0 but shown from 1, so team 0 reads as "1".
                var humanReadableTeamIndexStr = (team + 1).ToString();
                characterSlider.teamLabel.text = StringUtility.getLocalisedString("CharacterSelect_TeamIndex", CalneliaSystemLanguage.Unknown).Replace("{TEAMINDEX}", humanReadableTeamIndexStr);
            }
        }
    }

    void Update()
    {
        // Only the active screen polls input and animates.
        if (UIScreenManager.activeScreen != screenType)
            return;

        // New local joins are polled only while not connected to a networked game; when connected,
        // this screen refreshes the lobby countdown instead.
        if (!PlatformService.networking.IsConnectedToGame)
        {
            checkForNewPlayersJoining();
        }
        else
        {
            // in lobby, so keep the countdown up to date
            var lobbyScreen = UIScreenManager.getScreen<LobbyScreen>(UIScreen.LobbyScreen);
            lobbyScreen.updateCountdownLabel();
        }

        // Card animation runs every frame in both cases.
        handleCharacterCardMovement();
    }

    void checkForNewPlayersJoining()
    {
        // Joins are refused while buttons are disabled, while another join is still pending, or
        // while the screen is proceeding.
        if (!areScreenButtonsEnabled || isPlayerJoinInProgress || isProceeding)
            return;

        if (GlobalGameState.current == GameState.LobbyCharacterSelect)
        {
            // Never allow local player-switching in Lobby Character select, as local won't yet exist anyway.
            return;
        }

        // The join button follows the platform's submit mapping: Action2 when submit and cancel
        // are swapped, otherwise Action1. A release of the Command button also counts.
        InputControl changeOptionControl =
            PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI ? InputManager.ActiveDevice.Action2 : InputManager.ActiveDevice.Action1;
        
        if (changeOptionControl.WasReleased || InputManager.ActiveDevice.CommandWasReleased)
        {
            // A device that already belongs to a local controller is not a new join; its input is
            // handled by handleExistingPlayerInput.
            for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; ++i)
            {
                var playerController = TrailsPlayerController.localHumanPlayerControllers[i];
                if (playerController.input.inputDevice == InputManager.ActiveDevice)
                    return;
            }
            
            // The cap is the smaller of the hardware limit and the expected player count. For
            // example, a hardware limit of 4 with 2 expected players allows 2.
            int maxPlayers = Mathf.Min(PlatformService.hardware.MaxNumOfLocalPlayers, numOfExpectedLocalPlayers);
            if (TrailsPlayerController.localHumanPlayerControllers.Count >= maxPlayers)
            {
                Debug.LogWarning("Cannot add another local player - maximum number of local players reached!");
                return;
            }
            var isOffline = !PlatformService.networking.IsConnectedToGame;
            // Offline joins also require a race mode to exist and are capped by its maximum number
            // of cars.
            if (isOffline)
            {
                if (RaceController.instance == null || RaceController.instance.state.raceMode == null)
                {
                    Debug.LogWarning("Cannot add another local player - game mode has not yet been set.");
                    return;
                }
                int maxPlayersInOfflineGame = RaceController.instance.state.raceMode.maxNumOfCarsInGame;
                if (TrailsPlayerController.localHumanPlayerControllers.Count >= maxPlayersInOfflineGame)
                {
                    Debug.LogWarning("Cannot add another local player - maximum number of players in game mode reached!");
                    return;
                }
            }

            // Set before the asynchronous request and cleared at the end of the callback on both
            // outcomes, so a second join, or a cancel that would remove a player, is ignored until
            // the request finishes.
            isPlayerJoinInProgress = true;
            PlatformService.playerInfo.GetPlayerControllerForDevice(InputManager.ActiveDevice,
                (PlayerSetupResult result, string message, TrailsPlayerController playerController) =>
            {
                if (result != PlayerSetupResult.Success)
                {
                    Debug.LogWarning("Failed to setup player, Result:" + result + "| Reason:" + message);
                    // On failure, any partly created controller is destroyed so it does not stay
                    // in the local player list.
                    if (playerController != null)
                        Destroy(playerController.gameObject);
                    
                    PlayButtonSFX(ButtonPressType.CancelFired);
                }
                else
                {
                    Debug.Log("Successfully setup player with userId " + playerController.state.onlineUserId + " for device " + playerController.input.inputDevice);
                    // On success, refreshAll lets the new controller claim the first free slot and
                    // receive a character.
                    refreshAll();
                    PlayButtonSFX(ButtonPressType.SubmitFired);
                }
                isPlayerJoinInProgress = false;
            });
        }
    }

    /// <summary>
    /// Handles one existing player's input: moving the highlight, confirming, changing team, or
    /// cancelling. When connected to a network game, only controllers with authority are handled.
    /// </summary>
    public void handleExistingPlayerInput(TrailsPlayerController playerController)
    {
        if (!areScreenButtonsEnabled || isProceeding)
            return;
        else if (PlatformService.networking.IsConnectedToGame && !playerController.hasAuthority)
            return;
        
        //delay initial input to stop double triggering in lobby from character portraits
        if (elapsedTimeSinceScreenBecameActive < PersistentObjects.inputModule.moveRepeatDelayDuration)
            return;
        
        var characterSlider = getSliderForPlayerController(playerController);
        int characterIndex = characterSlider.highlightedCharacterIndex;
        
        // Handle Dpad presses
        if (!characterSlider.didConfirmCharacterSelection)
        {
            // Moving writes the new profile's GUID to the player state and selects the matching
            // portrait, so the state and the slider stay in step without a full refresh.
            if (playerController.input.inputActions.menuMove.X < -PersistentObjects.inputModule.analogMoveThreshold
                && characterSlider.highlightedCharacterIndex > 0)
            {
                // Move left
                int oldIndex = characterIndex;
                int newIndex = oldIndex - 1;
                if (newIndex >= 0 && newIndex < TrailsSettings.game.characterProfiles.Length)
                {
                    characterSlider.highlightedCharacterIndex = characterIndex = newIndex;
                    var characterProfile = TrailsSettings.game.characterProfiles[characterIndex];
                    playerController.state.characterGUID = characterProfile.GUID;
                    characterSlider.sliderSelectControl.selectContentWithIndex(characterIndex);
                    Effect.PlayOneShot(TrailsSettings.ui.buttonSelectedCardEffect);
                }
            }
            else if (playerController.input.inputActions.menuMove.X > PersistentObjects.inputModule.analogMoveThreshold
                && characterIndex < (TrailsSettings.game.characterProfiles.Length - 1))
            {
                // Move right
                int oldIndex = characterIndex;
                int newIndex = oldIndex + 1;
                if (newIndex >= 0 && newIndex < TrailsSettings.game.characterProfiles.Length)
                {
                    characterSlider.highlightedCharacterIndex = characterIndex = newIndex;
                    var characterProfile = TrailsSettings.game.characterProfiles[characterIndex];
                    playerController.state.characterGUID = characterProfile.GUID;
                    characterSlider.sliderSelectControl.selectContentWithIndex(characterIndex);
                    Effect.PlayOneShot(TrailsSettings.ui.buttonSelectedCardEffect);
                }
            }
            else if (playerController.input.inputActions.menuSubmit.WasReleased)
            {
                toggleSelection(playerController);
            }
            else if (canChangeTeam && playerController.input.inputActions.menuAltOption1.WasReleased)
            {
                changeTeam(playerController);
                PlayButtonSFX(ButtonPressType.SelectionChanged);
            }
        }

        //cancel button press should deselect the character and return to previous screen
        if (playerController.input.inputActions.menuCancel.WasReleased)
        {
            // Cancel on a confirmed slot only removes the confirmation; the player stays on the
            // screen.
            if (characterSlider.didConfirmCharacterSelection)
            {
                toggleSelection(playerController);
            }
            else if (!isPlayerJoinInProgress)
            {
                // The cancel backs out of the screen when it comes from the device that held UI
                // control before this screen opened, or when at most one local player remains.
                // Outside the lobby, a cancel from any other player removes that player instead.
                bool isBackingPreviousScreen = previouslyControllingPlayer
                    && previouslyControllingPlayer.input.inputDevice == playerController.input.inputActions.Device;
                
                // Press action on last controlling player
                if (isBackingPreviousScreen || TrailsPlayerController.localHumanPlayerControllers.Count <= 1)
                {
                    BackButtonPressed();
                }
                // Press action on any other player
                else if (GlobalGameState.current != GameState.LobbyCharacterSelect)
                {
                    playerLeaveGame(playerController);
                }
            }
        }
    }
    
    /// <summary>
    /// Slides cards each frame. In a confirmed slot every card except the selected one moves to a y
    /// offset of -1000; in every other case cards return to 0. It iterates the first
    /// MaxNumOfLocalPlayers sliders, so the slider array must be at least that long.
    /// </summary>
    void handleCharacterCardMovement()
    {
        for (int i = 0; i < PlatformService.hardware.MaxNumOfLocalPlayers; ++i)
        {
            var characterSlider = characterSliders[i];
            
            for (int contentSlotIndex = 0; contentSlotIndex < characterSlider.sliderSelectControl.content.Count; ++contentSlotIndex)
            {
                var content = characterSlider.sliderSelectControl.content[contentSlotIndex];
                var characterSelectPortrait = content.GetComponent<CharacterSelectPortrait>();
                float yTargetPos = 0f;
                if (characterSlider.didConfirmCharacterSelection)
                {
                    bool isSelectedCard = characterSlider.highlightedCharacterIndex == contentSlotIndex;
                    //NOTE: We dont' slide down the card itself, we slide the ANGLE wrapper above it. This is to avoid glow jitter while pausing.
                    if (isSelectedCard == false)
                    {
                        yTargetPos = -1000f;
                    }
                }
                Vector3 targetOffset = new Vector3(0, yTargetPos, 0);
                
                // Each frame closes a fraction deltaTime × 12 of the remaining distance. At 60
                // frames per second that is 0.2, so the card covers 20% of the remaining gap each
                // frame.
                characterSelectPortrait.offsetContainer.transform.localPosition = Vector3.Lerp(
                    characterSelectPortrait.offsetContainer.transform.localPosition,
                    targetOffset,
                    Time.deltaTime * 12.0f
                );
            }
        }
    }

    /// <summary>
    /// Removes a player: the slot is returned to the same empty values resetPlayerConfirmations
    /// uses, and then the controller's GameObject is destroyed.
    /// </summary>
    void playerLeaveGame(TrailsPlayerController playerController)
    {
        if (isPlayerJoinInProgress)
            return;
        
        Debug.Log("Removing " + playerController + " from the game");
        var characterSlider = getSliderForPlayerController(playerController);
        if (characterSlider)
        {
            //Free up the slot, sum of data
            characterSlider.linkedPlayerController = null;
            characterSlider.highlightedCharacterIndex = -1;
            characterSlider.didConfirmCharacterSelection = false;
            characterSlider.playerTeamIndex = -1;
        }
        
        Destroy(playerController.gameObject);
    }

    /// <summary>
    /// Linear search over the slots; returns null when no slot is bound to the controller, and
    /// callers test the result with Unity's implicit bool.
    /// </summary>
    CharacterSelectSlider getSliderForPlayerController(TrailsPlayerController playerController)
    {
        for (int i = 0; i < characterSliders.Length; ++i)
            if (characterSliders[i].linkedPlayerController == playerController)
                return characterSliders[i];
        return null;
    }

    /// <summary>
    /// Flips the slot's confirmation and updates its counter. When confirming, it plays the
    /// character's ready effect and proceeds once every expected slot is confirmed. Confirming
    /// reads the profile at highlightedCharacterIndex, so that index must be valid.
    /// </summary>
    void toggleSelection(TrailsPlayerController playerController)
    {
        var characterSlider = getSliderForPlayerController(playerController);
        if (!characterSlider)
            return;
        
        int characterIndex = characterSlider.highlightedCharacterIndex;
        
        characterSlider.didConfirmCharacterSelection = !characterSlider.didConfirmCharacterSelection;
        characterSlider.playerCounter.setConfirmationStatus(characterSlider.didConfirmCharacterSelection);
        if (characterSlider.didConfirmCharacterSelection)
        {
            var characterProfile = TrailsSettings.game.characterProfiles[characterIndex];
            Effect.PlayOneShot(characterProfile.readyEffect);
            
            if (haveAllPlayersConfirmedCharacterSelection())
                proceedToNextScreen();
        }
        else
        {
            PlayButtonSFX(ButtonPressType.CancelFired);
        }
    }

    /// <summary>
    /// Counts slider slots, not controllers, so the slot being moved is included, and unbound slots
    /// are counted when teamIndex is -1.
    /// </summary>
    int getNumOfPlayersOnTeam(int teamIndex)
    {
        int result = 0;
        for (int i = 0; i < characterSliders.Length; ++i)
        {
            var characterSlider = characterSliders[i];
            if (characterSlider.playerTeamIndex == teamIndex)
                ++result;
        }
        return result;
    }

    /// <summary>
    /// Moves the player to the next team, wrapping to 0 after the last team, and keeps stepping
    /// past any team whose slot count exceeds numOfCarsPerTeam. For example, with 2 teams of 2
    /// cars, a player on team 0 moves to team 1, and moves on to team 0 if team 1 would then hold
    /// 3.
    /// </summary>
    void changeTeam(TrailsPlayerController playerController)
    {
        //NOTE: This is used for the COOP mode, where some players might not be ready and could
        // get booted off the team
            
        if (!canChangeTeam)
            return;
        
        var characterSlider = getSliderForPlayerController(playerController);
        if (!characterSlider)
            return;
        
        var customRaceSetupScreen = UIScreenManager.getScreen<CustomRaceSetupScreen>(UIScreen.CustomRaceSetupScreen);
        int numOfTeams = customRaceSetupScreen.raceMode.numOfTeams;
        int numOfCarsPerTeam = customRaceSetupScreen.raceMode.numOfCarsPerTeam;
        
        characterSlider.playerTeamIndex++;
        if (characterSlider.playerTeamIndex >= numOfTeams)
            characterSlider.playerTeamIndex = 0;

        while (getNumOfPlayersOnTeam(characterSlider.playerTeamIndex) > numOfCarsPerTeam)
        {
            //next
            characterSlider.playerTeamIndex++;
            if (characterSlider.playerTeamIndex >= numOfTeams)
                characterSlider.playerTeamIndex = 0;
        }
        
        // The result is written to player state, and refreshAll then clamps it and copies it back
        // to the slot.
        playerController.state.teamIndex = characterSlider.playerTeamIndex;
        
        //Stops the card from bouncing
        refreshAll();
    }

    bool haveAllPlayersConfirmedCharacterSelection()
    {
        // Unless the demo build flow is on, fewer local controllers than expected means not
        // everyone is ready.
        if (TrailsPlayerController.localHumanPlayerControllers.Count < numOfExpectedLocalPlayers
            && !TrailsSettings.game.useDemoBuildFlow)
        {
            return false;
        }

        // Each of the first numOfExpectedLocalPlayers slots must be bound and confirmed; slots
        // beyond that are not checked.
        for (int i = 0; i < numOfExpectedLocalPlayers; ++i)
            if (characterSliders[i].linkedPlayerController == null || !characterSliders[i].didConfirmCharacterSelection)
                return false;
        return true;
    }
    
    /// <summary>
    /// Custom race only. For each local controller, while its team holds more human players (as
    /// counted by LobbyController) than cars per team, or its index is past the last team, it steps
    /// to the next team and wraps to 0 past the end. For example, with 2 teams, index 2 becomes 0.
    /// </summary>
    void checkPlayerTeamSelections()
    {
        if (GlobalGameState.current != GameState.CustomRaceCharacterSelect)
            return;
        
        var customRaceSetupScreen = UIScreenManager.getScreen<CustomRaceSetupScreen>(UIScreen.CustomRaceSetupScreen);
        for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; ++i)
        {
            var playerController = TrailsPlayerController.localHumanPlayerControllers[i];
            while (LobbyController.instance.getNumOfHumanPlayersOnTeam(playerController.state.teamIndex) > customRaceSetupScreen.raceMode.numOfCarsPerTeam
                   || playerController.state.teamIndex >= customRaceSetupScreen.raceMode.numOfTeams)
            {
                //launch anyone in the 2nd team into teh 1st
                if (playerController.state.teamIndex >= customRaceSetupScreen.raceMode.numOfTeams)
                {
                    playerController.state.teamIndex = 0;
                }
                else
                {
                    playerController.state.teamIndex++;    
                }
            }
        }
    }

    public void proceedToNextScreen()
    {
        // The four character select flows pause for a configured time so the ready effect can be
        // seen; any other state proceeds immediately.
        float delayTime = 0f;
        if (GlobalGameState.current == GameState.CustomRaceCharacterSelect
            || GlobalGameState.current == GameState.LobbyCharacterSelect
            || GlobalGameState.current == GameState.NetworkGameCharacterSelect
            || GlobalGameState.current == GameState.TournamentCharacterSelect)
        {
            delayTime = TrailsSettings.ui.characterSelectPauseBeforeProceed;
        }
        
        StartCoroutine(proceedAfterDelay(delayTime));
    }

    IEnumerator proceedAfterDelay(float delayTime)
    {
        // A second call while proceeding does nothing. The flag stays set until OnEnable or
        // OnDisable clears it, and it blocks joins, input and the back path in the meantime.
        if (isProceeding)
            yield break;
        
        isProceeding = true;

        // Team overflow is corrected before the delay, so the teams are settled by the time the
        // race options are applied.
        checkPlayerTeamSelections();
        
        if (delayTime > 0.0f)
            yield return new WaitForSeconds(delayTime);

        // The lobby returns to the waiting state it was entered from, or to
        // LobbyWaitingForMinimumPlayers if none was recorded.
        if (GlobalGameState.current == GameState.LobbyCharacterSelect)
        {
            if (priorToLobbyPlayerSelectNonAlertGameState == GameState.LobbyIntermission
                || priorToLobbyPlayerSelectNonAlertGameState == GameState.LobbyWaitingForFullGame
                || priorToLobbyPlayerSelectNonAlertGameState == GameState.LobbyWaitingForMinimumPlayers)
            {
                // This happens when we have been brought here via an UpdateUI (from Inspect)
                GlobalGameState.ChangeState(priorToLobbyPlayerSelectNonAlertGameState);
            }
            else
            {
                GlobalGameState.ChangeState(GameState.LobbyWaitingForMinimumPlayers);
            }
        }
        else if (GlobalGameState.current == GameState.NetworkGameCharacterSelect)
        {
            GlobalGameState.ChangeState(GameState.ConnectingToNetworkGame);
        }
        else if (GlobalGameState.current == GameState.TournamentSelect
                 || GlobalGameState.current == GameState.TournamentConfirm
                 || GlobalGameState.current == GameState.TournamentCharacterSelect)
        {
            // The tournament and custom race flows apply the race options from their setup screen
            // before loading starts.
            var screen = UIScreenManager.getScreen<TournamentSelectScreen>(UIScreen.TournamentSelectScreen);
            screen.ApplySelectedRaceOptions();
            
            GlobalGameState.ChangeState(GameState.LoadingStartLoadingToBackend);
        }
        else if (GlobalGameState.current == GameState.CustomRaceCharacterSelect)
        {
            var screen = UIScreenManager.getScreen<CustomRaceSetupScreen>(UIScreen.CustomRaceSetupScreen);
            screen.ApplySelectedRaceOptions();
            
            GlobalGameState.ChangeState(GameState.LoadingStartLoadingToBackend);
        }
        else
        {
            //should never happen
            Debug.LogError("Uncaught character select state: " + GlobalGameState.current);
        }
    }
    
    void onlineUserErrorDismissed()
    {
        // Returns the global state to the main menu.
        GlobalGameState.ChangeState(GameState.MainMenu);
    }

    void goBackToPreviousScreen()
    {
        // Backing out is ignored once proceeding has started.
        if (isProceeding)
            return;
        
        // Leaving while joining an invite clears the pending invite state.
        if (PlatformService.networking.IsReceivingRemoteGameInvitesSupported && PlatformService.networking.RemoteInviteState == RemoteInviteState.JoiningInvite)
            PlatformService.networking.SetRemoteInviteState(RemoteInviteState.NoInvitePending);

        
        // Maps each select flow to the state it backs out to; the lobby follows the same
        // prior-state rule as proceedAfterDelay.
        switch (GlobalGameState.current)
        {
            case GameState.LobbyCharacterSelect:
                if (priorToLobbyPlayerSelectNonAlertGameState == GameState.LobbyIntermission
                    || priorToLobbyPlayerSelectNonAlertGameState == GameState.LobbyWaitingForFullGame
                    || priorToLobbyPlayerSelectNonAlertGameState == GameState.LobbyWaitingForMinimumPlayers)
                {
                    // Returning to ALERT while creating a lobby.
                    GlobalGameState.ChangeState(priorToLobbyPlayerSelectNonAlertGameState);
                }
                else
                {
                    GlobalGameState.ChangeState(GameState.LobbyWaitingForMinimumPlayers);
                }
                
                break;
            case GameState.NetworkGameCharacterSelect:
                GlobalGameState.ChangeState(GameState.MainMenu);
                break;
            case GameState.CustomRaceCharacterSelect:
                GlobalGameState.ChangeState(GameState.CustomRaceSetup);
                break;
            case GameState.TournamentCharacterSelect:
                GlobalGameState.ChangeState(GameState.TournamentSelect);
                break;
            default:
                Debug.LogError("Uncaught game state in Character Select Screen");
                break;
        }
    }
    
    void stayOnCharacterSelectScreen()
    {
        // Used as the alert's "no" action; it returns GlobalGameState to its previous value.
        GlobalGameState.ChangeState(GlobalGameState.previous);
    }
    
    /// <summary>
    /// When an invite join is in progress, a confirmation alert asks before leaving, with yes going
    /// back and no staying; otherwise the screen goes back immediately. The cancel sound plays in
    /// both cases.
    /// </summary>
    public void BackButtonPressed()
    {
        if (!areScreenButtonsEnabled)
            return;

        PlayButtonSFX(ButtonPressType.CancelFired);
        
        if (PlatformService.isInitialized && PlatformService.networking.IsReceivingRemoteGameInvitesSupported && PlatformService.networking.RemoteInviteState == RemoteInviteState.JoiningInvite)
        {
            string message = StringUtility.getLocalisedString("Alert_AreYouSureYouWantToCancelJoining", CalneliaSystemLanguage.Unknown);
            string yes = StringUtility.getLocalisedString("General_Yes", CalneliaSystemLanguage.Unknown);
            string no = StringUtility.getLocalisedString("General_No", CalneliaSystemLanguage.Unknown);
            AlertScreen.showAlertScreen(message, yes, goBackToPreviousScreen, no, stayOnCharacterSelectScreen, false);
        }
        else
        {
            goBackToPreviousScreen();
        }
    }
}
