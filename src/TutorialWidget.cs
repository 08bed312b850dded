/*
 * Flashes two tutorial prompts for the followed car: one to start painting and one to perform a
 * paint attack. reloadUI resets counters and timers, subscribes paintBegin and
 * paintAttackPerformed to the car's events and localises both labels. Those handlers count uses,
 * and updateUI shows each prompt only while its count is below a settings limit, the player has
 * been idle long enough and the car has enough paint.
 */
using UnityEngine;
using TMPro;

public class TutorialWidget : ChaseCameraWidgetBase
{
    public CanvasGroup paintPromptContainer;        // create new referenced by UIPrefab
    public TextMeshProUGUI paintPromptLabel;

    public CanvasGroup paintAttackPromptContainer;  // create new referenced by UIPrefab
    public TextMeshProUGUI paintAttackPromptLabel;

    float timeOfLastPaint;
    int paintActivationCount;

    float timeOfLastPaintAttack;
    int paintAttackActivationCount;

    void Awake()
    {
    }

    private void OnDestroy()
    {
        // Checks that the panel and car still exist before unsubscribing; removing the listeners
        // stops the car's events from calling into a destroyed widget.
        if (parentPanel && parentPanel.targetRaceCar)
        {
            parentPanel.targetRaceCar.painting.onPaintingBegin.RemoveListener(paintBegin);
            parentPanel.targetRaceCar.driver.onPuckTriggered.RemoveListener(paintAttackPerformed);
        }
    }

    public override void reloadUI(bool isHidden = false)
    {
        // reconfigure fonts
        InGameScreen inGameScreen = UIScreenManager.getScreen<InGameScreen>(UIScreen.InGameScreen);
        inGameScreen.setupTextFonts();

        canvasGroup.alpha = 0f;
        // Both idle timers restart at reload, so neither prompt can appear before its idle delay
        // has passed.
        timeOfLastPaint = timeOfLastPaintAttack = Time.time;
        paintActivationCount = paintAttackActivationCount = 0;

        // Removing before adding keeps exactly one subscription of each handler however many times
        // reloadUI runs.
        parentPanel.targetRaceCar.painting.onPaintingBegin.RemoveListener(paintBegin);
        parentPanel.targetRaceCar.driver.onPuckTriggered.RemoveListener(paintAttackPerformed);
        parentPanel.targetRaceCar.painting.onPaintingBegin.AddListener(paintBegin);
        parentPanel.targetRaceCar.driver.onPuckTriggered.AddListener(paintAttackPerformed);

        string paintButtonName = StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1);
        paintPromptLabel.text = StringUtility.getLocalisedString("InGame_Tutorial_PaintPrompt").Replace("{A}", paintButtonName); ;

        string paintAttackButtonName = StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action4);
        paintAttackPromptLabel.text = StringUtility.getLocalisedString("InGame_Tutorial_PaintAttackPrompt").Replace("{Y}", paintAttackButtonName);
    }

    void paintBegin()
    {
        // Only counts; the paint prompt's idle timer is refreshed in updateUI while the car paints
        // on a Paintable surface.
        paintActivationCount++;
    }

    void paintAttackPerformed()
    {
        paintAttackActivationCount++;
        timeOfLastPaintAttack = Time.time;
    }

    public override void updateUI()
    {
        bool useCondensedMidRaceUI = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
        // Prompts are suppressed outside the Racing state, when more than one local human is
        // playing, and under the condensed tournament UI, where TrailBarWidget shows its own
        // prompts.
        if (GlobalGameState.current != GameState.Racing || TrailsPlayerController.localHumanPlayerControllers.Count > 1 || useCondensedMidRaceUI)
        {
            paintPromptContainer.alpha = paintAttackPromptContainer.alpha = 0f;
            return;
        }

        // Sine stays above -0.5 for 240 of every 360 degrees, so a shown prompt is lit for two
        // thirds of each flash cycle.
        bool flashingThisFrame = (Mathf.Sin(Time.time * TrailsSettings.ui.tutorialPromptFlashSpeed) > -0.5f);

        if (parentPanel.targetRaceCar.painting.isCurrentlyPainting && parentPanel.targetRaceCar.ground.groundSurfaceType == TrackSurfaceType.Paintable)
        {
            timeOfLastPaint = Time.time;
        }

        // The paint prompt also needs more than 20% paint, while the attack prompt below needs a
        // full bar and a race that isn't a time trial.
        if (!RaceController.instance.state.raceMode.isPaintingDisabled &&
            paintActivationCount < TrailsSettings.ui.numOfPaintActivationsBeforeTutorialDisabled &&
            Time.time - timeOfLastPaint > TrailsSettings.ui.idleTimeBeforePaintTutorialPromptIsShown &&
            parentPanel.targetRaceCar.painting.currentPaintRemaining > 0.2f
            )
        {
            paintPromptContainer.alpha = (flashingThisFrame) ? 1f : 0f;
        }
        else
        {
            paintPromptContainer.alpha = 0f;
        }


        if (!RaceController.instance.state.raceMode.isPaintAttackingDisabled &&
            RaceController.instance.state.raceMode.raceType != RaceType.TimeTrial &&
            paintAttackActivationCount < TrailsSettings.ui.numOfPaintAttackActivationsBeforeTutorialDisabled &&
            Time.time - timeOfLastPaintAttack > TrailsSettings.ui.idleTimeBeforePaintAttackTutorialPromptIsShown &&
            parentPanel.targetRaceCar.painting.currentPaintRemaining >= 1f
            )
        {
            paintAttackPromptContainer.alpha = (flashingThisFrame) ? 1f : 0f;
        }
        else
        {
            paintAttackPromptContainer.alpha = 0f;
        }

        // decide whether to show container parent
        canvasGroup.alpha = (paintPromptContainer.alpha > 0f || paintAttackPromptContainer.alpha > 0f) ? 1f : 0f;
    }

    public override void updateLapUI()
    {
    }
}
