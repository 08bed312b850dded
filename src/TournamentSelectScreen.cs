using InControl;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TournamentSelectScreen : UIScreenBase
{
    public TournamentChapterContainer[] tournamentChapterContainers;
    public static bool unlockAnimationRunning = false;

    public Transform footerSelectPrompt;
    public Transform footerBackPrompt;
    public Transform footerMovePrompt;

    public SliderSelectControl tournamentSlider;

    public TextMeshProUGUI trophyCountLabel;
    public TextMeshProUGUI trophyDescriptionLabel;
    
    private static int lastSelectedTournamentIndex = -1;
    private int previousTournamentIndex = 0;
    private static int previousHighestUnlockedIndex = -1;

    private const int victoryConditionCount = 3;

    protected TournamentSelectScreen()
        : base(UIScreen.TournamentSelectScreen)
    { }

    // Translate all text fields, since awake can be called multiple times when switching languages
    protected override void setupLocalisation()
    {
        footerSelectPrompt.GetComponentInChildren<TextMeshProUGUI>().text = (StringUtility.getLocalisedString("General_Select").Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1)));
        footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text = (StringUtility.getLocalisedString("General_Back").Replace("{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action2)));
        footerMovePrompt.GetComponentInChildren<TextMeshProUGUI>().text = (StringUtility.getLocalisedString("TournamentSelect_SelectChapter").Replace("{MOVEX}", StringUtility.getStringCodeForInputButton(InputControlType.DPadY)));
        trophyDescriptionLabel.text = StringUtility.getLocalisedString("TournamentSelect_TrailTokens");
    }

    protected override GameObject getInitiallySelectedGameObject()
    {
        return tournamentSlider.arrowButton.gameObject;
    }

    public override void Awake()
    {
        tournamentSlider.enabled = false;
        
        base.Awake();
    }
    
    public override void OnEnable()
    {
        base.OnEnable();
        
        doTournamentSetup();

        tournamentSlider.enabled = false;

        int indexToScroll = lastSelectedTournamentIndex;
        int highestUnlockedIndex = getHighestUnlockedTournamentChapterIndex();
        
        if (highestUnlockedIndex < indexToScroll)
        {
            indexToScroll = highestUnlockedIndex;
        }
        
        // If we don't need to play anything special, just scroll as usual
        if (highestUnlockedIndex <= previousHighestUnlockedIndex || previousHighestUnlockedIndex < 0 || indexToScroll < 0)
        {
            if (indexToScroll < 0)
            {
                indexToScroll = highestUnlockedIndex;
            }

            tournamentSlider.selectContentWithIndex(indexToScroll);
            tournamentSlider.handleScrolling(true);
            tournamentSlider.enabled = true;
            tournamentSlider.isInteractionDisabled = false;
        }
        else if (!unlockAnimationRunning)
        {
            unlockAnimationRunning = true;
            int indexToDoAnUnlockAnimationOn = previousHighestUnlockedIndex;
            
            if(highestUnlockedIndex < indexToDoAnUnlockAnimationOn){
                indexToDoAnUnlockAnimationOn = highestUnlockedIndex;
            }

            Debug.Log("Running newly unlocked tournament animation from " + indexToDoAnUnlockAnimationOn + " to " + highestUnlockedIndex);

            // Scroll to that unlocked index without animation
            tournamentSlider.selectContentWithIndex(indexToDoAnUnlockAnimationOn);
            tournamentSlider.handleScrolling(true);

            // Run the coroutine event that waits a short time then scrolls it over
            StartCoroutine(DoDelayedScroll(highestUnlockedIndex));
        }

        previousHighestUnlockedIndex = highestUnlockedIndex;
    }

    public IEnumerator DoDelayedScroll(int indexToScrollTo)
    {
        // Turn off interaction while playing the animation
        tournamentSlider.isInteractionDisabled = true;

        // Enable the "locked" chapter art element, and set it to full fill
        tournamentChapterContainers[indexToScrollTo].chapterKeyArtLocked.fillAmount = 1;
        tournamentChapterContainers[indexToScrollTo].chapterKeyArtLocked.enabled = true;

        // Wait until the background animation is finished
        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
        {
            yield return new WaitForEndOfFrame();
        }
        
        // Wait a moment, let things sink in a little first
        yield return new WaitForSeconds(TrailsSettings.ui.tournamentSelectUnlockAnimTimeBeforeScroll);
        
        // Reenable the selection interaction, and go to that selection
        tournamentSlider.enabled = true;
        tournamentSlider.selectContentWithIndex(indexToScrollTo);

        yield return new WaitForSeconds(TrailsSettings.ui.tournamentSelectUnlockAnimTimeAfterScroll);
        
        // Show an animation of the lock going away. effectively filling down.
        float fill = 1;

        while (fill > 0)
        {
            fill -= TrailsSettings.ui.tournamentSelectUnlockAnimFillSpeed * Time.deltaTime;
            tournamentChapterContainers[indexToScrollTo].chapterKeyArtLocked.fillAmount = Mathf.Clamp01(fill); ;
            yield return 0;
        }

        // Hide the locked chapter art element now that the animation has completed
        tournamentChapterContainers[indexToScrollTo].chapterKeyArtLocked.enabled = false;

        // Fetch that tournament
        TournamentSettings tSettings = TrailsSettings.game.tournaments[indexToScrollTo];
        
        // If the player doesn't get to pick, play the Frankie unlock effect
        if (!tSettings.playerCanPickAnyCharacter)
        {
            TournamentRacerSlot playerR = tSettings.events[0].GetPlayerRacer();
            Effect.PlayOneShot(playerR.character.confidentEffect);
        }
        
        yield return new WaitForSeconds(TrailsSettings.ui.tournamentSelectUnlockAnimTimeBeforeInteractionAllowed);

        unlockAnimationRunning = false;

        // Restore interaction
        tournamentSlider.isInteractionDisabled = false;
    }
    
    /// <summary> Prepare the things interactable in the screen so they're ready to be restored or animated in. </summary>
    private void doTournamentSetup()
    {
        ButtonSelectionChanged();

        reloadTournamentButtons();
    }
    
    public override void OnDisable()
    {
        lastSelectedTournamentIndex = tournamentSlider.currentlySelectedContentIndex;
        tournamentSlider.enabled = false;
        base.OnDisable();
    }

    public override void OnDestroy()
    {
        unlockAnimationRunning = false;
        base.OnDestroy();
    }

    #region TournamentUnlocking
    private bool isTournamentUnlocked(TournamentSettings tournamentToCheck)
    {
        // Get the "active" tournament save
        if (TrailsPlayerController.localHumanPlayerControllers.Count == 0)
        {
            Debug.LogError("Cannot check tournament unlock state - no players are signed in!");
            return false;
        }

        TrailsPlayerController player1 = TrailsPlayerController.GetPrimaryPlayerController();

        if (player1.saveData == null || player1.saveData.saveGameData == null)
        {
            return false;
        }

        for (int ii = 0; ii < TrailsSettings.game.tournaments.Length; ii++)
        {
            TournamentSettings tournament = TrailsSettings.game.tournaments[ii];
            
            if (tournament == tournamentToCheck)
            {
                // If we're looking at the first tournament, we always have access to it
                if (ii == 0)
                {
                    return true;
                }
                
                // If we're looking at the second tournament, we only need to have completed an event in the first tournament
                if (ii == 1)
                {
                    TournamentSettings firstTournament = TrailsSettings.game.tournaments[0];
                    return isAtLeastOneVictoryConditionAchievedInFirstRace(firstTournament);
                }

                // Otherwise we need to have achieved at least one condition in every race in the previous tournament
                TournamentSettings previousTournament = TrailsSettings.game.tournaments[ii-1];
                return isAtLeastOneVictoryConditionAchievedInEachRace(previousTournament);
            }
        }
        return false;
    }

    private bool isAtLeastOneVictoryConditionAchievedInFirstRace(TournamentSettings tournament)
    {
        TrailsPlayerController player1 = TrailsPlayerController.GetPrimaryPlayerController();
        
        if (player1.saveData == null || player1.saveData.saveGameData == null)
        {
            return false;
        }

        uint firstEventIndex = 0;
        uint achievedObjectiveCount = 0;

        for (uint uu = 0; uu < victoryConditionCount; uu++)
        {
            string saveKey = player1.saveData.getKeyForTournamentSave(tournament, firstEventIndex, uu);
            uint savedValue = player1.saveData.saveGameData.getSavedDataForKeyAsUInt(saveKey);
            
            // If this victory condition is completed, update the number of completed conditions
            if (savedValue > 0)
            {
                achievedObjectiveCount++;
            }
        }

        return (achievedObjectiveCount > 0);
    }

    private bool isAtLeastOneVictoryConditionAchievedInEachRace(TournamentSettings tournament)
    {
        TrailsPlayerController player1 = TrailsPlayerController.GetPrimaryPlayerController();
        
        if (player1.saveData == null || player1.saveData.saveGameData == null)
        {
            return false;
        }

        for (int ii=0; ii < tournament.events.Length; ii++)
        {
            uint eventIndex = (uint)ii;

            // Go through each save state for each condition, and check whether the current event has achieved *any* of them
            uint achievedObjectiveCount = 0;

            for (uint uu = 0; uu < victoryConditionCount; uu++)
            {
                string saveKey = player1.saveData.getKeyForTournamentSave(tournament, eventIndex, uu);
                uint savedValue = player1.saveData.saveGameData.getSavedDataForKeyAsUInt(saveKey);
                
                // If this victory condition is completed, update the number of completed conditions
                if (savedValue > 0)
                {
                    achievedObjectiveCount++;
                }
            }

            // When we get to any event that hasn't had *any* objectives achieved, we can return false.
            // We don't need to check any more.
            if (achievedObjectiveCount == 0)
            {
                return false;
            }
        }

        // If we get here, the player has achieved *at least one* condition on *every* race event.
        return true;
    }

    public int getHighestUnlockedTournamentChapterIndex()
    {
        // Get the "active" tournament save for the player
        if (TrailsPlayerController.localHumanPlayerControllers.Count == 0)
        {
            Debug.LogError("Cannot check tournament unlock state - no players are signed in!");
            return 0;
        }

        for(int ii=1; ii < TrailsSettings.game.tournaments.Length; ii++)
        {
            TournamentSettings tournament = TrailsSettings.game.tournaments[ii];

            if (!isTournamentUnlocked(tournament))
            {
                return ii-1;
            }
        }
        
        // If we get here all of the tournaments have been unlocked, we can assume we can go to the last one.
        return TrailsSettings.game.tournaments.Length-1;
    }
    #endregion

    private void reloadTournamentButtons()
    {
        // Get the "active" tournament save
        TrailsPlayerController player1 = TrailsPlayerController.GetPrimaryPlayerController();

        uint totalSaveConditions = 0;
        uint completedSaveConditions = 0;

        for (int ii=0; ii < tournamentChapterContainers.Length; ii++)
        {
            TournamentSettings referencedTournament = TrailsSettings.game.tournaments[ii];
            bool isUnlocked = isTournamentUnlocked(referencedTournament);
            bool isFirstTournament = (ii == 0);

            string chapterTitle = string.Empty;

            if(isUnlocked){
                chapterTitle = StringUtility.getLocalisedString(referencedTournament.displayName);
            } else {
                chapterTitle = StringUtility.getLocalisedString("TournamentSelect_Locked");
            }

            string chapterNum = (ii + 1).ToString();
            
            chapterTitle = "<color=#FF462FFF>" + chapterTitle + "</color>";
            string dynamicTournamentText = (StringUtility.getLocalisedString("TournamentSelect_ChapterPrompt").Replace("{CHAPTERNUM}", chapterNum).Replace("{CHAPTERNAME}", chapterTitle));
            tournamentChapterContainers[ii].chapterTitleLabel.text = dynamicTournamentText;
            // Fill the tournament element out according to the data in the referenced asset
            tournamentChapterContainers[ii].chapterKeyArt.sprite = referencedTournament.headerSprite;

            // If the tournament is NOT unlocked, show the "locked" key art as an overlay
            tournamentChapterContainers[ii].chapterKeyArtLocked.enabled = !isUnlocked;

            // Show/hide card stuff & track bits based on whether the tournament is unlocked
            tournamentChapterContainers[ii].eventsHanger.gameObject.SetActive(isUnlocked && !isFirstTournament);

            // Show *any* event treasure elements based on the active tournament
            for (int jj = 0; jj < tournamentChapterContainers[ii].chapterEvents.Length; jj++)
            {
                // First we need to hide any elements we aren't going to use with the current tournament
                TournamentChapterEventContainer currentEventContainer = tournamentChapterContainers[ii].chapterEvents[jj];
                bool eventContainerExists = (jj < referencedTournament.events.Length);
                currentEventContainer.transform.gameObject.SetActive(eventContainerExists);

                // If the element won't exist in the current tournament, skip assigning data to it
                if (!eventContainerExists)
                {
                    continue;
                }

                // We need to group together elements in the client that are *linked* from the referenced config
                TrackSettings referencedTrackInEvent = referencedTournament.events[jj].track;

                currentEventContainer.trackIcon.sprite = referencedTrackInEvent.displayIcon;
                currentEventContainer.trackNameLabelBg.sprite = referencedTrackInEvent.displayNameBgImage;

                currentEventContainer.trackNameLabel.text = StringUtility.getLocalisedString(referencedTrackInEvent.displayName);
                currentEventContainer.tokensEarnedLabel.text = (StringUtility.getLocalisedString("TournamentSelect_TokensEarned"));
                
                // Check if the player has achieved gold state on this event, and show a special icon
                string saveKeyForTournamentEventGoldToken = player1.saveData.getKeyForGoldTournamentToken(TrailsSettings.game.tournaments[ii], (uint)jj);
                uint tournamentEventHasEarnedGoldToken = player1.saveData.saveGameData.getSavedDataForKeyAsUInt(saveKeyForTournamentEventGoldToken);

                // Tournament reward and tutorial chapter doesn't have a failure state... therefore doesn't need this data
                if (ii > 0)
                {
                    for (uint uu = 0; uu < victoryConditionCount; uu++)
                    {
                        string saveKey = player1.saveData.getKeyForTournamentSave(TrailsSettings.game.tournaments[ii], (uint)jj, uu);
                        uint savedValue = player1.saveData.saveGameData.getSavedDataForKeyAsUInt(saveKey);

                        completedSaveConditions += savedValue;
                        totalSaveConditions++;

                        if (tournamentEventHasEarnedGoldToken == 1)
                        {
                            // When the event has been completed with a "gold" result, show the trophy icon instead of the generic check / cross... even if the individual element is not complete as standalone
                            currentEventContainer.tokenIcons[uu].sprite = TrailsSettings.ui.victoryConditionAchievedGoldIcon;
                        }
                        else
                        {
                            currentEventContainer.tokenIcons[uu].sprite = (savedValue == 0) ? TrailsSettings.ui.victoryConditionUnachievedIcon : TrailsSettings.ui.victoryConditionAchievedIcon;
                        }
                    }
                }
            }
        }

        trophyCountLabel.text = "{TROPHIESOBTAINED}/<size=-16>{TOTALTROPHYCOUNT}</size>".Replace("{TROPHIESOBTAINED}", completedSaveConditions.ToString()).Replace("{TOTALTROPHYCOUNT}", totalSaveConditions.ToString());
    }
    
    #region InputHandling
    void Update()
    {
        // ignore input when this screen is not active
        if (UIScreenManager.activeScreen != screenType)
        {
            return;
        }

        handleControllingPlayerInput();
    }

    void handleControllingPlayerInput()
    {
        if (areScreenButtonsEnabled == false)
        {
            return;
        }

        if (InputModuleActionAdapter.uiActions.menuSubmit.WasReleased)
        {
            TournamentButtonPressed();
        }

        if (InputModuleActionAdapter.uiActions.menuCancel.WasReleased)
        {
            BackButtonPressed();
        }

        if (InputModuleActionAdapter.uiActions.menuBumperLeft.WasReleased)
        {
            tournamentSlider.selectContentWithIndex(0);
        }
        if (InputModuleActionAdapter.uiActions.menuBumperRight.WasReleased)
        {
            int indexToSelect = getHighestUnlockedTournamentChapterIndex();
            tournamentSlider.selectContentWithIndex(indexToSelect);
        }
    }
    #endregion

    #region ButtonCallback
    public void ApplySelectedRaceOptions()
    {
        RaceEvent currentEvent = TournamentController.instance.currentRaceEvent;
        
        RaceControllerState state = new RaceControllerState(
                currentEvent.numOfLaps,
                currentEvent.isInfiniteRace,
                false, // Training Mode
                currentEvent.isMirrored,
                currentEvent.isReversed,
                currentEvent.track,
                currentEvent.raceMode,
                currentEvent.aiDifficulty
            );

        RaceController.instance.ApplyNewState(state);
    }

    public void TournamentButtonPressed()
    {
        // Ignore input if buttons are not active
        if (areScreenButtonsEnabled == false || unlockAnimationRunning == true)
        {
            return;
        }
        
        int tournamentClicked = tournamentSlider.currentlySelectedContentIndex;
        
        TournamentSettings settings = TrailsSettings.game.tournaments[tournamentClicked];

        if (!isTournamentUnlocked(settings))
        {
            PlayButtonSFX(UIScreenBase.ButtonPressType.CancelFired);
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);

        TournamentController.instance.currentTournament = settings;

        // Skip character select screen if the player can't pick their player (e.g. is chapter 1 / phoebe reward)
        if (!settings.playerCanPickAnyCharacter && !settings.events[0].doCondensedUIFlow)
        {
            GlobalGameState.ChangeState(GameState.TournamentConfirm);
        }
        else
        {
            TournamentConfirmScreen confirmScreen = UIScreenManager.getScreen<TournamentConfirmScreen>(UIScreen.TournamentConfirmScreen);
            confirmScreen.proceedToNextScreen();
        }
    }

    /// <summary> Back to Main Menu </summary>
    public void BackButtonPressed()
    {
        // Ignore input if buttons are not active
        if (areScreenButtonsEnabled == false  || unlockAnimationRunning == true)
        {
            return;
        }

        PlayButtonSFX(UIScreenBase.ButtonPressType.CancelFired);
        GlobalGameState.ChangeState(GameState.MainMenu);
    }
    #endregion

    /// <summary> Event handling for when our primary button "selection" changes.
    /// What this means is "whichever button is 'selected' - whether by controller or mouse hover".
    /// If you need to make buttons interactable depending on which other button is selected
    /// you MUST use this callback, because on console InControl, the SELECTED property
    /// changes many frames LATER than the ISHOVERING property on the button base. </summary>
    public override void ButtonSelectionChanged()
    {
        // Ignore this until we're done playing intro animations
        if(elapsedUnscaledTimeSinceScreenBecameActive < TrailsSettings.ui.tournamentSelectUnlockAnimTimeBeforeScroll || UIScreenManager.activeScreen != screenType){
            return;
        }

        int indexSelected = tournamentSlider.currentlySelectedContentIndex;

        if (indexSelected < 0 || indexSelected >= TrailsSettings.game.tournaments.Length)
        {
            return;
        }

        if (indexSelected != previousTournamentIndex)
        {
            Effect.PlayOneShot(TrailsSettings.ui.buttonSelectedCardEffect);
        }
        else
        {
            PlayButtonSFX(UIScreenBase.ButtonPressType.CancelFired);
        }

        TournamentSettings settings = TrailsSettings.game.tournaments[indexSelected];

        if(isTournamentUnlocked(settings)){
            TournamentController.instance.currentTournament = settings;
        }

        previousTournamentIndex = tournamentSlider.currentlySelectedContentIndex;
    }
}
