/*
 * Shows the end-of-race results for one team and then moves the game on to its next state. When
 * the screen is enabled it finds the winning team and picks a team to feature: the winning team if
 * any local human is on it, otherwise the first local human's team. It then fills the character
 * poses, player counters, top-player header and ranked team scores, and starts a coroutine that
 * plays each featured character's win or lose voice effect. While this screen is active, Update
 * drives progression each frame. An online master client advances after a countdown, an offline
 * game reveals the next button after a minimum time, and other online clients take no action.
 * proceedToNextScreen picks the following state from the online status, the tournament progress
 * and the demo flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using InControl;


public class RaceFinishScreen : UIScreenBase
{
	#region Inspector fields
	public TextMeshProUGUI			headerLabel;
	public TextMeshProUGUI			subHeaderLabel;
	
	public TextMeshProUGUI			winnersLabel;
	public Image					winnersBgGlow;
	public Image					winnersFgBeam;
	
	/// <summary>
	/// The three pose arrays pair index for index with the three player counter arrays below. Slot
	/// n of each holds the nth featured team member, so each array needs at least as many entries
	/// as the team size it serves (1, 2 or 3).
	/// </summary>
	public Image[]					characterPosesOne;
	public Image[]					characterPosesTwo;
	public Image[]					characterPosesThree;
	public Transform				characterPosesOneContainer;
	public Transform				characterPosesTwoContainer;
	public Transform				characterPosesThreeContainer;
	
	public PlayerCounter[]			playerCountersOne;
	public PlayerCounter[]			playerCountersTwo;
	public PlayerCounter[]			playerCountersThree;
	public Transform				playerCountersOneContainer;
	public Transform				playerCountersTwoContainer;
	public Transform				playerCountersThreeContainer;
	
	public TextMeshProUGUI			topPlayerHeaderLabel;
	public PlayerCounter			topPlayerPlayerCounter;
	public Image					topPlayerCharacterIcon;
	public Image					topPlayerCharacterIconFg;

	public Image					teamColourFrame;
	/// <summary>
	/// These parallel arrays are indexed by score rank, so slot 0 shows the highest-scoring team.
	/// setupLocalisation reads teamScoresTotalLabels with indices up to the length of
	/// teamScoresPointsLabels, so it must be at least that long.
	/// </summary>
	public Transform[]				teamScoresContainers;
	public TextMeshProUGUI[]		teamScoresTotalLabels;
	public TextMeshProUGUI[]		teamScoresPointsLabels;
	
	public Button					nextButton;
	#endregion
	
	
	#region Property accessors
	#endregion
	
	
	#region Public properties - UI interface
	#endregion
	
	
	#region Private fields
	private bool						winnersAreVisible;
	private float						speedLinesTextureOffset;
	/// <summary>
	/// Set in OnEnable and compared against in updateResultsUI and playCharacterSFX to choose the
	/// winning or losing labels, poses and sounds.
	/// </summary>
	private int							winningTeamIndex;				// The team that won the race. Most of the time this is the only data we need.
	#endregion
	
	
	protected RaceFinishScreen() : base(UIScreen.RaceFinishScreen) { }


	#region Mono
	public override void Awake()
	{
		base.Awake();
	}
	#endregion
	
	
	#region UIScreenBase
	protected override void setupLocalisation()
	{
		headerLabel.				text = StringUtility.getLocalisedString("RaceResults_Title");
		
		subHeaderLabel.				text = StringUtility.getLocalisedString("RaceResults_Subtitle");
		
		topPlayerHeaderLabel.		text = StringUtility.getLocalisedString("TopPlayer_Title");
		
		for (int i = 0;  i < this.teamScoresPointsLabels.Length;  i++)
		{
			teamScoresTotalLabels[i].text = StringUtility.getLocalisedString("RaceResults_TeamTotal");
		}
		
		TextMeshProUGUI			buttonLabel =		this.nextButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
		
		// The button reads "next race" only while a tournament has races left; a finished
		// tournament or a standalone race gets the finish text. In both cases the {A} placeholder
		// becomes the code for the Action1 button.
		if (TournamentController.instance.isTournamentActive == true  &&  TournamentController.instance.getNumOfRacesRemainingInTournament() > 0)
			{	buttonLabel.		text = StringUtility.getLocalisedString("RaceFinish_NextRace").Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));	}
		else
			{	buttonLabel.		text = StringUtility.getLocalisedString("RaceFinish_Finish").Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));	}
	}


	protected override GameObject getInitiallySelectedGameObject()
	{
		// Online there is no button to focus, because the master client's countdown drives
		// progression.
		return PlatformService.networking.IsConnectedToGame ? null : this.nextButton.gameObject;
	}


	public override void OnEnable()
	{
		base.OnEnable();
		
		
		// Offline the button starts active, but handleProgressionToNextScreen hides it again until
		// the minimum visible time has passed.
		this.nextButton.gameObject.SetActive(PlatformService.networking.IsConnectedToGame == false);
		
		
		// Work out which characters/teams to display.
		this.winningTeamIndex = RaceController.instance.getWinningTeamIndex();
		
		// Check if the local player won the race.
		bool		localPlayerWon = false;
		// Stays -1 if there are no local human players. The loop stops at the first local player
		// on the winning team and otherwise keeps the team of the first local player seen. For
		// example, local players on teams 2 then 0 give localPlayerWon true when team 0 wins, but
		// show team 2 as losers when team 1 wins.
		int			localPlayerTeamIndex = -1;
		for (int i = 0;  i < TrailsPlayerController.localHumanPlayerControllers.Count;  i++)
		{
			TrailsPlayerController		player = TrailsPlayerController.localHumanPlayerControllers[i];
			if (player.state.teamIndex == this.winningTeamIndex)
			{
				localPlayerWon = true;
				break;
			}
			
			// Remember any human player's team index.
			if (localPlayerTeamIndex < 0)
			{
				localPlayerTeamIndex = player.state.teamIndex;
			}
		}
		
		
		// Play effect.
		Effect.PlayOneShot(localPlayerWon ?	TrailsSettings.ui.raceResultsScreenPostTransitionEffectWinners :
											TrailsSettings.ui.raceResultsScreenPostTransitionEffectLosers);
		
		// Set up the UI.
		int						teamIndexToShow = localPlayerWon ? this.winningTeamIndex : localPlayerTeamIndex;
		updateResultsUI(teamIndexToShow);

		// Kick off the team's character SFX.
		StartCoroutine(playCharacterSFX(teamIndexToShow));
	}


	private void Update()
	{
		if (UIScreenManager.activeScreen != this.screenType)
		{
			// This UIScreenBase instance is not the currently active screen.
			return;
		}


		// Check if we should continue to the next screen.
		handleProgressionToNextScreen();
	}
	#endregion
	
	
	#region Private methods
	private void handleProgressionToNextScreen()
	{
		if (PlatformService.networking.IsConnectedToGame == true  &&  PlatformService.networking.IsMasterClient == true)
		{
			// Only the master client advances automatically, once the time since activation passes
			// the networking countdown; other online clients do nothing in this method.
			if (this.elapsedTimeSinceScreenBecameActive > TrailsSettings.networking.matchmakingRaceFinishScreenAutoCountdownDuration)
			{
				proceedToNextScreen();
			}
		}
		else if (PlatformService.networking.IsConnectedToGame == false)
		{
			bool		shouldShowButton = this.elapsedTimeSinceScreenBecameActive >= TrailsSettings.ui.minimumTimeRaceFinishScreenIsVisibleFor;
			// The button's active state is changed only when it differs from the wanted one, so
			// focus is handed to the button once, on the frame it appears.
			if (this.nextButton.gameObject.activeSelf != shouldShowButton)
			{
				this.nextButton.gameObject.SetActive(shouldShowButton);
				if (shouldShowButton == true)
				{
					// Give the button the current focus.
					PersistentObjects.eventSystem.SetSelectedGameObject(this.nextButton.gameObject);
				}
			}
		}
	}


	/// <summary>
	/// Counts across all player controllers, not only local ones; updateResultsUI needs the result
	/// to be between 1 and 3.
	/// </summary>
	private int getNumOfPlayersOnTeam(int teamIndex)
	{
		int			numOfPlayersOnTeam = 0;
		for (int i = 0;  i < TrailsPlayerController.playerControllers.Count;  i++)
		{
			TrailsPlayerController		player = TrailsPlayerController.playerControllers[i];
			if (player.state.teamIndex == teamIndex)
			{
				numOfPlayersOnTeam++;
			}
		}

		return numOfPlayersOnTeam;
	}
	
	
	// Set up the UI to reflect the result of the race.
	// Since this currently supports 3 players per team, we need to target a team, display its data, then do the same for other 3-player teams if applicable.
	private void updateResultsUI(int teamIndexToShow)
	{
		UnityEngine.Debug.Log("Showing results screen for team with index " + teamIndexToShow);

		bool				didThisTeamWin = teamIndexToShow == this.winningTeamIndex;
		bool				isTournamentActive = TournamentController.instance.isTournamentActive;

		this.winnersLabel.text = StringUtility.getLocalisedString(didThisTeamWin ? "RaceFinish_Winners" : "RaceFinish_Loser");

		TeamSettings		teamSettingsToShow = RaceController.instance.getTeamSettingsForTeamIndex(teamIndexToShow);
		this.winnersBgGlow.color =					this.winnersLabel.color = this.teamColourFrame.color = (Color)teamSettingsToShow.uiColour;
		this.winnersFgBeam.color =					(Color)teamSettingsToShow.uiColour;
		// The beam takes the team's UI colour with its alpha replaced by the configured glow
		// alpha.
		this.winnersFgBeam.color =					new Color(this.winnersFgBeam.color.r, this.winnersFgBeam.color.g, this.winnersFgBeam.color.b, TrailsSettings.ui.raceFinishGlowAlpha);


		// Set up the character poses/playercounters.
		Image[]					characterPosesToSet;
		PlayerCounter[]			playerCountersToSet;

		int						numOfPlayersOnTeam = getNumOfPlayersOnTeam(teamIndexToShow);
		// Team size selects which of the three layout sets is filled. Any other size logs an error
		// and returns, leaving the winners label and colours set but the poses, top-player header
		// and team scores untouched.
		if (numOfPlayersOnTeam == 3)
		{
			characterPosesToSet = this.characterPosesThree;
			playerCountersToSet = this.playerCountersThree;
		}
		else if (numOfPlayersOnTeam == 2)
		{
			characterPosesToSet = this.characterPosesTwo;
			playerCountersToSet = this.playerCountersTwo;
		}
		else if (numOfPlayersOnTeam == 1)
		{
			characterPosesToSet = this.characterPosesOne;
			playerCountersToSet = this.playerCountersOne;
		}
		else
		{
			UnityEngine.Debug.LogError("Uncaught team size: " + numOfPlayersOnTeam);
			return;
		}

		for (int i = 0;  i < 3;  i++)
		{
			// Reveal the relevant containers.
			this.characterPosesThreeContainer.gameObject.SetActive(numOfPlayersOnTeam == 3);
			this.playerCountersThreeContainer.gameObject.SetActive(numOfPlayersOnTeam == 3);
			
			this.characterPosesTwoContainer.gameObject.SetActive(numOfPlayersOnTeam == 2);
			this.playerCountersTwoContainer.gameObject.SetActive(numOfPlayersOnTeam == 2);

			this.characterPosesOneContainer.gameObject.SetActive(numOfPlayersOnTeam == 1);
			this.playerCountersOneContainer.gameObject.SetActive(numOfPlayersOnTeam == 1);
		}

		// Fetch team members to show.
		int						teamMemberIndexCounter = 0;
		// Members are taken in raceCarsOrdered order, and teamMemberIndexCounter gives the nth
		// member of the shown team the nth pose and counter. The number of matching cars must
		// therefore not exceed the chosen arrays' length.
		for (int i = 0;  i < RaceCarService.Instance.raceCarsOrdered.Count;  i++)
		{
			RaceCar							teamMemberCar = RaceCarService.Instance.raceCarsOrdered[i];
			if (teamMemberCar.playerController.state.teamIndex != teamIndexToShow)  continue;
			
			// Player counter.
			PlayerCounter					teamMemberPlayerCounter = playerCountersToSet[teamMemberIndexCounter];
			TrailsPlayerState				teamMemberPlayerState = teamMemberCar.playerController.state;
			string							displayName = teamMemberCar.playerController.displayName;
			// For bots the display name is passed through localisation as a key before icons are
			// added.
			if (teamMemberPlayerState.isHuman == false)
			{
				displayName = StringUtility.getLocalisedString(displayName);
			}
			teamMemberPlayerCounter.setName(teamMemberCar.playerController.addIconsToDisplayName(displayName));
			teamMemberPlayerCounter.setTeamColour((Color)teamSettingsToShow.uiColour);
			teamMemberPlayerCounter.canvasGroup.alpha = 1;
			
			// Character pose.
			CharacterProfile				profile = teamMemberPlayerState.characterProfile;
			teamMemberPlayerCounter.setIconVisible(false);
			characterPosesToSet[teamMemberIndexCounter].sprite = didThisTeamWin ? profile.bodyShotWinning : profile.bodyShotLosing;
			
			// Increment counter.
			teamMemberIndexCounter++;
		}

		
		// Header.
		TrailsPlayerController			playerToShow = getPlayerWithBestScore();
		// The top player is chosen across all players, so the header can show someone outside the
		// featured team, tinted with that player's own team colour.
		TeamSettings					teamSettings =					RaceController.instance.getTeamSettingsForTeamIndex(playerToShow.state.teamIndex);
		this.topPlayerCharacterIcon.color =							(Color)teamSettings.uiColour;
		this.topPlayerCharacterIconFg.sprite =						playerToShow.state.characterProfile.iconIdle;
		
		this.topPlayerPlayerCounter.setIconVisible(false);
		string							topPlayerName = playerToShow.state.isHuman ?  playerToShow.displayName  :  StringUtility.getLocalisedString(playerToShow.state.characterProfile.displayName);
		this.topPlayerPlayerCounter.	setName(topPlayerName);

		
		// A race may have more than 3 teams, so the score data needs sorting and filtering.
		int										numOfTeams = RaceController.instance.state.raceMode.numOfTeams;
		List<TeamDisplayInfo>					teamDatas = new List<TeamDisplayInfo>();
		for (int i = 0;  i < numOfTeams;  i++)
		{
			TeamDisplayInfo						teamDisplayInfo = new TeamDisplayInfo();
			teamDisplayInfo.teamIndex =			i;
			teamDisplayInfo.teamScore =			RaceController.instance.getRaceScoreForTeam(i);
			teamDisplayInfo.teamColour =		(Color)RaceController.instance.getTeamSettingsForTeamIndex(i).uiColour;
			
			teamDatas.Add(teamDisplayInfo);
		}
		// Sorts by descending score; for example, team scores {0:10, 1:25, 2:18} fill the display
		// slots in the order 1, 2, 0.
		teamDatas.Sort(delegate(TeamDisplayInfo x, TeamDisplayInfo y) { return y.teamScore.CompareTo(x.teamScore); });
		
		// Points awarded for each team.
		bool					canShowTeamScores = numOfTeams <= this.teamScoresPointsLabels.Length;
		for (int i = 0;  i < this.teamScoresPointsLabels.Length;  i++)
		{
			bool				shouldShowTeamWithThisIndex =		canShowTeamScores  &&  i < numOfTeams;
			
			// Dis/connect container.
			this.teamScoresContainers[i].gameObject.SetActive(shouldShowTeamWithThisIndex);
			
			// Bail if container shouldn't be displayed.
			if (shouldShowTeamWithThisIndex == false)  continue;
			
			// Score.
			TeamDisplayInfo			teamDisplayInfo = teamDatas[i];
			this.teamScoresPointsLabels[i].color =	teamDisplayInfo.teamColour;
			this.teamScoresPointsLabels[i].text = 	StringUtility.getLocalisedString("InGame_PTS").Replace("{NUMOFPOINTS}", teamDisplayInfo.teamScore.ToString());
			
			// The featured team's entry is enlarged 1.5 times in x and y, wherever it ranks.
			this.teamScoresContainers[i].transform.localScale =				teamDisplayInfo.teamIndex == teamIndexToShow ? new Vector3(1.5f, 1.5f, 1.0f) : Vector3.one;
		}
	}
	
	
	private TrailsPlayerController getPlayerWithBestScore()
	{
		// Get values to set.
		TrailsPlayerController			topPlayer = null;
		// The first player is always taken, and later players replace it only with a strictly
		// higher banked total, so ties keep the earlier controller.
		uint							topScore = 0;
		for (int i = 0;  i < TrailsPlayerController.playerControllers.Count;  i++)
		{
			TrailsPlayerController		player = TrailsPlayerController.playerControllers[i];
			if (topPlayer == null  ||  player.state.totalBankedPoints > topScore)
			{
				topPlayer = player;
				topScore = player.state.totalBankedPoints;
			}
		}

		return topPlayer;
	}


	/// <summary>
	/// Waits 1.5 seconds, then plays each featured member's win or lose effect in raceCarsOrdered
	/// order, 0.8 seconds apart. With three members, the sounds start at 1.5, 2.3 and 3.1 seconds
	/// after OnEnable starts the coroutine.
	/// </summary>
	private IEnumerator playCharacterSFX(int teamIndexToShow)
	{
		// Wait a bit, so the sound doesn't play immediately.
		yield return new WaitForSeconds(1.5f);

		// Fetch team members to get profiles to show.
		List<TrailsPlayerController>				targetPlayers = new List<TrailsPlayerController>();
		for (int i = 0;  i < RaceCarService.Instance.raceCarsOrdered.Count;  i++)
		{
			RaceCar							teamMemberCar = RaceCarService.Instance.raceCarsOrdered[i];
			if (teamMemberCar.playerController.state.teamIndex != teamIndexToShow)  continue;

			targetPlayers.Add(teamMemberCar.playerController);
		}
		
		// Check if the shown team won. We need this so we can play the right sfxxxxxxxxx
		bool						didThisTeamWin = teamIndexToShow == this.winningTeamIndex;

		// Play the character-specific effects on each of the team's characters.
		for (int i = 0;  i < targetPlayers.Count;  i++)
		{
			CharacterProfile			profile = targetPlayers[i].state.characterProfile;
			Effect.PlayOneShot(didThisTeamWin ? profile.winningEffect : profile.losingEffect);
			
			// Wait a short time between characters, so there's not too much aggro caused by everyone talking at once.
			yield return new WaitForSeconds(0.8f);
		}
	}


	private void proceedToNextScreen()
	{
		bool		isConnectedOnline = GlobalGameState.gameTypeSelection == GameTypeSelection.OnlineRace;
		string[]	localPlayerPlatformIds = PlatformService.playerInfo.GetAllSignedInProfilePlatformIds();

		// The level-up screen is used only for an online race with at least one signed-in profile,
		// and the master-client flag is passed along with the state change. An online race without
		// signed-in profiles falls through to the tournament and offline branches.
		if (isConnectedOnline == true  &&  localPlayerPlatformIds != null  &&  localPlayerPlatformIds.Length > 0)
		{
			// Display earned points.
			GlobalGameState.ChangeState(GameState.LevelUpScreen, PlatformService.networking.IsMasterClient);
		}
		else if (TournamentController.instance.isTournamentActive == true)
		{
			// Determine if there's anything to be shown.
			bool		hasPostRaceDialogue =								TournamentController.instance.currentRaceEvent.postRaceDialogues.Count > 0  ||
																			TournamentController.instance.currentRaceEvent.postRaceDialoguesWin.Count > 0  ||
																			TournamentController.instance.currentRaceEvent.postRaceDialoguesLose.Count > 0;
			
			// Proceed to that new screen.
			if (hasPostRaceDialogue == true)
			{
				// Used when any of the current event's three post-race dialogue lists has entries.
				GlobalGameState.ChangeState(GameState.TournamentPostRaceDialogue);
			}
			else
			{
				// Call this ourself - since we're going straight to the loading screen.
				StoryDialogueScreen		storyDialogueScreen = UIScreenManager.getScreen<StoryDialogueScreen>(UIScreen.StoryDialogueScreen);
				// With no dialogue to show, the story dialogue screen's own progression is called
				// directly, so that screen is skipped.
				storyDialogueScreen.proceedToNextScreen();
			}
		}
		else
		{
			if (TrailsSettings.game.useDemoBuildFlow)
			{
				// Go back to the title screen.
				GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTitleScreen);
			}
			else
			{
				// Return to custom race screen.
				GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToCustomRace);
			}
		}
	}
	#endregion


	#region Button event handlers
	public void NextButtonPressed()
	{
		// Presses are ignored unless buttons are enabled, this client's RaceController has
		// authority and the global state is still RaceFinished.
		if (areScreenButtonsEnabled == false  ||  RaceController.instance.hasAuthority == false  ||  GlobalGameState.current != GameState.RaceFinished)  return;
		PlayButtonSFX(ButtonPressType.SubmitFired);
		
		// Proceed to the next screen.
		proceedToNextScreen();
	}
	#endregion
}
