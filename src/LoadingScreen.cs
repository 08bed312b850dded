/*
 * Configures the loading screen each time it is enabled, choosing its background, caption, hint
 * and spinner from the current global game state. Startup and unloading states pick a Japanese or
 * Latin background by system language and show a generic loading caption. Track-loading states
 * take the background and name from the race controller's current track and show a random gameplay
 * hint. The chosen values are first stored in private fields and then applied to the UI components
 * in one pass. A coroutine can also fetch a background sprite from the "loading" asset bundle and
 * assign it to both the image and the field.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : UIScreenBase {

	public Image loadingIcon;

	public Image bgImage;

	public CanvasGroup loadingBarContainer;

	public TextMeshProUGUI loadingLabel;

	public CanvasGroup hintsContainer;

	public TextMeshProUGUI hintsLabel;

	private Sprite backgroundImage;

	private string loadingText;

	private bool showGameplayHints = false;

	private bool showLoadingIndicator = false;

	protected LoadingScreen()
		: base(UIScreen.LoadingScreen) { }

	protected override void setupLocalisation() { }

	protected override GameObject getInitiallySelectedGameObject() {
		return null;
	}

	public override void Awake() {
		base.Awake();
	}

	public override void OnEnable() {
		base.OnEnable();

		switch (GlobalGameState.current) {
			case GameState.StartupStartLoadingToFirstScreen:
				bool isJapanese = PlatformService.hardware.CurrentSystemLanguage == CalneliaSystemLanguage.Japanese;
				backgroundImage = isJapanese ? TrailsSettings.ui.preGameLoadingBackground_Japanese : TrailsSettings.ui.preGameLoadingBackground_Latin;
				loadingText = StringUtility.getLocalisedString("Loading_LoadingLabel");
				showGameplayHints = false;
				showLoadingIndicator = true;
				break;

			// Both track-loading states read the track from the race controller, so its state must
			// already hold the destination track when this screen is enabled.
			case GameState.LoadingStartLoadingToBackend:
				TrackSettings trackSettings = RaceController.instance.state.track;
				string raceTrackName = StringUtility.getLocalisedString(trackSettings.displayName);
				backgroundImage = trackSettings.loadingScreenBackground;
				// The localised template carries a {RACETRACKNAME} placeholder that is swapped for
				// the localised track name.
				loadingText = StringUtility.getLocalisedString("Loading_TravellingTo").Replace("{RACETRACKNAME}", raceTrackName);
				showGameplayHints = true;
				showLoadingIndicator = true;
				break;

			case GameState.LoadingToNextTournamentTrack:
				TrackSettings trackSettings_tournament = RaceController.instance.state.track;
				string raceTrackName_tournament = StringUtility.getLocalisedString(trackSettings_tournament.displayName);
				backgroundImage = trackSettings_tournament.loadingScreenBackground;
				loadingText = StringUtility.getLocalisedString("Loading_TravellingTo").Replace("{RACETRACKNAME}", raceTrackName_tournament);
				showGameplayHints = true;
				showLoadingIndicator = true;
				break;

			case GameState.LoadingStartUnloadingToJoinRemoteSessionScreen:
			case GameState.LoadingStartUnloadingToMainMenu:
			case GameState.LoadingStartUnloadingToLobby:
			case GameState.LoadingStartUnloadingToTournamentSelect:
			case GameState.LoadingStartUnloadingToCustomRace:
			case GameState.LoadingStartUnloadingToTitleScreen:
				bool isJapanese_unloading = PlatformService.hardware.CurrentSystemLanguage == CalneliaSystemLanguage.Japanese;
				backgroundImage = isJapanese_unloading ? TrailsSettings.ui.unloadingScreenBackground_Japanese : TrailsSettings.ui.unloadingScreenBackground_Latin;
				loadingText = StringUtility.getLocalisedString("Loading_LoadingLabel");
				showGameplayHints = false;
				showLoadingIndicator = true;
				break;

			// An unlisted state only logs; the fields keep the values from the previous enable,
			// and those are applied below.
			default:
				Debug.LogError("Uncaught GameState in LoadingScreen: " + GlobalGameState.current);
				break;
		}

		loadingIcon.gameObject.SetActive(true);
		loadingLabel.gameObject.SetActive(true);

		// A null sprite leaves the image's current sprite in place instead of blanking it.
		if (backgroundImage) {
			bgImage.sprite = backgroundImage;
		}
		loadingLabel.text = loadingText;
		// Hints are hidden by alpha, so the container stays active.
		hintsContainer.alpha = showGameplayHints ? 1.0f : 0.0f;
		if (showGameplayHints) {
			// The integer overload excludes the upper bound, so the keys run from
			// Loading_GameplayHint0 to Loading_GameplayHint29.
			int randomHintIndex = UnityEngine.Random.Range(0, 30);
			hintsLabel.text = StringUtility.getLocalisedString("Loading_GameplayHint" + randomHintIndex);
		}

		loadingBarContainer.gameObject.SetActive(showLoadingIndicator);

	}

	IEnumerator GetLoadingScreenBgFromBundle(string filename) {
		// Without asset bundles the coroutine ends at once and the background is left unchanged.
		if (!LoadingController.isUsingAssetBundles) {
			yield break;
		}
		yield return StartCoroutine(LoadingController.instance.LoadAssetFromBundle<Sprite>("loading", filename, (result) => {
			this.bgImage.sprite = this.backgroundImage = result;
		}));
	}

}
