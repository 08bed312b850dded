/*
 * Runs the tournament's story dialogue before or after a race. OnEnable chooses the list of lines
 * from the game state, the race's display type and the static objective flags, and
 * startFirstDialogueAfterDelay shows the first line. Update types each line out a character at a
 * time through handleTypingText, with dialogueCharacterPointer as the shared typing position and
 * -1 meaning no line is loaded yet. NextButtonPressed finishes the typing, moves to the next line
 * through RefreshCurrentDialogue, or ends the dialogue, while SkipButtonPressed ends it at once.
 * Both end in proceedToNextScreen, which changes the global game state.
 */
using System.Collections;
using System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoryDialogueScreen : UIScreenBase
{
    public Animator topDialogueContainer;
    public Image characterIconTop;
    public Animator characterDialogueLabelAnimatorTop;
    public TextMeshProUGUI characterDialogueLabelTop;
    public TextMeshProUGUI characterNameTop;
    
    public Animator bottomDialogueContainer;
    public Image characterIconBottom;
    public Animator characterDialogueLabelAnimatorBottom;
    public TextMeshProUGUI characterDialogueLabelBottom;
    public TextMeshProUGUI characterNameBottom;
    
    public Button nextButton;
    public Button skipButton;
    
    private int currentDialogueIndex;
    /// <summary>
    /// Fractional count of typed characters; -1 means no line is loaded, and Next is ignored in
    /// that state.
    /// </summary>
    private float dialogueCharacterPointer;
    /// <summary>
    /// The container and label of the line now shown, chosen by that line's screen position.
    /// </summary>
    private Animator targetContainer;
    private List<StoryDialogue> targetDialogues;
    private TextMeshProUGUI targetLabel;
    /// <summary>
    /// Read by OnEnable for post-race dialogue: if either flag is set the win lines are used,
    /// otherwise the lose lines.
    /// </summary>
    public static bool didAchieveAllObjectives;
    public static bool didAchieveSomeObjectives;

    
    protected StoryDialogueScreen () : base(UIScreen.StoryDialogueScreen)
    {
    }

    protected override void setupLocalisation ()
    {
        // The {A} and {X} placeholders in the button labels become the codes for the matching
        // input buttons.
        nextButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("General_Next")
            .Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));

        skipButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("StoryDialogue_Skip")
            .Replace("{X}", StringUtility.getStringCodeForInputButton(InputControlType.Action3));
    }
    
    protected override GameObject getInitiallySelectedGameObject ()
    {
        return nextButton.gameObject;
    }
    
    public override void Awake ()
    {
        base.Awake();
    }
    
    public override void OnEnable ()
    {
        base.OnEnable();

        currentDialogueIndex = 0;
        dialogueCharacterPointer = -1;
        
        // Both containers start hidden; RefreshCurrentDialogue reveals the one each line needs.
        topDialogueContainer.SetBool(UIScreenManager.isVisibleHash, false);
        bottomDialogueContainer.SetBool(UIScreenManager.isVisibleHash, false);

        RaceEvent race = TournamentController.instance.currentRaceEvent;
        // Pre-race uses the pre-race lines. Post-race uses the single post-race list for random
        // races, or else the win or lose list.
        bool isPreRace = GlobalGameState.current == GameState.TournamentPreRaceDialogue;
        
        if (isPreRace)
        {
            targetDialogues = race.preRaceDialogues;
        }
        else
        {
            if (race.displayType == StoryDialogueDisplayType.PickOneRandomly)
            {
                targetDialogues = race.postRaceDialogues;
            }
            else
            {
                bool didAchieveAll = didAchieveAllObjectives;
                bool didAchieveSome = didAchieveSomeObjectives;
                if (didAchieveAll || didAchieveSome)
                {
                    targetDialogues = race.postRaceDialoguesWin;
                }
                else
                {
                    targetDialogues = race.postRaceDialoguesLose;
                }
            }
        }

        // Random races keep only the lines spoken by the player's chosen character, or the whole
        // list if none match. They start at a random line, which is the only one shown.
        if (race.displayType == StoryDialogueDisplayType.PickOneRandomly)
        {
            List<StoryDialogue> reducedDialogues = new List<StoryDialogue>();
            CharacterProfile selectedCharacter = TournamentController.instance.playerController.state.characterProfile;
            
            for (int i = 0; i < targetDialogues.Count; i++)
            {
                if (targetDialogues[i].character == selectedCharacter)
                {
                    reducedDialogues.Add(targetDialogues[i]);
                }
            }

            if (reducedDialogues.Count > 0)
            {
                targetDialogues = reducedDialogues;
            }

            currentDialogueIndex = UnityEngine.Random.Range(0, targetDialogues.Count);
        }
        
        // A race with no list for this case gets an empty one.
        if (targetDialogues == null)
        {
            targetDialogues = new List<StoryDialogue>();
        }

        // The skip button is hidden in the condensed flow, where SkipButtonPressed also refuses to
        // act.
        skipButton.gameObject.SetActive(!TournamentController.instance.currentRaceEvent.doCondensedUIFlow);

        // Both labels stay hidden until the first animated refresh.
        characterDialogueLabelAnimatorTop.SetBool(UIScreenManager.isVisibleHash, false);
        characterDialogueLabelTop.enabled = false;
        characterDialogueLabelAnimatorBottom.SetBool(UIScreenManager.isVisibleHash, false);
        characterDialogueLabelBottom.enabled = false;

        StartCoroutine(startFirstDialogueAfterDelay());
    }

    private IEnumerator startFirstDialogueAfterDelay ()
    {
        // The first refresh loads the line, portrait and container without showing the label or
        // playing the emotion effect. After 1.5 seconds the second refresh shows the label and
        // plays the effect.
        RefreshCurrentDialogue(dontDoDialogueAnimation: true);

        yield return new WaitForSeconds(1.5f);
        
        RefreshCurrentDialogue();
    }
    
    public override void OnDisable ()
    {
        characterDialogueLabelAnimatorTop.SetBool(UIScreenManager.isVisibleHash, false);
        characterDialogueLabelTop.enabled = false;
        characterDialogueLabelAnimatorBottom.SetBool(UIScreenManager.isVisibleHash, false);
        characterDialogueLabelBottom.enabled = false;
        
        base.OnDisable();
    }
    
    private void Update ()
    {
        // Runs only while this screen is the active one.
        if (UIScreenManager.activeScreen != screenType)
        {
            return;
        }
        
        handleTypingText();
        
        handleInput();
    }

    private void handleTypingText ()
    {
        // Typing waits until the screen has been active for two seconds.
        if (targetLabel == null || elapsedTimeSinceScreenBecameActive < 2f)
        {
            return;
        }
        
        // The pointer grows by textTypeSpeed each frame and the visible count rounds it up; with
        // speed 0.5, three frames show 1, 1 and 2 characters. It stops once its whole part passes
        // the character count, so the last step shows every character. The typing sound plays on
        // each frame that advances.
        if (dialogueCharacterPointer >= 0 && (int)dialogueCharacterPointer <= targetLabel.textInfo.characterCount)
        {
            dialogueCharacterPointer += TrailsSettings.ui.textTypeSpeed;

            targetLabel.maxVisibleCharacters = Mathf.CeilToInt(dialogueCharacterPointer);
            
            Effect.PlayOneShot(TrailsSettings.ui.dialogueTypingOutEffect);
        }
    }

    private void handleInput ()
    {
        // Releasing the alternate menu action acts as the skip button.
        if (areScreenButtonsEnabled && InputModuleActionAdapter.uiActions.menuAltOption1.WasReleased)
        {
            SkipButtonPressed();
        }
    }

    private void RefreshCurrentDialogue (bool dontDoDialogueAnimation = false)
    {
        // An out-of-range index is logged and reset to the first line.
        if (currentDialogueIndex < 0 || currentDialogueIndex >= targetDialogues.Count)
        {
            Debug.LogError("Invalid currentDialogueIndex: " + currentDialogueIndex + " (" + targetDialogues.Count + ")");
            currentDialogueIndex = 0;
        }
        
        StoryDialogue currentDialogue = targetDialogues[currentDialogueIndex];
        StoryDialogue prevDialogue = null;

        if (currentDialogueIndex > 0)
        {
            prevDialogue = targetDialogues[currentDialogueIndex - 1];
        }
        
        // Without animation both labels stay hidden.
        if (dontDoDialogueAnimation)
        {
            characterDialogueLabelAnimatorTop.SetBool(UIScreenManager.isVisibleHash, false);
            characterDialogueLabelTop.enabled = false;
            characterDialogueLabelAnimatorBottom.SetBool(UIScreenManager.isVisibleHash, false);
            characterDialogueLabelBottom.enabled = false;
        }
        else
        {
            // When a bottom line follows a top line, both labels are shown: the top label keeps
            // the previous line's text while the bottom one types the new line.
            bool showTokenMainAndAnnouncerComment = currentDialogue.screenPosition == StoryDialogue.StoryDialogScreenPosition.Bottom &&
                                                    prevDialogue != null &&
                                                    prevDialogue.screenPosition == StoryDialogue.StoryDialogScreenPosition.Top;
            
            bool doTop = currentDialogue.screenPosition == StoryDialogue.StoryDialogScreenPosition.Top || showTokenMainAndAnnouncerComment;
            
            characterDialogueLabelAnimatorTop.SetBool(UIScreenManager.isVisibleHash, doTop);
            characterDialogueLabelTop.enabled = doTop;

            bool doBottom = currentDialogue.screenPosition == StoryDialogue.StoryDialogScreenPosition.Bottom || showTokenMainAndAnnouncerComment;
            
            characterDialogueLabelAnimatorBottom.SetBool(UIScreenManager.isVisibleHash, doBottom);
            characterDialogueLabelBottom.enabled = doBottom;
        }

        // The container, label, icon and name that this line fills all follow its own screen
        // position.
        bool isTop = currentDialogue.screenPosition == StoryDialogue.StoryDialogScreenPosition.Top;
        
        this.targetContainer = isTop ? topDialogueContainer : bottomDialogueContainer;
        this.targetLabel = isTop ? characterDialogueLabelTop : characterDialogueLabelBottom;

        Image characterIcon = isTop ? characterIconTop : characterIconBottom;
        TextMeshProUGUI characterName = isTop ? characterNameTop : characterNameBottom;
       
        // The dialogue text is looked up through getLocalisedString, and the {A} and {Y}
        // placeholders become the codes for the matching input buttons.
        string localised = StringUtility.getLocalisedString(currentDialogue.dialogue);
        localised = localised.Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1))
            .Replace("{Y}", StringUtility.getStringCodeForInputButton(InputControlType.Action4));
        targetLabel.text = localised;
        // Hiding all characters and setting the pointer to 0 restarts typing for this line and
        // lets Next respond.
        targetLabel.maxVisibleCharacters = 0;
        targetLabel.color = currentDialogue.character.uiColour;
        dialogueCharacterPointer = 0;

        StoryDialogue.StoryDialogEmotion emotion = currentDialogue.emotion;
        CharacterProfile characterProfile = currentDialogue.character;
        
        characterName.text = StringUtility.getLocalisedString(characterProfile.displayName);

        EffectConfig effect = null;
        
        // Each emotion picks the matching portrait and sound effect. Silent reuses the ready
        // portrait with no effect, and an unknown emotion is logged and leaves the icon unchanged.
        switch (emotion)
        {
            case StoryDialogue.StoryDialogEmotion.Ready:
            {
                characterIcon.sprite = characterProfile.portraitReady;
                effect = characterProfile.readyEffect;
                break;
            }
            case StoryDialogue.StoryDialogEmotion.Winning:
            {
                characterIcon.sprite = characterProfile.portraitWinning;
                effect = characterProfile.winningEffect;
                break;
            }
            case StoryDialogue.StoryDialogEmotion.Losing:
            {
                characterIcon.sprite = characterProfile.portraitLosing;
                effect = characterProfile.losingEffect;
                break;
            }
            case StoryDialogue.StoryDialogEmotion.Confident:
            {
                characterIcon.sprite = characterProfile.portraitConfident;
                effect = characterProfile.confidentEffect;
                break;
            }
            case StoryDialogue.StoryDialogEmotion.Nervous:
            {
                characterIcon.sprite = characterProfile.portraitNervous;
                effect = characterProfile.nervousEffect;
                break;
            }
            case StoryDialogue.StoryDialogEmotion.Thoughtful:
            {
                characterIcon.sprite = characterProfile.portraitThoughtful;
                effect = characterProfile.thoughtfulEffect;
                break;
            }
            case StoryDialogue.StoryDialogEmotion.Silent:
            {
                characterIcon.sprite = characterProfile.portraitReady;
                break;
            }
            default:
            {
                Debug.LogError("Uncaught character emotion: " + emotion);
                break;
            }
        }

        if (!dontDoDialogueAnimation && effect != null)
        {
            Effect.PlayOneShot(effect);
        }

        // Clearing hides the other container, so only this line's speaker stays on screen.
        if (currentDialogue.shouldClearScreenOfOtherCharacters)
        {
            if (isTop)
            {
                bottomDialogueContainer.SetBool(UIScreenManager.isVisibleHash, false);
            }
            else
            {
                topDialogueContainer.SetBool(UIScreenManager.isVisibleHash, false);
            }
        }
        
        targetContainer.SetBool(UIScreenManager.isVisibleHash, true);
    }

    
    private void UnloadToTitleScreen ()
    {
        // The current tournament is cleared before the state change starts unloading to the title
        // screen.
        TournamentController.instance.currentTournament = null;
        GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTitleScreen);
    }

    
    public void proceedToNextScreen ()
    {
        // Pre-race dialogue leads to the race intro in the condensed flow, and to the pre-race
        // target screen otherwise.
        if (GlobalGameState.current == GameState.TournamentPreRaceDialogue)
        {    
            if (TournamentController.instance.currentRaceEvent.doCondensedUIFlow)
            {
                GlobalGameState.ChangeState(GameState.RacingPreRaceIntro);
            }
            else
            {
                GlobalGameState.ChangeState(GameState.TournamentPreRaceTarget);
            }
        }
        else
        {
            // After post-race dialogue the tournament moves on. If races remain, the race
            // controller gets a state built from the race event that is current after
            // startNextRace, and the next track loads; otherwise play returns to tournament
            // selection.
            TournamentController.instance.startNextRace();
            
            if (TournamentController.instance.getNumOfRacesRemainingInTournament() > 0)
            {
                RaceEvent next = TournamentController.instance.currentRaceEvent;
                RaceControllerState currentState = RaceController.instance.state;
                RaceControllerState newState = new RaceControllerState(next.numOfLaps,
                                                                        next.isInfiniteRace,
                                                                        false,
                                                                        next.isMirrored,
                                                                        next.isReversed,
                                                                        next.track,
                                                                        next.raceMode,
                                                                        next.aiDifficulty,
                                                                        null);

                RaceController.instance.ApplyNewState(newState);
                
                GlobalGameState.ChangeState(GameState.LoadingToNextTournamentTrack);   
            }
            else
            {
                GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTournamentSelect);
            }
        }
    }
    
    public void SkipButtonPressed ()
    {
        // Skip needs enabled buttons, race authority and a non-condensed flow.
        if (!areScreenButtonsEnabled || 
            !RaceController.instance.hasAuthority ||
            TournamentController.instance.currentRaceEvent.doCondensedUIFlow)
        {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);

        proceedToNextScreen();
    }

    public void NextButtonPressed ()
    {
        // Next is ignored before a line is loaded and outside the two dialogue states.
        if (!areScreenButtonsEnabled || 
            !RaceController.instance.hasAuthority ||
            dialogueCharacterPointer < 0)
        {
            return;
        }

        if (GlobalGameState.current != GameState.TournamentPreRaceDialogue &&
            GlobalGameState.current != GameState.TournamentPostRaceDialogue)
        {
            return;
        }

        // While text is still typing, Next only jumps the pointer to the end; handleTypingText
        // then shows all characters on its next step.
        bool isTyping = dialogueCharacterPointer < targetLabel.textInfo.characterCount;
        
        if (isTyping)
        {
            PlayButtonSFX(ButtonPressType.DialogueSubmitFired);
            dialogueCharacterPointer = targetLabel.textInfo.characterCount;
        }
        else
        {
            currentDialogueIndex++;

            RaceEvent next = TournamentController.instance.currentRaceEvent;
            // A random race shows just one line, so a press after it finishes ends the dialogue.
            bool hasShownAnyLines = next.displayType == StoryDialogueDisplayType.PickOneRandomly;

            if (hasShownAnyLines)
            {
                PlayButtonSFX(ButtonPressType.SubmitFired);
                proceedToNextScreen();
                return;
            }
            
            // Otherwise the next line is shown, or the dialogue ends after the last one.
            bool bringUpNextDialogue = currentDialogueIndex < targetDialogues.Count;
            
            if (bringUpNextDialogue)
            {
                PlayButtonSFX(ButtonPressType.DialogueSubmitFired);
                RefreshCurrentDialogue();
            }
            else
            {
                PlayButtonSFX(ButtonPressType.SubmitFired);
                proceedToNextScreen();
            }
        }
    }
}
