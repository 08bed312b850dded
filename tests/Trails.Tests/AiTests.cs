// AI cars on the generated track, driven from the grid by the racing behaviour tree alone.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AiTests : GameTest
{
    // Boots to the title, whose track holds the four AI cars on the grid, and starts the race
    static RaceCar[] StartRace()
    {
        SceneManager.LoadScene("Start");
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.TitleScreen, 30f));
        Engine.Run(0.5f);
        var cars = RaceCarService.Instance.raceCars.ToArray();
        Assert.Equal(4, cars.Length);
        Assert.All(cars, car => Assert.True(car.ai.enabled, car.name + " is not driven by the AI"));
        GlobalGameState.ChangeState(GameState.RacingCountdown);
        Engine.Step();
        GlobalGameState.ChangeState(GameState.Racing);
        Engine.Step();
        return cars;
    }

    // Parks all but the AI car driving and one other, still and driverless, in the way of it
    static RaceCar Obstacle(RaceCar[] cars, RaceCar driving, int team)
    {
        var other = cars.First(car => car != driving && car.playerController.state.teamIndex == team);
        foreach (var parked in cars.Except(new[] { driving, other })) parked.gameObject.SetActive(false);
        other.ai.enabled = false;
        other.rigidbodyRef.isKinematic = true;
        other.rigidbodyRef.velocity = Vector3.zero;
        return other;
    }

    [Fact]
    public void AiCarsFromTheGridDriveTwoLapsInOrderWithoutLeavingTheTrack()
    {
        // All four of the title's AI cars, two teams, around each other from the grid
        var cars = StartRace();
        var spline = TrackContainer.instance.GetComponentInChildren<CurvySpline>();
        var respawns = new int[cars.Length];
        var laps = cars.Select(car => new List<int> { car.playerController.state.currentLapNum }).ToArray();
        var furthestFromTrack = new float[cars.Length];
        var painted = new bool[cars.Length];
        for (int i = 0; i < cars.Length; i++)
        {
            int index = i;
            cars[i].respawn.OnDidRespawn.AddListener(() => respawns[index]++);
        }

        // Round the loop until every car has started its third lap, that is driven laps 0 and 1 from line to line
        bool allDone = Engine.RunUntil(() =>
        {
            for (int i = 0; i < cars.Length; i++)
            {
                int lap = cars[i].playerController.state.currentLapNum;
                if (lap != laps[i].Last()) laps[i].Add(lap);
                painted[i] |= cars[i].painting.isCurrentlyPainting;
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
            Assert.True(painted[i], cars[i].name + " never painted");
            // The track is 20 m wide with drops at both edges; a car hovering over it stays within its half width
            Assert.True(furthestFromTrack[i] < 11.5f, report);
        }
    }

    [Fact]
    public void AnAiCarFiresAPuckAtAnOpponentAheadInRange()
    {
        var cars = StartRace();
        var car = cars[0];
        var opponent = Obstacle(cars, car, 1 - car.playerController.state.teamIndex);
        // Pucks are held until the car is a little way into the race
        Assert.True(Engine.RunUntil(() => car.progress.currentTotalDistance >= TrailsSettings.raceCarAI.distanceToDriveAtStartOfRaceBeforePaintingIsEnabled, 10f));
        bool fired = false;
        car.painting.onPaintPuckFired.AddListener(power => fired = true);

        // The opponent is held 10 m ahead of the car, 0.1 m to the side (half a degree, inside the aim), until it fires
        Assert.True(Engine.RunUntil(() =>
        {
            if (!fired) opponent.transform.SetPositionAndRotation(car.transform.TransformPoint(new Vector3(0.1f, 0f, 10f)), car.transform.rotation);
            return fired;
        }, 5f));
        Assert.True(Engine.RunUntil(() => opponent.stagger.isCurrentlyStaggered, 2f));
        // The hit lays a shockwave of the car's paint
        Assert.Contains(Object.FindObjectsOfType<PaintShockwave>(), shockwave => shockwave.owner == car);
    }

    [Fact]
    public void AnAiCarSteersAroundACarAheadOnItsLine()
    {
        var cars = StartRace();
        var car = cars[0];
        var ahead = Obstacle(cars, car, car.playerController.state.teamIndex);
        ahead.gameObject.SetActive(false);
        Engine.Run(4.25f);
        // Placed 20 m straight ahead on a stretch the car, alone, drives straight at racing speed, then the car is given
        // time to reach and pass it
        ahead.transform.SetPositionAndRotation(car.transform.TransformPoint(Vector3.forward * 20f), car.transform.rotation);
        ahead.gameObject.SetActive(true);
        float nearest = float.MaxValue;
        Assert.True(Engine.RunUntil(() =>
        {
            nearest = Mathf.Min(nearest, Vector3.Distance(car.transform.position, ahead.transform.position));
            return car.transform.InverseTransformPoint(ahead.transform.position).z < -5f;
        }, 5f));
        // Without avoidance it would pass 1.6 m off, inside the two cars' combined avoidance radius of about 1.7 m
        Assert.True(nearest > 2f, "came within " + nearest);
    }

    [Fact]
    public void WhenNoVelocityMeetsEveryAvoidanceLineTheOneBreakingThemLeastIsTaken()
    {
        // Three lines, each wanting the car 1 m/s off one of three directions 120 degrees apart: none can be met, and the
        // velocity that breaks them least, by 1 m/s each, is standing still
        var avoidance = new GameObject("car").AddComponent<RaceCarAIAvoidance>();
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        var lines = (Orca2[])typeof(RaceCarAIAvoidance).GetField("cachedOrcas2", flags).GetValue(avoidance);
        for (int i = 0; i < 3; i++)
        {
            float angle = (100f + 120f * i) * Mathf.Deg2Rad;
            lines[i].point = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            lines[i].direction = new Vector2(lines[i].point.y, -lines[i].point.x);
        }
        typeof(RaceCarAIAvoidance).GetField("cachedOrcas2Offset", flags).SetValue(avoidance, 3u);
        var solve = new object[] { new Vector2(0f, 20f), 30f, null };
        Assert.Equal(1, typeof(RaceCarAIAvoidance).GetMethod("solveAvoidance2", flags).Invoke(avoidance, solve));
        Assert.True(((Vector2)solve[2]).magnitude < 0.01f, "took " + solve[2]);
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

    [Fact]
    public void InAReverseRaceTheAiCarsLapTheTrackBackwards()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        var pad = new InControl.InputDevice("Pad 1");
        InControl.InputManager.AttachDevice(pad);
        void Tap(InControl.InputControlType control)
        {
            pad.SetControl(control, 1f);
            Engine.Step();
            pad.SetControl(control, 0f);
            Engine.Run(1f);
        }
        // Sign in, a custom race for one on Canyon Run, the track already loaded behind the title, backwards, the
        // character as it comes
        Tap(InControl.InputControlType.Action1);
        Engine.Run(2f);
        Tap(InControl.InputControlType.DPadDown);
        Tap(InControl.InputControlType.Action1);
        Tap(InControl.InputControlType.Action1);
        Tap(InControl.InputControlType.DPadRight);
        Tap(InControl.InputControlType.DPadDown);
        Tap(InControl.InputControlType.DPadRight);
        Tap(InControl.InputControlType.Action1);
        Tap(InControl.InputControlType.Action1);
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.RacingTrackIntro, 15f));
        Assert.True(RaceController.instance.state.isReverseModeEnabled);
        Assert.Equal("track_canyonrun", RaceController.instance.state.track.GUID);
        Engine.Run(TrailsSettings.ui.minimumTimeTrackIntroIsVisibleFor + 0.5f);
        Tap(InControl.InputControlType.Action1);
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.Racing, 15f));

        var cars = RaceCarService.Instance.raceCars.Where(car => !car.playerController.state.isHuman).ToArray();
        int respawns = 0;
        foreach (var car in cars) car.respawn.OnDidRespawn.AddListener(() => respawns++);
        Assert.True(Engine.RunUntil(() => cars.All(car => car.playerController.state.currentLapNum >= 1), 40f),
            string.Join(", ", cars.Select(car => car.name + " lap " + car.playerController.state.currentLapNum)));
        Assert.Equal(0, respawns);
        // and their paint reaches the portals of the race's direction
        Assert.Contains(Object.FindObjectsOfType<TrackProgressSegment>().SelectMany(segment => segment.reverseNavigationPortals),
            portal => portal.annotations.Any(annotation => annotation.team >= 0));
    }
}

