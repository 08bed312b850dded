// The online screens: in "FrontendUI" connecting to the server and the lobby (players, track vote, countdown); in
// "InGameUI" the level-up screen after an online race, shown before the race unloads.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildOnlineScreens(GameObject root)
    {
        // The connecting screen is created with no references assigned.
        Screen<ConnectingToServerScreen>(root, "ConnectingToServerScreen");
        BuildLobby(root);
    }

    static void BuildLobby(GameObject root)
    {
        // The lobby is a screen under the frontend root; every reference below hangs off its
        // object.
        var lobby = Screen<LobbyScreen>(root, "LobbyScreen");
        var go = lobby.gameObject;
        lobby.headerLabel = Label(go, "HeaderLabel");
        lobby.crossPlatformPlayLabel = Label(go, "CrossPlatformPlayLabel");
        lobby.crossPlatformPlayBg = UIImage(go, "CrossPlatformPlayBg");

        // A row per player the room holds: its counter (a button) and the voice icon.
        lobby.playerRows = new LobbyScreenPlayerRow[TrailsSettings.networking.matchmakingMaximumPlayerCount];
        // The number of rows comes from TrailsSettings.networking.matchmakingMaximumPlayerCount; a
        // count of 0 gives no rows and an empty column.
        var rows = new Selectable[lobby.playerRows.Length];
        for (int i = 0; i < lobby.playerRows.Length; i++)
        {
            // A fresh copy of i for each pass. A lambda capturing i itself would share the loop's
            // single variable and pass its final value, which equals the row count.
            int index = i;
            // Row objects are named from 1 (PlayerRow1, PlayerRow2, ...), while the index passed
            // to OnPlayerButtonPressed counts from 0.
            var row = UIChild(go, "PlayerRow" + (i + 1), typeof(LobbyScreenPlayerRow)).GetComponent<LobbyScreenPlayerRow>();
            // The counter object carries its own Image and Button, so the counter itself is the
            // row's selectable.
            var counter = UIChild(row.gameObject, "PlayerCounter", typeof(CanvasGroup), typeof(Animator), typeof(PlayerCounter), typeof(Image), typeof(Button)).GetComponent<PlayerCounter>();
            counter.canvasGroup = counter.GetComponent<CanvasGroup>();
            counter.animator = counter.GetComponent<Animator>();
            counter.button = counter.GetComponent<Button>();
            counter.button.onClick.AddListener(() => lobby.OnPlayerButtonPressed(index));
            counter.profileNameBg = UIImage(counter.gameObject, "ProfileNameBg");
            counter.profileNameLabel = Label(counter.gameObject, "ProfileNameLabel");
            counter.profileNameLabelFull = Label(counter.gameObject, "ProfileNameLabelFull");
            counter.characterIcon = UIImage(counter.gameObject, "CharacterIcon");
            row.playerCounter = counter;
            row.voiceActivityIcon = UIImage(row.gameObject, "VoiceActivityIcon");
            lobby.playerRows[i] = row;
            // rows[i] is row i's button, so the buttons reach Column in row order.
            rows[i] = counter.button;
        }
        // Column receives the buttons in row order.
        Column(rows);

        // PlayerInfo has its own Animator, and LevelInfo below is nested inside it with another.
        var info = UIChild(go, "PlayerInfo", typeof(Animator));
        lobby.playerInfoContainer = info.GetComponent<Animator>();
        lobby.playerInfoCharacterCard = UIImage(info, "CharacterCard");
        // Two arrays of three, index-aligned: FunFactTitle i and FunFactLabel i.
        lobby.playerInfoFunFactTitles = new TextMeshProUGUI[3];
        lobby.playerInfoFunFactLabels = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            lobby.playerInfoFunFactTitles[i] = Label(info, "FunFactTitle" + i);
            lobby.playerInfoFunFactLabels[i] = Label(info, "FunFactLabel" + i);
        }
        var level = UIChild(info, "LevelInfo", typeof(Animator));
        lobby.playerLevelInfoContainer = level.GetComponent<Animator>();
        lobby.playerInfoNameLabel = Label(level, "NameLabel");
        lobby.playerInfoLevelBarFg = UIImage(level, "LevelBarFg");
        lobby.playerInfoLevelBarCurrentLevelLabel = Label(level, "LevelLabel");
        lobby.playerInfoLevelBarCurrentLevelIcon = UIImage(level, "LevelIcon");

        // These footer prompts sit on the lobby itself; a second FooterSubmitPrompt is built under
        // Voting, so the two share a name but not a parent.
        lobby.footerBackPrompt = FooterPrompt(go, "FooterBackPrompt");
        lobby.footerSubmitPrompt = FooterPrompt(go, "FooterSubmitPrompt");
        // The two footer vote panels each get their icon, name background, name label and vote
        // count label.
        lobby.footerTrackVoteLeft = TrackVote(go, "FooterTrackVoteLeft");
        lobby.footerTrackVoteRight = TrackVote(go, "FooterTrackVoteRight");

        // The vote: two buttons, option 0 on the left and option 1 on the right.
        var voting = UIChild(go, "Voting", typeof(CanvasGroup), typeof(Animator));
        // The CanvasGroup and the Animator are on the same Voting object.
        lobby.votingContainer = voting.GetComponent<CanvasGroup>();
        lobby.votingContainerAnimator = voting.GetComponent<Animator>();
        lobby.trackVoteLabel = Label(voting, "TrackVoteLabel");
        lobby.trackVoteButtonLeft = TrackVoteButton(voting, "TrackVoteButtonLeft");
        lobby.trackVoteButtonRight = TrackVoteButton(voting, "TrackVoteButtonRight");
        // The left button votes for option 0 and the right one for option 1.
        lobby.trackVoteButtonLeft.onClick.AddListener(() => lobby.OnVoteButtonPressed(0));
        lobby.trackVoteButtonRight.onClick.AddListener(() => lobby.OnVoteButtonPressed(1));
        // Row receives the left button first, then the right.
        Row(lobby.trackVoteButtonLeft, lobby.trackVoteButtonRight);
        lobby.trackVoteDetailsLeft = Label(voting, "TrackVoteDetailsLeft");
        lobby.trackVoteDetailsRight = Label(voting, "TrackVoteDetailsRight");
        lobby.votingContainerFooterSubmitPrompt = FooterPrompt(voting, "FooterSubmitPrompt");
        lobby.isUGUINavigationEnabled = true;
    }

    // A vote button shows its track: name, icon and the name's background, found by name.
    static Button TrackVoteButton(GameObject parent, string name)
    {
        // The three children are created but not stored; only the Button is returned.
        var button = UIChild(parent, name, typeof(Image), typeof(Button));
        Label(button, "TrackNameLabel");
        UIChild(button, "TrackIcon", typeof(Image));
        UIChild(button, "TrackNameLabelBg", typeof(Image));
        return button.GetComponent<Button>();
    }

    static TrackVoteInfoContainer TrackVote(GameObject parent, string name)
    {
        // Unlike the vote buttons, this container keeps all four of its references.
        var vote = UIChild(parent, name, typeof(TrackVoteInfoContainer)).GetComponent<TrackVoteInfoContainer>();
        vote.trackIcon = UIImage(vote.gameObject, "TrackIcon");
        vote.trackNameLabelBg = UIImage(vote.gameObject, "TrackNameLabelBg");
        vote.trackNameLabel = Label(vote.gameObject, "TrackNameLabel");
        vote.numOfVotesLabel = Label(vote.gameObject, "NumOfVotesLabel");
        return vote;
    }

    // One container of rows per number of local players.
    static void BuildLevelUp(GameObject root)
    {
        // Header, subheader and guest notice are direct children of the screen; the rows go into
        // four separate containers.
        var levelUp = Screen<LevelUpScreen>(root, "LevelUpScreen");
        var go = levelUp.gameObject;
        levelUp.headerLabel = Label(go, "HeaderLabel");
        levelUp.subheaderLabel = Label(go, "SubheaderLabel");
        // The containers hold 1, 2, 3 and 4 rows, for one to four local players.
        levelUp.singlePlayerLevelUpRows = LevelUpRows(go, "SinglePlayer", 1, out levelUp.singlePlayerContainer);
        levelUp.twoPlayerLevelUpRows = LevelUpRows(go, "TwoPlayer", 2, out levelUp.twoPlayerContainer);
        levelUp.threePlayerLevelUpRows = LevelUpRows(go, "ThreePlayer", 3, out levelUp.threePlayerContainer);
        levelUp.fourPlayerLevelUpRows = LevelUpRows(go, "FourPlayer", 4, out levelUp.fourPlayerContainer);
        levelUp.progressNotSavedForGuestsLabel = Label(go, "ProgressNotSavedForGuestsLabel");
    }

    /// <summary>
    /// Creates "&lt;name&gt;Container" under the parent, returns it through container, and fills it
    /// with count rows; a count of 0 gives an empty container and an empty array.
    /// </summary>
    static LevelUpRow[] LevelUpRows(GameObject parent, string name, int count, out Transform container)
    {
        // The out parameter is set before the rows are built, so the caller's field holds the
        // container that the rows are parented under.
        container = UIChild(parent, name + "Container").transform;
        var rows = new LevelUpRow[count];
        for (int i = 0; i < count; i++)
        {
            // Row objects are named from 1 (LevelUpRow1, ...), while rows[i] counts from 0.
            var row = UIChild(container.gameObject, "LevelUpRow" + (i + 1), typeof(LevelUpRow)).GetComponent<LevelUpRow>();
            row.profileNameLabel = Label(row.gameObject, "ProfileNameLabel");
            row.levelUpBarFg = UIImage(row.gameObject, "LevelUpBarFg");
            row.xpAwardedInRaceLabel = Label(row.gameObject, "XpAwardedInRaceLabel");
            row.xpUntilNextLevelLabel = Label(row.gameObject, "XpUntilNextLevelLabel");
            row.currentLevelNumLabel = Label(row.gameObject, "CurrentLevelNumLabel");
            row.nextLevelNumLabel = Label(row.gameObject, "NextLevelNumLabel");
            row.currentLevelIcon = UIImage(row.gameObject, "CurrentLevelIcon");
            row.nextLevelIcon = UIImage(row.gameObject, "NextLevelIcon");
            rows[i] = row;
        }
        return rows;
    }
}
