/*
 * Confirms the character and car before a tournament race. On enable it fills the cards, names,
 * descriptions and three five-star stat rows from the current race event's player racer, snaps the
 * three panels to their hidden pose and plays the character's confident effect. While this is the
 * active screen, Update polls for submit and cancel releases. Submit starts the tournament and
 * either opens tournament character select, or gives the racer's character to the primary player,
 * plays the panels' show animation and hands off to the character select screen's proceed logic.
 * Cancel returns to tournament select, and isProceeding blocks both buttons while proceeding.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using InControl;

public class TournamentConfirmScreen : UIScreenBase
{
    public Animator characterContainer, raceCarContainer, detailContainer;

    public Image characterCard;
    public TextMeshProUGUI characterNameLabel;

    public Image raceCarCard;
    public TextMeshProUGUI raceCarStatsLabel0, raceCarStatsLabel1, raceCarStatsLabel2;
    /// <summary>
    /// OnEnable indexes each array from 0 to 4, so each needs at least five images.
    /// </summary>
    public Image[] statsStars0, statsStars1, statsStars2;
    public TextMeshProUGUI raceCarNameLabel, raceCarKeywordLabel;

    public TextMeshProUGUI detailHeaderLabel;
    public TextMeshProUGUI detailLabel;
    public TextMeshProUGUI detailGoodLuckLabel;

    public Transform footerSelectPrompt;
    public Transform footerBackPrompt;

    /// <summary>
    /// Set while the proceed coroutine runs and checked by both button handlers; OnEnable resets
    /// it.
    /// </summary>
    private bool isProceeding;

    protected TournamentConfirmScreen() : base(UIScreen.TournamentConfirmScreen) {}

    override protected void setupLocalisation()
    {
        raceCarStatsLabel0.text = StringUtility.getLocalisedString("TournamentConfirm_PaintingStatLabel");
        raceCarStatsLabel1.text = StringUtility.getLocalisedString("TournamentConfirm_BoostingStatLabel");
        raceCarStatsLabel2.text = StringUtility.getLocalisedString("TournamentConfirm_HandlingStatLabel");
        detailGoodLuckLabel.text = StringUtility.getLocalisedString("TournamentConfirm_GoodLuck");
        
        // The {A} and {B} tokens become the glyph codes for the Action1 and Action2 buttons.
        footerSelectPrompt.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("TournamentConfirm_StartRace").Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));
        footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("General_Back").Replace("{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action2));
    }

    override protected GameObject getInitiallySelectedGameObject() {
        return footerSelectPrompt.gameObject;
    }

    public override void Awake() {
        base.Awake();
    }

    public override void OnEnable() {
        base.OnEnable();
        
        // Character
        TournamentRacerSlot racerSlot = TournamentController.instance.currentRaceEvent.GetPlayerRacer();
        characterCard.sprite = racerSlot.character.cardIdle;
        characterNameLabel.text = StringUtility.getLocalisedString(racerSlot.character.displayName);
        // Race Car
        RaceCarProfile raceCar = racerSlot.character.carProfile;
        raceCarCard.sprite = raceCar.tournamentConfirmScreen_displayImage;
        raceCarKeywordLabel.text = StringUtility.getLocalisedString(raceCar.displayDescriptor);
        raceCarNameLabel.text = StringUtility.getLocalisedString(raceCar.displayName);
        
        // Detail Strings
        detailHeaderLabel.text = StringUtility.getLocalisedString(racerSlot.character.displayHeaderText);
        detailLabel.text = StringUtility.getLocalisedString(racerSlot.character.displayDetailText);
        
        // Star ratings
        Image[][] statGroups = new Image[][] {statsStars0, statsStars1, statsStars2};
        // Three stat rows of five stars each; row i reads painting, boosting or handling in that
        // order.
        for(int i = 0; i < 3; i++) {
            for(int j = 0; j < 5; j++) {
                int val;
                if(i == 0) {
                    val = raceCar.displayPaintingStats;
                } else if(i == 1) {
                    val = raceCar.displayBoostingStats;
                } else {
                    val = raceCar.displayHandlingStats;
                }
                // For example, a stat of 2 fills stars 0 to 2 (three stars), a stat of 0 fills one
                // star, and 4 or more fills all five.
                bool starIsActive = val + 1 > j; // + 1 because things look nicer when adjusted by 1
                statGroups[i][j].sprite = starIsActive ? TrailsSettings.ui.statsStarFilled : TrailsSettings.ui.statsStarUnfilled;
            }
        }
        
        // Clearing isVisible and then playing the out animation at normalized time 1 puts each
        // panel on its final hidden frame with no visible transition. Setting isVisible to true
        // later in proceed brings them in.
        characterContainer.SetBool(UIScreenManager.isVisibleHash, false);
        raceCarContainer.SetBool(UIScreenManager.isVisibleHash, false);
        detailContainer.SetBool(UIScreenManager.isVisibleHash, false);
        
        characterContainer.Play(UIScreenManager.animateOutHash, 0, 1f);
        raceCarContainer.Play(UIScreenManager.animateOutHash, 0, 1f);
        detailContainer.Play(UIScreenManager.animateOutHash, 0, 1f);

        // Effects
        TournamentRacerSlot playerRacer = TournamentController.instance.currentRaceEvent.GetPlayerRacer();
        Effect.PlayOneShot(playerRacer.character.confidentEffect);
        
        isProceeding = false;
    }

    void Update() {
        // Input is handled only while this screen is the active one; screenType comes from the
        // constructor.
        if(UIScreenManager.activeScreen != screenType) {
            return;
        }

        handleControllingPlayerInput();
    }

    private void handleControllingPlayerInput()
    {
        if (!areScreenButtonsEnabled) {
            return;
        }

        // Buttons act on release. Submit is checked first, so if both are released in the same
        // frame, only submit runs.
        if (InputModuleActionAdapter.uiActions.menuSubmit.WasReleased)
        {
            StartRaceButtonPressed();
        }
        else if (InputModuleActionAdapter.uiActions.menuCancel.WasReleased)
        {
            BackButtonPressed();
        }
    }
    
    public void proceedToNextScreen() {
        // StartRaceButtonPressed already returns early while isProceeding is true before it gets
        // here.
        isProceeding = false;
        StartCoroutine(proceed());
    }
    
    private IEnumerator proceed() {
        if(isProceeding) {
            yield break;
        }
        
        isProceeding = true;

        TournamentController.instance.startNewTournament(TournamentController.instance.currentTournament);

        if(TournamentController.instance.currentTournament.playerCanPickAnyCharacter &&
            !TournamentController.instance.currentRaceEvent.doCondensedUIFlow) {
            // Tournament character select expects exactly one local player.
            CharacterSelectScreen.numOfExpectedLocalPlayers = 1;
            GlobalGameState.ChangeState(GameState.TournamentCharacterSelect);
        }
        else {
            TrailsPlayerController playerController = TrailsPlayerController.GetPrimaryPlayerController();
            // The character GUID is assigned before the ready effect is read from the player's
            // state.
            playerController.state.characterGUID = TournamentController.instance.currentRaceEvent.GetPlayerRacer().character.GUID;
            
            if(!TournamentController.instance.currentRaceEvent.doCondensedUIFlow) {
                Effect.PlayOneShot(playerController.state.characterProfile.readyEffect);

                characterContainer.SetBool(UIScreenManager.isVisibleHash, true);
                raceCarContainer.SetBool(UIScreenManager.isVisibleHash, true);
                detailContainer.SetBool(UIScreenManager.isVisibleHash, true);

                // Hold so we can see the anims
                yield return new WaitForSeconds(1.5f);
            }

            // Proceed to the next screen
            CharacterSelectScreen css = UIScreenManager.getScreen<CharacterSelectScreen>(UIScreen.CharacterSelectScreen);
            // The actual transition goes through the character select screen's own proceed logic,
            // fetched from UIScreenManager.
            css.proceedToNextScreen();
            
            // The flag is cleared only in this branch; in the character select branch it stays
            // true until OnEnable runs again.
            isProceeding = false;
        }
    }

    public void StartRaceButtonPressed()
    {
        if (!areScreenButtonsEnabled || isProceeding) {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);
        proceedToNextScreen();
    }

    public void BackButtonPressed()
    {
        if (!areScreenButtonsEnabled || isProceeding) {
            return;
        }

        PlayButtonSFX(ButtonPressType.CancelFired);
        GlobalGameState.ChangeState(GameState.TournamentSelect);
    }
}
