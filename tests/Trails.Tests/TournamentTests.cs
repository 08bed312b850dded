// The tournament career as a player meets it, driven through a pad: a chapter of two races from the main menu through
// story, objectives, races and saved tokens to the next chapter's unlock; the condensed tutorial; retry and give-up;
// the unlock rule. The races are cut short: the player's car crosses the line as often as the race needs at once.
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TournamentTests : GameTest
{
    InputDevice pad;
    readonly List<GameState> seen = new List<GameState>();

    void Tap(InputControlType control, float settle = 1f)
    {
        pad.SetControl(control, 1f);
        Engine.Step();
        pad.SetControl(control, 0f);
        Engine.Step();
        Engine.Run(settle);
    }

    static bool RunUntil(GameState state, float seconds) => Engine.RunUntil(() => GlobalGameState.current == state, seconds);

    static T ScreenOf<T>(UIScreen screen) where T : UIScreenBase => UIScreenManager.getScreen<T>(screen);

    static TrailsPlayerSaveData SaveData => TrailsPlayerController.GetPrimaryPlayerController().saveData;

    static uint Saved(int chapter, uint race, uint target) =>
        SaveData.saveGameData.getSavedDataForKeyAsUInt(SaveData.getKeyForTournamentSave(TrailsSettings.game.tournaments[chapter], race, target));

    // An objective won on an earlier visit.
    static void Won(int chapter, uint race, uint target) =>
        SaveData.saveGameData.setSavedDataForKeyAsUInt(SaveData.getKeyForTournamentSave(TrailsSettings.game.tournaments[chapter], race, target), 1, WriteMode.AlwaysOverwrite);

    static int Playing(EffectConfig config) => Object.FindObjectsOfType<Effect>().Count(e => e.isAllocated && e.config == config);

    static bool[] Judged()
    {
        var race = TournamentController.instance.currentRaceEvent;
        return new[] { (race.victoryCondition0, race.victoryCondition0TargetValue), (race.victoryCondition1, race.victoryCondition1TargetValue),
            (race.victoryCondition2, race.victoryCondition2TargetValue) }
            .Select(t => TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition(t.Item1, t.Item2)).ToArray();
    }

    void SignIn()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        pad = new InputDevice("Pad 1");
        InputManager.AttachDevice(pad);
        Tap(InputControlType.Action1, 2f);
        GlobalGameState.OnStateChanged.AddListener(() => seen.Add(GlobalGameState.current));
    }

    // Next through the story lines shown in the given state: one press ends the typing, the next goes on.
    void ThroughDialogue(GameState state)
    {
        for (int i = 0; i < 8 && GlobalGameState.current == state; i++) Tap(InputControlType.Action1, 0.5f);
    }

    // From the track intro through the story and the objectives to the start.
    void ToRacing()
    {
        Assert.True(RunUntil(GameState.RacingTrackIntro, 15f));
        Engine.Run(TrailsSettings.ui.minimumTimeTrackIntroIsVisibleFor + 0.5f);
        Tap(InputControlType.Action1, 0.5f);
        ThroughDialogue(GameState.TournamentPreRaceDialogue);
        Assert.Equal(GameState.TournamentPreRaceTarget, GlobalGameState.current);
        Tap(InputControlType.Action1);
        Assert.True(RunUntil(GameState.Racing, 10f));
    }

    static void CrossTheLineToTheFinish(RaceCar car)
    {
        while (!car.playerController.state.hasFinishedRace) car.progress.setNewLapStarted(Time.time);
    }

    // The player's car finishes; the objectives screen shows once its tokens have played out.
    static void FinishRace()
    {
        CrossTheLineToTheFinish(TournamentController.instance.playerController.raceCar);
        Assert.True(RunUntil(GameState.TournamentPostRaceTarget, TrailsSettings.ui.postRaceOrbitCameraDuration + 1f));
        Engine.Run(3.5f);
    }

    [Fact]
    public void AChapterOfTwoRacesPlaysThroughWithItsObjectivesJudgedSavedAndTheNextChapterUnlocked()
    {
        SignIn();
        Won(0, 0, 0);
        Won(1, 0, 1);
        var ui = TrailsSettings.ui;
        var jetstream = TrailsSettings.game.tournaments[1].events[0].GetPlayerRacer().character;

        // Career: the chapter after the tutorial is open and selected; on to its confirm screen.
        Tap(InputControlType.Action1);
        Assert.Equal(GameState.TournamentSelect, GlobalGameState.current);
        Assert.Equal(1, ScreenOf<TournamentSelectScreen>(UIScreen.TournamentSelectScreen).tournamentSlider.currentlySelectedContentIndex);
        Tap(InputControlType.Action1);
        Assert.Equal(GameState.TournamentConfirm, GlobalGameState.current);
        // A second submit while the first goes on starts nothing more.
        Tap(InputControlType.Action1, 0.2f);
        Tap(InputControlType.Action1, 0.2f);
        Assert.Equal(1, Playing(jetstream.readyEffect));

        // Race 1: the objective won before shows as won, before the race and in it.
        ToRacing();
        var rows = ScreenOf<TournamentTargetScreen>(UIScreen.TournamentTargetScreen).targetRows;
        Assert.Same(ui.victoryConditionUnachievedIcon, rows[0].tokenIcon.sprite);
        Assert.Same(ui.victoryConditionAchievedIcon, rows[1].tokenIcon.sprite);
        Engine.Run(1f);
        Assert.Same(ui.tournamentTargetPermanentlyAchievedIcon, Object.FindObjectOfType<TournamentTargetsWidget>().victoryCondition1Icon.sprite);
        FinishRace();
        var judged = Judged();
        Assert.True(judged[0]);
        // The token count adds only what was not won before (the tutorial's tokens are not counted).
        int count = 1 + (judged[0] ? 1 : 0) + (judged[2] ? 1 : 0);
        Assert.Equal(count + "/<size=-16>9</size>", ScreenOf<TournamentTargetScreen>(UIScreen.TournamentTargetScreen).trophyCountLabel.text);
        Tap(InputControlType.Action1, 0.5f);
        for (uint i = 0; i < 3; i++) Assert.Equal(judged[i] || i == 1 ? 1u : 0u, Saved(1, 0, i));
        Assert.Equal(GameState.TournamentPostRaceDialogue, GlobalGameState.current);
        ThroughDialogue(GameState.TournamentPostRaceDialogue);

        // Race 2 follows, then its results: the finish screen knows it was the last race.
        ToRacing();
        Assert.Equal(1, TournamentController.instance.currentRaceIndex);
        FinishRace();
        judged = Judged();
        Tap(InputControlType.Action3);
        Assert.True(RunUntil(GameState.RaceFinished, 15f));
        Assert.Equal(StringUtility.getLocalisedString("RaceFinish_Finish").Replace("{A}", "<sprite=1>"),
            ScreenOf<RaceFinishScreen>(UIScreen.RaceFinishScreen).nextButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        for (uint i = 0; i < 3; i++) Assert.Equal(judged[i] ? 1u : 0u, Saved(1, 1, i));
        Engine.Run(ui.minimumTimeRaceFinishScreenIsVisibleFor + 0.5f);
        // The closing line is thoughtful, and so is its voice.
        Tap(InputControlType.Action1, 1.7f);
        Assert.Equal(GameState.TournamentPostRaceDialogue, GlobalGameState.current);
        Assert.Equal(1, Playing(jetstream.thoughtfulEffect));
        ThroughDialogue(GameState.TournamentPostRaceDialogue);

        // Back at the chapters: the next one unlocks, and the selection moves onto it.
        Assert.True(RunUntil(GameState.TournamentSelect, 15f));
        Engine.Run(5f);
        var select = ScreenOf<TournamentSelectScreen>(UIScreen.TournamentSelectScreen);
        Assert.Equal(2, select.tournamentSlider.currentlySelectedContentIndex);
        Assert.False(select.tournamentChapterContainers[2].chapterKeyArtLocked.enabled);
        Assert.False(TournamentSelectScreen.unlockAnimationRunning);
    }

    [Fact]
    public void TheTutorialRunsTheCondensedFlowFinishesWhenItsObjectivesAreDoneAndUnlocksTheFirstChapter()
    {
        SignIn();
        Tap(InputControlType.Action1);
        // The next chapter is locked: it can be looked at but not entered.
        Tap(InputControlType.DPadRight);
        Tap(InputControlType.Action1);
        Assert.Equal(GameState.TournamentSelect, GlobalGameState.current);
        Tap(InputControlType.DPadLeft);
        Tap(InputControlType.Action1, 0.1f);

        // Straight to the story, then the race: no confirm, track intro or objectives screen.
        Assert.True(RunUntil(GameState.TournamentPreRaceDialogue, 15f));
        Engine.Run(2f);
        ThroughDialogue(GameState.TournamentPreRaceDialogue);
        Assert.True(RunUntil(GameState.Racing, 10f));
        Assert.DoesNotContain(GameState.TournamentConfirm, seen);
        Assert.DoesNotContain(GameState.RacingTrackIntro, seen);
        Assert.DoesNotContain(GameState.TournamentPreRaceTarget, seen);

        // Paint: the objectives show one at a time, and the race ends as soon as the last is done.
        var widget = Object.FindObjectOfType<TournamentTargetsWidget>();
        var state = TournamentController.instance.playerController.state;
        pad.SetControl(InputControlType.RightTrigger, 1f);
        pad.SetControl(InputControlType.Action1, 1f);
        Engine.Run(0.5f);
        Assert.False(widget.victoryCondition1Icon.enabled);
        Assert.True(Engine.RunUntil(() => widget.victoryCondition1Icon.enabled, 2f));
        Assert.False(widget.victoryCondition2Icon.enabled);
        // The objectives stay hidden while the paint prompt is up.
        Assert.Equal(0f, widget.canvasGroup.alpha);
        Assert.True(RunUntil(GameState.RacingHumanPlayersFinished, 3f));
        Assert.InRange(state.totalPaintDuration, 3f, 3.1f);
        pad.SetControl(InputControlType.RightTrigger, 0f);
        pad.SetControl(InputControlType.Action1, 0f);

        // All three tokens and the gold one saved, and back to the chapters with the first chapter unlocked.
        Assert.True(RunUntil(GameState.TournamentSelect, 20f));
        Assert.DoesNotContain(GameState.TournamentPostRaceTarget, seen);
        for (uint i = 0; i < 3; i++) Assert.Equal(1u, Saved(0, 0, i));
        Assert.Equal(1u, SaveData.saveGameData.getSavedDataForKeyAsUInt(SaveData.getKeyForGoldTournamentToken(TrailsSettings.game.tournaments[0], 0)));
        Engine.Run(5f);
        var select = ScreenOf<TournamentSelectScreen>(UIScreen.TournamentSelectScreen);
        Assert.Equal(1, select.tournamentSlider.currentlySelectedContentIndex);
        Assert.False(select.tournamentChapterContainers[1].chapterKeyArtLocked.enabled);
    }

    [Fact]
    public void ARaceWithNoObjectiveWonIsTriedAgainAndQuittingFromThePauseGivesUpTheChapter()
    {
        SignIn();
        Won(0, 0, 0);
        Won(1, 0, 0);
        Won(1, 1, 0);
        Tap(InputControlType.Action1);
        Assert.Equal(2, ScreenOf<TournamentSelectScreen>(UIScreen.TournamentSelectScreen).tournamentSlider.currentlySelectedContentIndex);
        Tap(InputControlType.Action1);
        Tap(InputControlType.Action1);
        ToRacing();

        // The other two cross the line first: last, not ahead of the named rival, and no lap timed.
        var car = TournamentController.instance.playerController.raceCar;
        foreach (var other in RaceCarService.Instance.raceCars.Where(c => c != car)) CrossTheLineToTheFinish(other);
        FinishRace();
        Assert.Equal(new[] { false, false, false }, Judged());
        var target = ScreenOf<TournamentTargetScreen>(UIScreen.TournamentTargetScreen);
        Assert.False(target.restartButton.gameObject.activeSelf);
        Assert.False(target.raceResultsButton.gameObject.activeSelf);
        Assert.Equal(StringUtility.getLocalisedString("TournamentTarget_TryAgain").Replace("{A}", "<sprite=1>"),
            target.nextButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

        // Try again: the same race loads again and starts from its intro.
        Tap(InputControlType.Action1);
        Assert.True(RunUntil(GameState.RacingPreRaceIntro, 15f));
        Assert.Equal(0, TournamentController.instance.currentRaceIndex);
        Assert.True(TournamentController.instance.isTournamentActive);
        Assert.True(RunUntil(GameState.Racing, 10f));

        // Give up: quit from the pause screen, confirmed, back to the chapters with the tournament over.
        Tap(InputControlType.Start);
        Tap(InputControlType.DPadDown);
        Tap(InputControlType.DPadDown);
        Tap(InputControlType.Action1);
        Tap(InputControlType.DPadLeft);
        Tap(InputControlType.Action1);
        Assert.True(RunUntil(GameState.TournamentSelect, 15f));
        Assert.False(TournamentController.instance.isTournamentActive);
    }

    [Fact]
    public void AChapterUnlocksByAnObjectiveInTheTutorialsFirstRaceThenByOneInEveryRaceOfTheChapterBefore()
    {
        SceneManager.LoadScene("Start");
        Engine.Run(10f);
        var select = ScreenOf<TournamentSelectScreen>(UIScreen.TournamentSelectScreen);
        // Nobody signed in yet: only the first chapter.
        Assert.Equal(0, select.getHighestUnlockedTournamentChapterIndex());

        pad = new InputDevice("Pad 1");
        InputManager.AttachDevice(pad);
        Tap(InputControlType.Action1, 2f);
        Assert.Equal(0, select.getHighestUnlockedTournamentChapterIndex());
        Won(1, 0, 1);
        Won(1, 1, 2);
        Assert.Equal(0, select.getHighestUnlockedTournamentChapterIndex());
        Won(0, 0, 2);
        Assert.Equal(2, select.getHighestUnlockedTournamentChapterIndex());
        SaveData.saveGameData.setSavedDataForKeyAsUInt(SaveData.getKeyForTournamentSave(TrailsSettings.game.tournaments[1], 1, 2), 0, WriteMode.AlwaysOverwrite);
        Assert.Equal(1, select.getHighestUnlockedTournamentChapterIndex());
    }
}
