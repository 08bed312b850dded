/*
 * Shows a tournament race's three objectives before and after the race, along with the chapter,
 * the character, the track and an overall trophy count. Each OnEnable refills the screen from
 * TournamentController and save data. Before the race it shows the stored results at once. After
 * the race a coroutine reveals the rows achieved in this race one by one and raises the trophy
 * count. The post-race result is stored in StoryDialogueScreen's static flags, and this screen
 * reads them back to decide whether the footer buttons appear and whether Next moves on or
 * restarts the track.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentTargetScreen : UIScreenBase {

    public TextMeshProUGUI chapterTitleLabel;

    public Image characterCard;
    public TextMeshProUGUI characterNameLabel;

    public TextMeshProUGUI objectivesLabel;
    /// <summary>
    /// Only indices 0 to 2 are used, one per victory condition, so the array needs at least three
    /// entries.
    /// </summary>
    public TournamentTargetRow[] targetRows;

    public TextMeshProUGUI trackNameLabel;
    public Image trackIcon;
    public TextMeshProUGUI headerLabel;
    public TextMeshProUGUI trophyCountLabel;
    public TextMeshProUGUI trophyDescriptionLabel;
    public Transform footer;
    public Button nextButton;
    public Button restartButton;
    public Button raceResultsButton;

    /// <summary>
    /// Sum of the stored objective values across every tournament but the first, plus the targets
    /// newly achieved during the post-race reveal.
    /// </summary>
    private uint numOfTrophiesObtained;
    /// <summary>
    /// Number of objective slots counted: three per event in every tournament but the first.
    /// </summary>
    private uint numOfTrophiesAvailable;
    /// <summary>
    /// Snapshot of save data taken in setTargetInfo, so the reveal counts only trophies that are
    /// new; a stored gold token blocks all three increments.
    /// </summary>
    private bool hadAlreadyAchievedTarget0;
    private bool hadAlreadyAchievedTarget1;
    private bool hadAlreadyAchievedTarget2;
    private bool hadAlreadyAchievedGold;

    /// <summary>
    /// Passes its screen type to the base class; Update compares that type against the active
    /// screen.
    /// </summary>
    protected TournamentTargetScreen() : base(UIScreen.TournamentTargetScreen) { }

    protected override void setupLocalisation() {
        objectivesLabel.text = StringUtility.getLocalisedString("TournamentTarget_Objectives");
        trophyDescriptionLabel.text = StringUtility.getLocalisedString("TournamentSelect_TrailTokens");

        // The {Y} and {X} placeholders in the localised labels are replaced with the text code for
        // the Action4 and Action3 controller buttons.
        restartButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("TournamentTarget_Restart").Replace("{Y}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action4));
        raceResultsButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("TournamentTarget_RaceResults").Replace("{X}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action3));
    }

    protected override GameObject getInitiallySelectedGameObject() {
        return nextButton.gameObject;
    }

    public override void Awake() {
        base.Awake();
    }

    public override void OnEnable() {
		base.OnEnable();

        //Set stuff
        setChapterInfo();
        setTargetInfo();
        // This resets and recomputes the trophy counters after setTargetInfo has already started
        // the reveal coroutine. That works because the coroutine waits one second before its first
        // increment, so the reset cannot wipe those increments.
        setTournamentPointsInfo();
        setTrackInfo();
    }

    /// <summary>
    /// Fills in the character name, the card and the chapter title. With free character choice, the
    /// name comes from the first local human controller and the card from the first human found in
    /// the full controller list; if no human is found, the card is left unchanged. Otherwise both
    /// come from the event's player racer, using its idle card rather than a body shot.
    /// </summary>
    void setChapterInfo() {
        TournamentSettings tournamentSettings = TournamentController.instance.currentTournament;
        RaceEvent raceEvent = TournamentController.instance.currentRaceEvent;

        //Character Name
        if (tournamentSettings.playerCanPickAnyCharacter) {
            TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[0];
            characterNameLabel.text = StringUtility.getLocalisedString(playerController.state.characterProfile.displayName);
        } else {
            characterNameLabel.text = StringUtility.getLocalisedString(raceEvent.GetPlayerRacer().character.displayName);
        }
        
        //Chapter Title
        string tournamentDisplayName = StringUtility.getLocalisedString(tournamentSettings.displayName);
        int chapterNumber = TournamentController.instance.currentRaceIndex + 1; //we want to display "chapter" 1 for the first race, because 0 chapters is goofy.
        int numOfChapters = TournamentController.instance.getNumOfRacesInTournament();
        string chapterDetail = StringUtility.getLocalisedString("TrackIntro_RaceCount");

        // For example, currentRaceIndex 2 in a five-race tournament fills in 3 and 5.
        chapterDetail = chapterDetail.Replace("{CURRENTRACEINDEX}", chapterNumber.ToString()).Replace("{NUMOFRACESINTOURNAMENT}", numOfChapters.ToString());

        //Set chapter title label
        chapterTitleLabel.text = tournamentDisplayName + " - " + chapterDetail;

        //Character Card
        if (!tournamentSettings.playerCanPickAnyCharacter) {
            characterCard.sprite = raceEvent.GetPlayerRacer().character.cardIdle;
        } else {
            //find the human player and set the card to those used by them
            for (int i = 0; i < TrailsPlayerController.playerControllers.Count; i++) {
                TrailsPlayerController playerController = TrailsPlayerController.playerControllers[i];
                if (playerController.state.isHuman) {
                    characterCard.sprite = playerController.state.characterProfile.bodyShotIdle;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Sets the three objective rows and the footer, and records whether objectives were hit.
    /// Before the race it shows the stored results as fixed sprites; after the race it scores this
    /// race and hands the rows to playAchievedAnimation.
    /// </summary>
    void setTargetInfo() {
        TournamentSettings tournamentSettings = TournamentController.instance.currentTournament;

        //Set Target Labels
        RaceEventVictoryCondition target0 = TournamentController.instance.currentRaceEvent.victoryCondition0;
        float target0Value = TournamentController.instance.currentRaceEvent.victoryCondition0TargetValue;
        // Each row's text comes from its condition and target value; all three calls pass gold as
        // false.
        string target0DisplayName = TournamentController.instance.getRaceEventTargetDisplayName(target0, target0Value, gold: false);
        targetRows[0].targetDisplayLabel.text = target0DisplayName;

        RaceEventVictoryCondition target1 = TournamentController.instance.currentRaceEvent.victoryCondition1;
        float target1Value = TournamentController.instance.currentRaceEvent.victoryCondition1TargetValue;
        string target1DisplayName = TournamentController.instance.getRaceEventTargetDisplayName(target1, target1Value, gold: false);
        targetRows[1].targetDisplayLabel.text = target1DisplayName;

        RaceEventVictoryCondition target2 = TournamentController.instance.currentRaceEvent.victoryCondition2;
        float target2Value = TournamentController.instance.currentRaceEvent.victoryCondition2TargetValue;
        string target2DisplayName = TournamentController.instance.getRaceEventTargetDisplayName(target2, target2Value, gold: false);
        targetRows[2].targetDisplayLabel.text = target2DisplayName;

        //Disable the row animators
        for (int i = 0; i < 3; i++) {
            // The animators stay off so the rows keep the sprites set below; the reveal coroutine
            // turns back on only the rows it animates.
            targetRows[i].animator.enabled = false;
        }

        bool isPostTrack = GlobalGameState.current == GameState.TournamentPostRaceTarget;
        TrailsPlayerSaveData saveData = TournamentController.instance.playerController.saveData;
        uint raceIndex = (uint)TournamentController.instance.currentRaceIndex;
        // An objective counts as already achieved when its saved value, keyed by tournament, race
        // index and objective index, is above zero. The gold token has its own key.
        hadAlreadyAchievedTarget0 = saveData.saveGameData.getSavedDataForKeyAsUInt(saveData.getKeyForTournamentSave(tournamentSettings, raceIndex, 0)) > 0;
        hadAlreadyAchievedTarget1 = saveData.saveGameData.getSavedDataForKeyAsUInt(saveData.getKeyForTournamentSave(tournamentSettings, raceIndex, 1)) > 0;
        hadAlreadyAchievedTarget2 = saveData.saveGameData.getSavedDataForKeyAsUInt(saveData.getKeyForTournamentSave(tournamentSettings, raceIndex, 2)) > 0;
        hadAlreadyAchievedGold = saveData.saveGameData.getSavedDataForKeyAsUInt(saveData.getKeyForGoldTournamentToken(tournamentSettings, raceIndex)) > 0;

        bool target0Achieved;
        bool target1Achieved;
        bool target2Achieved;
        bool didAchieveGold;

        if (isPostTrack) {
            // After the race, results come from this race's performance rather than the save, and
            // gold needs all three.
            target0Achieved = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition(target0, target0Value);
            target1Achieved = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition(target1, target1Value);
            target2Achieved = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition(target2, target2Value);
            didAchieveGold = (target0Achieved && target1Achieved && target2Achieved);

            // The flags are stored on StoryDialogueScreen and read back by this screen's footer,
            // Next and results logic. All three hit sets both flags true. One or two hit sets only
            // didAchieveSomeObjectives. None hit sets both false.
            if (target0Achieved && target1Achieved && target2Achieved) {
                StoryDialogueScreen.didAchieveAllObjectives = true;
                StoryDialogueScreen.didAchieveSomeObjectives = true;
            } else if (target0Achieved || target1Achieved || target2Achieved) {
                StoryDialogueScreen.didAchieveAllObjectives = false;
                StoryDialogueScreen.didAchieveSomeObjectives = true;
            } else {
                StoryDialogueScreen.didAchieveAllObjectives = false;
                StoryDialogueScreen.didAchieveSomeObjectives = false;
            }
        } else {
            // Before the race, the rows simply show what was saved from earlier attempts.
            target0Achieved = hadAlreadyAchievedTarget0;
            target1Achieved = hadAlreadyAchievedTarget1;
            target2Achieved = hadAlreadyAchievedTarget2;
            didAchieveGold = hadAlreadyAchievedGold;
        }

        Sprite achievedGoldIcon = TrailsSettings.ui.victoryConditionAchievedGoldIcon;
        Sprite achievedIcon = TrailsSettings.ui.victoryConditionAchievedIcon;
        Sprite unachievedIcon = TrailsSettings.ui.victoryConditionUnachievedIcon;
        Sprite filledTickIcon = TrailsSettings.ui.tickboxFilledIcon;
        Sprite unfilledTickIcon = TrailsSettings.ui.tickboxUnfilledIcon;

        if (!isPostTrack) {
            // A stored gold token puts the gold icon on every row whatever the individual targets
            // are; the ticks still follow each target.
            if (didAchieveGold) {
                targetRows[0].tokenIcon.sprite = achievedGoldIcon;
                targetRows[1].tokenIcon.sprite = achievedGoldIcon;
                targetRows[2].tokenIcon.sprite = achievedGoldIcon;
            } else {
                targetRows[0].tokenIcon.sprite = target0Achieved ? achievedIcon : unachievedIcon;
                targetRows[1].tokenIcon.sprite = target1Achieved ? achievedIcon : unachievedIcon;
                targetRows[2].tokenIcon.sprite = target2Achieved ? achievedIcon : unachievedIcon;
            }

            targetRows[0].tickIcon.sprite = target0Achieved ? filledTickIcon : unfilledTickIcon;
            targetRows[1].tickIcon.sprite = target1Achieved ? filledTickIcon : unfilledTickIcon;
            targetRows[2].tickIcon.sprite = target2Achieved ? filledTickIcon : unfilledTickIcon;
        } else {
            //We will do the animations instead
            //Default animation state
            for (int i = 0; i < 3; i++) {
                targetRows[i].tokenIcon.sprite = unachievedIcon;
                targetRows[i].tickIcon.sprite = unfilledTickIcon;
            }
            // The coroutine gets only this race's results, so a target achieved in an earlier
            // attempt but missed now shows as unachieved.
            StartCoroutine(playAchievedAnimation(target0Achieved, target1Achieved, target2Achieved)); ;
        }

        //Update footer
        bool shouldEnableFooter = isPostTrack && (StoryDialogueScreen.didAchieveSomeObjectives || TournamentController.instance.currentRaceEvent.canProceedWithoutAchievingAnyObjectives);
        raceResultsButton.gameObject.SetActive(shouldEnableFooter);
        restartButton.gameObject.SetActive(shouldEnableFooter);

        // That same failed case relabels Next as Try Again, which matches NextButtonPressed's
        // restart branch; in every other case it reads Next.
        string nextTextKey = (isPostTrack && !shouldEnableFooter) ? "TournamentTarget_TryAgain" : "General_Next";
        nextButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString(nextTextKey)
                                                                    .Replace("{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1));
    }

    /// <summary>
    /// Reveals the achieved rows in the order 0, 1, 2 while the footer is hidden, which also blocks
    /// the button handlers because they need an active footer. Each achieved row gets the gold icon
    /// only if all three targets were hit. It then plays its animate-in state, raises the trophy
    /// count when neither that target nor gold was already stored, and plays a sound. Example: with
    /// targets 0 and 2 hit, the footer returns after about 1 + 0.75 × 2 = 2.5 seconds.
    /// </summary>
    IEnumerator playAchievedAnimation(bool didAchieveTarget0, bool didAchieveTarget1, bool didAchieveTarget2) {
        bool didAchieveAll = didAchieveTarget0 && didAchieveTarget1 && didAchieveTarget2;
        Sprite goldAchievedIcon = TrailsSettings.ui.victoryConditionAchievedGoldIcon;
        Sprite achievedIcon = TrailsSettings.ui.victoryConditionAchievedIcon;
        footer.gameObject.SetActive(false);

        yield return new WaitForSeconds(1f);

        int numOfAchievedIcons = 0;
        //Target 0
        if (didAchieveTarget0) {
            targetRows[0].tokenIcon.sprite = didAchieveAll ? goldAchievedIcon : achievedIcon;

            targetRows[0].animator.enabled = true;
            targetRows[0].animator.Play(UIScreenManager.animateInHash, 0);

            //Add to the trophy count
            if (!hadAlreadyAchievedTarget0 && !hadAlreadyAchievedGold) {
                numOfTrophiesObtained += 1;
                // The label redraws 0.25 seconds later and shows the counter as it is at that
                // moment.
                updateTrophyLabel(0.25f);
            }

            // The sound is picked by how many rows have been revealed so far, so targets 0 and 2
            // use entries 0 and 1; the effect list needs as many entries as rows can be achieved,
            // up to three.
            Effect.PlayOneShot(TrailsSettings.ui.tournamentTokenGainedEffectPostRace[numOfAchievedIcons]);
            numOfAchievedIcons++;

            yield return new WaitForSeconds(0.75f);
        }

        //Target 1
        if (didAchieveTarget1) {
            targetRows[1].tokenIcon.sprite = didAchieveAll ? goldAchievedIcon : achievedIcon;

            targetRows[1].animator.enabled = true;
            targetRows[1].animator.Play(UIScreenManager.animateInHash, 0);

            //Add to the trophy count
            if (!hadAlreadyAchievedTarget1 && !hadAlreadyAchievedGold) {
                numOfTrophiesObtained += 1;
                updateTrophyLabel(0.25f);
            }

            Effect.PlayOneShot(TrailsSettings.ui.tournamentTokenGainedEffectPostRace[numOfAchievedIcons]);
            numOfAchievedIcons++;

            yield return new WaitForSeconds(0.75f);
        }

        //Target 2
        if (didAchieveTarget2) {
            targetRows[2].tokenIcon.sprite = didAchieveAll ? goldAchievedIcon : achievedIcon;

            targetRows[2].animator.enabled = true;
            targetRows[2].animator.Play(UIScreenManager.animateInHash, 0);

            //Add to the trophy count
            if (!hadAlreadyAchievedTarget2 && !hadAlreadyAchievedGold) {
                numOfTrophiesObtained += 1;
                updateTrophyLabel(0.25f);
            }

            Effect.PlayOneShot(TrailsSettings.ui.tournamentTokenGainedEffectPostRace[numOfAchievedIcons]);
            numOfAchievedIcons++;

            yield return new WaitForSeconds(0.75f);
        }

        // The character's losing effect plays when nothing was hit, and its winning effect when at
        // least one target was hit.
        if (!didAchieveTarget0 && !didAchieveTarget1 && !didAchieveTarget2) {
            Effect.PlayOneShot(TournamentController.instance.playerController.state.characterProfile.losingEffect);
        } else if (didAchieveTarget0 || didAchieveTarget1 || didAchieveTarget2) {
            Effect.PlayOneShot(TournamentController.instance.playerController.state.characterProfile.winningEffect);
        }

        // Turning the footer back on is what unlocks Next, Results and Restart.
        footer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Recomputes both trophy counters from save data for every tournament after the first, three
    /// objectives per event. Obtained adds the raw stored value and available adds one per
    /// objective; for example, tournaments with 4 and 5 events give 27 available.
    /// </summary>
    void setTournamentPointsInfo() {
        TrailsPlayerController playerController = TournamentController.instance.playerController;

        numOfTrophiesAvailable = 0;
        numOfTrophiesObtained = 0;

        for (int i = 0; i < TrailsSettings.game.tournaments.Length; i++) {
            //Skip the first tournament (TutorialTournament), which has no trophies obtainable.
            if (i > 0) {
                TournamentSettings tournamentSettings = TrailsSettings.game.tournaments[i];
                for (int j = 0; j < tournamentSettings.events.Length; j++) {
                    uint tournamentRaceTrophiesObtained = 0;
                    for (int k = 0; k < 3; k++) {
                        string key = playerController.saveData.getKeyForTournamentSave(TrailsSettings.game.tournaments[i], (uint)j, (uint)k);
                        uint numOfPointsObtained = playerController.saveData.saveGameData.getSavedDataForKeyAsUInt(key);
                        tournamentRaceTrophiesObtained += numOfPointsObtained;
                        numOfTrophiesObtained += numOfPointsObtained;
                        numOfTrophiesAvailable += 1;
                    }
                }
            }
        }

        // With a zero delay the coroutine never yields, so the label is set before StartCoroutine
        // returns.
        updateTrophyLabel(0);
    }

    //Update the trophy count after a delay, in case we want this to play out after some animations n such
    void updateTrophyLabel(float delayBeforeUpdate = 0) {
        // Each call starts its own coroutine, so several pending updates can overlap; each one
        // writes whatever the counters hold when it fires.
        StartCoroutine(updateTrophyLabelAfterDelay(delayBeforeUpdate));
    }

    IEnumerator updateTrophyLabelAfterDelay(float delay) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        // For example, 12 of 27 renders as 12/<size=-16>27</size>, with the total drawn smaller.
        trophyCountLabel.text = "{TROPHIESOBTAINED}/<size=-16>{TOTALTROPHYCOUNT}</size>"
            .Replace("{TROPHIESOBTAINED}", numOfTrophiesObtained.ToString())
            .Replace("{TOTALTROPHYCOUNT}", numOfTrophiesAvailable.ToString());
    }

    /// <summary>
    /// The header shows the localised race mode; while a tournament is active, " | " and the race
    /// count text are added.
    /// </summary>
    void setTrackInfo() {
        //Track Icon and Label
        trackIcon.sprite = TrackContainer.instance.trackSettings.displayIcon;
        trackIcon.preserveAspect = true;

        trackNameLabel.text = StringUtility.getLocalisedString(TrackContainer.instance.trackSettings.displayName);

        string raceModeDisplayName = StringUtility.getLocalisedString(RaceController.instance.state.raceMode.displayName);

        string raceTypeString = raceModeDisplayName;

        //Append Tournament Race Count
        if (TournamentController.instance.isTournamentActive) {
            string raceCountString = StringUtility.getLocalisedString("TrackIntro_RaceCount");
            raceCountString = raceCountString.Replace("{CURRENTRACEINDEX}", (TournamentController.instance.currentRaceIndex + 1).ToString());
            raceCountString = raceCountString.Replace("{NUMOFRACESINTOURNAMENT}", TournamentController.instance.getNumOfRacesInTournament().ToString());
            raceTypeString += " | " + raceCountString;
        }

        headerLabel.text = raceTypeString;
    }

    void Update() {
        // Controller shortcuts act only while this is the active screen and its buttons are
        // enabled. The release checks are chained with else-if, so at most one action fires per
        // frame.
        if (UIScreenManager.activeScreen != screenType)
            return;

        if (areScreenButtonsEnabled) {
            if (InputModuleActionAdapter.uiActions.menuSubmit.WasReleased) {
                NextButtonPressed();
            } else if (InputModuleActionAdapter.uiActions.menuAltOption1.WasReleased) {
                RaceResultsButtonPressed();
            } else if (InputModuleActionAdapter.uiActions.menuAltOption2.WasReleased) {
                RestartRaceButtonPressed();
            }
        }
    }

    /// <summary>
    /// Writes the trophy for each local human controller that has authority and is not a guest,
    /// then checks end-of-tournament achievements for that controller.
    /// </summary>
    void writeTournamentTrophyToSaveGame() {
        for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++) {
            TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];
            if (!playerController.hasAuthority || !playerController.state.isHuman || playerController.state.isGuest)
                continue;

            playerController.saveData.writeTournamentTrophy();
            playerController.stats.checkForEndOfTournamentAchievements();
        }
    }

    void tournamentTryAgainPressed() {
        PauseScreen pauseScreen = UIScreenManager.getScreen<PauseScreen>(UIScreen.PauseScreen);
        // Restarts through the pause screen's restart routine.
        pauseScreen.DoRestartRace();
    }

    void tournamentGiveUpPressed() {
        //Return to the main menu
        GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTournamentSelect);
    }

    /// <summary>
    /// Saves trophies before any state change. It then goes to post-race dialogue when any of the
    /// three dialogue lists has entries; otherwise it asks StoryDialogueScreen to continue
    /// directly.
    /// </summary>
    public void proceedToNextScreen() {
        //save the score!
        TournamentController.instance.updateRaceTrophy();
        writeTournamentTrophyToSaveGame();

        bool showDialoguesAfterRace = TournamentController.instance.currentRaceEvent.postRaceDialogues.Count > 0
                                      || TournamentController.instance.currentRaceEvent.postRaceDialoguesWin.Count > 0
                                      || TournamentController.instance.currentRaceEvent.postRaceDialoguesLose.Count > 0;

        if (showDialoguesAfterRace) {
            GlobalGameState.ChangeState(GameState.TournamentPostRaceDialogue);
        } else {
            StoryDialogueScreen storyDialoguesScreen = UIScreenManager.getScreen<StoryDialogueScreen>(UIScreen.StoryDialogueScreen);
            storyDialoguesScreen.proceedToNextScreen();
        }
    }

    /// <summary>
    /// Before the race, Next starts the race intro. After the race, it moves on when an objective
    /// was hit or the event allows going on without one. Otherwise it stores any partial targets,
    /// flags a restart and reloads through the backend loading state.
    /// </summary>
    public void NextButtonPressed() {
        if (!areScreenButtonsEnabled)
            return;

        // The footer is hidden during the reveal animation, so presses are ignored until the
        // animation ends.
        if (!footer.gameObject.activeSelf) {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);

        if (GlobalGameState.current == GameState.TournamentPreRaceTarget) {
            GlobalGameState.ChangeState(GameState.RacingPreRaceIntro);
        } else {
            //Determine based on victory conditions
            if (StoryDialogueScreen.didAchieveSomeObjectives || TournamentController.instance.currentRaceEvent.canProceedWithoutAchievingAnyObjectives) {
                //move on to dialogues
                proceedToNextScreen();
            } else {
                TournamentController.instance.updateRaceTrophy(); //we need to record the low targets, if the player hit them before starting the race again
                // Saving before the restart keeps the targets from this attempt, and the restart
                // flag is set before the state change that starts the reload.
                writeTournamentTrophyToSaveGame();

                //Okay restart the track
                RaceController.isRestartingRace = true;

                //The race will continue from here
                GlobalGameState.ChangeState(GameState.LoadingStartLoadingToBackend);
            }
        }
    }

    public void RaceResultsButtonPressed() {
        if (!areScreenButtonsEnabled)
            return;

        if (!footer.gameObject.activeSelf) {
            return;
        }

        // This repeats the condition that showed the footer buttons. The controller shortcut can
        // reach this method while those buttons are hidden, because the footer itself stays
        // active.
        if (GlobalGameState.current == GameState.TournamentPostRaceTarget
            && (TournamentController.instance.currentRaceEvent.canProceedWithoutAchievingAnyObjectives || StoryDialogueScreen.didAchieveSomeObjectives)) {

            PlayButtonSFX(ButtonPressType.SubmitFired);

            TournamentController.instance.updateRaceTrophy();
            writeTournamentTrophyToSaveGame();

            GlobalGameState.ChangeState(GameState.RaceResults);
        }
    }

    public void RestartRaceButtonPressed() {
        if (!areScreenButtonsEnabled)
            return;

        if (!footer.gameObject.activeSelf) {
            return;
        }

        // Only the state is checked here, so unlike Next this restarts even after objectives were
        // achieved.
        if (GlobalGameState.current == GameState.TournamentPostRaceTarget) {

            PlayButtonSFX(ButtonPressType.SubmitFired);

            TournamentController.instance.updateRaceTrophy(); //we need to record the low targets, if the player hit them before starting the race again
            writeTournamentTrophyToSaveGame();

            //Okay restart the track
            RaceController.isRestartingRace = true;

            //The race will continue from here
            GlobalGameState.ChangeState(GameState.LoadingStartLoadingToBackend);

        }
    }
}
