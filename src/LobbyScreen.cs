/*
 * Runs the online lobby screen. It shows the two track options players vote between, one row per
 * player with name, character icon and voice activity, an info panel for the selected player, and
 * a header countdown. Two internal states decide what can be focused: the vote buttons while any
 * local player has not voted, then the player rows. OnEnable subscribes doRefresh to player,
 * game-state and lobby events and picks the starting state. Update ticks the countdown, reads the
 * cancel input and repaints whenever more than a second has passed, while a coroutine corrects the
 * focused control once a second. Votes are written into every local player's state, and pressing a
 * row opens character select, the platform's player info, the invite flow, or toggles a
 * cross-platform block.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Assertions;
using TMPro;

/// <summary>
/// Most refresh paths return early when LobbyController.instance is gone, because the voting and
/// countdown data are read from it.
/// </summary>
public class LobbyScreen : UIScreenBase {

    #region Enums

    /// <summary>
    /// VotingForNextTrack makes only the voting container interactable and PlayerSelect makes only
    /// the player rows interactable; ChangeState applies this split.
    /// </summary>
    private enum LobbyScreenState {
        VotingForNextTrack,
        PlayerSelect
    }

    #endregion

    #region Member Variables

    public TextMeshProUGUI headerLabel;
    public TextMeshProUGUI crossPlatformPlayLabel;
    public Image crossPlatformPlayBg;

    /// <summary>
    /// Row i shows human player i in TrailsPlayerController.humanPlayerControllers, so the array
    /// must have at least as many rows as there are players. ButtonSelectionChanged finds a row's
    /// index from the sibling index of its counter's parent, so hierarchy order must match array
    /// order.
    /// </summary>
    public LobbyScreenPlayerRow[] playerRows;

    public Animator playerInfoContainer;
    public Image playerInfoCharacterCard;
    /// <summary>
    /// Each of the three fun-fact lines uses two of the six values derived from the player's seed,
    /// one for the category and one for the type.
    /// </summary>
    private const int numOfFunFactLabels = 3;
    public TextMeshProUGUI[] playerInfoFunFactTitles;
    public TextMeshProUGUI[] playerInfoFunFactLabels;

    public Animator playerLevelInfoContainer;
    public TextMeshProUGUI playerInfoNameLabel;
    public Image playerInfoLevelBarFg;
    public TextMeshProUGUI playerInfoLevelBarCurrentLevelLabel;
    public Image playerInfoLevelBarCurrentLevelIcon;

    public Transform footerBackPrompt;
    public Transform footerSubmitPrompt;
    public TrackVoteInfoContainer footerTrackVoteLeft;
    public TrackVoteInfoContainer footerTrackVoteRight;

    // Voting
    public CanvasGroup votingContainer;
    public Animator votingContainerAnimator;

    public TextMeshProUGUI trackVoteLabel;
    public Button trackVoteButtonLeft;
    public Button trackVoteButtonRight;

    public TextMeshProUGUI trackVoteDetailsLeft;
    public TextMeshProUGUI trackVoteDetailsRight;

    public Transform votingContainerFooterSubmitPrompt;

    /// <summary>
    /// Only ChangeState writes this; input, vote presses and the selection check all branch on it.
    /// </summary>
    private LobbyScreenState currentState;
    /// <summary>
    /// Update compares Time.time against this to force a repaint once more than a second has
    /// passed.
    /// </summary>
    private float timeOfLastRefresh;
    /// <summary>
    /// Handle for the selection check started in OnEnable, so OnDisable can stop it.
    /// </summary>
    private Coroutine selectionCheckCoroutine;

    #endregion

    #region Init

    /// <summary>
    /// The screen type passed to the base is what Update, the coroutine and ButtonSelectionChanged
    /// compare with UIScreenManager.activeScreen.
    /// </summary>
    protected LobbyScreen() : base(UIScreen.LobbyScreen) {
    }

    /// <summary>
    /// Builds the static texts. The cross-platform label is the region line, optionally a tab plus
    /// the cross-platform icon and text, then a newline and the help text. Disabled and any unknown
    /// play type share the default branch, which leaves out the icon part.
    /// </summary>
    protected override void setupLocalisation() {

        CloudRegionCode matchmakingRegion = PhotonNetworkManager.instance.CurrentRegion;
        string regionDisplayName = StringUtility.getLocalisedString("Options_MatchmakingRegionOption_" + OptionsScreen.ConvertFromCloudRegionToRegionName(matchmakingRegion), CalneliaSystemLanguage.Unknown);
        string matchmakingRegionLabelText = StringUtility.getLocalisedString("MainMenu_MatchmakingRegion", CalneliaSystemLanguage.Unknown).Replace("{NAMEOFREGION}", regionDisplayName);
        // TextMeshPro rich-text sprite tag whose index comes from the font's cross-platform icon.
        string crossPlatformOnSprite = "<sprite={ICONINDEX}>".Replace("{ICONINDEX}", StringUtility.GetFontSpriteIndexForCrossPlatformIcon().ToString());
        string crossPlatformSupportedPlatformsHelpText = StringUtility.getLocalisedString("MainMenu_RegionCrossPlatformHelp", CalneliaSystemLanguage.Unknown);

        // The two enabled cases differ only in which localised cross-platform string follows the
        // icon.
        switch (PhotonNetworkManager.instance.GetCrossPlatformPlayTypeFromCurrentConnection()) {
            case CrossPlatformPlayType.Disabled:
            default: {
                    string compoundText = matchmakingRegionLabelText + System.Environment.NewLine + crossPlatformSupportedPlatformsHelpText;
                    crossPlatformPlayLabel.text = compoundText;
                    break;
                }
            case CrossPlatformPlayType.EnabledAgainstAll: {
                    string crossPlatformText = crossPlatformOnSprite + " " + StringUtility.getLocalisedString("General_CrossPlatformEnabled", CalneliaSystemLanguage.Unknown);
                    string compoundText = matchmakingRegionLabelText + "\t" + crossPlatformText + System.Environment.NewLine + crossPlatformSupportedPlatformsHelpText;
                    crossPlatformPlayLabel.text = compoundText;
                    break;
                }
            case CrossPlatformPlayType.EnabledAgainstPS4AndPCOnly: {
                    string crossPlatformText = crossPlatformOnSprite + " " + StringUtility.getLocalisedString("General_CrossPlatformPS4Enabled", CalneliaSystemLanguage.Unknown);
                    string compoundText = matchmakingRegionLabelText + "\t" + crossPlatformText + System.Environment.NewLine + crossPlatformSupportedPlatformsHelpText;
                    crossPlatformPlayLabel.text = compoundText;
                    break;
                }
        }

        trackVoteLabel.text = StringUtility.getLocalisedString("Lobby_VoteForNextTrack", CalneliaSystemLanguage.Unknown);

        // Footer
        footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("Lobby_LeaveGame", CalneliaSystemLanguage.Unknown).Replace(
            "{B}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action2)
        );
        footerSubmitPrompt.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("Lobby_SelectPlayers", CalneliaSystemLanguage.Unknown).Replace(
            "{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1)
        );

        // Voting
        votingContainerFooterSubmitPrompt.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("General_Select", CalneliaSystemLanguage.Unknown).Replace(
            "{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1)
        );
    }

    /// <summary>
    /// In voting this always returns the left button, unlike ChangeState, which picks a side at
    /// random. In PlayerSelect it returns the first local row, which can be null.
    /// </summary>
    protected override GameObject getInitiallySelectedGameObject() {
        // First selectable button depends on state
        return (currentState == LobbyScreenState.VotingForNextTrack) ? trackVoteButtonLeft.gameObject : GetFirstLocalPlayerRow();
    }

    public override void Awake() {
        base.Awake();
    }

    #endregion

    #region UI Screen Cycle

    /// <summary>
    /// Listeners are added before the state is chosen and the first repaint runs, so changes after
    /// this point also reach the screen.
    /// </summary>
    public override void OnEnable() {
        base.OnEnable();

        // Listen for changes to player
        TrailsPlayerController.OnHumanPlayerControllersChanged.AddListener(doRefresh);

        // To change lobby countdown
        GlobalGameState.OnStateChanged.AddListener(doRefresh);

        // Listen for changes in tracks
        LobbyController.OnLobbyTrackIdVotingOptionsChanged.AddListener(doRefresh);

        // Listen for changes to lobby countdown
        LobbyController.OnLobbyCountdownStartTimeChanged.AddListener(doRefresh);

        // Listen for changes to local player state
        TrailsPlayerState.OnAnyPlayerStateChanged.AddListener(doRefresh);
        
        // Stop any running tournament
        TournamentController.instance.stopTournament();

        // First state depends on whether all local players have already voted
        if (!haveAllLocalPlayersAlreadyVoted) {
            ChangeState(LobbyScreenState.VotingForNextTrack);
        }
        else {
            ChangeState(LobbyScreenState.PlayerSelect);
        }

        // Force an initial repaint, as these messages may have arrived while the
        // screen was hidden
        doRefresh();

        // Fills the info panel with the first human player until a selection change shows another
        // one.
        updatePlayerInfoContainer(0);

        // Button selection is off, check it isn't in an invalid state
        selectionCheckCoroutine = StartCoroutine(CheckLobbyButtonSelectionIsValid());
    }

    /// <summary>
    /// Unsubscribes what OnEnable added. The two LobbyController events are only removed while a
    /// LobbyController instance exists.
    /// </summary>
    public override void OnDisable() {
        // Clean up
        TrailsPlayerController.OnHumanPlayerControllersChanged.RemoveListener(doRefresh);
        GlobalGameState.OnStateChanged.RemoveListener(doRefresh);
        TrailsPlayerState.OnAnyPlayerStateChanged.RemoveListener(doRefresh);

        
        if (LobbyController.instance) {
            LobbyController.OnLobbyTrackIdVotingOptionsChanged.RemoveListener(doRefresh);
            LobbyController.OnLobbyCountdownStartTimeChanged.RemoveListener(doRefresh);
        }

        // Clearing the handle means a later OnEnable starts exactly one new check.
        if (selectionCheckCoroutine != null) {
            StopCoroutine(selectionCheckCoroutine);
            selectionCheckCoroutine = null;
        }
        base.OnDisable();
    }

    #endregion

    #region Dynamic Refresh

    /// <summary>
    /// True only when every local human has a trackVotingSelection above NoVote. An empty local
    /// list returns true.
    /// </summary>
    private bool haveAllLocalPlayersAlreadyVoted {
        get {
            for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; ++i) {
                if (TrailsPlayerController.localHumanPlayerControllers[i].state.trackVotingSelection <= (int)TrackVotingSelection.NoVote) {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Shared repaint target for every subscribed event and for the one-second auto refresh. It
    /// rebuilds the vote buttons, footer vote summary, player rows and voice icons from current
    /// state, then stamps the time so Update waits another second.
    /// </summary>
    private void doRefresh() {
        if (!LobbyController.instance) {
            // Probably in the process of switching back to main menu,
            return;
        }
        updateVotingContainer();
        updateFooterVotingContainer();
        updatePlayerRows();
        updateVoiceCommsIcons();
        timeOfLastRefresh = Time.time;
    }

    /// <summary>
    /// Fills both vote buttons from the lobby's two voting options. The children named
    /// TrackNameLabel, TrackIcon and TrackNameLabelBg are looked up by name, so renaming them in
    /// the prefab makes Find return null and the GetComponent call fail.
    /// </summary>
    private void updateVotingContainer() {
        if (LobbyController.instance == null) {
            // Probably in the process of switching back to main menu,
            return;
        }

        // Left button
        string leftTrackIdGUID = LobbyController.instance.trackIdVotingOption0;
        bool leftMirroredSetting = LobbyController.instance.trackMirrorVotingOption0;
        bool leftReversedSetting = LobbyController.instance.trackReversedVotingOption0;
        RaceMode leftRaceMode = LobbyController.instance.trackRaceModeVotingOption0;
        uint leftLapCount = LobbyController.instance.trackNumOfLapsVotingOption0;

        TrackSettings leftTrackSettings = TrailsSettings.game.getTrackFromGUID(leftTrackIdGUID);
        TextMeshProUGUI leftNameLabel = trackVoteButtonLeft.transform.Find("TrackNameLabel").GetComponent<TextMeshProUGUI>();
        leftNameLabel.text = StringUtility.getLocalisedString(leftTrackSettings.displayName, CalneliaSystemLanguage.Unknown);
        Image leftTrackIcon = trackVoteButtonLeft.transform.Find("TrackIcon").GetComponent<Image>();
        leftTrackIcon.sprite = leftTrackSettings.displayIcon;
        leftTrackIcon.preserveAspect = true;
        Image leftTrackNameLabelBg = trackVoteButtonLeft.transform.Find("TrackNameLabelBg").GetComponent<Image>();
        leftTrackNameLabelBg.sprite = leftTrackSettings.displayNameBgImage;

        // The details text is three lines: the race mode name, the direction, and the lap count.
        string leftSpecialProps = StringUtility.getLocalisedString(leftRaceMode.displayName, CalneliaSystemLanguage.Unknown);
        leftSpecialProps += System.Environment.NewLine;
        // The four mirror and reverse combinations map to: neither gives Forwards, mirrored only
        // gives ForwardsMirrored, reversed only gives Backwards, and both give BackwardsMirrored.
        if (leftMirroredSetting == false && leftReversedSetting == false) {
            leftSpecialProps += StringUtility.getLocalisedString("RaceDirection_Forwards", CalneliaSystemLanguage.Unknown);
        }
        else if (leftMirroredSetting == true && leftReversedSetting == false) {
            leftSpecialProps += StringUtility.getLocalisedString("RaceDirection_ForwardsMirrored", CalneliaSystemLanguage.Unknown);
        }
        else if (leftMirroredSetting == false && leftReversedSetting == true) {
            leftSpecialProps += StringUtility.getLocalisedString("RaceDirection_Backwards", CalneliaSystemLanguage.Unknown);
        }
        else {
            leftSpecialProps += StringUtility.getLocalisedString("RaceDirection_BackwardsMirrored", CalneliaSystemLanguage.Unknown);
        }
        leftSpecialProps += System.Environment.NewLine;
        // {NUMOFLAPS} becomes the plain number, for example 3 laps gives "3".
        leftSpecialProps += StringUtility.getLocalisedString("Lobby_LapCount", CalneliaSystemLanguage.Unknown).Replace("{NUMOFLAPS}", leftLapCount.ToString());
        trackVoteDetailsLeft.text = leftSpecialProps;

        // Right button
        string rightTrackIdGUID = LobbyController.instance.trackIdVotingOption1;
        bool rightMirroredSetting = LobbyController.instance.trackMirrorVotingOption1;
        bool rightReversedSetting = LobbyController.instance.trackReversedVotingOption1;
        RaceMode rightRaceMode = LobbyController.instance.trackRaceModeVotingOption1;
        uint rightLapCount = LobbyController.instance.trackNumOfLapsVotingOption1;

        TrackSettings rightTrackSettings = TrailsSettings.game.getTrackFromGUID(rightTrackIdGUID);
        TextMeshProUGUI rightNameLabel = trackVoteButtonRight.transform.Find("TrackNameLabel").GetComponent<TextMeshProUGUI>();
        rightNameLabel.text = StringUtility.getLocalisedString(rightTrackSettings.displayName, CalneliaSystemLanguage.Unknown);
        Image rightTrackIcon = trackVoteButtonRight.transform.Find("TrackIcon").GetComponent<Image>();
        rightTrackIcon.sprite = rightTrackSettings.displayIcon;
        rightTrackIcon.preserveAspect = true;
        Image rightTrackNameLabelBg = trackVoteButtonRight.transform.Find("TrackNameLabelBg").GetComponent<Image>();
        rightTrackNameLabelBg.sprite = rightTrackSettings.displayNameBgImage;

        string rightSpecialProps = StringUtility.getLocalisedString(rightRaceMode.displayName, CalneliaSystemLanguage.Unknown);
        rightSpecialProps += System.Environment.NewLine;
        if (rightMirroredSetting == false && rightReversedSetting == false) {
            rightSpecialProps += StringUtility.getLocalisedString("RaceDirection_Forwards", CalneliaSystemLanguage.Unknown);
        }
        else if (rightMirroredSetting == true && rightReversedSetting == false) {
            rightSpecialProps += StringUtility.getLocalisedString("RaceDirection_ForwardsMirrored", CalneliaSystemLanguage.Unknown);
        }
        else if (rightMirroredSetting == false && rightReversedSetting == true) {
            rightSpecialProps += StringUtility.getLocalisedString("RaceDirection_Backwards", CalneliaSystemLanguage.Unknown);
        }
        else {
            rightSpecialProps += StringUtility.getLocalisedString("RaceDirection_BackwardsMirrored", CalneliaSystemLanguage.Unknown);
        }
        rightSpecialProps += System.Environment.NewLine;
        rightSpecialProps += StringUtility.getLocalisedString("Lobby_LapCount", CalneliaSystemLanguage.Unknown).Replace("{NUMOFLAPS}", rightLapCount.ToString());
        trackVoteDetailsRight.text = rightSpecialProps;
    }

    /// <summary>
    /// Reads a run of decimal digits out of a number: it takes `length` characters starting at
    /// index `high` of the number's decimal text, shortened at the end of the text, and parses
    /// them. For example, 123456789 with high 1 and length 2 gives "23", which is 23. It returns 0
    /// when the start is past the end or the length is not positive.
    /// </summary>
    private uint GetDigits(long number, int high, int length) {
        string text = number.ToString();
        if (high >= text.Length || length <= 0) {
            return 0;
        }
        length = Mathf.Clamp(length, 0, text.Length - high);
        return uint.Parse(text.Substring(high, length));
    }

    private void updatePlayerInfoContainer(int playerIndex) {
        // The clamped index selects the player whose card, fun facts, name and level are shown.
        playerIndex = Mathf.Clamp(playerIndex, 0, TrailsPlayerController.humanPlayerControllers.Count);
        TrailsPlayerController player = TrailsPlayerController.humanPlayerControllers[playerIndex];

        playerInfoContainer.SetBool(UIScreenManager.isVisibleHash, true);
        playerInfoCharacterCard.sprite = player.state.characterProfile.cardIdle;

        // Move digits around randomly
        if (player.state.lobbyPropertySeed > 0) {
            // size is the decimal digit count and factor is the width of each chunk. For example,
            // seed 123456789012 has 12 digits, so the factor is 2 and chunks start at indices 1,
            // 3, 5, 7, 9 and 11. That gives 23, 45, 67, 89, 1 and 2; the last is cut to one digit
            // and the leading digit is skipped. Seeds under six digits give a factor of 0, so all
            // six values are 0. A long has at most 19 digits, so a chunk is never longer than
            // three digits.
            int size = Mathf.FloorToInt(Mathf.Log10(player.state.lobbyPropertySeed) + 1);
            int factor = Mathf.FloorToInt(size / 6.0f);
            long[] digits = new long[6];
            for (int i = 0; i < 6; ++i) {
                digits[i] = GetDigits(player.state.lobbyPropertySeed, 1 + (factor * i), factor);
            }
            // Makes the three category values at even indices distinct. When one equals another it
            // is incremented and the inner scan restarts, because j becomes -2 and then steps to
            // 0. For example, categories 5, 5, 7 become 6, 5, 7. The type values at odd indices
            // are left unchanged.
            for (int i = 0; i < digits.Length; i += 2) {
                for (int j = 0; j < digits.Length; j += 2) {
                    if (j == i) {
                        continue;
                    }
                    if (digits[i] == digits[j]) {
                        digits[i]++;
                        j = -2;
                    }
                }
            }
            // Each line wraps its category into the title count by repeated subtraction and its
            // type into 0–15. With five titles, category 23 becomes 3 and type 45 becomes 13,
            // giving key Lobby_Property_Category3_Type13. lobbyPlayerPropertiesTitles must be
            // non-empty, or the subtraction loop never ends.
            for (int i = 0; i < numOfFunFactLabels; ++i) {
                long category = digits[i * 2];
                while (category >= TrailsSettings.ui.lobbyPlayerPropertiesTitles.Length) {
                    category -= TrailsSettings.ui.lobbyPlayerPropertiesTitles.Length;
                }
                string label = "Lobby_Property_Category" + category.ToString();
                playerInfoFunFactTitles[i].text = StringUtility.getLocalisedString(label, CalneliaSystemLanguage.Unknown);

                long type = digits[(i * 2) + 1];
                while (type >= 16) {
                    type -= 16;
                }
                label = "Lobby_Property_Category" + category.ToString() + "_Type" + type.ToString();
                playerInfoFunFactLabels[i].text = StringUtility.getLocalisedString(label, CalneliaSystemLanguage.Unknown);
            }
        }

        // An empty or null display name falls back to the generic localised name, the same rule
        // updatePlayerRows uses.
        if (string.IsNullOrEmpty(player.displayName)) {
            playerInfoNameLabel.text = StringUtility.getLocalisedString("Lobby_PlayerNameGeneric", CalneliaSystemLanguage.Unknown);
        }
        else {
            playerInfoNameLabel.text = player.displayName;
        }

        playerLevelInfoContainer.SetBool(UIScreenManager.isVisibleHash, true);
        // The level is clamped into the boundaries array. The bar runs from the previous boundary
        // (0 at the first level) to the current boundary, and the top level uses the last two
        // boundaries.
        uint currentLevelIndex = (uint)Mathf.Clamp(player.state.matchmakingLevel, 0, TrailsSettings.networking.matchmakingLevelBoundaries.Length - 1);
        float currentLevelXP = (float)player.state.matchmakingXP;
        float min = 0;
        if (currentLevelIndex > 0) {
            min = (float)TrailsSettings.networking.matchmakingLevelBoundaries[currentLevelIndex - 1];
        }
        float max;
        if (currentLevelIndex < TrailsSettings.networking.matchmakingLevelBoundaries.Length - 1) {
            max = (float)TrailsSettings.networking.matchmakingLevelBoundaries[currentLevelIndex];
        }
        else {
            max = (float)TrailsSettings.networking.matchmakingLevelBoundaries[TrailsSettings.networking.matchmakingLevelBoundaries.Length - 1];
        }
        // The XP fraction is scaled into a 0–0.95 fill. With boundaries 100, 250, 500, level 1 and
        // XP 175: min is 100, max is 250, the fraction is 0.5, the fill is 0.475, and the label
        // shows 2.
        float normalized = (currentLevelXP - min) / (max - min);
        MinMaxRange range = new MinMaxRange();
        range.min = 0f;
        range.max = 0.95f;
        playerInfoLevelBarFg.fillAmount = range.min + (normalized * (range.max - range.min));
        playerInfoLevelBarCurrentLevelLabel.text = (currentLevelIndex + 1).ToString();
        // Icons use the same clamped index, so matchmakingLevelIcons needs at least as many
        // entries as there are boundaries.
        playerInfoLevelBarCurrentLevelIcon.sprite = TrailsSettings.networking.matchmakingLevelIcons[currentLevelIndex];
    }

    /// <summary>
    /// Hides both info panels. ButtonSelectionChanged calls this when an empty row is focused.
    /// </summary>
    private void showEmptyPlayerInfoContainer(int playerIndex) {
        playerInfoContainer.SetBool(UIScreenManager.isVisibleHash, false);
        playerLevelInfoContainer.SetBool(UIScreenManager.isVisibleHash, false);
    }

    /// <summary>
    /// Counts votes from every human player, local and remote, for option 0 and option 1. Any other
    /// selection value, including no vote, is not counted. The counts then fill the two footer
    /// summaries.
    /// </summary>
    private void updateFooterVotingContainer() {
        int[] votingCountPerTrack = new int[2];
        for (int i = 0; i < TrailsPlayerController.humanPlayerControllers.Count; ++i) {
            TrailsPlayerController player = TrailsPlayerController.humanPlayerControllers[i];
            if (player.state.trackVotingSelection == (int)TrackVotingSelection.VoteTrack0) {
                ++votingCountPerTrack[0];
            }
            else if (player.state.trackVotingSelection == (int)TrackVotingSelection.VoteTrack1) {
                ++votingCountPerTrack[1];
            }
        }

        string leftTrackIdGUID = LobbyController.instance.trackIdVotingOption0;
        TrackSettings leftTrackSettings = TrailsSettings.game.getTrackFromGUID(leftTrackIdGUID);
        footerTrackVoteLeft.trackIcon.sprite = leftTrackSettings.displayIcon;
        footerTrackVoteLeft.trackIcon.preserveAspect = true;
        footerTrackVoteLeft.trackNameLabelBg.sprite = leftTrackSettings.displayNameBgImage;
        footerTrackVoteLeft.trackNameLabel.text = StringUtility.getLocalisedString(leftTrackSettings.displayName, CalneliaSystemLanguage.Unknown);
        footerTrackVoteLeft.numOfVotesLabel.text = StringUtility.getLocalisedString("Lobby_NumOfVotes", CalneliaSystemLanguage.Unknown).Replace("{NUMOFVOTES}", votingCountPerTrack[0].ToString());

        string rightTrackIdGUID = LobbyController.instance.trackIdVotingOption1;
        TrackSettings rightTrackSettings = TrailsSettings.game.getTrackFromGUID(rightTrackIdGUID);
        footerTrackVoteRight.trackIcon.sprite = rightTrackSettings.displayIcon;
        footerTrackVoteRight.trackIcon.preserveAspect = true;
        footerTrackVoteRight.trackNameLabelBg.sprite = rightTrackSettings.displayNameBgImage;
        footerTrackVoteRight.trackNameLabel.text = StringUtility.getLocalisedString(rightTrackSettings.displayName, CalneliaSystemLanguage.Unknown);
        footerTrackVoteRight.numOfVotesLabel.text = StringUtility.getLocalisedString("Lobby_NumOfVotes", CalneliaSystemLanguage.Unknown).Replace("{NUMOFVOTES}", votingCountPerTrack[1].ToString());
    }

    /// <summary>
    /// Row i mirrors player i. A character icon is set only when the player has a non-empty
    /// characterGUID that resolves to a profile; otherwise the row keeps its previous icon.
    /// </summary>
    private void updatePlayerRows() {

        for (int i = 0; i < TrailsPlayerController.humanPlayerControllers.Count; ++i) {
            TrailsPlayerController player = TrailsPlayerController.humanPlayerControllers[i];
            LobbyScreenPlayerRow playerRow = playerRows[i];

            if (player.state.characterGUID != string.Empty) {
                // player has selected a character
                CharacterProfile characterProfile = player.state.characterProfile;
                if (characterProfile != null) {
                    Sprite characteriIcon = characterProfile.inGameIconIdle;
                    playerRow.playerCounter.characterIcon.sprite = characteriIcon;
                    playerRow.playerCounter.setIconVisible(true);
                }
            }
            string playerName = string.Empty;
            if (string.IsNullOrEmpty(player.displayName)) {
                playerName = StringUtility.getLocalisedString("Lobby_PlayerNameGeneric", CalneliaSystemLanguage.Unknown);
            }
            else {
                playerName = player.displayName;
            }
            // The name goes through the player's addIconsToDisplayName before it reaches the row.
            playerRow.playerCounter.setName(player.addIconsToDisplayName(playerName));
        }

        // Clean up
        for (int j = TrailsPlayerController.humanPlayerControllers.Count; j < playerRows.Length; ++j) {
            LobbyScreenPlayerRow playerRow = playerRows[j];

            string searchingForPlayer = StringUtility.getLocalisedString("Lobby_Searching", CalneliaSystemLanguage.Unknown);
            playerRow.playerCounter.profileNameLabel.text = searchingForPlayer;
            playerRow.playerCounter.characterIcon.enabled = false;
        }
    }

    /// <summary>
    /// Rows past the player count hide the icon. Filled rows show it only while voice comms reports
    /// Talking. No event is subscribed for this, so the one-second auto refresh limits how late the
    /// icon can be.
    /// </summary>
    private void updateVoiceCommsIcons() {
        for (int i = 0; i < playerRows.Length; ++i) {
            if (i >= TrailsPlayerController.humanPlayerControllers.Count) {
                playerRows[i].voiceActivityIcon.enabled = false;
                continue;
            }
            TrailsPlayerController player = TrailsPlayerController.humanPlayerControllers[i];
            bool isTalking = (PlatformService.voiceComms.GetPlayerChatState(player) == PlayerChatState.Talking);
            playerRows[i].voiceActivityIcon.enabled = isTalking;
        }
    }
    #endregion
		
    #region Update

    /// <summary>
    /// Only does work while this is the active screen and a lobby controller exists. The countdown
    /// text is recomputed every frame, while full repaints are limited to about once a second
    /// unless an event triggers one sooner.
    /// </summary>
    private void Update() {
        if (UIScreenManager.activeScreen != screenType || !LobbyController.instance) {
            return;
        }

        updateCountdownLabel();

        handleControllingPlayerInput();

        // Auto refresh
        if (Time.time - timeOfLastRefresh > 1f) {
            doRefresh();
        }
	}

    /// <summary>
    /// Sets the header from the global game state. Countdowns subtract the time since
    /// LobbyController.countdownStartTime, measured on PhotonNetwork.time, from a configured
    /// duration. For example, a 30 second intermission that started 12 seconds ago shows 18
    /// seconds. Zero or less falls back to a plain state text.
    /// </summary>
    public void updateCountdownLabel() {
        switch (GlobalGameState.current) {
            case GameState.LobbyIntermission: {

                    // Clients may be behind (in LobbyWaitingForMinimumPlayers state) and will need to wait
                    if (!GlobalGameState.HaveAllClientsReachedLobbyState()) {
                        headerLabel.text = StringUtility.getLocalisedString("Lobby_WaitingForPlayersState", CalneliaSystemLanguage.Unknown);
                        break;
                    }

                    double timeElapsedSinceCountdownStarted = PhotonNetwork.time - LobbyController.instance.countdownStartTime;
                    double remainingTime = TrailsSettings.networking.matchmakingIntermissionDuration - timeElapsedSinceCountdownStarted;
                    if (remainingTime > 0) {
                        string countdownString = StringUtility.getFormattedTimeNoMilliseconds((float)remainingTime);
                        headerLabel.text = StringUtility.getLocalisedString("Lobby_IntermissionState", CalneliaSystemLanguage.Unknown).Replace("{COUNTDOWN}", countdownString);
                    }
                    else {
                        headerLabel.text = StringUtility.getLocalisedString("Lobby_WaitingForPlayersState", CalneliaSystemLanguage.Unknown);
                    }
                    break;
                }
            case GameState.LobbyWaitingForMinimumPlayers: {
                    headerLabel.text = StringUtility.getLocalisedString("Lobby_WaitingForPlayersState", CalneliaSystemLanguage.Unknown);
                    break;
                }
            // Same countdown arithmetic as the intermission, but using
            // matchmakingLobbyCountdownDuration and the race-starting texts.
            case GameState.LobbyWaitingForFullGame: {
                    double timeElapsedSinceCountdownStarted = PhotonNetwork.time - LobbyController.instance.countdownStartTime;
                    double remainingTime = TrailsSettings.networking.matchmakingLobbyCountdownDuration - timeElapsedSinceCountdownStarted;
                    if (remainingTime > 0) {
                        string countdownString = StringUtility.getFormattedTimeNoMilliseconds((float)remainingTime);
                        headerLabel.text = StringUtility.getLocalisedString("Lobby_RaceStartingStateWithCountdown", CalneliaSystemLanguage.Unknown).Replace("{COUNTDOWN}", countdownString);
                    }
                    else {
                        headerLabel.text = StringUtility.getLocalisedString("Lobby_RaceStartingState", CalneliaSystemLanguage.Unknown);
                    }
                    break;
                }
            default: {
                    // Relies on GameState ordering: Racing and every later state show race
                    // starting, and other earlier states show waiting.
                    if (GlobalGameState.current >= GameState.Racing) {
                        headerLabel.text = StringUtility.getLocalisedString("Lobby_RaceStartingState", CalneliaSystemLanguage.Unknown);
                    }
                    else {
                        headerLabel.text = StringUtility.getLocalisedString("Lobby_WaitingForPlayersState", CalneliaSystemLanguage.Unknown);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// The cancel action is read only in PlayerSelect with screen buttons enabled, and fires on
    /// release rather than on press.
    /// </summary>
    private void handleControllingPlayerInput() {
        if (!areScreenButtonsEnabled || currentState != LobbyScreenState.PlayerSelect) {
            return;
        }
        if (InputModuleActionAdapter.uiActions.menuCancel.WasReleased) {
            goBackToPreviousScreen();
		}
    }

    #endregion

    #region State

    /// <summary>
    /// Switches state, makes either the player rows or the voting container interactable (never
    /// both), and animates the voting container in or out. The selection is cleared before the new
    /// target is set, so the old control is deselected first.
    /// </summary>
    private void ChangeState(LobbyScreenState newState) {
		
        Debug.Log("Changing LobbyScreenState to " + newState.ToString());
		currentState = newState;

        // Container enable
        bool isLeftRightContainerVisible = (newState == LobbyScreenState.VotingForNextTrack);
        for (int i = 0; i < playerRows.Length; i++) {
            playerRows[i].playerCounter.canvasGroup.interactable = !isLeftRightContainerVisible;
        }
        votingContainer.interactable = isLeftRightContainerVisible;
        votingContainerAnimator.SetBool(UIScreenManager.isVisibleHash, isLeftRightContainerVisible);

        // Change selection
        PersistentObjects.eventSystem.SetSelectedGameObject(null);
        GameObject newObjectToSelect = null;
        switch (newState) {
            case LobbyScreenState.VotingForNextTrack: {
                    // Random.Range with integer bounds excludes 2, so the left and right buttons
                    // are each chosen half the time.
                    if (Random.Range(0, 2) == 0) {
                        newObjectToSelect = trackVoteButtonLeft.gameObject;
                    }
                    else {
                        newObjectToSelect = trackVoteButtonRight.gameObject;
                    }
                }
                break;
            case LobbyScreenState.PlayerSelect:
            default: {
                    newObjectToSelect = GetFirstLocalPlayerRow();

                    // When there is no local row, row 0 is focused so the screen still has a
                    // selection.
                    if (newObjectToSelect == null) {
                        // locate an alternative to select
                        Debug.LogWarning("No local players found - selecting first remote player in list");
                        newObjectToSelect = playerRows[0].playerCounter.gameObject;
                    }
                    break;
                }
        }
        PersistentObjects.eventSystem.SetSelectedGameObject(newObjectToSelect);
    }
		
	/// <summary>
	/// Plays the cancel sound and asks for confirmation. Yes runs LeaveLobby and No runs
	/// StayInLobby.
	/// </summary>
	private void goBackToPreviousScreen() {

        // Play SFX!     
        PlayButtonSFX(ButtonPressType.CancelFired);

        // Confirmation
        string alertString = StringUtility.getLocalisedString("Lobby_AreYouSureYouWantToLeave", CalneliaSystemLanguage.Unknown);
        string yesString = StringUtility.getLocalisedString("General_Yes", CalneliaSystemLanguage.Unknown);
        string noString = StringUtility.getLocalisedString("General_No", CalneliaSystemLanguage.Unknown);
        AlertScreen.showAlertScreen(alertString, yesString, LeaveLobby, noString, StayInLobby, false, false);
    }

    /// <summary>
    /// Marks the disconnect as the player's choice before anything else runs, clears a pending
    /// invite where the platform supports it, disconnects only if connected, and then moves to the
    /// main menu.
    /// </summary>
    private void LeaveLobby() {
        LobbyController.instance.didChooseToDisconnect = true;

        // Clear any pending invite
        if (PlatformService.networking.IsReceivingRemoteGameInvitesSupported) {
            PlatformService.networking.SetRemoteInviteState(RemoteInviteState.NoInvitePending);
        }

        if (PlatformService.networking.IsConnectedToGame) {
            PlatformService.networking.DisconnectFromNetwork();
        }
        GlobalGameState.ChangeState(GameState.MainMenu, false);
    }

    /// <summary>
    /// Sets the game state to LobbyWaitingForMinimumPlayers whichever lobby state was current
    /// before the prompt.
    /// </summary>
    private void StayInLobby() {
        // Revert state
        GlobalGameState.ChangeState(GameState.LobbyWaitingForMinimumPlayers, false);
    }

    #endregion

    #region Player Row Helpers

    /// <summary>
    /// Returns the counter of the first row whose player is human and has authority, scanning only
    /// indices valid for both lists. It logs a warning and returns null when there is none.
    /// </summary>
    private GameObject GetFirstLocalPlayerRow() {
        for (int i = 0; i < playerRows.Length && i < TrailsPlayerController.humanPlayerControllers.Count; ++i) {
            TrailsPlayerController player = TrailsPlayerController.humanPlayerControllers[i];
            bool isLocalPlayer = (player.state.isHuman && player.hasAuthority);
            if (isLocalPlayer) {
                return playerRows[i].playerCounter.gameObject;
            }
        }

        Debug.LogWarning("Could not find local player row");
        return null;
    }

    /// <summary>
    /// Relies on GameState ordering: the character can be changed only in states before Racing.
    /// </summary>
    private bool canRacerSelectionBeChanged {
        get {
            return GlobalGameState.current < GameState.Racing;
        }
    }

    /// <summary>
    /// Platform capability check shared by the footer prompt and the empty-row press.
    /// </summary>
    private bool canInviteFriendToGame {
        get {
            return PlatformService.networking.IsSendingRemoteGameInvitesSupported;
        }
    }

    #endregion

    #region Touch / Gamepad / Keyboard

    /// <summary>
    /// Once a second while enabled, it corrects a focus that belongs to the other state. In
    /// PlayerSelect a focused vote button is replaced, and in voting anything other than a vote
    /// button is replaced. The replacement is getInitiallySelectedGameObject. It acts only when
    /// this screen is active, the event system is enabled, something is selected and UGUI
    /// navigation is on, so an empty selection is left alone.
    /// </summary>
    private IEnumerator CheckLobbyButtonSelectionIsValid() {
        while (this.enabled) {
            // If this screen is active and we have no player row or voting button selected, select a good one
            EventSystem eventSystem = PersistentObjects.eventSystem;
            if (UIScreenManager.activeScreen == screenType && eventSystem.enabled && eventSystem.currentSelectedGameObject != null && isUGUINavigationEnabled) {
                if (currentState != LobbyScreenState.VotingForNextTrack && (eventSystem.currentSelectedGameObject == trackVoteButtonLeft.gameObject || eventSystem.currentSelectedGameObject == trackVoteButtonRight.gameObject)) {
                    eventSystem.SetSelectedGameObject(null);
                    eventSystem.SetSelectedGameObject(getInitiallySelectedGameObject());
                }
                else if (currentState == LobbyScreenState.VotingForNextTrack && (eventSystem.currentSelectedGameObject != trackVoteButtonLeft.gameObject && eventSystem.currentSelectedGameObject != trackVoteButtonRight.gameObject)) {
                    eventSystem.SetSelectedGameObject(null);
                    eventSystem.SetSelectedGameObject(getInitiallySelectedGameObject());
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Writes the same vote into every local player's state and moves to PlayerSelect, which also
    /// makes haveAllLocalPlayersAlreadyVoted true on the next enable. The index is clamped to 0–1
    /// and added to VoteTrack0, so index 5 gives VoteTrack1. This relies on VoteTrack1 directly
    /// following VoteTrack0.
    /// </summary>
    public void OnVoteButtonPressed(int buttonIndex) {
        if (!areScreenButtonsEnabled || currentState != LobbyScreenState.VotingForNextTrack) {
            return;
        }

        int trackVote = (int)TrackVotingSelection.VoteTrack0 + Mathf.Clamp(buttonIndex, 0, 1);
        for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; ++i) {
            TrailsPlayerController.localHumanPlayerControllers[i].state.trackVotingSelection = trackVote;
        }
        PlayButtonSFX(ButtonPressType.SubmitFired);
        ChangeState(LobbyScreenState.PlayerSelect);
    }

    /// <summary>
    /// Ignores changes in the first half second after activation and while another screen is
    /// active. It then sets the footer submit prompt and the info panel for the focused control. An
    /// empty prompt hides the footer.
    /// </summary>
    public override void ButtonSelectionChanged() {
        // Ignore selection changes right after the screen became active
        if (elapsedUnscaledTimeSinceScreenBecameActive < 0.5f) {
            return;
        }
        if (UIScreenManager.activeScreen != screenType) {
            return;
        }
        base.ButtonSelectionChanged();

        // Footer A button text
        string newString = string.Empty;
        if(currentState == LobbyScreenState.PlayerSelect) {
            GameObject currentSelectedGO = PersistentObjects.eventSystem.currentSelectedGameObject;
            if (currentSelectedGO != null && currentSelectedGO.GetComponent<PlayerCounter>()) {
                // The row index is the counter's parent sibling index, compared against the player
                // count to tell empty rows from filled ones.
                int playerIndex = currentSelectedGO.transform.parent.GetSiblingIndex();
                if (playerIndex >= TrailsPlayerController.humanPlayerControllers.Count) {
                    // when the player selects an empty row (not filled yet)
                    if (canInviteFriendToGame) {
                        newString = StringUtility.getLocalisedString("Lobby_InviteFriend", CalneliaSystemLanguage.Unknown).Replace(
                            "{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1)
                        );
                    }
                    showEmptyPlayerInfoContainer(playerIndex);
                }
                else {
                    // when the player has selected a filled player row
                    updatePlayerInfoContainer(playerIndex);

                    TrailsPlayerController playerInfo = TrailsPlayerController.humanPlayerControllers[playerIndex];
                    bool isLocalPlayer = (playerInfo.state.isHuman && playerInfo.hasAuthority);
                    bool isRemotePlayerOnAnotherPlatform = (playerInfo.state.isHuman && !playerInfo.hasAuthority && playerInfo.state.platformGUID != PlatformService.instance.GUID);
                    // Prompt order: a local player gets change character. A same-platform remote
                    // player gets view player if the platform supports info UI. A remote player on
                    // another platform gets block player. Any other case leaves the prompt empty.
                    if (isLocalPlayer) {
                        newString = StringUtility.getLocalisedString("Lobby_ChangeCharacter", CalneliaSystemLanguage.Unknown).Replace(
                               "{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1)
                        );
                    }
                    else if (!isRemotePlayerOnAnotherPlatform && PlatformService.playerInfo.IsShowingPlatformInfoUISupported) {
                        string showUserInfoText = "Lobby_ViewPlayer";
                        newString = StringUtility.getLocalisedString(showUserInfoText, CalneliaSystemLanguage.Unknown).Replace(
                            "{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1)
                        );
                    }
                    else if (isRemotePlayerOnAnotherPlatform) {
                        string blockPlayerText = "Lobby_BlockPlayer";
                        newString = StringUtility.getLocalisedString(blockPlayerText, CalneliaSystemLanguage.Unknown).Replace(
                            "{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1)
                        );
                    }
                }
            }
        }
        else {
            newString = StringUtility.getLocalisedString("Lobby_VotePrompt", CalneliaSystemLanguage.Unknown).Replace(
                "{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1)
            );
        }
        footerSubmitPrompt.gameObject.SetActive(!string.IsNullOrEmpty(newString));
        footerSubmitPrompt.GetComponentInChildren<TextMeshProUGUI>().text = newString;


        // Animate player/voting rows when child is selected
        for (int i = 0; i < playerRows.Length; ++i) {
            if (PersistentObjects.eventSystem.currentSelectedGameObject == playerRows[i].playerCounter.gameObject) {
                continue;
            }
            playerRows[i].playerCounter.button.enabled = false;
            playerRows[i].playerCounter.button.enabled = true;
            playerRows[i].playerCounter.animator.SetTrigger("Normal");
        }

    }

    /// <summary>
    /// An empty row starts the invite flow when supported. A filled row follows the same cases as
    /// the footer prompt: it toggles a cross-platform block, shows platform info, or opens
    /// character select for a local player before racing. In any other case nothing happens.
    /// </summary>
    public void OnPlayerButtonPressed(int buttonIndex) {
        if (!areScreenButtonsEnabled) {
            return;
        }
        if (buttonIndex >= TrailsPlayerController.humanPlayerControllers.Count) {
            //  empty row
            if (canInviteFriendToGame) {
                PlayButtonSFX(ButtonPressType.SubmitFired);
                PlatformService.networking.StartRemoteGameInviteFlow();
            }
            return;
        }

        TrailsPlayerController thisLocalPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl();
        TrailsPlayerController selectedPlayer = TrailsPlayerController.humanPlayerControllers[buttonIndex];

        bool isLocalPlayer = (selectedPlayer.state.isHuman && selectedPlayer.hasAuthority);
        bool isRemotePlayerOnAnotherPlatform = (selectedPlayer.state.isHuman && !selectedPlayer.hasAuthority && selectedPlayer.state.platformGUID != PlatformService.instance.GUID);

        
        // A player on another platform takes this branch even without info UI support, and that
        // case is checked first, so blocking wins over showing info.
        if (!isLocalPlayer && (isRemotePlayerOnAnotherPlatform || PlatformService.playerInfo.IsShowingPlatformInfoUISupported)) {
            if (isRemotePlayerOnAnotherPlatform) {
                // Players on another platform can't be shown in the platform UI,
                // so this button toggles blocking them instead
                if (thisLocalPlayer.saveData.isPlayerOnCrossPlatformBlockList(selectedPlayer)) {
                    thisLocalPlayer.saveData.removePlayerFromCrossPlatformBlockList(selectedPlayer);
                    LobbyController.blockListDidChangeThisSession = true;
                }
                else {
                    thisLocalPlayer.saveData.addPlayerToCrossPlatformBlockList(selectedPlayer);
                    LobbyController.blockListDidChangeThisSession = true;
                }
            }
            else {
                // Since we are supporting player features, show user info
                PlayButtonSFX(ButtonPressType.SubmitFired);
                PlatformService.playerInfo.ShowPlatformInfoUI(selectedPlayer.state.onlineUserId);
            }
        }
        else if (isLocalPlayer && canRacerSelectionBeChanged) {
            // Show character select screen
            PlayButtonSFX(ButtonPressType.SubmitFired);
            GlobalGameState.ChangeState(GameState.LobbyCharacterSelect, false);
        }
    }

    /// <summary>
    /// Returns an empty string for null or empty input. Otherwise it hashes the UTF-8 bytes with
    /// SHA-256 and returns the 32-byte result as 64 uppercase hex characters, with BitConverter's
    /// dashes removed.
    /// </summary>
    private static string GetStringSha256Hash(string text) {
        if (string.IsNullOrEmpty(text)) {
            return string.Empty;
        }

        using (SHA256Managed hashstring = new SHA256Managed()) {
            byte[] hash = Encoding.UTF8.GetBytes(text);
            byte[] hashedInputBytes = hashstring.ComputeHash(hash);
            return System.BitConverter.ToString(hashedInputBytes).Replace("-", string.Empty);
        }
    }

    #endregion
}
