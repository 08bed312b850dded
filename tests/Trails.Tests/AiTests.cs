// AI cars on the generated track, driven from the grid by the racing behaviour tree alone.
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AiTests : GameTest
{
    [Fact]
    public void AiCarsFromTheGridDriveTwoLapsInOrderWithoutLeavingTheTrack()
    {
        SceneManager.LoadScene("Start");
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.TitleScreen, 30f));
        Engine.Run(0.5f);
        var spline = TrackContainer.instance.GetComponentInChildren<CurvySpline>();
        // All four of the title's AI cars, two teams, around each other from the grid
        var cars = RaceCarService.Instance.raceCars.ToArray();
        Assert.Equal(4, cars.Length);
        Assert.All(cars, car => Assert.True(car.ai.enabled, car.name + " is not driven by the AI"));

        var respawns = new int[cars.Length];
        var laps = cars.Select(car => new List<int> { car.playerController.state.currentLapNum }).ToArray();
        var furthestFromTrack = new float[cars.Length];
        for (int i = 0; i < cars.Length; i++)
        {
            int index = i;
            cars[i].respawn.OnDidRespawn.AddListener(() => respawns[index]++);
        }

        GlobalGameState.ChangeState(GameState.RacingCountdown);
        Engine.Step();
        GlobalGameState.ChangeState(GameState.Racing);
        Engine.Step();

        // Round the loop until every car has started its third lap, that is driven laps 0 and 1 from line to line
        bool allDone = Engine.RunUntil(() =>
        {
            for (int i = 0; i < cars.Length; i++)
            {
                int lap = cars[i].playerController.state.currentLapNum;
                if (lap != laps[i].Last()) laps[i].Add(lap);
                Vector3 position = cars[i].transform.position;
                furthestFromTrack[i] = Mathf.Max(furthestFromTrack[i], Vector3.Distance(position, spline.Interpolate(spline.GetNearestPointTF(position))));
            }
            return laps.All(l => l.Last() >= 2);
        }, 60f);

        string report = string.Join("; ", cars.Select((car, i) => car.name + " laps " + string.Join(",", laps[i]) + " respawns " + respawns[i] + " furthest " + furthestFromTrack[i].ToString("F1")));
        Assert.True(allDone, report);
        for (int i = 0; i < cars.Length; i++)
        {
            Assert.True(laps[i].SequenceEqual(new[] { -1, 0, 1, 2 }), report);
            Assert.True(respawns[i] == 0, report);
            // The track is 20 m wide with drops at both edges; a car hovering over it stays within its half width
            Assert.True(furthestFromTrack[i] < 11.5f, report);
        }
    }

    [Fact]
    public void AiCarsOnTheGridHoldTheThrottleThroughTheCountdownForTheStartBoost()
    {
        SceneManager.LoadScene("Start");
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.TitleScreen, 30f));
        Random.InitState(7);
        // Out of the frontend the cars may not move, and their trees start again with the race start
        GlobalGameState.ChangeState(GameState.RacingPreRaceIntro);
        var cars = RaceCarService.Instance.raceCars.ToArray();
        foreach (var car in cars) { car.ai.enabled = false; car.ai.enabled = true; }
        Engine.Step();
        GlobalGameState.ChangeState(GameState.RacingCountdown);
        Engine.Run(TrailsSettings.ui.preRaceCountdownDuration);
        GlobalGameState.ChangeState(GameState.Racing);
        Engine.Step();
        Assert.Contains(cars, car => car.boosting.currentBoostLevel == TrailsSettings.raceCarBoost.startGridBoostLevel);
    }
}
