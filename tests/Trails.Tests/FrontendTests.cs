// The frontend as a player meets it, driven through a pad: boot to the title, sign in to the main menu, the quit alert,
// the options with their volumes kept in the save, the credits, and the custom race setup.
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FrontendTests : GameTest
{
    InputDevice pad;

    void Boot()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
    }

    void SignIn()
    {
        Boot();
        Tap(InputControlType.Action1);
        Engine.Run(3f);
    }

    void Tap(InputControlType control)
    {
        if (pad == null)
        {
            pad = new InputDevice("Pad 1");
            InputManager.AttachDevice(pad);
        }
        pad.SetControl(control, 1f);
        Engine.Step();
        pad.SetControl(control, 0f);
        Engine.Step();
    }

    // Taps a control n times, then lets the screen settle.
    void Tap(InputControlType control, int n)
    {
        for (int i = 0; i < n; i++) Tap(control);
        Engine.Run(1f);
    }

    static bool Shows(string text) => Commands.VisibleTexts().Any(t => t.EndsWith(": " + text));

    static T ScreenOf<T>(UIScreen screen) where T : UIScreenBase => UIScreenManager.getScreen<T>(screen);

    [Fact]
    public void TheGameBootsToTheTitleScreen()
    {
        Boot();
        Assert.Equal(GameState.TitleScreen, GlobalGameState.current);
        Assert.Equal(UIScreen.TitleScreen, UIScreenManager.activeScreen);
        Assert.True(Shows("Press <sprite=1> to start"));
        Assert.True(Shows("All rights reserved."));
    }

    [Fact]
    public void APressOnTheTitleSignsThePadInAndOpensTheMainMenu()
    {
        SignIn();
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        var player = TrailsPlayerController.GetPlayerControllerWithUIControl();
        Assert.NotNull(player);
        Assert.NotNull(player.saveData.saveGameData);
        Assert.True(Shows("Story Mode"));
        Assert.True(Shows("Options"));
        Assert.True(Shows("Quit"));
        Assert.Same(ScreenOf<MainMenuScreen>(UIScreen.MainMenuScreen).tournamentModeButton.gameObject,
            PersistentObjects.eventSystem.currentSelectedGameObject);
    }

    [Fact]
    public void QuitAsksFirstAndQuitsOnYesAndBackStaysInTheMenu()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 4);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.AlertFrontend, GlobalGameState.current);
        Assert.True(Shows("Are you sure you want to quit?"));
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        Assert.False(Engine.quitRequested);

        Tap(InputControlType.DPadDown, 4);
        Tap(InputControlType.Action1, 1);
        Tap(InputControlType.DPadLeft, 1);
        Tap(InputControlType.Action1, 1);
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void OptionsChangeTheVolumesAndKeepThemInTheSave()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 3);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.Options, GlobalGameState.current);
        var options = ScreenOf<OptionsScreen>(UIScreen.OptionsScreen);
        Assert.Equal(5, options.sfxVolumeSlider.currentlySelectedContentIndex);
        Assert.Equal(5, options.musicVolumeSlider.currentlySelectedContentIndex);

        // Down to the music volume (resolution, quality, window, sound effects, music), then two steps right.
        Tap(InputControlType.DPadDown, 4);
        Tap(InputControlType.DPadRight, 2);
        Assert.Equal(7, options.musicVolumeSlider.currentlySelectedContentIndex);
        Assert.Equal(0.7f, MusicController.instance.musicVolume, 3);

        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        var save = TrailsPlayerController.GetPlayerControllerWithUIControl().saveData.saveGameData;
        Assert.Equal(7u, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForMusicVolume, 0));
        Assert.Equal(5u, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForSfxVolume, 0));
    }

    [Fact]
    public void TheCreditsOpenFromOptionsAndGoBackToThem()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 3);
        Tap(InputControlType.Action1, 1);
        // Past the seven option rows to the credits button.
        Tap(InputControlType.DPadDown, 7);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.Credits, GlobalGameState.current);
        Assert.Equal(UIScreen.CreditsScreen, UIScreenManager.activeScreen);
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.Options, GlobalGameState.current);
    }

    [Fact]
    public void TheCustomRaceSetupTakesTheChosenLapsOnToCharacterSelect()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.Action1, 1);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.CustomRaceSetup, GlobalGameState.current);
        Assert.Equal(1, CharacterSelectScreen.numOfExpectedLocalPlayers);
        var setup = ScreenOf<CustomRaceSetupScreen>(UIScreen.CustomRaceSetupScreen);
        Assert.Equal(TrailsSettings.game.defaultNumOfLaps, setup.numOfLaps);
        Assert.True(Shows("Laps"));

        // Down to the laps (track, direction, mode, laps), two more laps, and on.
        Tap(InputControlType.DPadDown, 3);
        Tap(InputControlType.DPadRight, 2);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        Assert.Equal(TrailsSettings.game.defaultNumOfLaps + 2, setup.numOfLaps);
        Assert.False(setup.isInfiniteRace);
        Assert.Same(TrailsSettings.game.raceModes[0], setup.raceMode);
    }
}
