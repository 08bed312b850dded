// A human car on the generated track driven through a pad: drive and hover, laps, paint and boost, respawn, puck stagger.
using System.Linq;
using FluffyUnderware.Curvy;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CarTests : GameTest
{
    InputDevice pad;
    CurvySpline spline;
    RaceCar[] parked;

    // Boots to the title (the track and its AI cars loaded), adds a player for a pad and spawns its car at a free grid
    // position as LoadingController.createRaceCars does, parks the title's AI cars, and starts the race from the countdown.
    RaceCar SpawnHumanCar()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        Assert.Equal(GameState.TitleScreen, GlobalGameState.current);
        spline = TrackContainer.instance.GetComponentInChildren<CurvySpline>();
        pad = new InputDevice("Pad 1");
        InputManager.AttachDevice(pad);
        var human = TrailsPlayerController.addNewLocalPlayerControllerForDevice(pad);
        Engine.Run(1f);
        human.state.characterGUID = "char_kiara";
        human.state.teamIndex = 0;
        human.state.startingGridIndex = 8;

        GameObject prefab = TrailsSettings.networking.raceCarPrefab.gameObject;
        prefab.SetActive(false);
        GameObject instance = Object.Instantiate(prefab);
        prefab.SetActive(true);
        var car = instance.GetComponent<RaceCar>();
        human.raceCar = car;
        car.playerController = human;
        car.configureProfileDependencies();
        Object.Destroy(instance.GetComponent<RaceCarNetworkSync>());
        Object.Destroy(instance.GetComponent<PhotonView>());
        instance.SetActive(true);
        foreach (var loading in instance.GetComponentsInChildren<Component>(true).OfType<ILoadingEvents>()) loading.OnLoaded();

        parked = RaceCarService.Instance.raceCars.Where(other => other != car).ToArray();
        foreach (var other in parked) other.gameObject.SetActive(false);
        GlobalGameState.ChangeState(GameState.RacingCountdown);
        Engine.Step();
        GlobalGameState.ChangeState(GameState.Racing);
        Engine.Step();
        return car;
    }

    // Brings back one parked car of another team, held still the given distance ahead of the car.
    RaceCar ParkEnemyAhead(RaceCar car, float distance)
    {
        var enemy = parked.First(c => c.playerController.state.teamIndex != car.playerController.state.teamIndex);
        enemy.gameObject.SetActive(true);
        enemy.rigidbodyRef.isKinematic = true;
        enemy.transform.SetPositionAndRotation(car.transform.position + car.transform.forward * distance, car.transform.rotation);
        return enemy;
    }

    // Holds the throttle and steers with the stick toward a point on the track ahead, frame by frame, until done says so
    // or the time runs out; false if it ran out.
    bool Drive(RaceCar car, float seconds, System.Func<bool> done = null, float lookAhead = 15f)
    {
        pad.SetControl(InputControlType.RightTrigger, 1f);
        for (float t = 0f; t < seconds; t += Time.deltaTime)
        {
            if (done != null && done()) return true;
            float distance = spline.TFToDistance(spline.GetNearestPointTF(car.transform.position));
            Vector3 target = spline.Interpolate(spline.DistanceToTF(Mathf.Repeat(distance + lookAhead, spline.Length)));
            Vector3 local = car.transform.InverseTransformPoint(target);
            float steer = Mathf.Clamp(Mathf.Atan2(local.x, local.z) * 2f, -1f, 1f);
            pad.SetControl(InputControlType.LeftStickRight, Mathf.Max(steer, 0f));
            pad.SetControl(InputControlType.LeftStickLeft, Mathf.Max(-steer, 0f));
            Engine.Step();
        }
        return done == null;
    }

    float DistanceFromTrack(RaceCar car) => Vector3.Distance(car.transform.position, spline.Interpolate(spline.GetNearestPointTF(car.transform.position)));

    [Fact]
    public void ThrottleDrivesTheCarForwardHoveringOnTheSurface()
    {
        var car = SpawnHumanCar();
        Vector3 start = car.transform.position, forward = car.transform.forward;
        pad.SetControl(InputControlType.RightTrigger, 1f);
        float lowest = float.MaxValue, highest = float.MinValue;
        for (float t = 0f; t < 4f; t += Time.deltaTime)
        {
            Engine.Step();
            Assert.True(car.ground.grounded, "off the ground at " + t);
            if (t < 0.5f) continue;
            lowest = Mathf.Min(lowest, car.ground.groundDistance);
            highest = Mathf.Max(highest, car.ground.groundDistance);
        }
        Vector3 velocity = car.rigidbodyRef.velocity;
        Assert.True(velocity.magnitude > 20f && velocity.magnitude < 60f, "speed " + velocity.magnitude);
        Assert.True(Vector3.Dot(velocity, forward) > 0.95f * velocity.magnitude);
        Assert.True(Mathf.Abs(velocity.y) < 0.5f, "vertical speed " + velocity.y);
        Assert.True(Vector3.Dot(car.transform.position - start, forward) > 30f);
        float hover = TrailsSettings.raceCarMagnetism.hoverHeightAboveTrack;
        Assert.InRange(lowest, hover - 0.15f, hover + 0.15f);
        Assert.InRange(highest, hover - 0.15f, hover + 0.15f);
    }

    [Fact]
    public void CrossingTheStartLineCountsLaps()
    {
        var car = SpawnHumanCar();
        var state = car.playerController.state;
        Assert.Equal(-1, state.currentLapNum);
        // The grid is behind the line: crossing it starts the first lap, and going once round starts the next
        Assert.True(Drive(car, 5f, () => state.currentLapNum == 0));
        Assert.True(Drive(car, 8f, () => car.progress.currentLapProgress > 0.5f));
        Assert.Equal(0, state.currentLapNum);
        Assert.True(Drive(car, 15f, () => state.currentLapNum == 1), "lap progress " + car.progress.currentLapProgress);
        Assert.True(car.progress.currentLapProgress < 0.1f);
    }

    [Fact]
    public void PaintingLaysATeamTrailThatTheCarThenBoostsOnClimbingLevels()
    {
        var car = SpawnHumanCar();
        var section = TrackContainer.instance.hexManager.registeredSections[0];
        int team = car.playerController.state.teamIndex;
        int teamPaintBefore = section.capturedTeamCaches.Count(t => t == team);
        pad.SetControl(InputControlType.Action1, 1f);
        Assert.True(Drive(car, 3f, () => car.painting.isCurrentlyApplyingPaint));
        Assert.True(Drive(car, 10f, () => car.painting.currentPaintRemaining <= 0f));
        pad.SetControl(InputControlType.Action1, 0f);
        Assert.True(section.capturedTeamCaches.Count(t => t == team) > teamPaintBefore + 1000);

        // Round again over the trail, without painting
        var highestOnTrail = BoostLevel.None;
        Drive(car, 40f, () =>
        {
            if (car.ground.isRidingFriendlyTrail && car.boosting.currentBoostLevel > highestOnTrail) highestOnTrail = car.boosting.currentBoostLevel;
            return highestOnTrail >= BoostLevel.Level2;
        });
        Assert.True(highestOnTrail >= BoostLevel.Level2, "boost level on the trail " + highestOnTrail);
    }

    [Fact]
    public void DrivingOffTheTrackRespawnsIt()
    {
        var car = SpawnHumanCar();
        int respawns = 0;
        car.respawn.OnDidRespawn.AddListener(() => respawns++);
        // Full throttle and no steering: straight on at the first bend and off the edge
        pad.SetControl(InputControlType.RightTrigger, 1f);
        Assert.True(Engine.RunUntil(() => car.transform.position.y < -3f, 8f));
        Assert.Equal(0, respawns);
        pad.SetControl(InputControlType.RightTrigger, 0f);
        Assert.True(Engine.RunUntil(() => respawns > 0, 6f));
        Engine.Run(0.5f);
        Assert.True(car.ground.grounded);
        Assert.True(DistanceFromTrack(car) < 10f, "distance from the track " + DistanceFromTrack(car));
    }

    [Fact]
    public void APuckFiredAtAnEnemyCarStaggersIt()
    {
        var car = SpawnHumanCar();
        var enemy = ParkEnemyAhead(car, 30f);
        Engine.Run(0.5f);
        Assert.Equal(1f, car.painting.currentPaintRemaining);
        Assert.False(enemy.stagger.isCurrentlyStaggered);

        pad.SetControl(InputControlType.Action4, 1f);
        Engine.Step();
        pad.SetControl(InputControlType.Action4, 0f);
        Assert.Equal(0f, car.painting.currentPaintRemaining);
        Assert.True(Engine.RunUntil(() => enemy.stagger.isCurrentlyStaggered, 2f));
        Assert.False(car.stagger.isCurrentlyStaggered);
    }

    [Fact]
    public void AShockwaveLeavesAnEnemyPuckBeyondItsRingAlone()
    {
        var car = SpawnHumanCar();
        var enemy = ParkEnemyAhead(car, 10f);
        Engine.Run(0.5f);

        // The enemy's puck, 10 m off, lies inside the final radius of the shockwave that a hit by the car's puck lays, but
        // far outside its ring on its first frame
        var puck = PaintPuck.addNewPuck(enemy, false, 1f);
        PaintShockwave.addNewShockwave(car, true, TrailsSettings.raceCarPainting.puckCollisionShockwaveRadiusMultiplier);
        Engine.Step();
        Assert.True(puck.isActiveAndEnabled);
    }
}
