using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using InControl;


public class RaceResultsScreen : UIScreenBase
{
	#region Inspector fields
	public TextMeshProUGUI		headerLabel;
	public TextMeshProUGUI		subHeaderLabel;
	
	public TextMeshProUGUI		categoryTitleLabel;
	public TextMeshProUGUI[]	categoryLabels;
	public Image[]				categoryHighlights;
	
	public CalneliaGraph		graph;
	#endregion
	
	
	#region Property accessors
	#endregion
	
	
	#region Public properties - UI interface
	float[]		rowsCurrentScore;
	float[]		rowsTargetScore;
	#endregion
	
	
	#region Private fields
	private float						timeOfLastRefresh;
	private List<RaceCar>				raceCarsOrderedByFinishPosition;
	#endregion
	
	
	protected RaceResultsScreen() : base(UIScreen.RaceResultsScreen) { }


	#region UIScreenBase
	protected override void setupLocalisation()
	{
		this.headerLabel.			text = StringUtility.getLocalisedString("RaceResults_Title");
		
		this.subHeaderLabel.		text = StringUtility.getLocalisedString("RaceResults_Subtitle");
		
		this.categoryTitleLabel.	text = StringUtility.getLocalisedString("RaceResults_CategoryTitle");
		for (int i = 0;  i < this.categoryLabels.Length;  i++)
		{
			this.categoryLabels[i].	text = StringUtility.getLocalisedString("RaceResults_Category" + i);
		}
	}


	protected override GameObject getInitiallySelectedGameObject()
	{
		// This screen has all navigation disabled.
		return null;
	}


	public override void Awake()
	{
		base.Awake();
	}


	public override void OnEnable()
	{
		base.OnEnable();
		
		
		// Hide all the highlighting rectangles.
		for (int i = 0;  i < this.categoryHighlights.Length;  i++)
		{
			this.categoryHighlights[i].enabled = false;
		}
		
		
		// Setup graph event handlers.
		this.graph.OnStackAnimationStarted.AddListener(OnStackAnimationStarted);
		this.graph.OnAllStackAnimationsFinished.AddListener(OnAllStackAnimationsFinished);
		
		// Populate the graph with data.
		fetchPlayerDataForGraph();
		this.graph.DoSetup();
		
		
		setupCharacterInfo();
	}


	public override void OnDisable()
	{
		this.graph.OnStackAnimationStarted.RemoveListener(OnStackAnimationStarted);
		this.graph.OnAllStackAnimationsFinished.RemoveListener(OnAllStackAnimationsFinished);
		
		base.OnDisable();
	}


	private void OnStackAnimationStarted()
	{
		int				stackIndex = this.graph.currentStackIndex;
		
		// Only highlight teh right category for this stack.
		for (int i = 0;  i < this.categoryHighlights.Length;  i++)
		{
			this.categoryHighlights[i].enabled = i == stackIndex;
		}
		
		
		// Since we're supporting both the original 2 categories and the added category, we use whichever sfx for the relevant stack index.
		Effect.PlayOneShot(TrailsSettings.ui.graphAddPointsEffects[stackIndex]);
	}


	private void OnAllStackAnimationsFinished()
	{
		if (PlatformService.networking.IsConnectedToGame == false  ||  PlatformService.networking.IsMasterClient == true)
		{
			StartCoroutine(waitThenProceedToNextScreen());
		}
	}
	
	
	private IEnumerator waitThenProceedToNextScreen()
	{
		Effect.PlayOneShot(TrailsSettings.ui.raceResultsScreenPreTransitionEffect);
		
		yield return new WaitForSeconds(TrailsSettings.ui.raceResultsScreenTimeBeforeProceedingToNextScreen);
		
		// Carry on to the next screen.
		proceedToNextScreen();
	}
	
	
	private void setupCharacterInfo()
	{
		for (int i = 0;  i < this.graph.rows.Length;  i++)
		{
			bool					rowShouldBeShown = i < this.raceCarsOrderedByFinishPosition.Count;
			this.graph.rows[i].gameObject.SetActive(rowShouldBeShown);
			
			// Some races have less than the number of rows in the graph available/necessary, so abort if this row has no data to populate it with.
			if (rowShouldBeShown == false)  continue;
			
			
			// Valid data available.
			RaceCar					raceCar = this.raceCarsOrderedByFinishPosition[i];
			CharacterProfile		profile = raceCar.playerController.state.characterProfile;
			
			PlayerCounter			playerCounter = this.graph.rows[i].playerCounter;
			playerCounter.characterIcon.sprite =		profile.inGameIconIdle;
			playerCounter.setIconVisible(true);
			
			if (raceCar.playerController.state.isHuman == true)
			{
				playerCounter.profileNameLabel.text = 	raceCar.playerController.addIconsToDisplayName(raceCar.playerController.displayName);
			}
			else
			{
				playerCounter.profileNameLabel.text = 	StringUtility.getLocalisedString(profile.displayName);
			}
		}
	}
	
	
	private void Update()
	{
		if (UIScreenManager.activeScreen != this.screenType)
		{
			// This UIScreenBase instance is not the currently active screen.
			return;
		}


		// Animate elements.
		handleGraphAnimation();
		
		
		if (Time.time - this.timeOfLastRefresh > 1)
		{
			doRefresh();
		}
	}
	#endregion
	
	
	#region Private methods
	private void doRefresh()
	{
		updateVoiceCommsIcons();

		this.timeOfLastRefresh = Time.time;
	}


