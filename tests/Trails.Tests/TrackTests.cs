// The generated track of a gameplay scene, loaded by LoadingController as the title screen loads it: lap progress
// around the loop, team paint written to and sampled from its surface, the AI's trained navigation portals, and the
// race mode's gate and refill boxes.
using System.Linq;
using Calnelia.Trails.Ai.TrackNavigationAnalysis;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TrackTests : GameTest
{
    /// <summary>
    /// Loads the Start scene, waits up to 30 seconds of simulated time for the title screen, then
    /// runs another half second before it requires the track singleton to exist.
    /// </summary>
    static TrackContainer BootToTrack()
    {
        SceneManager.LoadScene("Start");
        Assert.True(Engine.RunUntil(() => GlobalGameState.current == GameState.TitleScreen, 30f));
        Engine.Run(0.5f);
        Assert.True(TrackContainer.instance);
        return TrackContainer.instance;
    }

    [Fact]
    public void APointMovedForwardAroundTheLoopRisesInLapProgressAndStartsALapAtTheLine()
    {
        var track = BootToTrack();
        var spline = track.GetComponentInChildren<CurvySpline>();
        var car = RaceCarService.Instance.raceCars[0];
        // Kinematic, so physics does not move the car between the hand-set positions below.
        car.rigidbodyRef.isKinematic = true;
        GlobalGameState.ChangeState(GameState.Racing);
        int startLap = car.playerController.state.currentLapNum;

        // Starting at -1 makes the first sampled reading count as a rise.
        float lastProgress = -1f;
        int rises = 0;
        // Starting 6 units behind the line makes the car cross it once, and stopping 10 units
        // short of the length keeps it from crossing again. For a 400-unit loop the sampling
        // window covers distances 4 to 378 in steps of 2, which is 188 samples, so more than 150
        // rises means most steps moved forward.
        for (float distance = -6f; distance < spline.Length - 10f; distance += 2f)
        {
            // Repeat wraps the negative start, so -6 becomes Length - 6, just behind the line.
            float tf = spline.DistanceToTF(Mathf.Repeat(distance, spline.Length));
            car.transform.SetPositionAndRotation(spline.Interpolate(tf) + Vector3.up * 0.5f, Quaternion.LookRotation(spline.GetTangent(tf)));
            Engine.Step();
            // This skips the readings next to the line, where progress jumps from near 1 back to
            // near 0.
            if (distance > 2f && distance < spline.Length - 20f)
            {
                if (car.progress.currentLapProgress > lastProgress) rises++;
                lastProgress = car.progress.currentLapProgress;
            }
        }
        // Exactly one new lap must have started.
        Assert.Equal(startLap + 1, car.playerController.state.currentLapNum);
        Assert.True(lastProgress > 0.9f, "progress " + lastProgress);
        Assert.True(rises > 150, "rises " + rises);
    }

    [Fact]
    public void ACirclePaintedAtAUvIsSampledAsFriendlyForItsTeamAndEnemyForTheOther()
    {
        var section = BootToTrack().hexManager.registeredSections[0];
        var uv = new Vector2(0.5f, 0.25f);
        section.drawCircle(uv, 64f, 0, 7);

        // One accumulator slot per team, sized from the current race mode.
        var accum = new TrackSurfaceAccum[RaceController.instance.state.raceMode.numOfTeams];
        section.updateTrackSurfaceAccumOnTrackSurface(accum, out int searched, out int found, uv, 32f, 3, Time.time, 1f);
        Assert.True(searched > 0);
        // Every searched point was found painted.
        Assert.Equal(searched, found);
        Assert.Equal(1f, section.getFriendlyTeamPercentOnTrackSurface(accum, 0, searched));
        Assert.Equal(1f, section.getEnemyTeamPercentOnTrackSurface(accum, 1, searched));
        // For team 1, team 0 is the dominant enemy.
        Assert.Equal(0, section.getDominantEnemyIndexOnTrackSurface(accum, 1));

        var elsewhere = new TrackSurfaceAccum[accum.Length];
        // A fresh accumulator sampled half the section away in v finds points but no paint, so the
        // circle stayed local.
        section.updateTrackSurfaceAccumOnTrackSurface(elsewhere, out searched, out found, new Vector2(0.5f, 0.75f), 32f, 3, Time.time, 1f);
        Assert.True(searched > 0);
        Assert.Equal(0, found);
    }

    [Fact]
    public void TheBestPortalChoiceFromTheStartIsAForwardPortalWithATrainedValue()
    {
        var track = BootToTrack();
        var analyser = track.currentTrackAnalyser;
        // Single also requires that exactly one portal is the goal.
        var start = analyser.navigationPortals.Single(p => p.goal);
        Assert.All(analyser.navigationPortals, p => Assert.NotEmpty(p.backwards));

        var choice = TrackNavigationPortalChoice.FindBestPortalChoice(analyser.routeFilters, NavigationPolicy.Distance, start, 1);
        Assert.Contains(choice.portal, start.forwards);
        Assert.InRange(choice.index, 0, choice.portal.annotations.Count - 1);
        // The value must be negative and stay above -1000.
        Assert.True(choice.value < 0f && choice.value > -1000f, "value " + choice.value);
        // Trained on load: the way on from the portal after the goal runs the whole loop back to it
        Assert.True(choice.portal.annotations[choice.index].vmax.GetValue(NavigationPolicy.Distance) < 0f);
        // The chosen portal's middle lies ahead of the start along the start's forward normal.
        Assert.True(Vector3.Dot(choice.Middle - start.position, start.normal.forward) > 0f);
    }

    [Fact]
    public void AtATrackEndWithNoSegmentOnLapProgressIsTheSegmentsOwn()
    {
        var track = BootToTrack();
        // With its forward links cleared, this segment becomes a dead end, so progress cannot be
        // taken from a next segment.
        var segment = track.GetComponentsInChildren<TrackProgressSegment>()[4];
        segment.primaryForwards = new TrackProgressSegment[0];
        Assert.Equal(segment.forwardsProgress, segment.calculateProgressForwards(segment.position + segment.forward));
    }

    [Fact]
    public void AnEmptyPortalArrayIsConnectedAndQueuedForTrainingAsNothing()
    {
        // Both steps must accept empty input without throwing and leave the queue empty.
        var portals = new TrackNavigationPortal[0];
        new BackwardConnector().processWholeGraph(portals);
        var processor = new PortalTrainingProcessor();
        processor.constructPriorityQueue(portals);
        Assert.Equal(0, processor.QueueLength);
    }

    [Fact]
    public void ThePaintGateIsArmedAndTheRefillBoxesStandOnTheSurface()
    {
        var track = BootToTrack();
        var gate = track.GetComponentInChildren<PaintGate>();
        Assert.True(gate.trigger);
        Assert.True(gate.isAvailable);

        var spawner = track.GetComponent<PaintRefillSpawner>();
        Assert.Equal(8, spawner.paintRefillBoxes.Count);
        foreach (var box in spawner.paintRefillBoxes)
            Assert.True(Physics.Raycast(box.transform.position + Vector3.up * 5f, Vector3.down, 10f, 1 << LayerMask.NameToLayer("TrackSurface")));
    }

    [Fact]
    public void TheRefillSpawnerEnabledAgainKeepsOneSetOfBoxes()
    {
        var track = BootToTrack();
        var spawner = track.GetComponent<PaintRefillSpawner>();
        // Toggling enabled runs the spawner's disable and enable path. The count of children then
        // shows that enabling it again did not add a second set of boxes.
        spawner.enabled = false;
        spawner.enabled = true;
        Engine.Step();
        Assert.Equal(8, track.GetComponentsInChildren<PaintRefillBox>().Length);
    }

    // Lit by the second team's car, the speed pad goes on showing its colours once the track's next race has one team.
    [Fact]
    public void TheSpeedPadLitByTheSecondTeamGoesOnInARaceOfOneTeam()
    {
        var track = BootToTrack();
        var speedPad = track.GetComponentInChildren<SpeedBoost>();
        // The team 1 car is placed on the pad, and two seconds of running give it time to light
        // the pad.
        RaceCarService.Instance.raceCars.First(car => car.playerController.state.teamIndex == 1).transform.position = speedPad.transform.position;
        Engine.Run(2f);
        var state = RaceController.instance.state;
        // Everything else in the state is kept, but the race mode changes to the single one-team
        // mode.
        RaceController.instance.ApplyNewState(new RaceControllerState(state.numOfLaps, false, false, false, false, state.track,
            TrailsSettings.game.raceModes.Single(mode => mode.numOfTeams == 1), state.aiDifficulty));
        // Painting black first means the pad must write its default colour back during the next
        // step for the assertion to pass.
        var padProperties = new MaterialPropertyBlock();
        padProperties.SetColor("_PixelColour", Color.black);
        speedPad.padMesh.SetPropertyBlock(padProperties);
        Engine.Step();
        speedPad.padMesh.GetPropertyBlock(padProperties);
        Assert.Equal(speedPad.defaultColor, padProperties.GetColor("_PixelColour"));
    }
}
