// The race's HUD as a player meets it: the chase cameras with their panels and widgets from a race loaded through the
// frontend, split screen, the points feed, and the camera, quality and sound slips mended on the way.
using System.Linq;
using FluffyUnderware.Curvy;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HudTests : GameTest
{
    InputDevice pad;

    void Tap(InputDevice device, InputControlType control)
    {
        device.SetControl(control, 1f);
        Engine.Step();
        device.SetControl(control, 0f);
        Engine.Run(1f);
    }

    static bool Shows(string name, string text) => Commands.VisibleTexts().Contains(name + ": " + text);

    // From the title through a custom race for one pad or two (the setup, characters and teams as they come) to the
    // race's start, past the intro and the countdown.
    void ToRace(int players)
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        pad = new InputDevice("Pad 1");
        InputManager.AttachDevice(pad);
        Tap(pad, InputControlType.Action1);
        Engine.Run(2f);
        Tap(pad, InputControlType.DPadDown);
        Tap(pad, InputControlType.Action1);
        if (players == 2) Tap(pad, InputControlType.DPadRight);
        Tap(pad, InputControlType.Action1);
        Tap(pad, InputControlType.Action1);
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        Tap(pad, InputControlType.Action1);
        if (players == 2)
        {
            var second = new InputDevice("Pad 2");
            InputManager.AttachDevice(second);
            Tap(second, InputControlType.Action1);
            Tap(second, InputControlType.Action1);
        }
        Engine.Run(10f);
        Assert.Equal(GameState.RacingTrackIntro, GlobalGameState.current);
        Tap(pad, InputControlType.Action1);
        Assert.Equal(GameState.RacingPreRaceIntro, GlobalGameState.current);
        Engine.Run(TrailsSettings.ui.preRaceIntroDuration + TrailsSettings.ui.preRaceCountdownDuration);
        Assert.Equal(GameState.Racing, GlobalGameState.current);
    }

    // Holds the throttle and steers along the track's spline until the car has finished a lap.
    void DriveALap(RaceCar car)
    {
        var spline = TrackContainer.instance.GetComponentInChildren<CurvySpline>();
        pad.SetControl(InputControlType.RightTrigger, 1f);
        for (float t = 0f; t < 30f && car.playerController.state.highestLapNumRecorded < 1; t += Time.deltaTime)
        {
            float distance = spline.TFToDistance(spline.GetNearestPointTF(car.transform.position));
            Vector3 local = car.transform.InverseTransformPoint(spline.Interpolate(spline.DistanceToTF(Mathf.Repeat(distance + 15f, spline.Length))));
            float steer = Mathf.Clamp(Mathf.Atan2(local.x, local.z) * 2f, -1f, 1f);
            pad.SetControl(InputControlType.LeftStickRight, Mathf.Max(steer, 0f));
            pad.SetControl(InputControlType.LeftStickLeft, Mathf.Max(-steer, 0f));
            Engine.Step();
        }
        pad.SetControl(InputControlType.RightTrigger, 0f);
    }

    static string Place(uint position) => (position + 1) + "<size=-10>" + StringUtility.getNumberWithOrdinal((int)position + 1, true) + "</size>";

    [Fact]
    public void TheRaceHudShowsTheCarsLapPositionBoostAndPoints()
    {
        ToRace(1);
        var camera = Assert.Single(ChaseCamera.chaseCameras);
        var car = camera.targetRaceCar;
        var state = car.playerController.state;
        uint laps = RaceController.instance.state.numOfLaps;
        Assert.Same(TrailsPlayerController.localHumanPlayerControllers[0].raceCar, car);
        // The track's cosmetics hand the camera the track's post-processing profile
        var profile = camera.chaseCameraWorld.worldCamera.GetComponent<PostProcessingController>().sourceProfileAsset;
        Assert.True(profile && profile == TrackContainer.instance.postProcessingProfile);
        Assert.True(Shows("LapLabel", "1<size=-20>/" + laps + "</size>"));
        Assert.True(Shows("RacePositionText", Place(state.currentRacePosition)));
        Assert.True(Shows("PointsLabel", "0 PTS"));

        // Once round: the lap counter moves on, the card shows the laps left, then each team's score.
        DriveALap(car);
        var scores = new[] { RaceController.instance.getRaceScoreForTeam(0), RaceController.instance.getRaceScoreForTeam(1) };
        Engine.Run(0.5f);
        Assert.Equal(1, state.highestLapNumRecorded);
        Assert.True(Shows("LapLabel", "2<size=-20>/" + laps + "</size>"));
        Assert.True(Shows("LapsRemainingCountLabel", (laps - 1).ToString()));
        Assert.True(Shows("RacePositionText", Place(state.currentRacePosition)));
        Engine.Run(TrailsSettings.chaseCameraUI.lapCompleteWidgetTimeBetweenPages);
        for (int team = 0; team < 2; team++)
            Assert.True(Shows("TeamScoreLabel" + team, scores[team] + " PTS"));
        Assert.True(Shows("PointsLabel", state.totalBankedPoints + " PTS"));

        // A boost at the top level, full: the widget says so.
        car.boosting.doForcedBoost(BoostLevel.Level3, 2f);
        Engine.Run(0.5f);
        Assert.True(Shows("BoostLevelLabel", "MAX BOOST"));
    }

    [Fact]
    public void TwoPlayersSplitTheScreenTopAndBottomEachWithItsOwnHudAtTheSplitScreenQuality()
    {
        ToRace(2);
        Assert.Equal(2, ChaseCamera.chaseCameras.Count);
        var players = TrailsPlayerController.localHumanPlayerControllers;
        for (int i = 0; i < 2; i++)
        {
            var camera = ChaseCamera.getCameraForRaceCar(players[i].raceCar);
            Rect rect = camera.chaseCameraWorld.worldCamera.rect;
            Assert.Equal(new Rect(0f, i == 0 ? 0.5f : 0f, 1f, 0.5f), rect);
            var hud = camera.GetComponentInChildren<ChaseCameraUI>();
            Assert.Equal("ChaseCameraUISplitscreen3", hud.name);
            Assert.Equal(CameraPanelType.MidRace, hud.activePanel);
            var panel = hud.GetComponentInChildren<MidRaceCameraPanel>();
            Assert.Equal(rect.min, panel.rectTransform.anchorMin);
            Assert.Equal(rect.max, panel.rectTransform.anchorMax);
        }
        Assert.Equal(2, Commands.VisibleTexts().Count(t => t.StartsWith("LapLabel: ")));
        Assert.Equal("StandaloneLooksTheBestQualitySplitscreen", QualityManager.currentQuality.name);
    }

    [Fact]
    public void ABoostComboIsBankedIntoTheStashAndARespawnCancelsTheNextOne()
    {
        ToRace(1);
        var hud = ChaseCamera.chaseCameras[0].GetComponentInChildren<ChaseCameraUI>();
        var car = ChaseCamera.chaseCameras[0].targetRaceCar;
        var state = car.playerController.state;
        RacePointsEarnedContainer Row(RacePointsCombo combo) => hud.GetComponentsInChildren<RacePointsEarnedContainer>(true).Single(r => r.combo == combo);

        // Boosting while driving on streams boost points into a combo the feed shows; left alone, it is banked.
        pad.SetControl(InputControlType.RightTrigger, 1f);
        car.boosting.doForcedBoost(BoostLevel.Level1, 1f);
        Engine.Run(1f);
        var first = Assert.Single(state.raceCombos);
        Assert.Equal(RacePointsType.BoostLevel1, first.pointsType);
        Assert.True(Shows("Label", "<color=#FFF>Boost level 1</color> <size=+23>" + first.numOfPoints + " PTS</size>"));
        Assert.True(Shows("PointsLabel", "0 PTS"));
        Engine.Run(TrailsSettings.game.timeBeforeComboIsBanked + 0.5f);
        Assert.Equal(RacePointsCombo.ComboState.Banked, first.state);
        Assert.Equal((uint)first.numOfPoints, state.totalBankedBoostPoints);
        Assert.True(Shows("PointsLabel", first.numOfPoints + " PTS"));
        Assert.True(Row(first).canvasGroup.alpha < 1f);

        // The next combo is lost with a respawn: crossed out in red, then gone, the stash as it was.
        car.boosting.doForcedBoost(BoostLevel.Level2, 1f);
        Engine.Run(1f);
        var second = state.raceCombos.Last();
        car.respawn.respawnCarAtLastCheckpoint();
        Engine.Run(0.2f);
        Assert.Equal(RacePointsCombo.ComboState.Cancelled, second.state);
        var row = Row(second);
        Assert.Equal(Color.red, row.label.color);
        Assert.True(row.crossedOutLine.enabled);
        Assert.True(Shows("PointsLabel", first.numOfPoints + " PTS"));
        Engine.Run(TrailsSettings.game.timeAfterPointsCancellingBeforeScoringIsAllowedAgain);
        Assert.False(row.gameObject.activeSelf);
        Assert.Equal((uint)first.numOfPoints, state.totalBankedPoints);
    }

    // The mid-race panel goes away while the game is paused and comes back on resume (PauseScreen's resume changes back to
    // the state it paused in): still one name tag and one rear indicator for each other car, one set of points rows, and
    // one paint counts once toward retiring the paint prompt.
    [Fact]
    public void AfterAPauseTheMidRacePanelKeepsOneTagIndicatorRowSetAndPaintCountPerCar()
    {
        ToRace(1);
        var hud = ChaseCamera.chaseCameras[0].GetComponentInChildren<ChaseCameraUI>();
        var car = ChaseCamera.chaseCameras[0].targetRaceCar;
        var others = RaceCarService.Instance.raceCars.Where(c => c != car).ToList();
        for (int pause = 0; pause < 2; pause++)
        {
            GlobalGameState.ChangeState(GameState.RacingPaused);
            Engine.Run(0.5f);
            Assert.Equal(CameraPanelType.None, hud.activePanel);
            GlobalGameState.ChangeState(GameState.Racing);
            Engine.Run(0.5f);
            Assert.Equal(CameraPanelType.MidRace, hud.activePanel);
        }
        var tags = hud.GetComponentsInChildren<RaceCarWidget>(true);
        Assert.Equal(others.OrderBy(c => c.GetInstanceID()), tags.Select(t => t.trackedRaceCar).OrderBy(c => c.GetInstanceID()));
        Assert.Equal(others.Count, hud.GetComponentsInChildren<RearIndicatorIcon>(true).Length);
        Assert.Equal(10, hud.GetComponentsInChildren<RacePointsEarnedContainer>(true).Length);

        var prompt = hud.GetComponentInChildren<TutorialWidget>().paintPromptContainer;
        pad.SetControl(InputControlType.Action1, 1f);
        Engine.Run(0.5f);
        Assert.True(car.painting.isCurrentlyPainting);
        pad.SetControl(InputControlType.Action1, 0f);
        bool prompted = false;
        for (float t = 0f; t < TrailsSettings.ui.idleTimeBeforePaintTutorialPromptIsShown + 1f && !prompted; t += Time.deltaTime)
        {
            Engine.Step();
            prompted = prompt.alpha > 0f;
        }
        Assert.True(prompted);
    }

    // The restarted race (the pause screen's restart) has a new HUD; points banked in it show there, and the HUD of the
    // race before, gone with its car, hears nothing more from the player.
    [Fact]
    public void ARestartedRaceShowsItsBankedPointsOnTheNewHud()
    {
        ToRace(1);
        var first = ChaseCamera.chaseCameras[0];
        RaceController.isRestartingRace = true;
        GlobalGameState.ChangeState(GameState.LoadingStartLoadingToBackend);
        Engine.Run(10f + TrailsSettings.ui.preRaceIntroDuration + TrailsSettings.ui.preRaceCountdownDuration);
        Assert.Equal(GameState.Racing, GlobalGameState.current);
        Assert.False(first);
        var car = Assert.Single(ChaseCamera.chaseCameras).targetRaceCar;

        pad.SetControl(InputControlType.RightTrigger, 1f);
        car.boosting.doForcedBoost(BoostLevel.Level1, 1f);
        Engine.Run(1f);
        pad.SetControl(InputControlType.RightTrigger, 0f);
        Assert.True(Engine.RunUntil(() => car.playerController.state.totalBankedPoints > 0, 5f));
        Engine.Run(0.2f);
        Assert.True(Shows("PointsLabel", car.playerController.state.totalBankedPoints + " PTS"));
    }

    // The intro and the countdown ran their animators at the speed that fits the clip to the state's length; the camera
    // follows behind the car, the right stick swings it round, painting pulls it back to the strategy view; a stagger
    // tints and desaturates the vignette for as long as it lasts.
    [Fact]
    public void TheCameraIntroFollowOrbitStrategyViewAndStagger()
    {
        ToRace(1);
        var camera = ChaseCamera.chaseCameras[0];
        Assert.Equal(camera.introAnimationClip.length / TrailsSettings.ui.preRaceIntroDuration, camera.worldCameraAnimationOffset.GetFloat("IntroSpeed"));
        var countdown = camera.GetComponentInChildren<CountdownCameraPanel>(true);
        Assert.Equal(countdown.countdownAnimationClip.length / TrailsSettings.ui.preRaceCountdownDuration, countdown.animator.GetFloat("CountdownSpeed"));

        var car = camera.targetRaceCar;
        var world = camera.chaseCameraWorld.worldCamera;
        float Behind() => Vector3.Dot(car.transform.forward, car.transform.position - world.transform.position);
        pad.SetControl(InputControlType.RightTrigger, 1f);
        Engine.Run(1f);
        float following = Behind();
        Assert.True(following > 0f);
        pad.SetControl(InputControlType.RightStickRight, 1f);
        Engine.Run(0.3f);
        Assert.Equal(TrailsSettings.chaseCamera.orbitCameraFieldOfView, world.fieldOfView);
        Assert.True(Behind() < following * 0.5f);
        pad.SetControl(InputControlType.RightStickRight, 0f);
        pad.SetControl(InputControlType.Action1, 1f);
        Engine.Run(1.5f);
        Assert.True(car.painting.isCurrentlyPainting);
        Assert.Equal(TrailsSettings.chaseCamera.strategyCameraFieldOfView, world.fieldOfView, 0);
        pad.SetControl(InputControlType.Action1, 0f);
        pad.SetControl(InputControlType.RightTrigger, 0f);

        var lens = camera.chaseCameraWorld.worldCamera.GetComponent<Calnelia.ScreenEffects.TrailsAberrations>();
        float desaturate = lens.vignette.desaturate;
        camera.targetRaceCar.stagger.DoStagger(Color.red);
        Engine.Run(1f);
        Assert.True(camera.targetRaceCar.stagger.isCurrentlyStaggered);
        Assert.Equal(TrailsSettings.chaseCamera.staggerVignetteDesaturate, lens.vignette.desaturate, 2);
        Assert.Equal(TrailsSettings.chaseCamera.staggerVignetteBlur, lens.vignette.blur, 2);
        Engine.Run(5f);
        Assert.False(camera.targetRaceCar.stagger.isCurrentlyStaggered);
        Assert.Equal(desaturate, lens.vignette.desaturate, 2);
    }

    // In the race the listener rides the chase camera, the race music plays, the car's channels are up, the engine loop
    // rises in pitch with the car's speed, and a level-up to a full top boost plays the max boost sound at its config's
    // volume scaled by the player's sound effects volume; paused, the car's channels fade out.
    [Fact]
    public void TheRaceSoundsFollowTheCarTheBoostAndTheState()
    {
        ToRace(1);
        var camera = ChaseCamera.chaseCameras[0];
        var car = camera.targetRaceCar;
        var engine = car.GetComponentInChildren<RaceCarAudioManager>().audioEngine;
        var mixer = AudioListenerHelper.instance.globalMixer;
        Assert.Equal(camera.chaseCameraWorld.worldCamera.transform.position, AudioListenerHelper.instance.transform.position);
        Assert.True(MusicController.instance.audioSource.isPlaying);
        Assert.Same(MusicController.instance.trackToPlay.audioFile, MusicController.instance.audioSource.clip);
        mixer.GetFloat("RaceCarEngineVolume", out float engineVolume);
        Assert.True(engineVolume > -1f);

        var firstGear = engine.loops[engine.kFirstGear];
        float restingPitch = firstGear.pitch;
        pad.SetControl(InputControlType.RightTrigger, 1f);
        Engine.Run(1f);
        Assert.True(firstGear.isPlaying);
        Assert.True(firstGear.pitch > restingPitch);

        var max = TrailsSettings.raceCarAudio.boostLevelMax;
        max.minVolume = 0.6f;
        EffectManager.instance.SetGlobalSFXVolume(0.5f);
        TrailsSettings.raceCarBoost.boostLevelUpInitialProgress = 0.95f;
        car.boosting.doForcedBoost(BoostLevel.Level3, 1f);
        var played = Object.FindObjectsOfType<Effect>().Single(e => e.config == max && e.isPlaying);
        Assert.Equal(0.3f, played.GetComponent<AudioSource>().volume, 3);
        // Once that one-shot is over and back in its pool, the same effect made again for a caller to stop stays the caller's.
        Assert.True(Engine.RunUntil(() => !played.isAllocated, 10f));
        var again = Effect.Create(max, null, Vector3.zero, Quaternion.identity, car);
        Assert.Same(played, again.effect);
        again.Play();
        again.Stop();
        Engine.Run(0.5f);
        Assert.True(again.IsValid());

        GlobalGameState.ChangeState(GameState.RacingPaused);
        Engine.Run(2f);
        mixer.GetFloat("RaceCarEngineVolume", out engineVolume);
        Assert.True(engineVolume < -70f);
    }

    // The paint attack prompt shows after the idle time and an attack puts it off for that time again.
    [Fact]
    public void APaintAttackHidesThePaintAttackPromptForTheIdleTime()
    {
        ToRace(1);
        var tutorial = Object.FindObjectOfType<TutorialWidget>();
        Assert.True(Engine.RunUntil(() => tutorial.paintAttackPromptContainer.alpha > 0f, TrailsSettings.ui.idleTimeBeforePaintAttackTutorialPromptIsShown + 1f));
        var car = Assert.Single(ChaseCamera.chaseCameras).targetRaceCar;
        Tap(pad, InputControlType.Action4);
        Assert.True(car.painting.currentPaintRemaining < 1f);
        Assert.True(Engine.RunUntil(() => car.painting.currentPaintRemaining >= 1f, 15f));
        Assert.False(Engine.RunUntil(() => tutorial.paintAttackPromptContainer.alpha > 0f, 2f));
    }

    // At the lowest quality level the chase camera keeps bloom (its own flag is on) and drops motion blur.
    [Fact]
    public void TheChaseCameraSwitchesEachEffectByItsOwnQualityFlag()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        QualityManager.selectedStandaloneQualityLevel = UserSelectedQualityLevel.RunsTheBest;
        var camera = Object.Instantiate(TrailsSettings.chaseCamera.chaseCameraPrefab);
        Engine.Run(0.1f);
        var quality = QualityManager.currentQuality;
        Assert.True(quality.fxBloom && !quality.fxMotionBlur);
        var world = camera.chaseCameraWorld.worldCamera;
        Assert.True(world.GetComponent<UnityStandardAssets.CinematicEffects.Bloom>().enabled);
        Assert.False(world.GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>().enabled);
        Assert.Equal(quality.farClipPlane, world.farClipPlane);
    }

    // A quality forced from the debug methods is the one applied, over the level chosen in the options.
    [Fact]
    public void AForcedQualityIsAppliedOverTheChosenLevel()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        QualityManager.ForceStandaloneRunsTheBestFullscreenQuality();
        Engine.Run(0.1f);
        Assert.Equal("StandaloneRunsTheBestQualityFullscreen", QualityManager.currentQuality.name);
    }
}
