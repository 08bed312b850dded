/*
 * Drives the followed car's paint energy bar: its fill, colour flashing, a recharging indicator, a
 * lock icon and two tutorial prompts. reloadUI sets colours, picks the background matching the
 * race type or the condensed tournament UI, and sets notches and localised labels. updateUI then
 * eases displayed values toward the car's RaceCarPainting values each frame and decides whether
 * the tutorial prompts are visible. updateLapUI refreshes only the lock icon. The tutorial
 * animators are driven through UIScreenManager.isVisibleHash.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using InControl;
using TMPro;

public class TrailBarWidget : ChaseCameraWidgetBase
{
    public Image trailBarFg;
    public Image trailBarBg;
    public Image trailBarBgTimeTrial;
    public Image trailBarBgTutorial;
    public Image trailBarNotches;
    public Image lockIcon;

    public Image rechargingIconBg;
    public Image rechargingIcon;

    public RectTransform shakeContainer;

    public TextMeshProUGUI trailEnergyLabel;

    public Animator tutorialAnimator;       // referenced by uiPrefabLibrary asset
    public TextMeshProUGUI tutorialLabel;

    public Animator attackTutorialAnimator; // referenced by uiPrefabLibrary asset
    public TextMeshProUGUI attackTutorialLabel;

    void Awake()
    {
    }

    public override void reloadUI(bool isHidden = false)
    {
        // reconfigure fonts
        InGameScreen inGameScreen = UIScreenManager.getScreen<InGameScreen>(UIScreen.InGameScreen);
        inGameScreen.setupTextFonts();

        Color32 mainColor = parentPanel.targetRaceCar.state.uiColour;
        RaceCarPainting painting = parentPanel.targetRaceCar.painting;

        // The recharge icon and the bar fill both start in the car's UI colour; updateUI later
        // changes only their alpha or brightness.
        rechargingIcon.color = trailBarFg.color = mainColor;

        if (painting != null)
        {
            trailBarFg.fillAmount = painting.currentPaintRemaining;
        }
        else
        {
            trailBarFg.fillAmount = 0f;
        }

        // isHidden hides the fill and every background, but not the notches, lock icon or label.
        trailBarFg.enabled = !isHidden;

        bool isCondensedMidRaceUIState = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
        // At most one background is enabled: the race or time-trial one outside the condensed UI,
        // the tutorial one inside it.
        trailBarBg.enabled = !isHidden && !isCondensedMidRaceUIState && RaceController.instance.state.raceMode.raceType == RaceType.Race;
        trailBarBgTimeTrial.enabled = !isHidden && !isCondensedMidRaceUIState && RaceController.instance.state.raceMode.raceType == RaceType.TimeTrial;
        trailBarBgTutorial.enabled = !isHidden && isCondensedMidRaceUIState;

        int displayPaintingStats = parentPanel.targetRaceCar.playerController.state.characterProfile.carProfile.displayPaintingStats;
        if (displayPaintingStats > 0)
        {
            // displayPaintingStats is a 1-based index into the notch sprite array; 0 or less
            // disables the notches and leaves the sprite untouched.
            trailBarNotches.sprite = TrailsSettings.chaseCameraUI.trailBarNotches[displayPaintingStats - 1];
        }
        trailBarNotches.enabled = displayPaintingStats > 0;

        lockIcon.enabled = painting != null && painting.isPaintingDisabled;

        // set bar label
        trailEnergyLabel.text = StringUtility.getLocalisedString("InGame_TrailEnergy");

        // set up tutorial indicator for prompting paint activation
        if (tutorialAnimator)
        {
            bool enableCondensedMidRaceUI = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
            // Outside the condensed UI the animator is switched off and stays off until a later
            // reload; while it is on, updateUI keeps its visibility flag current.
            tutorialAnimator.SetBool(UIScreenManager.isVisibleHash, enableCondensedMidRaceUI);
            tutorialAnimator.enabled = enableCondensedMidRaceUI;

            if (enableCondensedMidRaceUI)
            {
                string paintButtonName = StringUtility.getStringCodeForInputButton(InputControlType.Action1);
                tutorialLabel.text = StringUtility.getLocalisedString("InGame_Tutorial_PaintPrompt").Replace("{A}", paintButtonName);
            }
        }
    }

    public override void updateUI()
    {
        // update refs
        RaceCarPainting painting = parentPanel.targetRaceCar.painting;

        // update states
        bool currentlyPainting = painting.isCurrentlyPainting;
        bool isStaggered = parentPanel.targetRaceCar.stagger.isCurrentlyStaggered;
        bool isPaintingDisabled = painting.isPaintingDisabled;
        // The recharging icon shows only when the bar is below full and the car is not painting,
        // not staggered and not locked out of painting.
        bool isRecharging = currentlyPainting == false && isStaggered == false && painting.currentPaintRemaining < 1f && isPaintingDisabled == false;

        // update recharging icon
        float rechargingAnimationSpeed = 6.0f;
        float rechargingIconAlphaTarget = isRecharging ? 1f : 0f;

        Color rechargingIconColor = rechargingIcon.color;
        // Each frame closes a fraction Time.deltaTime * 6 of the remaining gap (0.1 at 60 fps), so
        // the fade and the pop-in scale ease out over about half a second.
        rechargingIconColor.a = Mathf.Lerp(rechargingIconColor.a, rechargingIconAlphaTarget, Time.deltaTime * rechargingAnimationSpeed);
        rechargingIcon.color = rechargingIconColor;

        rechargingIconColor = rechargingIconBg.color;
        rechargingIconColor.a = Mathf.Lerp(rechargingIconColor.a, rechargingIconAlphaTarget, Time.deltaTime * rechargingAnimationSpeed);
        rechargingIconBg.color = rechargingIconColor;

        Vector3 rechargingIconScale = rechargingIcon.transform.localScale;
        Vector3 rechargingIconScaleTarget = Vector3.one;
        // x and y scale follow the alpha target of 0 or 1 while z stays 1, so the icon shrinks to
        // nothing as it fades out.
        rechargingIconScaleTarget.x = rechargingIconScaleTarget.y = rechargingIconAlphaTarget;
        rechargingIconScale = Vector3.Lerp(rechargingIconScale, rechargingIconScaleTarget, Time.deltaTime * rechargingAnimationSpeed);
        rechargingIcon.transform.localScale = rechargingIconScale;

        rechargingIconScale = rechargingIconBg.transform.localScale;
        rechargingIconScale = Vector3.Lerp(rechargingIconScale, rechargingIconScaleTarget, Time.deltaTime * rechargingAnimationSpeed);
        rechargingIconBg.transform.localScale = rechargingIconScale;

        // Fill is 1 when rechargeTimer is 0 and 0 when it equals rechargeTimerTotal.
        rechargingIcon.fillAmount = 1f - (painting.rechargeTimer / painting.rechargeTimerTotal);

        // update trail bar
        trailBarFg.fillAmount = Mathf.Lerp(trailBarFg.fillAmount, painting.currentPaintRemaining, Time.deltaTime * 16f);

        // color trail bar fill
        Color32 mainColor = parentPanel.targetRaceCar.state.uiColour;
        // The fill above chases currentPaintRemaining at rate 16 per second. While the bar is
        // below full and not painting, its RGB is scaled by 0.85 ± 0.15, pulsing between 70% and
        // 100% brightness about twice a second (12 rad/s ≈ 1.9 Hz), with alpha kept.
        if (currentlyPainting == false && painting.currentPaintRemaining < 1f)
        {
            float oscillation = Mathf.Sin(Time.time * 12f) * 0.15f + 0.85f;

            Color32 flashedColour = trailBarFg.color;
            flashedColour.r = (byte)((float)mainColor.r * oscillation);
            flashedColour.g = (byte)((float)mainColor.g * oscillation);
            flashedColour.b = (byte)((float)mainColor.b * oscillation);
            flashedColour.a = mainColor.a;

            trailBarFg.color = flashedColour;
        }
        else
        {
            trailBarFg.color = mainColor;
        }

        // update tutorial
        if (TournamentController.instance.isTournamentActive)
        {
            RaceEvent currentRaceEvent = TournamentController.instance.currentRaceEvent;
            if (currentRaceEvent.useCondensedMidRaceUI && tutorialAnimator)
            {
                // The paint prompt stays visible until the tournament player's total paint time
                // reaches the settings threshold.
                bool isPromptVisible = (TournamentController.instance.playerController.state.totalPaintDuration < TrailsSettings.chaseCameraUI.timeBeforeTutorialPaintInfoDisappears);
                tutorialAnimator.SetBool(UIScreenManager.isVisibleHash, isPromptVisible);
            }

            // update attack tutorial prompt
            bool isAttackPromptVisible = false;
            // The attack prompt appears only in the tournament with GUID tour_tutorial, at race
            // index 1, while the player's paint is full and the event's first victory condition
            // isn't yet met; in any other case the flag stays false and the prompt hides.
            if (TournamentController.instance.currentTournament.GUID == "tour_tutorial")
            {
                if (TournamentController.instance.currentRaceIndex == 1)
                {
                    bool waitingForPaintFeaturesToUnlock = (TournamentController.instance.playerController.raceCar.painting.currentPaintRemaining >= 1f);
                    if (waitingForPaintFeaturesToUnlock)
                    {
                        RaceEventVictoryCondition victoryCondition = TournamentController.instance.currentRaceEvent.victoryCondition0;
                        float victoryTargetValue = TournamentController.instance.currentRaceEvent.victoryCondition0TargetValue;
                        bool isVictoryConditionFulfilled = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition(victoryCondition, victoryTargetValue);
                        if (!isVictoryConditionFulfilled)
                        {
                            // Enabling the animator here lets it play; it is disabled only outside
                            // tournaments, by the else branch below.
                            isAttackPromptVisible = attackTutorialAnimator.enabled = true;
                        }
                    }
                }
            }

            attackTutorialAnimator.SetBool(UIScreenManager.isVisibleHash, isAttackPromptVisible);

            // update paint attack prompt
            if (isAttackPromptVisible)
            {
                // The label is rebuilt each frame while visible, so it follows the current button
                // name for Action4.
                string paintButtonName = StringUtility.getStringCodeForInputButton(InputControlType.Action4);
                attackTutorialLabel.text = StringUtility.getLocalisedString("InGame_Tutorial_PaintAttackPrompt").Replace("{Y}", paintButtonName);
            }
        }
        else if (attackTutorialAnimator)
        {
            attackTutorialAnimator.enabled = false;
        }
    }

    public override void updateLapUI()
    {
        // Refreshed per lap, so the lock icon follows changes to isPaintingDisabled between
        // reloads.
        lockIcon.enabled = parentPanel.targetRaceCar.painting.isPaintingDisabled;
    }
}
