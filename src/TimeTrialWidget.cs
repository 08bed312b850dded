/*
 * Shows the followed car's elapsed race time to one decimal place, only in time-trial races
 * outside the condensed tournament UI.
 */
using UnityEngine;
using TMPro;

public class TimeTrialWidget : ChaseCameraWidgetBase
{
    public TextMeshProUGUI raceTimeLabel;

    public override void reloadUI(bool isHidden = false)
    {
        bool isTimeTrial = RaceController.instance.state.raceMode.raceType == RaceType.TimeTrial;
        bool isCondensedMidRaceUIState = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
        gameObject.SetActive(isTimeTrial && !isCondensedMidRaceUIState);
        // Returns after deactivating itself, so the label is set up only when shown; updateUI then
        // skips work because isActiveAndEnabled is false.
        if (!isTimeTrial || isCondensedMidRaceUIState) return;

        raceTimeLabel.color = parentPanel.targetRaceCar.state.uiColour;
        raceTimeLabel.text = "0.0";
    }

    public override void updateUI()
    {
        if (isActiveAndEnabled)
        {
            float raceTime = parentPanel.targetRaceCar.progress.elapsedRaceTime;
            raceTimeLabel.text = raceTime.ToString("0.0");
        }
    }

    public override void updateLapUI()
    {

    }
}
