using UnityEngine;
using UnityEngine.UI;
using TMPro;
using InControl;

public class PauseScreen : UIScreenBase
{
	#region Inspector fields
	public TextMeshProUGUI		pauseLabel;
	public Button				resumeButton;
	public Button				restartRaceButton;
	public Button				quitRaceButton;
	public TextMeshProUGUI		hintsLabel;
	public Transform			footerSelectPrompt;
	public Transform			footerBackPrompt;
	#endregion


	#region Property accessors
	#endregion


	#region Public properties - UI interface
	[System.NonSerialized]
	public TrailsPlayerController	controllingPlayer;
	[System.NonSerialized]
	public TrailsPlayerController	previousControllingPlayer;
	#endregion


	#region Private fields
	private GameState	previousGameState;
	#endregion


	protected PauseScreen() : base(UIScreen.PauseScreen) { }


	#region Mono
	public override void Awake()
	{
		base.Awake();
	}
	#endregion


	#region UIScreenBase
	protected override void setupLocalisation()
	{
		pauseLabel.text = 				StringUtility.getLocalisedString("Pause_Title");

		resumeButton.					GetComponentInChildren<TextMeshProUGUI>().text = 	StringUtility.getLocalisedString("Pause_Resume");
		restartRaceButton.GetComponentInChildren<TextMeshProUGUI>().text = 				StringUtility.getLocalisedString("Pause_Restart");
		quitRaceButton.GetComponentInChildren<TextMeshProUGUI>().text = 				StringUtility.getLocalisedString("Pause_Quit");
	
		footerSelectPrompt.GetComponentInChildren<TextMeshProUGUI>().text =	StringUtility.getLocalisedString("General_Select").Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));
		footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text =	StringUtility.getLocalisedString("General_Back").Replace("{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action2));
	}


	protected override GameObject getInitiallySelectedGameObject()
	{
		return resumeButton.gameObject;
	}


	public override void OnEnable()
	{
		base.OnEnable();

		// Hints.
		int randomHintIndex = Random.Range(0, 8);
		hintsLabel.text = StringUtility.getLocalisedString("Loading_GameplayHint" + randomHintIndex);

		// Set it so other players can't hijack the pause screen.
		this.previousControllingPlayer = TrailsPlayerController.GetPlayerControllerWithUIControl();
		TrailsPlayerController.SetPlayerControllerWithUIControl(this.controllingPlayer);

		// When we're playing in the Custom Race arena, make it possible to restart the race.
		restartRaceButton.gameObject.SetActive(!PlatformService.networking.IsConnectedToGame);

		// Play effect.
		Effect.PlayOneShot(TrailsSettings.ui.pauseEffect);

		// We need this so we can return to it when we unpause.
		if (GlobalGameState.WasInAnyRacingState && GlobalGameState.previous != GameState.AlertBackend)
		{
			this.previousGameState = GlobalGameState.previous;
		}
	}


	public override void OnDisable()
	{
		// Play effect.
		if (GlobalGameState.IsInAnyRacingState)	 Effect.PlayOneShot(TrailsSettings.ui.unpauseEffect);

		// Continue.
		base.OnDisable();
	}
	#endregion


	#region Private methods
	private void Update()
	{
		if (UIScreenManager.activeScreen != this.screenType)
		{
			// This UIScreenBase instance is not the currently active screen.
			return;
		}

		// listen for menu input to unpause
		if (areScreenButtonsEnabled == true && InputModuleActionAdapter.uiActions.menuCancel.WasReleased)
		{
			ResumeButtonPressed();
		}
	}


	private void LeaveGame()
	{
		RaceController.instance.didChooseToDisconnect = true;

		// Restore control to whatever player controller had control before the pause screen.
		TrailsPlayerController.SetPlayerControllerWithUIControl(this.previousControllingPlayer);

		bool isConnectedOnline = GlobalGameState.gameTypeSelection == GameTypeSelection.OnlineRace;
		if (isConnectedOnline)
		{
			// Disconnect manually, to prevent the race controller from thinking the disconnect happened unexpectedly.
			PlatformService.networking.DisconnectFromNetwork();

			// Leave the online matchmaking arena.
			GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToMainMenu);
		}
		else
		{
			if (TrailsSettings.game.useDemoBuildFlow)
			{
				// Reject the finished tournament so the game can restart.
				TournamentController.instance.currentTournament = null;

				// Leave the demo to go back to the title screen.
				GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTitleScreen);
			}
			else if (TournamentController.instance.isTournamentActive == true)
			{
				// Reject the finished tournament so the game can restart.
				TournamentController.instance.currentTournament = null;

				// Leave the custom race arena.
				GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTournamentSelect);
			}
			else
			{
				// Leave the custom race arena.
				GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToCustomRace);
			}
		}
	}


	public void DoRestartRace()
	{
		UnityEngine.Debug.Log("Restarting race...");

		// Restore control to whatever player controller had control before the pause screen.
		TrailsPlayerController.SetPlayerControllerWithUIControl(this.previousControllingPlayer);

		RaceController.isRestartingRace = true;
		GlobalGameState.ChangeState(GameState.LoadingStartLoadingToBackend);
	}


	private void StayOnPauseScreen()
	{
		GlobalGameState.ChangeState(GameState.RacingPaused);
	}
	#endregion


	#region Button event handlers
	public void ResumeButtonPressed()
	{
		if (areScreenButtonsEnabled == false)  return;

		// Restore control to whatever player controller had control before the pause screen.
		TrailsPlayerController.SetPlayerControllerWithUIControl(this.previousControllingPlayer);

		GlobalGameState.ChangeState(this.previousGameState);
	}


	public void RestartRaceButtonPressed()
	{
		if (areScreenButtonsEnabled == false)  return;
		PlayButtonSFX(ButtonPressType.SubmitFired);
		
		string promptLabel = StringUtility.getLocalisedString("Alert_AreYouSureYouWantToRestartRace");
		string confirmLabel = StringUtility.getLocalisedString("General_Yes");
		string cancelLabel = StringUtility.getLocalisedString("General_No");
		
		AlertScreen.showAlertScreen(promptLabel, confirmLabel, DoRestartRace, cancelLabel, StayOnPauseScreen);
	}


	public void QuitButtonPressed()
	{
		if (areScreenButtonsEnabled == false)  return;
		PlayButtonSFX(ButtonPressType.CancelFired);
		
		string promptLabel = StringUtility.getLocalisedString("Alert_AreYouSureYouWantToLeaveGame");
		string confirmLabel = StringUtility.getLocalisedString("General_Yes");
		string cancelLabel = StringUtility.getLocalisedString("General_No");
		
		AlertScreen.showAlertScreen(promptLabel, confirmLabel, LeaveGame, cancelLabel, StayOnPauseScreen);
	}
	#endregion
}
