// The race's own screens in scene "InGameUI", after the race screen: the pause screen, the results graph and the race
// finish screen, each the references the code looks up.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildRaceScreens(GameObject root)
    {
        var pause = Screen<PauseScreen>(root, "PauseScreen");
        var go = pause.gameObject;
        pause.isUGUINavigationEnabled = true;
        pause.pauseLabel = Label(go, "PauseLabel");
        pause.resumeButton = LabelledButton(go, "ResumeButton");
        pause.resumeButton.onClick.AddListener(pause.ResumeButtonPressed);
        pause.restartRaceButton = LabelledButton(go, "RestartRaceButton");
        pause.restartRaceButton.onClick.AddListener(pause.RestartRaceButtonPressed);
        pause.quitRaceButton = LabelledButton(go, "QuitRaceButton");
        pause.quitRaceButton.onClick.AddListener(pause.QuitButtonPressed);
        Column(pause.resumeButton, pause.restartRaceButton, pause.quitRaceButton);
        pause.hintsLabel = Label(go, "HintsLabel");
        pause.footerSelectPrompt = FooterPrompt(go, "FooterSelectPrompt");
        pause.footerBackPrompt = FooterPrompt(go, "FooterBackPrompt");

        BuildRaceResults(root);
        BuildRaceFinish(root);
    }

    // The results: a category label and highlight per stack (race, paint, boost), and a graph row per car of the largest
    // race, each its racer's counter and a bar per stack.
    static void BuildRaceResults(GameObject root)
    {
        var results = Screen<RaceResultsScreen>(root, "RaceResultsScreen");
        var go = results.gameObject;
        results.headerLabel = Label(go, "HeaderLabel");
        results.subHeaderLabel = Label(go, "SubHeaderLabel");
        results.categoryTitleLabel = Label(go, "CategoryTitleLabel");
        results.categoryLabels = new TMPro.TextMeshProUGUI[3];
        results.categoryHighlights = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            results.categoryLabels[i] = Label(go, "CategoryLabel" + i);
            results.categoryHighlights[i] = UIImage(go, "CategoryHighlight" + i);
        }
        var graph = UIChild(go, "Graph").AddComponent<CalneliaGraph>();
        graph.rows = new CalneliaGraphRow[6];
        for (int i = 0; i < graph.rows.Length; i++)
        {
            var row = UIChild(graph.gameObject, "Row" + i).AddComponent<CalneliaGraphRow>();
            row.playerCounter = Counter(row.gameObject, "PlayerCounter");
            row.voiceCommsIcon = UIImage(row.gameObject, "VoiceCommsIcon");
            row.bars = new Image[3];
            for (int j = 0; j < row.bars.Length; j++) row.bars[j] = UIImage(row.gameObject, "Bar" + j);
            row.dataLabel = Label(row.gameObject, "DataLabel");
            graph.rows[i] = row;
        }
        results.graph = graph;
    }

    // The finish: the shown team's label and colours, a pose and a counter per member for teams of one, two and three, the
    // top racer, and the team scores.
    static void BuildRaceFinish(GameObject root)
    {
        var finish = Screen<RaceFinishScreen>(root, "RaceFinishScreen");
        var go = finish.gameObject;
        finish.isUGUINavigationEnabled = true;
        finish.headerLabel = Label(go, "HeaderLabel");
        finish.subHeaderLabel = Label(go, "SubHeaderLabel");
        finish.winnersLabel = Label(go, "WinnersLabel");
        finish.winnersBgGlow = UIImage(go, "WinnersBgGlow");
        finish.winnersFgBeam = UIImage(go, "WinnersFgBeam");
        finish.characterPosesOne = Poses(go, "CharacterPosesOne", 1, out finish.characterPosesOneContainer);
        finish.characterPosesTwo = Poses(go, "CharacterPosesTwo", 2, out finish.characterPosesTwoContainer);
        finish.characterPosesThree = Poses(go, "CharacterPosesThree", 3, out finish.characterPosesThreeContainer);
        finish.playerCountersOne = Counters(go, "PlayerCountersOne", 1, out finish.playerCountersOneContainer);
        finish.playerCountersTwo = Counters(go, "PlayerCountersTwo", 2, out finish.playerCountersTwoContainer);
        finish.playerCountersThree = Counters(go, "PlayerCountersThree", 3, out finish.playerCountersThreeContainer);
        finish.topPlayerHeaderLabel = Label(go, "TopPlayerHeaderLabel");
        finish.topPlayerPlayerCounter = Counter(go, "TopPlayerPlayerCounter");
        finish.topPlayerCharacterIcon = UIImage(go, "TopPlayerCharacterIcon");
        finish.topPlayerCharacterIconFg = UIImage(go, "TopPlayerCharacterIconFg");
        finish.teamColourFrame = UIImage(go, "TeamColourFrame");
        finish.teamScoresContainers = new Transform[3];
        finish.teamScoresTotalLabels = new TMPro.TextMeshProUGUI[3];
        finish.teamScoresPointsLabels = new TMPro.TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            var container = UIChild(go, "TeamScores" + i);
            finish.teamScoresContainers[i] = container.transform;
            finish.teamScoresTotalLabels[i] = Label(container, "TotalLabel");
            finish.teamScoresPointsLabels[i] = Label(container, "PointsLabel");
        }
        // The button's label is the child the screen finds by the name "Text".
        finish.nextButton = UIChild(go, "NextButton", typeof(Image), typeof(Button)).GetComponent<Button>();
        Label(finish.nextButton.gameObject, "Text");
        finish.nextButton.onClick.AddListener(finish.NextButtonPressed);
    }

    static Image[] Poses(GameObject parent, string name, int count, out Transform container)
    {
        var go = UIChild(parent, name);
        container = go.transform;
        var poses = new Image[count];
        for (int i = 0; i < count; i++) poses[i] = UIImage(go, "Pose" + i);
        return poses;
    }

    static PlayerCounter[] Counters(GameObject parent, string name, int count, out Transform container)
    {
        var go = UIChild(parent, name);
        container = go.transform;
        var counters = new PlayerCounter[count];
        for (int i = 0; i < count; i++) counters[i] = Counter(go, "PlayerCounter" + i);
        return counters;
    }

    // A racer's name plate: its name (short beside the icon, full without it) on a coloured backing, and the icon.
    static PlayerCounter Counter(GameObject parent, string name)
    {
        var go = UIChild(parent, name, typeof(CanvasGroup), typeof(Animator));
        var counter = go.AddComponent<PlayerCounter>();
        counter.canvasGroup = go.GetComponent<CanvasGroup>();
        counter.animator = go.GetComponent<Animator>();
        counter.profileNameBg = UIImage(go, "ProfileNameBg");
        counter.profileNameLabel = Label(go, "ProfileNameLabel");
        counter.profileNameLabelFull = Label(go, "ProfileNameLabelFull");
        counter.characterIcon = UIImage(go, "CharacterIcon");
        return counter;
    }
}
