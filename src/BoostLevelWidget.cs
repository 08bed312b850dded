/*
 * Drives the boost gauge in a chase camera panel: a fill bar, level label, icon and background
 * that follow the target car's boost level and its progress toward the next level. reloadUI
 * decides whether the gauge can appear at all and resets the tutorial animator. updateUI, called
 * at the panel's throttled rate, fades the gauge in or out, eases the fill and swaps sprites per
 * level. A level change snaps the fill and pops the container to a bounce scale, which then eases
 * back to one. In condensed tournament races, visibility also depends on the race event's victory
 * conditions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BoostLevelWidget : ChaseCameraWidgetBase {

    public RectTransform shakeContainer;
    public Image bgImage;
    public Image fillImage;
    public TextMeshProUGUI boostLevelLabel;
    public Image boostIcon;

    public Animator tutorialAnimator;
    public TextMeshProUGUI tutorialLabel;
    public TextMeshProUGUI sideTutorialLabel;

    /// <summary>
    /// Level seen on the previous updateUI call; it is compared with the current level to detect a
    /// change.
    /// </summary>
    BoostLevel previousBoostLevel;

    private void Awake() {
    }

    public override void reloadUI(bool isHidden = false) {
        if(!this.enabled) {
            return;
        }

        bool isBoostingDisabled = RaceController.instance.state.raceMode.isBoostingDisabled;

        // The container is hidden when the race mode disables boosting or the caller asks for it
        // hidden, and the rest of the setup is then skipped.
        bool enabled = isBoostingDisabled == false && isHidden == false;
        this.shakeContainer.gameObject.SetActive(enabled);

        if(enabled == false) {
            return;
        }

        base.canvasGroup.alpha = 1f;

        if(this.tutorialAnimator && this.tutorialLabel) {
            string boostTutorialText = StringUtility.getLocalisedString("TournamentConfirm_BoostingStatLabel");
            this.sideTutorialLabel.text = boostTutorialText;
            this.tutorialLabel.text = boostTutorialText;
            bool isCondensed = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
            // The tutorial starts hidden, and its animator runs only in condensed tournament
            // races; updateUI later sets its visible flag.
            this.tutorialAnimator.SetBool(UIScreenManager.isVisibleHash, false);
            this.tutorialAnimator.enabled = isCondensed;
        }
    }

    public override void updateUI() {
        if(!this.gameObject.activeSelf) {
            return;
        }

        BoostLevel currentBoostLevel = this.parentPanel.targetRaceCar.boosting.currentBoostLevel;
        // By default the gauge is visible only once the car has a boost level above None.
        bool enabled = currentBoostLevel > BoostLevel.None;

        if(TournamentController.instance.isTournamentActive) {
            RaceEvent raceEvent = TournamentController.instance.currentRaceEvent;

            if(raceEvent.useCondensedMidRaceUI) {
                bool hasAchievedFirstVictory = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition(raceEvent.victoryCondition0, raceEvent.victoryCondition0TargetValue);
                bool hasAchievedSecondVictory = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition(raceEvent.victoryCondition1, raceEvent.victoryCondition1TargetValue);

                // Until the second victory condition is met, the gauge shows only after the first
                // one is met and the tutorial is visible. Once the second is met, the tutorial
                // hides and the default rule applies.
                if(!hasAchievedSecondVictory) {
                    enabled = hasAchievedFirstVictory;
                    if(this.tutorialAnimator) {
                        this.tutorialAnimator.SetBool(UIScreenManager.isVisibleHash, true);
                    }
                }
                else {
                    if(this.tutorialAnimator) {
                        this.tutorialAnimator.SetBool(UIScreenManager.isVisibleHash, false);
                    }
                }
            }
        }

        float targetAlpha = enabled ? 1f : 0f;
        // Eases alpha toward its target on each call; at a deltaTime of 0.02 the factor is 0.32,
        // closing about a third of the gap.
        base.canvasGroup.alpha = Mathf.Lerp(base.canvasGroup.alpha, targetAlpha, Time.deltaTime * 16f);

        float boostLevelProgress = this.parentPanel.targetRaceCar.boosting.progressTowardNextLevel;
        // On a level change the fill jumps straight to the new progress instead of sliding down
        // from the previous level's full bar.
        if(currentBoostLevel != this.previousBoostLevel) {
            this.fillImage.fillAmount = boostLevelProgress;
            float bounceScale = TrailsSettings.chaseCameraUI.boostLevelWidgetBounceScale;
            this.shakeContainer.transform.localScale = new Vector3(bounceScale, bounceScale, bounceScale);
        }
        else {
            this.fillImage.fillAmount = Mathf.Lerp(this.fillImage.fillAmount, boostLevelProgress, Time.deltaTime * 16f);
        }

        if(enabled) {
            // Max is shown when the level's integer value is at least 2 and progress is above 0.9.
            // It uses sprite slot 3 of each array, so the arrays need at least four entries.
            bool isAtMax = (int)currentBoostLevel >= 2 && boostLevelProgress > 0.9f;
            if(isAtMax) {
                this.boostLevelLabel.text = StringUtility.getLocalisedString("InGame_BoostLevelMax");
                this.fillImage.sprite = TrailsSettings.chaseCameraUI.boostLevelFill[3];
                this.bgImage.sprite = TrailsSettings.chaseCameraUI.boostLevelBg[3];
                this.boostIcon.sprite = TrailsSettings.chaseCameraUI.boostIcon[3];
            }
            else {
                int assetIndex = Mathf.Clamp((int)currentBoostLevel, 0, 3);
                // The label is one-based: a level whose integer value is 1 shows 2 in place of
                // {BOOSTLEVEL}.
                this.boostLevelLabel.text = StringUtility.getLocalisedString("InGame_BoostLevelX").Replace("{BOOSTLEVEL}", ((int)currentBoostLevel + 1).ToString());
                this.fillImage.sprite = TrailsSettings.chaseCameraUI.boostLevelFill[assetIndex];
                this.bgImage.sprite = TrailsSettings.chaseCameraUI.boostLevelBg[assetIndex];
                this.boostIcon.sprite = TrailsSettings.chaseCameraUI.boostIcon[assetIndex];
            }

            // The bounce scale eases back to one only while the gauge is visible; a hidden gauge
            // keeps its last scale.
            this.shakeContainer.transform.localScale = Vector3.Lerp(this.shakeContainer.transform.localScale, Vector3.one, Time.deltaTime * TrailsSettings.chaseCameraUI.boostLevelWidgetBounceScaleSpeed);
        }

        // Stored after all checks so the next call sees this call's level as the previous one.
        this.previousBoostLevel = currentBoostLevel;
    }

    public override void updateLapUI() {
    }
}
