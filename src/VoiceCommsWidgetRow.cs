/*
 * Each frame, the row shows its own canvas only while the game is in a race-related state, the row
 * is linked to a player, a network game is connected, and voice comms reports that player as
 * Talking.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VoiceCommsWidgetRow : MonoBehaviour {

	public TextMeshProUGUI playerNameLabel;
	public Image voiceIcon;
	public Image characterIcon;
	public Canvas canvas;

	[System.NonSerialized]
	public TrailsPlayerController linkedPlayerController;

	void Awake () {


	}

	void OnEnable () {
		// Starts hidden on enable and hides on disable, so a talking indicator never lingers
		// between activations.
		canvas.enabled = false;
	}

	void OnDisable () {
		canvas.enabled = false;
	}

	void Update () {

		bool isInCorrectGameState = GlobalGameState.current == GameState.RacingPreRaceIntro || GlobalGameState.current == GameState.RacingCountdown || GlobalGameState.current == GameState.Racing || GlobalGameState.current == GameState.RacingHumanPlayersFinished;

		if (!isInCorrectGameState || !linkedPlayerController || !PlatformService.networking.IsConnectedToGame) {
			canvas.enabled = false;
			return;
		}

		// Voice comms is queried only after all the checks above pass.
		PlayerChatState state = PlatformService.voiceComms.GetPlayerChatState (linkedPlayerController);

		canvas.enabled = state == PlayerChatState.Talking;

	}

}
