// The game's shared core: TrailsSettings and the settings read from Assets/, the global state predicates, the
// content lookups of GameSettings, and the save kept through the platform layer.
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test builds on whatever the shared GameTest base and the Engine helper provide. The first
/// assertion expects the static settings accessors to be empty before the TrailsSettings scene is
/// loaded.
/// </summary>
public class CoreTests : GameTest
{
    [Fact]
    public void TrailsSettingsServesTheAssetsAndFinishesItsSetupWhenTheStarterIsDestroyed()
    {
        Assert.Null(TrailsSettings.game);
        // The TrailsSettings scene is loaded additively, so any scenes already open stay loaded;
        // from then on the game, ui and raceCarAI accessors return the asset values checked below.
        SceneManager.LoadScene("TrailsSettings", LoadSceneMode.Additive);
        Assert.Equal(3u, TrailsSettings.game.defaultNumOfLaps);
        Assert.Equal(30f, TrailsSettings.ui.timeBeforeLoadingScreenStalls);
        Assert.NotNull(TrailsSettings.raceCarAI.behaviourTree);

        int loaded = 0;
        // The listener counts how many times OnSettingsDidLoad fires, so the assertion can require
        // exactly one load rather than just some load.
        TrailsSettings.OnSettingsDidLoad.AddListener(() => loaded++);
        var starter = new GameObject("EntryPoint").AddComponent<FrontendWorldCamera>();
        starter.StartCoroutine(TrailsSettings.instance.DoEarlySetup());
        // The object that started the setup coroutine is destroyed in the same frame. After a
        // simulated second, the load event must still have fired once.
        Object.Destroy(starter.gameObject);
        Engine.Run(1f);
        Assert.Equal(1, loaded);

        // Destroying the settings object clears the static accessors again, but only after a frame
        // has been stepped.
        Object.Destroy(TrailsSettings.instance.gameObject);
        Engine.Step();
        Assert.Null(TrailsSettings.game);
    }

    [Theory]
    [InlineData(GameState.StartupStartLoadingToFirstScreen, true, false, false, false)]
    [InlineData(GameState.TitleScreen, false, false, true, false)]
    [InlineData(GameState.LobbyCharacterSelect, false, true, true, false)]
    [InlineData(GameState.AlertFrontend, false, true, true, false)]
    [InlineData(GameState.LoadingStartLoadingToBackend, true, false, false, false)]
    [InlineData(GameState.RacingTrackIntro, false, false, false, true)]
    [InlineData(GameState.RacingPaused, false, false, false, true)]
    [InlineData(GameState.LevelUpScreen, false, false, false, true)]
    [InlineData(GameState.LoadingToNextTournamentTrack, true, false, false, false)]
    [InlineData(GameState.LoadingStartUnloadingToTitleScreen, true, false, false, false)]
    [InlineData(GameState.AlertBackend, false, false, false, false)]
    public void StatesFallInTheRangesTheirCallersExpect(GameState state, bool loading, bool lobby, bool frontend, bool backend)
    {
        Assert.Equal(loading, GlobalGameState.IsLoadingState(state));
        Assert.Equal(lobby, GlobalGameState.IsLobbyState(state));
        Assert.Equal(frontend, GlobalGameState.IsFrontendState(state));
        Assert.Equal(backend, GlobalGameState.IsBackendState(state));
        // Racing is defined as frontend or backend. For example, TitleScreen counts as racing
        // because it is a frontend state, while AlertBackend is none of the four and so is not
        // racing.
        Assert.Equal(frontend || backend, GlobalGameState.IsRacingState(state));
    }

    [Fact]
    public void ContentIsFoundByGuidAndByHashAndEveryPairedTeamIsKnown()
    {
        SceneManager.LoadScene("TrailsSettings", LoadSceneMode.Additive);
        var game = TrailsSettings.game;

        Assert.Equal("CanyonRun", game.getTrackFromGUID("track_canyonrun").name);
        // The stable hash of the same GUID string must lead to the very same instance that the
        // GUID lookup returns, not an equal copy.
        Assert.Same(game.getTrackFromGUID("track_canyonrun"), game.getTrackFromHashCode("track_canyonrun".GetStableHashCode()));
        Assert.Equal("RaceModeAllVsAll", game.getRaceModeFromGUID("mode_allvsall").name);
        Assert.Same(game.raceModes[0], game.getRaceModeFromHashCode(game.raceModes[0].GUID.GetStableHashCode()));
        // Every team in every three-team pairing must be reachable through the hash of its own
        // GUID.
        foreach (var pairing in game.teamSettingsPairings3Teams)
            foreach (var team in new[] { pairing.team0, pairing.team1, pairing.team2 })
                Assert.Same(team, game.getTeamSettingsWithHashCode(team.GUID.GetStableHashCode()));
        // An unknown GUID gives null rather than an exception.
        Assert.Null(game.getTrackFromGUID("no_such_track"));
    }

    [Fact]
    public void ASaveWrittenThroughThePlatformIsReadBackAfterARestart()
    {
        var player = JoinPlayer();
        Assert.NotNull(player.saveData.saveGameData);
        player.saveData.writeCrossPlatformPlayType(CrossPlatformPlayType.EnabledAgainstAll);

        // Reset, clearing statics in the game assembly, and registering the scenes again stand in
        // for a restart. Only what went through the platform save can survive it.
        Engine.Reset();
        Engine.ResetStatics(typeof(TrailsPlayerController).Assembly);
        Scenes.Register();
        player = JoinPlayer();
        // The trailing 0 is the value returned when the key is absent, so a lost save would read 0
        // rather than the stored play type.
        Assert.Equal((uint)CrossPlatformPlayType.EnabledAgainstAll,
            player.saveData.saveGameData.getSavedDataForKeyAsUInt(TrailsSettings.saveGame.keyForCrossPlatformPlayType, 0));
    }

    static TrailsPlayerController JoinPlayer()
    {
        // Three scenes are loaded additively, and a frame is stepped so they start up before a
        // player controller is added for a new pad. The following simulated second gives the save
        // time to load.
        foreach (var scene in new[] { "PersistentObjects", "PlatformService", "TrailsSettings" })
            SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        Engine.Step();
        var player = TrailsPlayerController.addNewLocalPlayerControllerForDevice(new InputDevice("Pad 1"));
        Engine.Run(1f);
        return player;
    }
}
