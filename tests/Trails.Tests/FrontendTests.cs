// The frontend as a player meets it, driven through a pad: boot to the title, sign in to the main menu, the quit alert,
// the options with their volumes, quality and resolution (kept or reverted) in the save, the credits, and the custom race setup.
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test drives the game through a virtual pad that is created on first use, stepping the
/// engine by hand between presses so that every assertion sees the state that a real player's
/// inputs would leave behind.
/// </summary>
public class FrontendTests : GameTest
{
    /// <summary>
    /// Null until the first Tap. It is then attached once and reused by every later single-pad tap,
    /// and it serves as the first player's pad in the two-pad tests. Tests that restart the engine
    /// set it back to null so that the next Tap attaches a fresh device.
    /// </summary>
    InputDevice pad;

    /// <summary>
    /// Boot runs ten seconds of game time after loading the Start scene. Tests that check the
    /// title, or that tap right after booting, rely on it being reached by then.
    /// </summary>
    void Boot()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
    }

    /// <summary>
    /// The Action1 tap on the title is what creates and attaches the pad, so that pad is the one
    /// signed in and given UI control. The three seconds after it let the main menu open before the
    /// next input.
    /// </summary>
    void SignIn()
    {
        Boot();
        Tap(InputControlType.Action1);
        Engine.Run(3f);
    }

    /// <summary>
    /// One press is the control at full value for exactly one engine step, then released for one
    /// step. It does not wait for screen transitions, so callers that need the screen to settle use
    /// the counted overload.
    /// </summary>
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
        // Each tap costs two steps, and the one-second settle runs once at the end. With n of 1
        // this is a single press followed by a pause, which is how most menu moves here are made.
        for (int i = 0; i < n; i++) Tap(control);
        Engine.Run(1f);
    }

    /// <summary>
    /// Only the tail after ": " is compared. A visible string that contains the text somewhere
    /// else, or that has no colon-space before it, does not count as shown.
    /// </summary>
    static bool Shows(string text) => Commands.VisibleTexts().Any(t => t.EndsWith(": " + text));

    static T ScreenOf<T>(UIScreen screen) where T : UIScreenBase => UIScreenManager.getScreen<T>(screen);

    [Fact]
    public void TheGameBootsToTheTitleScreen()
    {
        // Nothing is tapped, so no pad is attached yet and the game should still be waiting on the
        // title.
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
        Assert.True(MusicController.instance.audioSource.volume > 0f);
        // Later tests count their DPadDown taps from this focused button: one to the custom race,
        // three to the options and four to quit.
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
        // Action2 answers the alert with a back press. It returns to the main menu without setting
        // quitRequested.
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        Assert.False(Engine.quitRequested);

        Tap(InputControlType.DPadDown, 4);
        Tap(InputControlType.Action1, 1);
        // DPadLeft moves the alert's focus before Action1 confirms. Only this path ends with
        // quitRequested set.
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
        // A fresh save starts both volume sliders at index 5.
        Assert.Equal(5, options.sfxVolumeSlider.currentlySelectedContentIndex);
        Assert.Equal(5, options.musicVolumeSlider.currentlySelectedContentIndex);

        // Down to the music volume (resolution, quality, window, sound effects, music), then two steps right.
        Tap(InputControlType.DPadDown, 4);
        Tap(InputControlType.DPadRight, 2);
        // Each slider step is a tenth of full volume: from index 5, two rights give index 7 and a
        // music volume of 0.7.
        Assert.Equal(7, options.musicVolumeSlider.currentlySelectedContentIndex);
        Assert.Equal(0.7f, MusicController.instance.musicVolume, 3);
        // One row down, cross-platform play, not yet set, is turned on for all platforms.
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.DPadRight, 1);

        // The save is read only after backing out of the options. The untouched sound-effects
        // volume is still stored, at its starting index of 5.
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        var save = TrailsPlayerController.GetPlayerControllerWithUIControl().saveData.saveGameData;
        Assert.Equal((uint)CrossPlatformPlayType.EnabledAgainstAll, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForCrossPlatformPlayType, 0));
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
        // The credits show the whole trail at once: main menu, options and credits.
        Assert.True(Shows("Main Menu") && Shows("Options") && Shows("Credits"));
        // Back from the credits lands on the options, one level up, not on the main menu.
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.Options, GlobalGameState.current);
    }

    [Fact]
    public void TheCustomRaceSetupTakesTheChosenLapsOnToCharacterSelect()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.Action1, 1);
        // The second Action1 confirms the player-count choice as it comes, which is one local
        // player. ToCharacterSelectForTwo taps DPadRight first to make it two.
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
        // The two right taps on the laps row add one lap each, so the race takes the default plus
        // 2.
        Assert.Equal(TrailsSettings.game.defaultNumOfLaps + 2, setup.numOfLaps);
        Assert.False(setup.isInfiniteRace);
        Assert.Same(TrailsSettings.game.raceModes[0], setup.raceMode);
    }

    // Main menu to character select for two local players: custom race, "2 players", the setup confirmed.
    InputDevice ToCharacterSelectForTwo()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.Action1, 1);
        // DPadRight moves the player count from one to two before Action1 confirms it.
        Tap(InputControlType.DPadRight, 1);
        Tap(InputControlType.Action1, 1);
        Tap(InputControlType.Action1, 1);
        // The second pad is attached but has not pressed anything yet, so only the first pad's
        // player is a local player when this returns.
        var second = new InputDevice("Pad 2");
        InputManager.AttachDevice(second);
        return second;
    }

    /// <summary>
    /// Unlike the pad overloads, this presses a given device, so the two players' inputs stay
    /// apart. It creates nothing, and it waits half a second after the release so that each press's
    /// effect on the character select has played out before the next one.
    /// </summary>
    void Tap(InputDevice device, InputControlType control)
    {
        device.SetControl(control, 1f);
        Engine.Step();
        device.SetControl(control, 0f);
        Engine.Run(0.5f);
    }

    [Fact]
    public void TwoPadsJoinPickTheirCharactersAndTeamsAndConfirmTheRace()
    {
        var second = ToCharacterSelectForTwo();
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        Assert.Equal(UIScreen.CharacterSelectScreen, UIScreenManager.activeScreen);
        Assert.Equal(2, CharacterSelectScreen.numOfExpectedLocalPlayers);
        Assert.Single(TrailsPlayerController.localHumanPlayerControllers);

        // A press on an unjoined pad adds a new local player after the existing one, which is why
        // index 1 is the player who joined.
        Tap(second, InputControlType.Action1);
        Assert.Equal(2, TrailsPlayerController.localHumanPlayerControllers.Count);
        var first = TrailsPlayerController.localHumanPlayerControllers[0];
        var joined = TrailsPlayerController.localHumanPlayerControllers[1];
        Assert.Same(second, joined.input.inputDevice);

        // The first pad takes the first character and confirms, then backs out of the confirmation and confirms again.
        var characters = TrailsSettings.game.characterProfiles;
        // As many left taps as there are characters is enough to cover the list from any starting
        // character. The assert checks that the selection ends on the first character.
        for (int i = 0; i < characters.Length; i++) Tap(pad, InputControlType.DPadLeft);
        Assert.Equal(characters[0].GUID, first.state.characterGUID);
        Tap(pad, InputControlType.Action1);
        Tap(pad, InputControlType.Action2);
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        Tap(pad, InputControlType.Action1);

        // The second takes the last character, changes team where the mode has teams, and confirms: the race loads.
        for (int i = 0; i < characters.Length; i++) Tap(second, InputControlType.DPadRight);
        Assert.Equal(characters[characters.Length - 1].GUID, joined.state.characterGUID);
        var mode = ScreenOf<CustomRaceSetupScreen>(UIScreen.CustomRaceSetupScreen).raceMode;
        Assert.Equal(2, mode.numOfTeams);
        int team = joined.state.teamIndex;
        // Action3 switches team. With the mode's two teams, 1 - team flips index 0 to 1 and 1 to
        // 0.
        Tap(second, InputControlType.Action3);
        Assert.Equal(1 - team, joined.state.teamIndex);
        Tap(second, InputControlType.Action1);
        // The character select waits this pause after the last confirmation before moving on. The
        // extra 0.1 s is a margin past it.
        Engine.Run(TrailsSettings.ui.characterSelectPauseBeforeProceed + 0.1f);
        // The comparison relies on the order of the GameState values: any loading or later state
        // passes.
        Assert.True(GlobalGameState.current >= GameState.LoadingStartLoadingToBackend);
        Assert.Same(mode, RaceController.instance.state.raceMode);
    }

    [Fact]
    public void CharacterSelectWaitsForEveryExpectedPlayerAndCancelLeavesThenBacksOut()
    {
        var second = ToCharacterSelectForTwo();
        // Confirmed alone while two are expected: the screen waits for the second player.
        Tap(pad, InputControlType.Action1);
        // Even after the full pause, one confirmed player out of two expected does not start the
        // race.
        Engine.Run(TrailsSettings.ui.characterSelectPauseBeforeProceed + 0.1f);
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        // The first pad backs out of its confirmation here, so the later Action2 on this pad
        // leaves the screen instead.
        Tap(pad, InputControlType.Action2);
        Tap(second, InputControlType.Action1);
        Assert.Equal(2, TrailsPlayerController.localHumanPlayerControllers.Count);
        // Action2 from a joined player who has not confirmed removes that player. The extra step
        // lets the removal show in the list before the count is checked.
        Tap(second, InputControlType.Action2);
        Engine.Step();
        Assert.Single(TrailsPlayerController.localHumanPlayerControllers);
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        // With the first pad unconfirmed, its Action2 backs out of the character select to the
        // setup.
        Tap(pad, InputControlType.Action2);
        Assert.Equal(GameState.CustomRaceSetup, GlobalGameState.current);
    }

    [Fact]
    public void AConfirmedRaceLoadsToTheTrackIntro()
    {
        SignIn();
        // Custom race for one player, the setup as it comes, the character as it comes, confirmed.
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.Action1, 1);
        Tap(InputControlType.Action1, 1);
        // The three Action1 taps choose the custom race, keep one player and confirm the setup as
        // it comes.
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        Tap(InputControlType.Action1, 1);
        // Ten seconds covers loading the track and reaching its intro.
        Engine.Run(10f);
        Assert.Equal(GameState.RacingTrackIntro, GlobalGameState.current);
        Assert.Equal(UIScreen.TrackIntroScreen, UIScreenManager.activeScreen);
        Assert.NotNull(TrackContainer.instance);
        Assert.True(TrackIntroCamera.instance.gameObject.activeSelf);
        Assert.Single(ChaseCamera.chaseCameras);
        // The car count matches the mode's maximum even though only one player joined.
        Assert.Equal(RaceController.instance.state.raceMode.maxNumOfCarsInGame, RaceCarService.Instance.raceCars.Count);
        Assert.True(Shows(StringUtility.getLocalisedString(TrackContainer.instance.trackSettings.displayName)));

        // Next, once it shows, starts the race's intro.
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.RacingPreRaceIntro, GlobalGameState.current);
    }

    [Fact]
    public void TheSavedVolumesApplyOnSignInAfterARestartWithoutOpeningOptions()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 3);
        Tap(InputControlType.Action1, 1);
        Tap(InputControlType.DPadDown, 3);
        // Three rows down from the resolution row is the sound-effects volume: two lefts take it
        // from 5 to 3, then one row down and two rights take the music volume from 5 to 7.
        Tap(InputControlType.DPadLeft, 2);
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.DPadRight, 2);
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);

        // The player started again on the same save.
        Engine.Reset();
        // Statics are cleared for the whole game assembly, found through DecalProjector, and the
        // scenes are registered again, so the second sign-in starts from nothing but the save. The
        // 0.7 and 0.3 checked below can only come from that save.
        Engine.ResetStatics(typeof(DecalProjector).Assembly);
        Scenes.Register();
        // The old pad belongs to the reset engine. Clearing it makes the next Tap attach a new
        // one.
        pad = null;
        SignIn();
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        Assert.Equal(0.7f, MusicController.instance.musicVolume, 3);
        Assert.Equal(0.3f, EffectManager.instance.globalSfxVolume, 3);
    }

    // Main menu to the options screen, the resolution row selected.
    OptionsScreen ToOptions()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 3);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.Options, GlobalGameState.current);
        return ScreenOf<OptionsScreen>(UIScreen.OptionsScreen);
    }

    /// <summary>
    /// Only the width and height of the current resolution are compared.
    /// </summary>
    static bool ScreenIs(int width, int height) => Screen.currentResolution.width == width && Screen.currentResolution.height == height;

    [Fact]
    public void SigningInLeavesTheScreenResolutionAsItWas()
    {
        SignIn();
        Assert.True(ScreenIs(1920, 1080));
        Assert.True(Screen.fullScreen);
    }

    [Fact]
    public void ANewResolutionNotConfirmedRevertsAfterTheTimeout()
    {
        var options = ToOptions();
        // Index 2 is the 1920 by 1080 starting resolution. One left tap selects 1600 by 900, and
        // Action2 applies it before asking for confirmation.
        Assert.Equal(2, options.screenResolutionSlider.currentlySelectedContentIndex);
        Tap(InputControlType.DPadLeft, 1);
        Tap(InputControlType.Action2, 1);
        Assert.True(ScreenIs(1600, 900));
        Assert.Equal(GameState.AlertFrontend, GlobalGameState.current);

        // Ten seconds with the prompt unanswered is enough for it to revert to 1920 by 1080 and
        // return to the options, and the save keeps the old width.
        Engine.Run(10f);
        Assert.True(ScreenIs(1920, 1080));
        Assert.Equal(GameState.Options, GlobalGameState.current);
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        var save = TrailsPlayerController.GetPlayerControllerWithUIControl().saveData.saveGameData;
        Assert.Equal(1920u, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionWidth, 0));
    }

    [Fact]
    public void ANewResolutionConfirmedIsKeptAndSaved()
    {
        ToOptions();
        Tap(InputControlType.DPadLeft, 1);
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.AlertFrontend, GlobalGameState.current);
        // DPadLeft moves the prompt's focus to the keep answer before Action1 confirms it.
        Tap(InputControlType.DPadLeft, 1);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        // The answered prompt's timer is stopped: the quit alert opened before it runs out stays, as does the resolution.
        Tap(InputControlType.DPadDown, 4);
        Tap(InputControlType.Action1, 1);
        Assert.True(Shows("Are you sure you want to quit?"));
        // Eleven seconds is longer than the revert wait in the test above. The quit alert still
        // being open shows that no leftover timer closed it.
        Engine.Run(11f);
        Assert.Equal(GameState.AlertFrontend, GlobalGameState.current);
        Assert.True(ScreenIs(1600, 900));
        var save = TrailsPlayerController.GetPlayerControllerWithUIControl().saveData.saveGameData;
        Assert.Equal(1600u, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionWidth, 0));
        Assert.Equal(900u, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionHeight, 0));

        // The player started again on the same save keeps it.
        Engine.Reset();
        Engine.ResetStatics(typeof(DecalProjector).Assembly);
        Scenes.Register();
        pad = null;
        SignIn();
        Assert.True(ScreenIs(1600, 900));
        save = TrailsPlayerController.GetPlayerControllerWithUIControl().saveData.saveGameData;
        Assert.Equal(1600u, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForScreenResolutionWidth, 0));
    }

    [Fact]
    public void OptionsChangeTheGraphicsQualityAndKeepItInTheSave()
    {
        var options = ToOptions();
        // A fresh save starts at LooksTheBest. The resolution row is selected, so one tap down
        // reaches the quality row, and one left gives Balanced.
        Assert.Equal((int)UserSelectedQualityLevel.LooksTheBest, options.graphicsQualitySlider.currentlySelectedContentIndex);
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.DPadLeft, 1);
        Tap(InputControlType.Action2, 1);
        Assert.Equal(GameState.MainMenu, GlobalGameState.current);
        Assert.Equal(UserSelectedQualityLevel.Balanced, QualityManager.selectedStandaloneQualityLevel);
        var save = TrailsPlayerController.GetPlayerControllerWithUIControl().saveData.saveGameData;
        // The second argument, 9, is not the stored value, so the assert passes only if Balanced
        // was written to the save.
        Assert.Equal((uint)UserSelectedQualityLevel.Balanced, save.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForGraphicsQuality, 9));
        Assert.True(ScreenIs(1920, 1080));
    }

    [Fact]
    public void TheCustomRaceSetupTakesTrackModeDirectionAndAIDifficultyToTheRace()
    {
        SignIn();
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.Action1, 1);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.CustomRaceSetup, GlobalGameState.current);
        var tracks = TrailsSettings.game.allTracks;
        Assert.True(tracks.Count > 1);

        // The last track (right past its end), backwards mirrored, the second mode, laps as they come, hard AI.
        Tap(InputControlType.DPadLeft, tracks.Count);
        Tap(InputControlType.DPadRight, tracks.Count + 1);
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.DPadRight, 3);
        Tap(InputControlType.DPadDown, 1);
        Tap(InputControlType.DPadRight, 1);
        Tap(InputControlType.DPadDown, 2);
        Tap(InputControlType.DPadRight, 1);
        Tap(InputControlType.Action1, 1);
        Assert.Equal(GameState.CustomRaceCharacterSelect, GlobalGameState.current);
        Tap(InputControlType.Action1, 1);
        // The race state is read after the proceed pause, when the setup's choices have been
        // handed to RaceController.
        Engine.Run(TrailsSettings.ui.characterSelectPauseBeforeProceed + 0.1f);

        var state = RaceController.instance.state;
        Assert.Same(tracks[tracks.Count - 1], state.track);
        Assert.True(state.isMirrorModeEnabled);
        Assert.True(state.isReverseModeEnabled);
        Assert.Same(TrailsSettings.game.raceModes[1], state.raceMode);
        Assert.Equal(TrailsSettings.game.defaultNumOfLaps, state.numOfLaps);
        // Picking a difficulty leaves the AI enabled, with Hard as its level.
        Assert.False(state.isAIDisabled);
        Assert.Equal(RubberBandingSettings.AIDifficulty.Hard, state.aiDifficulty);
    }
}
