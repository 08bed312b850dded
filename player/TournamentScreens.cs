// The tournament career's screens: in "FrontendUI" the chapter select and the confirm screen; in "InGameUI" the story
// dialogue, the objectives screen before and after each race, and the in-race objectives widget.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildTournamentFrontend(GameObject root)
    {
        // Chapter select: a card per chapter on a slider, each with a card per race event and its three tokens.
        var select = Screen<TournamentSelectScreen>(root, "TournamentSelectScreen");
        select.isUGUINavigationEnabled = true;
        var go = select.gameObject;
        select.footerSelectPrompt = FooterPrompt(go, "FooterSelectPrompt");
        select.footerBackPrompt = FooterPrompt(go, "FooterBackPrompt");
        select.footerMovePrompt = FooterPrompt(go, "FooterMovePrompt");
        select.trophyCountLabel = Label(go, "TrophyCountLabel");
        select.trophyDescriptionLabel = Label(go, "TrophyDescriptionLabel");
        var tournaments = TrailsSettings.game.tournaments;
        select.tournamentSlider = OptionSlider(go, "Tournament", tournaments.Length, out _);
        select.tournamentSlider.currentSelectionDidChange.AddListener(select.ButtonSelectionChanged);
        int numOfEvents = 0;
        foreach (var tournament in tournaments) numOfEvents = Mathf.Max(numOfEvents, tournament.events.Length);
        select.tournamentChapterContainers = new TournamentChapterContainer[tournaments.Length];
        for (int i = 0; i < tournaments.Length; i++)
        {
            var card = select.tournamentSlider.content[i].gameObject;
            var chapter = select.tournamentChapterContainers[i] = card.AddComponent<TournamentChapterContainer>();
            chapter.chapterTitleLabel = card.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            chapter.chapterKeyArt = UIImage(card, "ChapterKeyArt");
            chapter.chapterKeyArtLocked = UIImage(card, "ChapterKeyArtLocked");
            chapter.eventsHanger = UIChild(card, "EventsHanger").transform;
            chapter.chapterEvents = new TournamentChapterEventContainer[numOfEvents];
            for (int j = 0; j < numOfEvents; j++)
            {
                var ev = UIChild(chapter.eventsHanger.gameObject, "Event" + j).AddComponent<TournamentChapterEventContainer>();
                ev.trackIcon = UIImage(ev.gameObject, "TrackIcon");
                ev.trackNameLabelBg = UIImage(ev.gameObject, "TrackNameLabelBg");
                ev.trackNameLabel = Label(ev.gameObject, "TrackNameLabel");
                ev.tokensEarnedLabel = Label(ev.gameObject, "TokensEarnedLabel");
                ev.tokenIcons = new Image[3];
                for (int k = 0; k < ev.tokenIcons.Length; k++) ev.tokenIcons[k] = UIImage(ev.gameObject, "TokenIcon" + k);
                chapter.chapterEvents[j] = ev;
            }
        }

        // Confirm: the chapter's racer card, its car's card and stars, and the racer's story.
        var confirm = Screen<TournamentConfirmScreen>(root, "TournamentConfirmScreen");
        go = confirm.gameObject;
        var character = UIChild(go, "CharacterContainer", typeof(Animator));
        confirm.characterContainer = character.GetComponent<Animator>();
        confirm.characterCard = UIImage(character, "CharacterCard");
        confirm.characterNameLabel = Label(character, "CharacterNameLabel");
        var raceCar = UIChild(go, "RaceCarContainer", typeof(Animator));
        confirm.raceCarContainer = raceCar.GetComponent<Animator>();
        confirm.raceCarCard = UIImage(raceCar, "RaceCarCard");
        confirm.raceCarNameLabel = Label(raceCar, "RaceCarNameLabel");
        confirm.raceCarKeywordLabel = Label(raceCar, "RaceCarKeywordLabel");
        confirm.raceCarStatsLabel0 = Label(raceCar, "RaceCarStatsLabel0");
        confirm.raceCarStatsLabel1 = Label(raceCar, "RaceCarStatsLabel1");
        confirm.raceCarStatsLabel2 = Label(raceCar, "RaceCarStatsLabel2");
        confirm.statsStars0 = Stars(raceCar, "StatsStars0");
        confirm.statsStars1 = Stars(raceCar, "StatsStars1");
        confirm.statsStars2 = Stars(raceCar, "StatsStars2");
        var detail = UIChild(go, "DetailContainer", typeof(Animator));
        confirm.detailContainer = detail.GetComponent<Animator>();
        confirm.detailHeaderLabel = Label(detail, "DetailHeaderLabel");
        confirm.detailLabel = Label(detail, "DetailLabel");
        confirm.detailGoodLuckLabel = Label(detail, "DetailGoodLuckLabel");
        confirm.footerSelectPrompt = FooterPrompt(go, "FooterSelectPrompt");
        confirm.footerBackPrompt = FooterPrompt(go, "FooterBackPrompt");
    }

    static void BuildTournamentInGame(GameObject root)
    {
        BuildTournamentTargetsWidget(root.transform.Find("InGameScreen").gameObject);

        // Story dialogue: a speaker at the top and one at the bottom, each a portrait, a name and an animated line.
        var story = Screen<StoryDialogueScreen>(root, "StoryDialogueScreen");
        story.isUGUINavigationEnabled = true;
        var go = story.gameObject;
        var top = UIChild(go, "TopDialogueContainer", typeof(Animator));
        story.topDialogueContainer = top.GetComponent<Animator>();
        story.characterIconTop = UIImage(top, "CharacterIcon");
        story.characterNameTop = Label(top, "CharacterName");
        story.characterDialogueLabelAnimatorTop = UIAnimator(top, "DialogueLabelContainer");
        story.characterDialogueLabelTop = Label(story.characterDialogueLabelAnimatorTop.gameObject, "DialogueLabel");
        var bottom = UIChild(go, "BottomDialogueContainer", typeof(Animator));
        story.bottomDialogueContainer = bottom.GetComponent<Animator>();
        story.characterIconBottom = UIImage(bottom, "CharacterIcon");
        story.characterNameBottom = Label(bottom, "CharacterName");
        story.characterDialogueLabelAnimatorBottom = UIAnimator(bottom, "DialogueLabelContainer");
        story.characterDialogueLabelBottom = Label(story.characterDialogueLabelAnimatorBottom.gameObject, "DialogueLabel");
        story.nextButton = LabelledButton(go, "NextButton");
        story.nextButton.onClick.AddListener(story.NextButtonPressed);
        story.skipButton = LabelledButton(go, "SkipButton");

        // Objectives: the chapter and racer, three target rows, the track, the token count, and the footer buttons.
        var target = Screen<TournamentTargetScreen>(root, "TournamentTargetScreen");
        go = target.gameObject;
        target.chapterTitleLabel = Label(go, "ChapterTitleLabel");
        target.headerLabel = Label(go, "HeaderLabel");
        target.characterCard = UIImage(go, "CharacterCard");
        target.characterNameLabel = Label(go, "CharacterNameLabel");
        target.objectivesLabel = Label(go, "ObjectivesLabel");
        target.targetRows = new TournamentTargetRow[3];
        for (int i = 0; i < target.targetRows.Length; i++)
        {
            var row = UIChild(go, "TargetRow" + i, typeof(Animator)).AddComponent<TournamentTargetRow>();
            row.animator = row.GetComponent<Animator>();
            row.tokenIcon = UIImage(row.gameObject, "TokenIcon");
            row.tickIcon = UIImage(row.gameObject, "TickIcon");
            row.targetDisplayLabel = Label(row.gameObject, "TargetDisplayLabel");
            target.targetRows[i] = row;
        }
        target.trackIcon = UIImage(go, "TrackIcon");
        target.trackNameLabel = Label(go, "TrackNameLabel");
        target.trophyCountLabel = Label(go, "TrophyCountLabel");
        target.trophyDescriptionLabel = Label(go, "TrophyDescriptionLabel");
        // The footer the screen hides while the tokens play out; the buttons sit on the screen itself, so their labels are
        // found while the footer is hidden, and the screen manager shows them again each time the screen opens.
        target.footer = UIChild(go, "Footer").transform;
        target.nextButton = LabelledButton(go, "NextButton");
        target.raceResultsButton = LabelledButton(go, "RaceResultsButton");
        target.restartButton = LabelledButton(go, "RestartButton");
    }

    // The in-race objectives: three labels with their icons, and the tutorial prompt of a condensed event.
    static void BuildTournamentTargetsWidget(GameObject parent)
    {
        var widget = UIChild(parent, "TournamentTargetsWidget", typeof(CanvasGroup)).AddComponent<TournamentTargetsWidget>();
        var go = widget.gameObject;
        widget.canvasGroup = go.GetComponent<CanvasGroup>();
        widget.victoryCondition0Label = Label(go, "VictoryCondition0Label");
        widget.victoryCondition0Icon = UIImage(go, "VictoryCondition0Icon");
        widget.victoryCondition1Label = Label(go, "VictoryCondition1Label");
        widget.victoryCondition1Icon = UIImage(go, "VictoryCondition1Icon");
        widget.victoryCondition2Label = Label(go, "VictoryCondition2Label");
        widget.victoryCondition2Icon = UIImage(go, "VictoryCondition2Icon");
        var tutorial = UIChild(go, "Tutorial", typeof(Animator));
        widget.tutorialAnimator = tutorial.GetComponent<Animator>();
        widget.tutorialLabel = Label(tutorial, "TutorialLabel");
    }
}
