/*
 * Shows the target player's result while waiting for the rest of the race to end: icon, team
 * colour, name, banked points, finish position and total lap time. The stats are refreshed on
 * enable and whenever the player's state or the global game state changes. The listeners for those
 * changes are added in OnEnable and removed in OnDisable. In a tournament whose previous race
 * event uses the condensed UI flow, the panel deactivates its own GameObject right after enabling.
 */
using UnityEngine;
using TMPro;

public class WaitingForEndOfRaceCameraPanel : ChaseCameraPanelBase {
    public PlayerCounter playerCounter;
    public TextMeshProUGUI[] raceStatLabels;
    public TextMeshProUGUI[] raceStatTitleLabels;

    protected WaitingForEndOfRaceCameraPanel() : base(CameraPanelType.WaitingForEndOfRace) {
    }

    protected override void setupLocalisation() {
    }

    public override void Awake() {
        base.Awake();
    }

    public override void OnEnable() {
        TrailsPlayerController player = this.parentCameraUI.chaseCamera.targetRaceCar.playerController;
        UpdateUIForPlayerController(player);
        player.state.OnPlayerStateChanged.AddListener(OnPlayerStateChanged);
        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
        base.OnEnable();

        bool isCondensed = TournamentController.instance.isTournamentActive && TournamentController.instance.previousRaceEvent.doCondensedUIFlow;
        // Deactivating the active GameObject makes Unity call OnDisable, so the listeners added
        // above are removed again.
        this.gameObject.SetActive(!isCondensed);
    }

    public override void OnDisable() {
        TrailsPlayerController player = this.parentCameraUI.chaseCamera.targetRaceCar.playerController;
        player.state.OnPlayerStateChanged.RemoveListener(OnPlayerStateChanged);
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);
        base.OnDisable();
    }

    public void OnPlayerStateChanged() {
        TrailsPlayerController player = this.parentCameraUI.chaseCamera.targetRaceCar.playerController;
        UpdateUIForPlayerController(player);
    }

    private void OnGlobalStateChanged() {
        TrailsPlayerController player = this.parentCameraUI.chaseCamera.targetRaceCar.playerController;
        UpdateUIForPlayerController(player);
    }

    public void UpdateUIForPlayerController(TrailsPlayerController player) {
        this.playerCounter.characterIcon.sprite = player.state.characterProfile.inGameIconIdle;
        this.playerCounter.setIconVisible(true);

        TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex(player.state.teamIndex);
        this.playerCounter.setTeamColour(teamSettings.uiColour);
        this.playerCounter.setName(player.addIconsToDisplayName(player.displayName));

        string numOfPoints = player.state.totalBankedPoints.ToString();
        // raceStatTitleLabels and raceStatLabels need at least three entries, holding score,
        // position and time in that order.
        this.raceStatTitleLabels[0].text = StringUtility.getLocalisedString("WaitingForRaceEnd_Score");
        this.raceStatLabels[0].text = StringUtility.getLocalisedString("InGame_PTS").Replace("{NUMOFPOINTS}", numOfPoints);

        // finishRacePosition is zero-based, so 0 is shown as the ordinal of 1.
        string finishPosition = StringUtility.getNumberWithOrdinal((int)(player.state.finishRacePosition + 1));
        this.raceStatTitleLabels[1].text = StringUtility.getLocalisedString("WaitingForRaceEnd_Position");
        this.raceStatLabels[1].text = finishPosition;

        // Total lap time is shown to one decimal place; for example, 83.46 becomes 83.5.
        string totalLapTime = player.state.lapTimesTotal.ToString("0.0");
        this.raceStatTitleLabels[2].text = StringUtility.getLocalisedString("WaitingForRaceEnd_Time");
        this.raceStatLabels[2].text = totalLapTime;
    }
}