	private void updateVoiceCommsIcons()
	{
		for (int i = 0;  i < this.graph.rows.Length;  i++)
		{
			if (i >= this.raceCarsOrderedByFinishPosition.Count)
			{
				// This graph row is not availableor necessary to be in use.
				this.graph.rows[i].voiceCommsIcon.enabled = false;
				continue;
			}

			// Graph row is in use.
			RaceCar				raceCar = this.raceCarsOrderedByFinishPosition[i];
			TrailsPlayerController		player = raceCar.playerController;
			
			bool				playerIsTalking = player.state.isHuman  &&  player.hasAuthority == false  &&  PlatformService.voiceComms.GetPlayerChatState(player) == PlayerChatState.Talking;
			
			this.graph.rows[i].voiceCommsIcon.enabled = playerIsTalking;
		}
	}


	private void handleGraphAnimation()
	{
		if (this.elapsedTimeSinceScreenBecameActive > TrailsSettings.ui.raceResultsScreenTimeBeforeGraphAnimatesIn)
		{
			if (this.graph.graphEnabled == false  &&  this.graph.currentStackIndex < 0)
			{
				this.graph.StartAnimation();
			}
			
			// Update graph bars.
			this.graph.DoUpdate();
		}
	}


	private void fetchPlayerDataForGraph()
	{
		// Collate info for every player in the game, in order to determine which ones to show.
		this.raceCarsOrderedByFinishPosition = new List<RaceCar>(RaceCarService.Instance.raceCars);
		this.raceCarsOrderedByFinishPosition.Sort(delegate(RaceCar x, RaceCar y) {  return x.playerController.state.finishRacePosition.CompareTo(y.playerController.state.finishRacePosition);  });
		int						numOfPlayers = this.raceCarsOrderedByFinishPosition.Count;

		
		// Update graph stack values.
		int[][]					allValues =			new int[numOfPlayers][];
		Color[]					playersColours =	new Color[numOfPlayers];
		for (int i = 0;  i < numOfPlayers;  i++)
		{
			// Originally we only had Race and Paint, but then Boost got added.
			allValues[i] = new int[3];
			
			RaceCar				raceCar = this.raceCarsOrderedByFinishPosition[i];
			TrailsPlayerController		player = raceCar.playerController;
			allValues[i][0] =		(int)player.state.totalBankedRacePoints;
			allValues[i][1] =		(int)player.state.totalBankedPaintPoints;
			allValues[i][2] =		(int)player.state.totalBankedBoostPoints;
			
			playersColours[i] =		raceCar.state.uiColour;
		}

		this.graph.setGraphData(allValues, playersColours);
	}
	
	
	private void writeLocalPlayersMatchmakingXPToSaveGame()
	{
		for (int i = 0;  i < TrailsPlayerController.localHumanPlayerControllers.Count;  i++)
		{
			TrailsPlayerController			player = TrailsPlayerController.localHumanPlayerControllers[i];
			if (player.state.isGuest == true)  continue;
			
			// Save out the player's earned race and paint XP.
			player.saveData.writeMatchmakingXP();
		}
	}


	private void proceedToNextScreen()
	{
		if (PlatformService.networking.IsConnectedToGame == true)
		{
			// Write the race points to the save game.
			// Do this right here, because this is the first screen that actually leaves custom race (the race finish screen is just a passthrough).
			writeLocalPlayersMatchmakingXPToSaveGame();
			
			GlobalGameState.ChangeState(GameState.RaceFinished, true);
		}
		else
		{
			GlobalGameState.ChangeState(GameState.RaceFinished);
		}
	}
	#endregion
}
