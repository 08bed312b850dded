/*
 * Introduces the track before a race, showing its icon, its name, the race mode with any
 * tournament race count, and the music now playing. Online, only the master client moves the
 * screen on, automatically once a countdown ends. Offline, the Next button stays hidden until a
 * minimum display time has passed and then takes focus. Moving on goes straight to the pre-race
 * intro when online or outside a tournament. Otherwise it goes to pre-race dialogue when the event
 * has any, or else to the tournament target screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrackIntroScreen : UIScreenBase {

    public TextMeshProUGUI welcomeLabel;
    public TextMeshProUGUI trackNameLabel;
    public Image trackIcon;
    public TextMeshProUGUI gameModeLabel;
    public TextMeshProUGUI musicInfoLabel;

    public Button nextButton;

    protected TrackIntroScreen() : base(UIScreen.TrackIntroScreen) { }

    protected override void setupLocalisation()
    {
        nextButton.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility.getLocalisedString("General_Next")
                                                                    .Replace("{A}", StringUtility.getStringCodeForInputButton(InControl.InputControlType.Action1));
    }

    protected override GameObject getInitiallySelectedGameObject() {
        // Online there is no initial selection, because the Next button is only ever revealed
        // offline.
        return PlatformService.networking.IsConnectedToGame ? null : nextButton.gameObject;
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // The button starts hidden; handleProgressionToNextScreen reveals it offline once the
        // minimum time has passed.
        nextButton.gameObject.SetActive(false);

        //Track Icon and Label
        trackIcon.sprite = TrackContainer.instance.trackSettings.displayIcon;
        trackIcon.preserveAspect = true;

        welcomeLabel.text = StringUtility.getLocalisedString("TrackIntro_WelcomeTo");
        trackNameLabel.text = StringUtility.getLocalisedString(TrackContainer.instance.trackSettings.displayName);

        string raceModeDisplayName = StringUtility.getLocalisedString(RaceController.instance.state.raceMode.displayName);

        string raceTypeString = raceModeDisplayName;

        //Append Tournament Race Count
        if (TournamentController.instance.isTournamentActive) {
            string raceCountString = StringUtility.getLocalisedString("TrackIntro_RaceCount");
            raceCountString = raceCountString.Replace("{CURRENTRACEINDEX}", (TournamentController.instance.currentRaceIndex + 1).ToString());
            raceCountString = raceCountString.Replace("{NUMOFRACESINTOURNAMENT}", TournamentController.instance.getNumOfRacesInTournament().ToString());
            raceTypeString += " | " + raceCountString;
        }

        gameModeLabel.text = raceTypeString;

        //Music info
        MusicTrackSettings trackSettings = MusicController.instance.trackToPlay;
        string trackArtist = trackSettings.artist;
        // The track name is wrapped in a larger size tag before it is put into the localised
        // template.
        string displayableMusicTrackName = "<size=+16>" + trackSettings.trackName + "</size>";

        string nowPlayingText = StringUtility.getLocalisedString("TrackIntro_NowPlaying");
        nowPlayingText = nowPlayingText.Replace("{MUSICTRACKNAME}", displayableMusicTrackName);
        nowPlayingText = nowPlayingText.Replace("{MUSICTRACKARTIST}", trackArtist);

        musicInfoLabel.text = nowPlayingText;
    }

    void Update() {
        if (UIScreenManager.activeScreen != screenType)
            return;

        handleProgressionToNextScreen();
    }

    void handleProgressionToNextScreen() {
        // Connected clients that are not the master neither see the button nor move the screen on
        // here.
        if (PlatformService.networking.IsConnectedToGame && PlatformService.networking.IsMasterClient) {
            if (elapsedTimeSinceScreenBecameActive > TrailsSettings.networking.matchmakingTrackIntroScreenAutoCountdownDuration) {
                proceedToNextScreen();
            }
        } else if (!PlatformService.networking.IsConnectedToGame) {
            bool mustWaitBeforeNext = elapsedTimeSinceScreenBecameActive < TrailsSettings.ui.minimumTimeTrackIntroIsVisibleFor;
            bool shouldShowNextButton = !mustWaitBeforeNext;

            // The button is toggled only when its visibility changes, so selection is set just
            // once, when it appears.
            if (nextButton.gameObject.activeSelf != shouldShowNextButton) {
                nextButton.gameObject.SetActive(shouldShowNextButton);
                if (shouldShowNextButton) {
                    PersistentObjects.eventSystem.SetSelectedGameObject(nextButton.gameObject);
                }
            }
        }
    }

    void proceedToNextScreen() {
        if (PlatformService.networking.IsConnectedToGame) {
            GlobalGameState.ChangeState(GameState.RacingPreRaceIntro, true);
        } else {
            if (!TournamentController.instance.isTournamentActive) {
                GlobalGameState.ChangeState(GameState.RacingPreRaceIntro);
            } else {
                if (TournamentController.instance.currentRaceEvent.preRaceDialogues.Count > 0) {
                    GlobalGameState.ChangeState(GameState.TournamentPreRaceDialogue);
                } else {
                    GlobalGameState.ChangeState(GameState.TournamentPreRaceTarget);
                }
            }
        }
    }

    public void NextButtonPressed()
	{
        if (!areScreenButtonsEnabled)
            return;

        // These guards repeat the reveal rule and also require race authority and the track-intro
        // state, so a press after the state has moved on does nothing.
        if (elapsedTimeSinceScreenBecameActive < TrailsSettings.ui.minimumTimeTrackIntroIsVisibleFor)
            return;

        if (!RaceController.instance.hasAuthority)
			return;

        if (GlobalGameState.current != GameState.RacingTrackIntro)
            return;

        PlayButtonSFX(ButtonPressType.SubmitFired);

        proceedToNextScreen();
    }
}
