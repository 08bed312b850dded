using TMPro;
using UnityEngine;

public class RacePositionWidget : ChaseCameraWidgetBase {
    // PUBLIC PROPERTIES
    [Header("Widgets")]
    public TextMeshProUGUI racePositionText;

    // PRIVATE PROPERTIES
    private uint lastRacePosition;
    private float timeOfLastUpdate;

    // METHODS
    public override void reloadUI(bool isHidden = false) {
        // Setup UI
        InGameScreen screen = UIScreenManager.getScreen<InGameScreen>(UIScreen.InGameScreen);
        screen.setupTextFonts();

        // Enable this UI only when a race is taking place AND a tournament that needs a condensed race UI is not being played
        bool isRace = RaceController.instance.state.raceMode.raceType == RaceType.Race;
        bool useCondensedMidRaceUI = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
        gameObject.SetActive(isRace && !useCondensedMidRaceUI);
        if (!isRace || useCondensedMidRaceUI) { return; }
        // Change race position text color
        racePositionText.color = parentPanel.targetRaceCar.state.uiColour;

        // Update UI
        updateRacePosition(uint.MaxValue);
    }

    public override void updateUI() {
        if (isActiveAndEnabled) {
            // Refresh race position widget
            if (Time.time - timeOfLastUpdate > TrailsSettings.chaseCameraUI.timeBetweenRacePositionWidgetRefreshes) {
                TrailsPlayerState playerState = parentPanel.targetRaceCar.playerController.state;
                uint racePosition = playerState.hasFinishedRace ? playerState.finishRacePosition : playerState.currentRacePosition;
                updateRacePosition(racePosition);

                timeOfLastUpdate = Time.time;
            }

            // Update race position text scale
            racePositionText.transform.localScale = Vector3.Lerp(racePositionText.transform.localScale, Vector3.one, Time.deltaTime * 6f);
        }
    }

    public override void updateLapUI() {
        // Do nothing
    }

    public void updateRacePosition(uint newRacePosition) {
        if (newRacePosition == lastRacePosition) { return; }

        // Update race position widget
        if (newRacePosition != uint.MaxValue) {
            string racePositionNumUI = (newRacePosition + 1).ToString();
            string numOrdinal = StringUtility.getNumberWithOrdinal((int)newRacePosition + 1, true);
            racePositionText.text = "{RACEPOSITION}<size=-10>{ORDINAL}</size>".Replace("{RACEPOSITION}", racePositionNumUI).Replace("{ORDINAL}", numOrdinal);
            // Pulse race position
            racePositionText.transform.localScale = new Vector3(TrailsSettings.chaseCameraUI.racePositionChangeScale, TrailsSettings.chaseCameraUI.racePositionChangeScale, 1f);
        } else {
            racePositionText.text = "--";
        }

        lastRacePosition = newRacePosition;
    }
}
