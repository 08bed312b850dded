/*
 * Shows each local signed-in player's XP change after a race, animating a bar and counters from
 * the XP they had before the race to their current XP, then leaves for the lobby or main menu.
 * OnEnable first checks the network: when disconnected it shows an alert and disables the
 * component, so Update never runs. Otherwise it points the input module at the controlling device,
 * activates the container that matches the player count and starts the showLevellingUp coroutine.
 * Several methods recompute the filtered player list, and the row arrays are indexed by the same
 * player indices. Update, only while this screen is the active one, lets the master client move on
 * after a countdown.
 */
using UnityEngine;
using System;
using TMPro;
using Calnelia;
using InControl;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelUpScreen : UIScreenBase {

	public TextMeshProUGUI headerLabel;
	public TextMeshProUGUI subheaderLabel;

	public Transform singlePlayerContainer;
	public LevelUpRow[] singlePlayerLevelUpRows;

	public Transform twoPlayerContainer;
	public LevelUpRow[] twoPlayerLevelUpRows;

	public Transform threePlayerContainer;
	public LevelUpRow[] threePlayerLevelUpRows;

	public Transform fourPlayerContainer;
	public LevelUpRow[] fourPlayerLevelUpRows;

	public TextMeshProUGUI progressNotSavedForGuestsLabel;

	[System.NonSerialized]
	public InputDevice controllingInputDevice;

	/// <summary>
	/// Level each row showed on the previous animation step, compared against the current level to
	/// detect a level-up. It is reallocated zero-filled for each run; a mismatch on the first pass
	/// is harmless because that pass waits rather than playing sounds.
	/// </summary>
	uint[] currentLevelLastFrame;

	/// <summary>
	/// Time.time of the last tick sound, used to space ticks at least
	/// levelUpScreenTimeBetweenSFXTicks apart.
	/// </summary>
	float timeOfLastSFXTick;
	float dialogueCharacterPointer;
	
	/// <summary>
	/// The screen type passed to the base is what Update compares with
	/// UIScreenManager.activeScreen.
	/// </summary>
	protected LevelUpScreen () : base (UIScreen.LevelUpScreen) {

	}

	protected override void setupLocalisation () {

		headerLabel.text = StringUtility.getLocalisedString ("LevelUp_Header");
		subheaderLabel.text = StringUtility.getLocalisedString ("LevelUp_Subheader");
		progressNotSavedForGuestsLabel.text = StringUtility.getLocalisedString ("LevelUp_GuestNotification");

	}

	protected override GameObject getInitiallySelectedGameObject () {
		return null;
	}

	public override void Awake () {
		base.Awake ();
	}

	public override void OnEnable () {

		base.OnEnable ();


		if (!PlatformService.networking.IsConnectedToNetwork) {
			string disconnectedMessage = StringUtility.getLocalisedString ("Alert_DisconnectedFromMatch");
			string okText = StringUtility.getLocalisedString ("General_Ok");
			AlertScreen.showAlertScreen (disconnectedMessage, okText, disconnectedAlertDismissed);
			// don't run update
			enabled = false;
			// Returning here skips the container setup and the coroutine, so nothing is animated
			// behind the alert.
			return;
		}

		// The device override is applied only when one was assigned; OnDisable always resets it to
		// null.
		if (controllingInputDevice != null) {
			PersistentObjects.inputModule.Device = controllingInputDevice;
		}

		togglePlayerNumContainers ();
		StartCoroutine (showLevellingUp ());

	}

	/// <summary>
	/// Runs after the disconnection alert is dismissed and sends the game back to network character
	/// select.
	/// </summary>
	void disconnectedAlertDismissed () {
		GlobalGameState.ChangeState (GameState.NetworkGameCharacterSelect);
	}

	void Update () {

		// While another screen, such as an alert, is active, nothing advances.
		if (UIScreenManager.activeScreen != screenType) {
			return;
		}

		handleProgressionToNextScreen ();

	}

	void handleProgressionToNextScreen () {

		// Only a master client still connected to a game advances automatically, once the screen
		// has been active longer than the countdown setting; proceedToNextScreen further requires
		// race authority.
		if (PlatformService.networking.IsConnectedToGame && PlatformService.networking.IsMasterClient && elapsedTimeSinceScreenBecameActive > TrailsSettings.networking.matchmakingLevelUpScreenAutoCountdownDuration) {
			proceedToNextScreen ();
		}

	}

	void togglePlayerNumContainers () {

		// At most one container is active; with zero players or more than four, all four are
		// hidden.
		TrailsPlayerController[] controllers = getPlayerControllersWithSaveGameData ();

		singlePlayerContainer.gameObject.SetActive (controllers.Length == 1);
		twoPlayerContainer.gameObject.SetActive (controllers.Length == 2);
		threePlayerContainer.gameObject.SetActive (controllers.Length == 3);
		fourPlayerContainer.gameObject.SetActive (controllers.Length == 4);

	}

	/// <summary>
	/// Keeps local human players in their original order, skipping guests, players with no input or
	/// no save data, and players whose online user id is empty.
	/// </summary>
	TrailsPlayerController[] getPlayerControllersWithSaveGameData () {

		List<TrailsPlayerController> controllers = new List<TrailsPlayerController> ();
		for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++) {
			TrailsPlayerController controller = TrailsPlayerController.localHumanPlayerControllers [i];
			if (controller.state.isGuest || controller.input == null || controller.saveData.saveGameData == null) {
				continue;
			}
			if (!controller.state.onlineUserId.Equals (string.Empty)) {
				controllers.Add (controller);
			}
		}
		return controllers.ToArray ();

	}

	/// <summary>
	/// Picks the row array that matches the filtered player count (1 to 4); any other count logs an
	/// error and yields null.
	/// </summary>
	LevelUpRow[] getTargetLevelUpRows () {

		TrailsPlayerController[] controllers = getPlayerControllersWithSaveGameData ();
		if (controllers.Length == 1) {
			return singlePlayerLevelUpRows;
		}
		if (controllers.Length == 2) {
			return twoPlayerLevelUpRows;
		}
		if (controllers.Length == 3) {
			return threePlayerLevelUpRows;
		}
		if (controllers.Length == 4) {
			return fourPlayerLevelUpRows;
		}
		Debug.LogError ("Uncaught number of local players: " + controllers.Length);
		return null;
	}

	/// <summary>
	/// Runs once per enable. The first pass paints the starting values and waits. Each later pass,
	/// one per frame, lerps every row toward its end value and plays tick and level-up sounds.
	/// </summary>
	public IEnumerator showLevellingUp () {

		TrailsPlayerController[] playerControllers = getPlayerControllersWithSaveGameData ();
		LevelUpRow[] levelUpRows = getTargetLevelUpRows ();

		// The notice appears whenever any local human player was filtered out, which includes
		// players lacking input, save data or an online id, not only guests.
		bool areGuestPlayersPlaying = playerControllers.Length != TrailsPlayerController.localHumanPlayerControllers.Count;
		progressNotSavedForGuestsLabel.enabled = areGuestPlayersPlaying;
		
		uint[] startingXP = new uint[playerControllers.Length];
		uint[] endingXP = new uint[playerControllers.Length];
		currentLevelLastFrame = new uint[playerControllers.Length];

		bool[] isLosingXPPoints = new bool[playerControllers.Length];
		bool shouldPlaySFX = false;
		
		for (int i = 0; i < levelUpRows.Length; i++) {
			levelUpRows [i].profileNameLabel.text = playerControllers [i].addIconsToDisplayName (playerControllers [i].displayName);
			endingXP [i] = playerControllers [i].state.matchmakingXP;
			// Casting to int lets the subtraction go below zero instead of wrapping as uint. For
			// example, ending 120 with 50 earned gives 70; ending 30 with 50 earned gives -20,
			// which the clamp below raises to 0. The clamp's upper bound keeps the start from ever
			// exceeding the end.
			int startingXPAsIfNothingWereEarnedThisRace = (int)endingXP[i] - (int)playerControllers [i].state.matchmakingXPEarnedDuringRace;
			startingXP [i] = (uint)Mathf.Clamp (startingXPAsIfNothingWereEarnedThisRace, 0.0f, endingXP[i]); // how much xp they already had at the start of the race

			isLosingXPPoints [i] = startingXP [i] < endingXP [i];

			// Sounds play only if at least one player's XP actually changed.
			if (startingXP [i] != endingXP [i]) {
				shouldPlaySFX = true;
			}
		}

		bool isFirstFrame = true;
		MinMaxRange fillRange = new MinMaxRange ();
		fillRange.min = 0.0f;
		fillRange.max = 0.96f;
		// fillProgress advances by deltaTime times the count-up speed and is capped at exactly 1,
		// so the end value is always drawn; the pass after 1 sets it to 2 to exit. For example,
		// with a step of 0.2 from 0.9, the next value is 1.0, not 1.1. That pass runs, and then
		// the loop ends.
		for (float fillProgress = 0.0f; fillProgress <= 1.0f; fillProgress = (fillProgress >= 1.0f) ? 2.0f : Mathf.Min (1.0f, fillProgress + Time.deltaTime * TrailsSettings.ui.xpPointsCountupSpeed)) {

			bool didLevelUp = false;

			for (int i = 0; i < levelUpRows.Length; i++) {

				// Rows that are individually inactive are left untouched.
				if (!levelUpRows [i].isActiveAndEnabled) {
					continue;
				}
				
				// Fractional XP between the start and end values for this frame.
				float startingPlusProgress = Mathf.Lerp (startingXP [i], endingXP [i], fillProgress);

				// NOTE: this is not a boundary -- it *is* the number they have
				int numOfXP = Mathf.FloorToInt (startingPlusProgress);
				// The level is derived from the whole-number XP, so the displayed level changes as
				// soon as the rolling count crosses a boundary.
				uint currentLevel = TrailsPlayerState.getMatchmakingLevel ((uint)numOfXP);
				
				// Next level is capped at the last boundary index, so at the top level both labels
				// and icons show the same level.
				uint nextLevel = (uint)Mathf.Clamp (currentLevel + 1, 0f, TrailsSettings.networking.matchmakingLevelBoundaries.Length - 1);
				// +1 on each because our levels are laid out as "0 to max-1" but we display as "1 to max"
				levelUpRows [i].currentLevelNumLabel.text = (currentLevel + 1).ToString ();
				levelUpRows [i].nextLevelNumLabel.text = (nextLevel + 1).ToString ();
				// Icons are indexed by level, so the icon array needs an entry for every level
				// reached here, up to the last boundary index.
				levelUpRows [i].currentLevelIcon.sprite = TrailsSettings.networking.matchmakingLevelIcons [currentLevel];
				levelUpRows [i].nextLevelIcon.sprite = TrailsSettings.networking.matchmakingLevelIcons [nextLevel];
				
				float min = 0.0f;
				// always start from 0
				if (currentLevel > 0) {
					// unless you're not on the first level
					min = TrailsSettings.networking.matchmakingLevelBoundaries [currentLevel - 1];
				}
				// The bar shows progress within the current level. For example, at level 1 with
				// boundaries 100 and 250, XP 175 fills (175 - 100) / (250 - 100) = 0.5.
				float max = TrailsSettings.networking.matchmakingLevelBoundaries [currentLevel];
				float ratio = (startingPlusProgress - min) / (max - min);
				levelUpRows [i].levelUpBarFg.fillAmount = ratio;

				// The shown delta grows with progress. For example, going from 70 to 120, progress
				// 0.5 shows 25 after flooring.
				float numIncreaseOrDecrease = (endingXP [i] - startingXP [i]) * fillProgress;
				// TextMeshPro size tag enlarges the number inside the localised sentence.
				string awardedXP = "<size=+70>" + Mathf.FloorToInt (numIncreaseOrDecrease).ToString () + "</size>";
				string increaseOrDecrease = numIncreaseOrDecrease >= 0 ? "+" : "-";
				// The template's {NUMOFXP} is filled in, then each "+" in the result is replaced
				// with the sign.
				levelUpRows [i].xpAwardedInRaceLabel.text = StringUtility.getLocalisedString ("LevelUp_XPAwardedCount").Replace ("{NUMOFXP}", awardedXP).Replace ("+", increaseOrDecrease);

				if (currentLevelLastFrame [i] != currentLevel) {
					// then the player levelled up
					didLevelUp = true;
				}
				// Remembered so the next pass can tell whether the level changed.
				currentLevelLastFrame [i] = currentLevel;
			}

			// The first pass only shows the starting state and holds it for the configured delay
			// before rolling.
			if (isFirstFrame) {
				// wait before actually rolling the numbers
				yield return new WaitForSeconds (TrailsSettings.ui.levelUpScreenDelayBeforeAnimationStarts);
				isFirstFrame = false;
			} else {

				if (shouldPlaySFX) {
					// play the SFX if it's been long enough since the last count up
					if (Time.time - timeOfLastSFXTick > TrailsSettings.ui.levelUpScreenTimeBetweenSFXTicks) {

						timeOfLastSFXTick = Time.time;
						Effect.PlayOneShot (TrailsSettings.ui.levelUpScreenTickEffect);

					}

					// The level-up sound is not throttled and plays on every pass in which any
					// row's level changed.
					if (didLevelUp) {
						Effect.PlayOneShot (TrailsSettings.ui.levelUpScreenLevelUpEffect);
					}
				}


				// Yields one frame per animation step, so the count-up speed is per second of real
				// frame time.
				yield return new WaitForEndOfFrame ();
			}

		}

	}

	/// <summary>
	/// Undoes the input device override made in OnEnable before the base teardown.
	/// </summary>
	public override void OnDisable () {

		PersistentObjects.inputModule.Device = null;

		base.OnDisable ();

	}

	/// <summary>
	/// Acts only with race authority: while connected to a game it unloads to the lobby, otherwise
	/// to the main menu.
	/// </summary>
	public void proceedToNextScreen () {

		if (RaceController.instance.hasAuthority) {

			if (PlatformService.networking.IsConnectedToGame) {
				GlobalGameState.ChangeState (GameState.LoadingStartUnloadingToLobby, true);
			} else {
				GlobalGameState.ChangeState (GameState.LoadingStartUnloadingToMainMenu);
			}

		}

	}

}
