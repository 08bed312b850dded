/*
 * Shows one points combo in the earned-points stack as a prompt followed by its points, and
 * animates it through the combo's states. updateLabel maps the combo's points type to a localised
 * prompt and writes the text. updateUI is called each frame by the owning widget while this object
 * is active. It redraws and restyles the label when the points or state change, then fades a
 * banked combo out or shakes and crosses out a cancelled one, and deactivates the object when
 * done. combo and teamColour are assigned from outside before use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ### CLASSES ###
[RequireComponent(typeof(CanvasGroup))]
public class RacePointsEarnedContainer : MonoBehaviour {
    // PUBLIC PROPERTIES
    // References
    public TextMeshProUGUI label;
    public Image crossedOutLine;
    public CanvasGroup canvasGroup;

    // Data
    [System.NonSerialized] public RacePointsCombo combo;

    /// <summary>
    /// A snapshot of what the label last showed. updateUI compares against these to redraw only on
    /// change.
    /// </summary>
    private int currentPointsDisplayed;
    private RacePointsCombo.ComboState currentComboState;

    [System.NonSerialized] public Color teamColour;

    // MONOBEHAVIOUR METHODS
    private void Awake() {
        // The strike-through only appears once a combo is cancelled.
        crossedOutLine.enabled = false;
    }

    private void OnEnable() {
        InGameScreen screen = UIScreenManager.getScreen<InGameScreen>(UIScreen.InGameScreen);
        screen.setupTextFonts();
    }

    // PUBLIC METHODS
    public void updateLabel() {
        // Determine label text
        string promptText = string.Empty;
        // Any points type not listed leaves the prompt empty and logs an error, but the points are
        // still written.
        switch (combo.pointsType) {
            case RacePointsType.LapFinishedIn1st: promptText = StringUtility.getLocalisedString("RacePoints_Lap1st"); break;
            case RacePointsType.LapFinishedIn2nd: promptText = StringUtility.getLocalisedString("RacePoints_Lap2nd"); break;
            case RacePointsType.LapFinishedIn3rd: promptText = StringUtility.getLocalisedString("RacePoints_Lap3rd"); break;
            case RacePointsType.LapFinishedIn4th: promptText = StringUtility.getLocalisedString("RacePoints_Lap4th"); break;
            case RacePointsType.LapFinishedIn5th: promptText = StringUtility.getLocalisedString("RacePoints_Lap5th"); break;
            case RacePointsType.LapFinishedIn6th: promptText = StringUtility.getLocalisedString("RacePoints_Lap6th"); break;
            case RacePointsType.RaceFinishedIn1st: promptText = StringUtility.getLocalisedString("RacePoints_Finished1st"); break;
            case RacePointsType.RaceFinishedIn2nd: promptText = StringUtility.getLocalisedString("RacePoints_Finished2nd"); break;
            case RacePointsType.RaceFinishedIn3rd: promptText = StringUtility.getLocalisedString("RacePoints_Finished3rd"); break;
            case RacePointsType.RaceFinishedIn4th: promptText = StringUtility.getLocalisedString("RacePoints_Finished4th"); break;
            case RacePointsType.RaceFinishedIn5th: promptText = StringUtility.getLocalisedString("RacePoints_Finished5th"); break;
            case RacePointsType.RaceFinishedIn6th: promptText = StringUtility.getLocalisedString("RacePoints_Finished6th"); break;
            case RacePointsType.FastestLap: promptText = StringUtility.getLocalisedString("RacePoints_FastestLap"); break;
            case RacePointsType.Airtime: promptText = StringUtility.getLocalisedString("RacePoints_Airtime"); break;
            case RacePointsType.Drifting: promptText = StringUtility.getLocalisedString("RacePoints_Drift"); break;
            case RacePointsType.Paint: promptText = StringUtility.getLocalisedString("RacePoints_Paint"); break;
            case RacePointsType.PaintOver: promptText = StringUtility.getLocalisedString("RacePoints_PaintOver"); break;
            case RacePointsType.ActivatedPaintGate: promptText = StringUtility.getLocalisedString("RacePoints_Capture"); break;
            case RacePointsType.HitEnemyRaceCarWithTrailAttack: promptText = StringUtility.getLocalisedString("RacePoints_Attack"); break;
            case RacePointsType.BoostLevel1: promptText = StringUtility.getLocalisedString("RacePoints_BoostL1"); break;
            case RacePointsType.BoostLevel2: promptText = StringUtility.getLocalisedString("RacePoints_BoostL2"); break;
            case RacePointsType.BoostLevel3: promptText = StringUtility.getLocalisedString("RacePoints_BoostL3"); break;
            default: Debug.LogError("Uncaught points type in points earned container"); break;
        }

        // The prompt is forced white, while the points part is drawn 23 points larger and keeps
        // the label colour that updateUI sets.
        string labelText = "<color=#FFF>{PROMPT}</color> <size=+23>{POINTSINDICATOR}</size>";
        string pointsText = StringUtility.getLocalisedString("InGame_PTS").Replace("{NUMOFPOINTS}", combo.numOfPoints.ToString());
        label.text = labelText.Replace("{PROMPT}", promptText).Replace("{POINTSINDICATOR}", pointsText);
        // Recorded so updateUI does not redraw the same value again.
        currentPointsDisplayed = combo.numOfPoints;
    }

    public void updateUI() {
        // Does nothing while inactive or before a combo is assigned.
        if (!gameObject.activeSelf || combo == null) { return; }

        // Refresh the label when the points or the combo state have changed
        bool shouldUpdateObject = currentPointsDisplayed != combo.numOfPoints || combo.state != currentComboState;

        if (shouldUpdateObject) {
            updateLabel();

            // Banked keeps a white label at normal size. Cancelled turns it red and restarts the
            // strike-through at zero fill. Accumulating shows it at full alpha in the team colour.
            if (combo.state == RacePointsCombo.ComboState.Banked) {
                label.color = Color.white;
                label.transform.localScale = Vector3.one;
                crossedOutLine.enabled = false;
            } else if (combo.state == RacePointsCombo.ComboState.Cancelled) {
                label.color = Color.red;
                crossedOutLine.enabled = true;
                crossedOutLine.fillAmount = 0f;
            } else {
                canvasGroup.alpha = 1f;
                label.color = teamColour;
                label.transform.localScale = Vector3.one;
                crossedOutLine.enabled = false;
            }
        }
        // Stored after the comparison, so the restyle above runs once per state change.
        currentComboState = combo.state;

        // Update label
        if (combo.state == RacePointsCombo.ComboState.Banked) {
            // Fade out object
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, Time.deltaTime * TrailsSettings.chaseCameraUI.racePointsEarnedFadeOutSpeed);
            // The fade removes a share of the remaining alpha each frame, scaled by delta time and
            // the fade speed, so it only approaches zero. The object is switched off once alpha is
            // at or below 0.0001.
            if (canvasGroup.alpha <= 0.0001f) { gameObject.SetActive(false); }
        } else if (combo.state == RacePointsCombo.ComboState.Cancelled) {
            // A new random scale between 0.8 and 1.4 each frame makes the label shake.
            float pointsSizeMultiplier = Random.Range(0.8f, 1.4f);

            // Change text scale
            float deltaTimeCancelled = Time.time - combo.cancelTime;
            // The shake lasts the configured duration after cancelling. After that the label keeps
            // its last random scale until the time after which scoring is allowed again, when the
            // object is turned off.
            if (deltaTimeCancelled < TrailsSettings.chaseCameraUI.cancelledPointsShakeDuration) {
                label.transform.localScale = new Vector3(pointsSizeMultiplier, pointsSizeMultiplier, 1f);
            } else if (deltaTimeCancelled >= TrailsSettings.game.timeAfterPointsCancellingBeforeScoringIsAllowedAgain) {
                // Hide object
                gameObject.SetActive(false);
            }

            // While cancelled, the strike-through fills toward 1 at the cross-out speed every
            // frame.
            crossedOutLine.fillAmount = Mathf.Lerp(crossedOutLine.fillAmount, 1f, Time.deltaTime * TrailsSettings.chaseCameraUI.pointsCrossOutSpeed);
        }
    }
}
