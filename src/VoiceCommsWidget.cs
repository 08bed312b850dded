/*
 * Shows a row for each human player during the pre-race intro, countdown, racing, and after human
 * players finish, linking each row to its player. State changes toggle the canvas, and on the
 * hidden-to-shown edge doSetup clears every row and rebinds rows by player order.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VoiceCommsWidget : MonoBehaviour {

	public VoiceCommsWidgetRow[] rows;
	public Canvas canvas;

	void Awake () {
		GlobalGameState.OnStateChanged.AddListener (OnGlobalStateChange);
		canvas.enabled = false;
	}

	void OnGlobalStateChange () {
		
		bool didShow = GlobalGameState.current == GameState.RacingPreRaceIntro || GlobalGameState.current == GameState.RacingCountdown || GlobalGameState.current == GameState.Racing || GlobalGameState.current == GameState.RacingHumanPlayersFinished;
		if (!canvas.enabled && didShow) {
			doSetup ();
		}
		canvas.enabled = didShow;

	}

	void doSetup () {
		
		for (int i = 0; i < rows.Length; i++) {
			// Clearing every row first leaves unused rows with no player, so their Update keeps
			// them hidden.
			rows [i].linkedPlayerController = null;
			rows [i].characterIcon.sprite = null;
		}

		for (int i = 0; i < TrailsPlayerController.humanPlayerControllers.Count; i++) {

			TrailsPlayerController player = TrailsPlayerController.humanPlayerControllers [i];
			// Row i serves player i, so there must be at least as many rows as human players.
			VoiceCommsWidgetRow row = rows [i];

			row.linkedPlayerController = player;
			row.characterIcon.sprite = player.state.characterProfile.inGameIconIdle;
			row.playerNameLabel.text = player.displayName;

		}

	}

	void OnDestroy () {

		GlobalGameState.OnStateChanged.RemoveListener (OnGlobalStateChange);

		if (rows == null) {
			return;
		}

		// Dropping the links on destroy stops rows from holding players after the widget is gone.
		for (int i = 0; i < rows.Length; i++) {
			rows [i].linkedPlayerController = null;
		}

	}

}
