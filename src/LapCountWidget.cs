/*
 * Shows the followed car's lap as current over total, such as "2/5", with a localised abbreviation
 * as the total in an infinite race. reloadUI sets the colour, visibility and caption, then
 * refreshes the text at once, and updateLapUI rebuilds it on each lap event.
 */
using TMPro;
using UnityEngine;

public class LapCountWidget : ChaseCameraWidgetBase {
    // PUBLIC PROPERTIES
    [Header("Widgets")]
    public TextMeshProUGUI lapLabel;
    public TextMeshProUGUI lapInfoLabel;

    [ReadOnly] public int currentLapIdx;

    // MONOBEHAVIOUR METHODS
    private void Awake() {
        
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
        lapLabel.color = parentPanel.targetRaceCar.state.uiColour;
        lapLabel.enabled = !isHidden;
        currentLapIdx = parentPanel.targetRaceCar.playerController.state.highestLapNumRecorded;
        lapInfoLabel.text = StringUtility.getLocalisedString("InGame_LapCount");

        // Update UI
        updateUI();
        // Called here so the label is filled before the first lap event arrives.
        updateLapUI();
    }

    public override void updateUI() {
        // Do nothing
    }

    public override void updateLapUI() {
        // Check references
        if (!parentPanel) { return; }

        // Show lap count
        uint numOfLaps = RaceController.instance.state.numOfLaps;
        int lapCounter = parentPanel.targetRaceCar.playerController.state.highestLapNumRecorded;

        // Sanity check (mainly for ShowOffMode)
        if (lapCounter < 0) {
            // A negative recorded lap becomes 0 and displays as lap 1.
            lapCounter = 0;
        } else if (!RaceController.instance.state.isInfiniteRace && lapCounter > numOfLaps - 1) {
            // With 3 laps, a recorded 5 becomes 2 and displays as "3/3". Infinite races skip this
            // upper bound.
            lapCounter = (int)numOfLaps - 1;
        }

        currentLapIdx = lapCounter;

        // Handle UI
        string currentLap = (currentLapIdx + 1).ToString();
        string totalLapCount;
        if (RaceController.instance.state.isInfiniteRace) {
            totalLapCount = StringUtility.getLocalisedString("InGame_InfiniteAbr");
        } else {
            totalLapCount = numOfLaps.ToString();
        }
        // The total is drawn 20 points smaller through a TextMeshPro size tag. For example, index
        // 1 with 5 laps gives "2<size=-20>/5</size>".
        lapLabel.text = "{CURRENTLAPNUM}<size=-20>/{TOTALNUMOFLAPS}</size>".Replace("{CURRENTLAPNUM}", currentLap).Replace("{TOTALNUMOFLAPS}", totalLapCount);
    }
}
