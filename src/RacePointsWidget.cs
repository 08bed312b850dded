/*
 * Shows the followed player's total banked points under a localised caption, with a brief pop each
 * time points are banked. reloadUI subscribes once to the player's points-banked event and draws
 * the label. Each banked event redraws the label and sets it to the configured pop scale, which
 * updateUI eases back to normal size every frame. OnDestroy removes the listener from the same
 * state it was added to.
 */
using TMPro;
using UnityEngine;

public class RacePointsWidget : ChaseCameraWidgetBase {
    // PUBLIC PROPERTIES
    [Header("Widgets")]
    public TextMeshProUGUI pointsLabel;
    public TextMeshProUGUI stashLabel;

    // PRIVATE PROPERTIES
    private bool isListening;
    private TrailsPlayerState listeningState;

    // CALLBACKS
    private void OnRacePointsBanked(RacePointsCombo lastBankedCombo) {
        updateLabel();
    }

    // HELPER METHODS
    private void updateLabel() {
        uint points = parentPanel.targetRaceCar.playerController.state.totalBankedPoints;
        pointsLabel.text = StringUtility.getLocalisedString("InGame_PTS").Replace("{NUMOFPOINTS}", points.ToString());

        float labelScale = TrailsSettings.chaseCameraUI.racePointsBankedLabelScale;
        // The pop is applied on every redraw, including the one from reloadUI.
        pointsLabel.transform.localScale = new Vector3(labelScale, labelScale, 1f);

        stashLabel.text = StringUtility.getLocalisedString("InGame_Stash");
    }

    // INHERITED METHODS
    public override void reloadUI(bool isHidden = false) {
        // If a tournament event is being played, use the condensed lap counter UI
        bool useCondensedMidRaceUI = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
        gameObject.SetActive(!useCondensedMidRaceUI);
        if (useCondensedMidRaceUI) { return; }

        // Setup UI
        InGameScreen screen = UIScreenManager.getScreen<InGameScreen>(UIScreen.InGameScreen);
        screen.setupTextFonts();

        // The flag stops repeated reloads from adding a second listener.
        if (!isListening) {
            listeningState = parentPanel.targetRaceCar.playerController.state;
            listeningState.OnRacePointsBanked.AddListener(OnRacePointsBanked);
            isListening = true;
        }
        pointsLabel.color = parentPanel.targetRaceCar.state.uiColour;
        pointsLabel.enabled = !isHidden;

        updateLabel();
    }

    private void OnDestroy() {
        // Unbind events (from the player's state, which outlives the race car)
        if (isListening) {
            listeningState.OnRacePointsBanked.RemoveListener(OnRacePointsBanked);
            isListening = false;
        }
    }

    /// <summary>
    /// Moves the scale a share of the remaining gap back to 1 each frame, at a rate of 4 per
    /// second.
    /// </summary>
    public override void updateUI() {
        // Update points label
        pointsLabel.transform.localScale = Vector3.Lerp(pointsLabel.transform.localScale, Vector3.one, Time.deltaTime * 4f);
    }

    public override void updateLapUI() {
        // Do nothing
    }
}
