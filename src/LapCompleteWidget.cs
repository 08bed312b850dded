/*
 * Shows a short two-page banner when the followed car starts a new lap. The first page shows the
 * laps still to go, or a final-lap notice, and the second shows each team's race score.
 * updateLapUI fills both pages and opens the first one. Each frame, updateUI steps through the
 * pages in enum order once the configured interval has passed since the last page change, and a
 * coroutine also closes the banner after one interval per page shown. showPage is the one place
 * that sets the page fades, drives the container animator's visibility flag, and records
 * currentPage and the time of the change that updateUI measures from.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LapCompleteWidget : ChaseCameraWidgetBase {
    // PUBLIC PROPERTIES
    [Header("Config")]
    public Animator lapContainerAnimator;
    [Header("Widgets")]
    public TextMeshProUGUI lapsRemainingLabel;
    public TextMeshProUGUI lapsRemainingCountLabel;
    public TextMeshProUGUI finalLapLabel;
    public TextMeshProUGUI[] teamScoreLabels;
    public Image[] teamScoreBgs;
    public Image[] teamScoreFgs;

    public CanvasGroup page0Container;
    public CanvasGroup page1Container;

    public TextMeshProUGUI versusLabel;

    // PRIVATE PROPERTIES
    private float timeOfLastPageChange;
    /// <summary>
    /// Page order matters: updateUI advances with currentPage + 1, so None, LapsRemainingPage and
    /// TeamScoresPage must stay in this sequence.
    /// </summary>
    private LapCompleteWidgetPage currentPage;

    // ENUMERATORS
    private enum LapCompleteWidgetPage { None, LapsRemainingPage, TeamScoresPage };

    // MONOBEHAVIOUR METHODS
    public void Awake() {
        
    }

    // INHERITED METHODS
    public override void reloadUI(bool isHidden = false) {
        // If a tournament event is being played, use the condensed lap counter UI
        bool useCondensedMidRaceUI = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
        // Under the condensed tournament UI the whole widget is switched off and reloadUI stops
        // before setting any labels.
        gameObject.SetActive(!useCondensedMidRaceUI);
        if (useCondensedMidRaceUI) { return; }

        // Setup UI Labels
        lapsRemainingLabel.text = StringUtility.getLocalisedString("InGame_LapsRemaining");
        finalLapLabel.text = StringUtility.getLocalisedString("InGame_FinalLap");
        versusLabel.text = StringUtility.getLocalisedString("InGame_VersusAbrv");

        // Hide canvas actor
        timeOfLastPageChange = 0f;
        // Starts hidden, and updateUI does nothing while currentPage is None, so the banner only
        // appears after updateLapUI opens a page.
        showPage(LapCompleteWidgetPage.None);
    }

    public override void updateUI() {
        if (currentPage == LapCompleteWidgetPage.None) { return; }

        // Change pages
        if (Time.time - timeOfLastPageChange > TrailsSettings.chaseCameraUI.lapCompleteWidgetTimeBetweenPages) {
            // Once the interval elapses, LapsRemainingPage moves on to TeamScoresPage, and
            // TeamScoresPage closes to None.
            if (currentPage < LapCompleteWidgetPage.TeamScoresPage) {
                showPage(currentPage + 1);
            } else {
                showPage(LapCompleteWidgetPage.None);
            }
        }
    }

    private void showPage(LapCompleteWidgetPage pageToShow) {
        switch (pageToShow) {
            case LapCompleteWidgetPage.LapsRemainingPage:
                page0Container.alpha = 1f;
                page1Container.alpha = 0f;
                lapContainerAnimator.SetBool(UIScreenManager.isVisibleHash, true);
                break;
            case LapCompleteWidgetPage.TeamScoresPage:
                page0Container.alpha = 0f;
                page1Container.alpha = 1f;
                lapContainerAnimator.SetBool(UIScreenManager.isVisibleHash, true);
                break;
            case LapCompleteWidgetPage.None:
            default:
                page0Container.alpha = 0f;
                page1Container.alpha = 0f;
                lapContainerAnimator.SetBool(UIScreenManager.isVisibleHash, false);
                break;
        }

        // Recording the change time here restarts the interval that updateUI waits on, so each
        // page stays up for one full interval.
        currentPage = pageToShow;
        timeOfLastPageChange = Time.time;
    }

    public override void updateLapUI() {
        // Show lap finished message
        TrailsPlayerState playerState = parentPanel.targetRaceCar.playerController.state;
        // Only reacts when the current lap equals the highest lap reached, so crossing the line on
        // a lap already counted shows nothing.
        if (playerState.currentLapNum != playerState.highestLapNumRecorded) { return; }

        // Ignore the last finished lap
        if (playerState.currentLapNum >= RaceController.instance.state.numOfLaps) { return; }

        // If an infinite race, only show a team score breakdown
        bool isInfiniteRace = RaceController.instance.state.isInfiniteRace;
        // An infinite race has no lap count to show, so it opens directly on the team scores, and
        // only that page is counted for the hide delay.
        if (isInfiniteRace) {
            showPage(LapCompleteWidgetPage.TeamScoresPage);
        } else {
            showPage(LapCompleteWidgetPage.LapsRemainingPage);
        }

        // Set lap count remaining
        int lapCounter = playerState.highestLapNumRecorded;
        // Example with numOfLaps 3: highestLapNumRecorded 1 gives 2 laps remaining. At 2 it gives
        // 1 and lastLap is true, so the count and its caption are hidden and the final-lap label
        // shows instead.
        int lapsRemaining = (int)RaceController.instance.state.numOfLaps - lapCounter;
        lapsRemainingCountLabel.text = lapsRemaining.ToString();
        bool lastLap = (RaceController.instance.state.numOfLaps - 1) == lapCounter;
        lapsRemainingCountLabel.enabled = lapsRemainingLabel.enabled = !lastLap;
        finalLapLabel.enabled = lastLap;

        // Setup team scores
        int numOfTeams = RaceController.instance.state.raceMode.numOfTeams;
        // Slots beyond the race mode's team count are hidden. The loop runs over teamScoreBgs, so
        // teamScoreFgs and teamScoreLabels need at least as many entries.
        for (int i = 0; i < teamScoreBgs.Length; i++) {
            bool showTeam = i < numOfTeams;
            teamScoreBgs[i].gameObject.SetActive(showTeam);
            teamScoreFgs[i].gameObject.SetActive(showTeam);
            teamScoreLabels[i].gameObject.SetActive(showTeam);

            if (!showTeam) { continue; }
            uint score = RaceController.instance.getRaceScoreForTeam(i);
            // The localised points string carries a {NUMOFPOINTS} placeholder that is replaced
            // with the team's score.
            teamScoreLabels[i].text = StringUtility.getLocalisedString("InGame_PTS").Replace("{NUMOFPOINTS}", score.ToString());
            TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex(i);
            teamScoreFgs[i].color = teamSettings.uiColour;
        }

        // Disable the widget after a certain amount of time
        int numOfPagesShown = isInfiniteRace ? 1 : 2;
        // Waits one interval per page shown: two for a normal race, one for an infinite race.
        StartCoroutine(disableAfterDelay(numOfPagesShown));
    }

    private IEnumerator disableAfterDelay(int numOfPagesShown) {
        yield return new WaitForSeconds(TrailsSettings.chaseCameraUI.lapCompleteWidgetTimeBetweenPages * numOfPagesShown);
        showPage(LapCompleteWidgetPage.None);
    }
}
