// The race's HUD as a player meets it: the chase cameras with their panels and widgets from a race loaded through the
// frontend, split screen, the points feed, and the camera, quality and sound slips mended on the way.
using System.Linq;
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

    [Fact]
    public void TheRaceHudShowsTheCarsLapPositionBoostAndPoints()
    {
        ToRace(1);
        var camera = Assert.Single(ChaseCamera.chaseCameras);
        var car = camera.targetRaceCar;
        var state = car.playerController.state;
        Assert.Same(TrailsPlayerController.localHumanPlayerControllers[0].raceCar, car);
        Assert.True(Shows("LapLabel", "1<size=-20>/" + RaceController.instance.state.numOfLaps + "</size>"));
        uint place = state.currentRacePosition + 1;
        Assert.True(Shows("RacePositionText", place + "<size=-10>" + StringUtility.getNumberWithOrdinal((int)place) + "</size>"));
        Assert.True(Shows("PointsLabel", state.totalBankedPoints + " PTS"));

        // A boost at the top level, full: the widget says so.
        car.boosting.doForcedBoost(BoostLevel.Level3, 2f);
        Engine.Run(0.5f);
        Assert.True(Shows("BoostLevelLabel", "MAX BOOST"));
    }
}
