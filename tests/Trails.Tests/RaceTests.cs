// A custom race as a player meets it, driven through a pad: from the setup through the race, the results graph and the
// finish screen back to the setup; the pause screen's resume, restart and quit; the finish rules the screens rest on.
using System.Linq;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RaceTests : GameTest
{
    InputDevice pad;

    void Tap(InputControlType control, int n = 1)
    {
        for (int i = 0; i < n; i++)
        {
            pad.SetControl(control, 1f);
            Engine.Step();
            pad.SetControl(control, 0f);
            Engine.Step();
        }
        Engine.Run(1f);
    }

    static bool RunUntil(GameState state, float seconds) => Engine.RunUntil(() => GlobalGameState.current == state, seconds);

    static T ScreenOf<T>(UIScreen screen) where T : UIScreenBase => UIScreenManager.getScreen<T>(screen);

    // Boot, sign in, a custom race for one player of the given laps, the first mode and character, through the track
    // intro and the countdown to the start.
    TrailsPlayerState ToRacing(int laps)
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        pad = new InputDevice("Pad 1");
        InputManager.AttachDevice(pad);
        Tap(InputControlType.Action1);
        Engine.Run(2f);
        Tap(InputControlType.DPadDown);
        Tap(InputControlType.Action1);
        Tap(InputControlType.Action1);
        Tap(InputControlType.DPadDown, 3);
        Tap(InputControlType.DPadLeft, (int)TrailsSettings.game.defaultNumOfLaps - laps);
        Tap(InputControlType.Action1);
        Tap(InputControlType.Action1);
        Assert.True(RunUntil(GameState.RacingTrackIntro, 15f));
        Assert.Equal((uint)laps, RaceController.instance.state.numOfLaps);
        Engine.Run(TrailsSettings.ui.minimumTimeTrackIntroIsVisibleFor + 0.5f);
        Tap(InputControlType.Action1);
        Assert.True(RunUntil(GameState.Racing, 10f));
        return TrailsPlayerController.localHumanPlayerControllers[0].state;
    }

    [Fact]
    public void ARaceRunsToTheFinishThroughResultsAndFinishScreensBackToTheSetup()
    {
        var human = ToRacing(1);
        // The human's car drives itself, as a car handed to the AI does.
        human.owner.raceCar.state.forceAIOverride = true;
        Engine.Run(5f);
        var ordered = RaceCarService.Instance.raceCarsOrdered;
        for (int i = 0; i < ordered.Count; i++)
        {
            Assert.Equal((uint)i, ordered[i].playerController.state.currentRacePosition);
            if (i > 0) Assert.True(ordered[i - 1].progress.currentTotalDistance >= ordered[i].progress.currentTotalDistance);
        }

        // The race ends when the human finishes; the AIs still racing get finish times from the average lap.
        Assert.True(RunUntil(GameState.RacingHumanPlayersFinished, 40f));
        // The race's sound ducks below its racing level of 0 dB
        Engine.Run(1f);
        AudioListenerHelper.instance.globalMixer.GetFloat("RaceCarEngineVolume", out float engineVolume);
        Assert.True(engineVolume < 0f);
        var players = RaceCarService.Instance.raceCars.Select(car => car.playerController.state).ToList();
        Assert.All(players, p => Assert.True(p.hasFinishedRace && p.lapTimesTotal > 0f));
        Assert.Equal(new uint[] { 0, 1, 2, 3 }, players.Select(p => p.finishRacePosition).OrderBy(p => p));
        Assert.Equal(players.Min(p => p.fastestLapTime), RaceController.instance.fastestOverallLapTime);

        // The graph counts every racer's points up in finish order, then the finish screen shows the team scores.
        Assert.True(RunUntil(GameState.RaceResults, TrailsSettings.ui.postRaceOrbitCameraDuration + 1f));
        Assert.True(RunUntil(GameState.RaceFinished, 10f));
        // The race clock stopped at the human's finish.
        Assert.Equal(human.lapTimesTotal, human.owner.raceCar.progress.elapsedRaceTime, 3);
        var byFinish = players.OrderBy(p => p.finishRacePosition).ToList();
        var graph = ScreenOf<RaceResultsScreen>(UIScreen.RaceResultsScreen).graph;
        for (int i = 0; i < byFinish.Count; i++) Assert.Equal(byFinish[i].totalBankedPoints.ToString(), graph.rows[i].dataLabel.text);

        var finish = ScreenOf<RaceFinishScreen>(UIScreen.RaceFinishScreen);
        var teamScores = new[] { 0, 1 }.Select(t => RaceController.instance.getRaceScoreForTeam(t)).ToArray();
        int best = teamScores[0] >= teamScores[1] ? 0 : 1;
        Assert.Equal(teamScores[best] + " PTS", finish.teamScoresPointsLabels[0].text);
        Assert.Equal(teamScores[1 - best] + " PTS", finish.teamScoresPointsLabels[1].text);
        // The team shown is the human's, so its score is the one enlarged.
        Assert.Equal(human.teamIndex == best ? 1.5f : 1f, finish.teamScoresContainers[0].localScale.x);
        Assert.Equal(StringUtility.getLocalisedString(human.teamIndex == best ? "RaceFinish_Winners" : "RaceFinish_Loser"), finish.winnersLabel.text);
        var top = players.OrderByDescending(p => p.totalBankedPoints).First();
        Assert.Equal(top.isHuman ? top.owner.displayName : StringUtility.getLocalisedString(top.characterProfile.displayName), finish.topPlayerPlayerCounter.getName());

        Engine.Run(TrailsSettings.ui.minimumTimeRaceFinishScreenIsVisibleFor + 0.5f);
        Tap(InputControlType.Action1);
        Assert.True(RunUntil(GameState.CustomRaceSetup, 15f));
        Assert.Equal(UIScreen.CustomRaceSetupScreen, UIScreenManager.activeScreen);
    }

    [Fact]
    public void PauseFreezesTheRaceResumesRestartsAndQuitsToTheSetup()
    {
        var human = ToRacing(3);
        var car = human.owner.raceCar;
        pad.SetControl(InputControlType.RightTrigger, 1f);
        Engine.Run(2f);
        Tap(InputControlType.Start);
        Assert.Equal(GameState.RacingPaused, GlobalGameState.current);
        Assert.Equal(UIScreen.PauseScreen, UIScreenManager.activeScreen);
        Assert.Equal(0f, Time.timeScale);
        Vector3 position = car.transform.position;
        Engine.Run(1f);
        Assert.Equal(position, car.transform.position);

        // Resume is selected first: the race goes on from where it was.
        pad.SetControl(InputControlType.RightTrigger, 0f);
        Tap(InputControlType.Action1);
        Assert.Equal(GameState.Racing, GlobalGameState.current);
        Assert.Equal(1f, Time.timeScale);

        // Restart, confirmed: the race loads again and starts from its intro.
        Tap(InputControlType.Start);
        Tap(InputControlType.DPadDown);
        Tap(InputControlType.Action1);
        Assert.Equal(GameState.AlertBackend, GlobalGameState.current);
        Tap(InputControlType.DPadLeft);
        Tap(InputControlType.Action1);
        Assert.True(RunUntil(GameState.RacingPreRaceIntro, 15f));
        Assert.NotSame(car, human.owner.raceCar);
        Assert.True(RunUntil(GameState.Racing, 10f));

        // Quit, confirmed: back to the custom race setup.
        Tap(InputControlType.Start);
        Tap(InputControlType.DPadDown, 2);
        Tap(InputControlType.Action1);
        Tap(InputControlType.DPadLeft);
        Tap(InputControlType.Action1);
        Assert.True(RunUntil(GameState.CustomRaceSetup, 15f));
    }

    [Fact]
    public void BeforeAnyoneFinishesOrScoresTheFinishRulesStillHold()
    {
        var human = ToRacing(1);
        var players = TrailsPlayerController.playerControllers;
        Assert.All(players, p => Assert.Equal(0u, p.state.totalBankedPoints));
        // Nobody has finished: a finish position is the unset 0.
        Assert.Equal(0u, RaceController.instance.getFinishPositionForRaceCar(human.owner.raceCar));

        // Nobody has scored: the finish screen still names a top racer.
        GlobalGameState.ChangeState(GameState.RaceFinished);
        Engine.Step();
        var finish = ScreenOf<RaceFinishScreen>(UIScreen.RaceFinishScreen);
        Assert.False(string.IsNullOrEmpty(finish.topPlayerPlayerCounter.getName()));

        // The rival team ahead: its score heads the list, and the human's team, shown and second, is the one enlarged.
        players.First(p => p.state.teamIndex != human.teamIndex).state.totalBankedRacePoints = 100;
        GlobalGameState.ChangeState(GameState.RaceResults);
        Engine.Step();
        GlobalGameState.ChangeState(GameState.RaceFinished);
        Engine.Step();
        Assert.Equal("100 PTS", finish.teamScoresPointsLabels[0].text);
        Assert.Equal("0 PTS", finish.teamScoresPointsLabels[1].text);
        Assert.Equal(1f, finish.teamScoresContainers[0].localScale.x);
        Assert.Equal(1.5f, finish.teamScoresContainers[1].localScale.x);
    }

    [Fact]
    public void TheAIsStillRacingWhenTheRaceEndsGetABonusByHowFarTheyHadLeft()
    {
        var human = ToRacing(1);
        var ai = RaceCarService.Instance.raceCars.First(car => !car.playerController.state.isHuman);
        // Past the start line, a little way into its only lap.
        Assert.True(Engine.RunUntil(() => ai.progress.currentTotalDistance > 0.05f, 5f));
        ai.playerController.state.totalBankedPaintPoints = 100;
        float distance = ai.progress.currentTotalDistance;
        RaceController.instance.setRaceAsFinished();
        Assert.Equal(GameState.RacingHumanPlayersFinished, GlobalGameState.current);
        Assert.False(human.hasFinishedRace);
        Assert.True(ai.playerController.state.hasFinishedRace);
        Assert.Equal((uint)(100 * (1f + (1f - distance / 1f))), ai.playerController.state.totalBankedPaintPoints);
    }

    [Fact]
    public void TheResultsGraphCountsEveryRowUpToItsTotalWhenBarsGrowInTurn()
    {
        SceneManager.LoadScene("TrailsSettings", LoadSceneMode.Additive);
        TrailsSettings.ui.shouldAnimateStacksInRandomOrder = false;
        var graph = new GameObject("Graph").AddComponent<CalneliaGraph>();
        graph.rows = new CalneliaGraphRow[6];
        for (int i = 0; i < graph.rows.Length; i++)
        {
            var row = graph.rows[i] = new GameObject("Row" + i).AddComponent<CalneliaGraphRow>();
            row.bars = new[] { 0, 1, 2 }.Select(j => new GameObject("Bar" + j).AddComponent<Image>()).ToArray();
            row.dataLabel = row.gameObject.AddComponent<TextMeshProUGUI>();
        }
        // The last row is a stack short, and stops where its data does
        graph.setGraphData(Enumerable.Range(0, 6).Select(i => i < 5 ? new[] { 100, 50 + i, 30 } : new[] { 100, 55 }).ToArray(), Enumerable.Repeat(Color.white, 6).ToArray());
        graph.DoSetup();
        graph.StartAnimation();
        Assert.True(Engine.RunUntil(() => { graph.DoUpdate(); return !graph.graphEnabled; }, 10f));
        for (int i = 0; i < 5; i++) Assert.Equal((180 + i).ToString(), graph.rows[i].dataLabel.text);
        Assert.Equal("155", graph.rows[5].dataLabel.text);
    }
}
