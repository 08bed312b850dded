/*
 * Fades the scene by writing the alpha of the color grading log slope in the post-processing
 * profile. Menu, lobby, results and paused states target minus one minus backgroundFadeAmount, and
 * all other states target 0. Each state change restarts a three-second window. During that window
 * Update eases toward the target on unscaled time, then the component disables itself.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class CameraFadeHelper : MonoBehaviour, ILoadingEvents {

	public PostProcessingBehaviour behaviour;

	float targetFade;
	float lastStartTime;
	/// <summary>
	/// Stops OnEnable from adding the listener a second time once OnLoaded has registered it.
	/// </summary>
	bool isListening;

	public void OnLoaded() {
		GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
		isListening = true;
		targetFade = 0;
	}

	public void OnUnload() {
		GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);
		isListening = false;
	}

	private void OnEnable() {
		if(!isListening) {
			GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
			isListening = true;
		}
	}

	void OnGlobalStateChanged()
	{
		var shouldFadeNow = GlobalGameState.current == GameState.TournamentSelect ||
			GlobalGameState.current == GameState.TournamentConfirm ||
			GlobalGameState.current == GameState.AlertFrontend ||
			GlobalGameState.current == GameState.AlertBackend ||
			GlobalGameState.current == GameState.CustomRaceCharacterSelect ||
			GlobalGameState.current == GameState.TournamentCharacterSelect ||
			GlobalGameState.current == GameState.NetworkGameCharacterSelect ||
			GlobalGameState.IsInAnyLobbyState ||
			GlobalGameState.current == GameState.LobbyCharacterSelect ||
			GlobalGameState.current == GameState.CustomRaceSetup ||
			GlobalGameState.current == GameState.Options ||
			GlobalGameState.current == GameState.Credits ||
			GlobalGameState.current == GameState.RaceResults ||
			GlobalGameState.current == GameState.RaceFinished ||
			GlobalGameState.current == GameState.LevelUpScreen ||
			GlobalGameState.current == GameState.TournamentPreRaceDialogue ||
			GlobalGameState.current == GameState.TournamentPostRaceDialogue ||
			GlobalGameState.current == GameState.TournamentPreRaceTarget ||
			GlobalGameState.current == GameState.TournamentPostRaceTarget ||
			GlobalGameState.current == GameState.RacingPaused;

		// For example, a backgroundFadeAmount of 0.4 gives a target of -0.6.
		targetFade = (shouldFadeNow) ? -(1.0f - TrailsSettings.ui.backgroundFadeAmount) : 0.0f;
		lastStartTime = Time.unscaledTime;
		enabled = true;
	}

	private void Update()
	{
		if (behaviour == null || behaviour.profile == null) return;

		// The fade still advances on the frame the component disables itself.
		if(Time.unscaledTime - lastStartTime > 3) {
			enabled = false;
		}

		// hijack color grading to do fading
		var settings = behaviour.profile.colorGrading.settings;
		// The settings are read, changed and assigned back so the modified value reaches the
		// profile. Unscaled time keeps the fade running while time scale is 0.
		settings.colorWheels.log.slope.a = Mathf.Lerp(settings.colorWheels.log.slope.a, targetFade, Time.unscaledDeltaTime * TrailsSettings.ui.backgroundFadeSpeed);
		behaviour.profile.colorGrading.settings = settings;
	}
}
