/*
 * Shows the current tournament race event's three victory targets during a race, with per-target
 * icons, an optional tutorial prompt, and sounds when targets are gained or lost. Visibility
 * follows global state changes. OnGlobalStateChange enables the component and shows the canvas
 * group only while a tournament is active, the state is Racing (or RacingPaused for events without
 * the condensed UI), and the player has not finished. On the hidden-to-shown edge it runs doSetup,
 * which reads saved completions, draws the targets and configures the tutorial. While enabled,
 * Update redraws at a throttled interval. The hasAchievedTarget flags persist between refreshes so
 * each refresh can detect gains and losses.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TournamentTargetsWidget : MonoBehaviour {

	public TextMeshProUGUI victoryCondition0Label;
	public Image victoryCondition0Icon;
	public TextMeshProUGUI victoryCondition1Label;
	public Image victoryCondition1Icon;
	public TextMeshProUGUI victoryCondition2Label;
	public Image victoryCondition2Icon;
	public CanvasGroup canvasGroup;
	public TextMeshProUGUI tutorialLabel;
	public Animator tutorialAnimator;

	/// <summary>
	/// Time.time of the last completed refreshTargets, used by Update to throttle redraws.
	/// </summary>
	float timeOfLastUpdate;
	
	/// <summary>
	/// Whether each objective was completed in an earlier save, loaded in doSetup; these flags are
	/// forced false when objectives unlock one at a time.
	/// </summary>
	bool victoryCondition0PreviouslyCompleted;
	bool victoryCondition1PreviouslyCompleted;
	bool victoryCondition2PreviouslyCompleted;

	/// <summary>
	/// Each target's achieved result from the previous refresh, kept to detect when a target was
	/// just gained or lost.
	/// </summary>
	bool hasAchievedTarget0;
	bool hasAchievedTarget1;
	bool hasAchievedTarget2;

	/// <summary>
	/// Time.time of the last gain or loss sound, used to space those sounds out.
	/// </summary>
	float timeOfLastTargetSFX;

	/// <summary>
	/// Subscribing here rather than in OnEnable keeps state changes arriving while the component is
	/// disabled; it starts disabled and transparent until the first qualifying state.
	/// </summary>
	void Awake () {

		GlobalGameState.OnStateChanged.AddListener (OnGlobalStateChange);
		enabled = false;
		canvasGroup.alpha = 0.0f;

	}

	/// <summary>
	/// Removes the listener added in Awake so the global event stops calling a destroyed object.
	/// </summary>
	void OnDestroy () {

		GlobalGameState.OnStateChanged.RemoveListener (OnGlobalStateChange);

	}

	void OnGlobalStateChange () {

		// Since && binds tighter than ||, RacingPaused counts only for events without the
		// condensed mid-race UI, while Racing always counts.
		bool didShow = TournamentController.instance.isTournamentActive && (GlobalGameState.current == GameState.Racing || GlobalGameState.current == GameState.RacingPaused && !TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI) && !TournamentController.instance.playerController.state.hasFinishedRace;
		// Setup runs only on the transition from hidden to shown, so saved completions are read
		// once per showing.
		if (!enabled && didShow) {
			doSetup ();
		}
		enabled = didShow;
		canvasGroup.alpha = didShow ? 1.0f : 0.0f;

	}

	void doSetup () {
		checkSaveGameForPreviousCompletion ();
		refreshTargets ();
		setupTutorial ();
	}

	/// <summary>
	/// For events with the condensed UI, the tutorial animator is shown and the targets start
	/// transparent; for other events the animator is turned off and the targets are visible.
	/// </summary>
	void setupTutorial () {

		tutorialLabel.text = StringUtility.getLocalisedString ("TournamentTarget_Objectives");
		bool shouldShow = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
		tutorialAnimator.SetBool (UIScreenManager.isVisibleHash, shouldShow);
		tutorialAnimator.enabled = shouldShow;
		canvasGroup.alpha = shouldShow ? 0.0f : 1.0f;

	}

	/// <summary>
	/// Applies only to condensed-UI events. It reveals the targets once the player's total paint
	/// duration passes the tutorial threshold, and hides the tutorial once target 0 is achieved.
	/// </summary>
	void refreshTutorial () {

		if (!TournamentController.instance.isTournamentActive || !TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI) {
			return;
		}

		bool shouldShow = TournamentController.instance.playerController.state.totalPaintDuration > TrailsSettings.chaseCameraUI.timeBeforeTutorialPaintInfoDisappears;
		canvasGroup.alpha = shouldShow ? 1.0f : 0.0f;

		RaceEvent raceEvent = TournamentController.instance.currentRaceEvent;

		if (TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition (raceEvent.victoryCondition0, raceEvent.victoryCondition0TargetValue)) {
			tutorialAnimator.SetBool (UIScreenManager.isVisibleHash, false);
		}

	}

	void Update () {
		
		// If refreshTargets returns early because there is no player or car, timeOfLastUpdate is
		// not advanced, so the refresh is retried every frame.
		if (TournamentController.instance.isTournamentActive && Time.time - timeOfLastUpdate > TrailsSettings.chaseCameraUI.timeBetweenTournamentTargetWidgetRefreshes) {
			refreshTargets ();
			refreshTutorial ();
		}

	}

	void checkSaveGameForPreviousCompletion () {

		// When objectives unlock one at a time, saved progress is ignored and every target must be
		// earned in this race.
		if (TournamentController.instance.currentRaceEvent.unlockObjectivesOneAtATime) {
			victoryCondition0PreviouslyCompleted = victoryCondition1PreviouslyCompleted = victoryCondition2PreviouslyCompleted = false;
		} else {
			TrailsPlayerSaveData saveData = TournamentController.instance.playerController.saveData;
			TournamentSettings tournament = TournamentController.instance.currentTournament;
			uint raceIndex = (uint)TournamentController.instance.currentRaceIndex;
			// A saved value above 0, stored under a key built from the tournament, race index and
			// objective index (0 to 2), counts as previously completed.
			victoryCondition0PreviouslyCompleted = saveData.saveGameData.getSavedDataForKeyAsUInt (saveData.getKeyForTournamentSave (tournament, raceIndex, 0)) > 0;
			victoryCondition1PreviouslyCompleted = saveData.saveGameData.getSavedDataForKeyAsUInt (saveData.getKeyForTournamentSave (tournament, raceIndex, 1)) > 0;
			victoryCondition2PreviouslyCompleted = saveData.saveGameData.getSavedDataForKeyAsUInt (saveData.getKeyForTournamentSave (tournament, raceIndex, 2)) > 0;
		}

	}

	void refreshTargets () {

		TrailsPlayerController player = TournamentController.instance.playerController;

		// Without a player or a race car, the labels and icons keep whatever they last showed.
		if (!player || !player.raceCar) {
			return;
		}

		// Colours are reset to white on every refresh.
		victoryCondition0Label.color = victoryCondition1Label.color = victoryCondition2Label.color = Color.white;

		RaceEventVictoryCondition target0 = TournamentController.instance.currentRaceEvent.victoryCondition0;
		float target0Value = TournamentController.instance.currentRaceEvent.victoryCondition0TargetValue;
		// Labels are rebuilt on every refresh from the current event's conditions and target
		// values.
		string name0 = TournamentController.instance.getRaceEventTargetDisplayName (target0, target0Value, true);
		victoryCondition0Label.text = name0;

		RaceEventVictoryCondition target1 = TournamentController.instance.currentRaceEvent.victoryCondition1;
		float target1Value = TournamentController.instance.currentRaceEvent.victoryCondition1TargetValue;
		string name1 = TournamentController.instance.getRaceEventTargetDisplayName (target1, target1Value, true);
		victoryCondition1Label.text = name1;

		RaceEventVictoryCondition target2 = TournamentController.instance.currentRaceEvent.victoryCondition2;
		float target2Value = TournamentController.instance.currentRaceEvent.victoryCondition2TargetValue;
		string name2 = TournamentController.instance.getRaceEventTargetDisplayName (target2, target2Value, true);
		victoryCondition2Label.text = name2;

		Sprite permanentlyAchievedIcon = TrailsSettings.ui.tournamentTargetPermanentlyAchievedIcon;
		Sprite achievedIcon = TrailsSettings.ui.tournamentTargetAchievedIcon;
		Sprite unachievedIcon = TrailsSettings.ui.tournamentTargetUnachievedIcon;

		// Outside Racing and RacingPaused, every target counts as unachieved, whatever the save
		// data says.
		bool shouldFilterIconsByGameState = GlobalGameState.current == GameState.Racing || GlobalGameState.current == GameState.RacingPaused;

		bool hasAchievedVictory0 = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition (target0, target0Value);
		bool hasAchievedVictory1 = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition (target1, target1Value);
		bool hasAchievedVictory2 = TournamentController.instance.hasPlayerAchievedRaceEventVictoryCondition (target2, target2Value);

		bool hadAchievedTarget0 = hasAchievedTarget0;
		bool hadAchievedTarget1 = hasAchievedTarget1;
		bool hadAchievedTarget2 = hasAchievedTarget2;

		// A target counts as achieved if it was saved as completed earlier or is met right now.
		hasAchievedTarget0 = shouldFilterIconsByGameState && (victoryCondition0PreviouslyCompleted || hasAchievedVictory0);
		hasAchievedTarget1 = shouldFilterIconsByGameState && (victoryCondition1PreviouslyCompleted || hasAchievedVictory1);
		hasAchievedTarget2 = shouldFilterIconsByGameState && (victoryCondition2PreviouslyCompleted || hasAchievedVictory2);

		// The permanent icon is used only for conditions that cannot be lost once met.
		bool target0HasBeenCompleted = hasAchievedTarget0 && !canVictoryConditionBeLostAfterItIsAchieved (target0);
		bool target1HasBeenCompleted = hasAchievedTarget1 && !canVictoryConditionBeLostAfterItIsAchieved (target1);
		bool target2HasBeenCompleted = hasAchievedTarget2 && !canVictoryConditionBeLostAfterItIsAchieved (target2);

		bool target0IsUnlocked = true;
		// In one-at-a-time mode, target 1 appears only while target 0 is currently met, and target
		// 2 only while both 0 and 1 are; otherwise all three show.
		bool target1IsUnlocked = !(TournamentController.instance.currentRaceEvent.unlockObjectivesOneAtATime && !hasAchievedVictory0);
		bool target2IsUnlocked = !(TournamentController.instance.currentRaceEvent.unlockObjectivesOneAtATime && (!hasAchievedVictory0 || !hasAchievedVictory1));

		// Icon precedence is permanently achieved, then achieved, then unachieved.
		victoryCondition0Icon.sprite = target0HasBeenCompleted ? permanentlyAchievedIcon : hasAchievedTarget0 ? achievedIcon : unachievedIcon;
		victoryCondition0Icon.enabled = victoryCondition0Label.enabled = target0IsUnlocked;

		victoryCondition1Icon.sprite = target1HasBeenCompleted ? permanentlyAchievedIcon : hasAchievedTarget1 ? achievedIcon : unachievedIcon;
		victoryCondition1Icon.enabled = victoryCondition1Label.enabled = target1IsUnlocked;

		victoryCondition2Icon.sprite = target2HasBeenCompleted ? permanentlyAchievedIcon : hasAchievedTarget2 ? achievedIcon : unachievedIcon;
		victoryCondition2Icon.enabled = victoryCondition2Label.enabled = target2IsUnlocked;

		// The previous-state flags were already overwritten above, so a gain or loss that happens
		// inside this throttle window produces no sound and is not replayed later.
		if (Time.time - timeOfLastTargetSFX > TrailsSettings.chaseCameraUI.timeBetweenTournamentTargetWidgetAudioPlays) {

			// if you *just* got a target this frame, play the token gained effect
			if ((hasAchievedTarget0 && !hadAchievedTarget0) || (hasAchievedTarget1 && !hadAchievedTarget1) || (hasAchievedTarget2 && !hadAchievedTarget2)) {

				// The token sound plays at once for any newly gained target.
				Effect.PlayOneShot (TrailsSettings.ui.tournamentTokenGainedEffect);

				// skip the impactful effect if another effect that emphasizes your progress has already been played
				bool lapSkip = (hasAchievedTarget0 && isVictoryConditionALapType (target0)) || (hasAchievedTarget1 && isVictoryConditionALapType (target1)) || (hasAchievedTarget2 && isVictoryConditionALapType (target2));
				// Both skip checks consider every currently achieved target, not only the newly
				// gained one. An already held lap-type or trail-attack target therefore also
				// suppresses the character's winning effect.
				bool trailAttackSkip = (hasAchievedTarget0 && target0 == RaceEventVictoryCondition.HitTheTargetNumOfOpponentsWithTrailAttack) || (hasAchievedTarget1 && target1 == RaceEventVictoryCondition.HitTheTargetNumOfOpponentsWithTrailAttack) || (hasAchievedTarget2 && target2 == RaceEventVictoryCondition.HitTheTargetNumOfOpponentsWithTrailAttack);

				if (!lapSkip && !trailAttackSkip) {
					// The coroutine runs on TournamentController, so the delayed effect depends on
					// that object's lifetime rather than this widget's.
					TournamentController.instance.StartCoroutine (PlayEffectWithDelay (TournamentController.instance.playerController.state.characterProfile.winningEffect, 0.75f));
				}

				// The throttle timestamp moves only when a sound actually played.
				timeOfLastTargetSFX = Time.time;
			}

			// if you *just* lost a target this frame, play the target lost effect
			if ((hadAchievedTarget0 && !hasAchievedTarget0) || (hadAchievedTarget1 && !hasAchievedTarget1) || (hadAchievedTarget2 && !hasAchievedTarget2)) {
				// Gain and loss checks are independent, so one refresh can play both sets of
				// sounds.
				Effect.PlayOneShot (TrailsSettings.ui.tournamentTokenLostEffect);
				TournamentController.instance.StartCoroutine (PlayEffectWithDelay (TournamentController.instance.playerController.state.characterProfile.losingEffect, 0.75f));
				timeOfLastTargetSFX = Time.time;
			}

		}

		timeOfLastUpdate = Time.time;

		// Keeps Update running after a refresh, including the refresh done during doSetup.
		enabled = true;
	}

	/// <summary>
	/// Groups the race-result conditions whose achievement suppresses the character's winning
	/// effect.
	/// </summary>
	bool isVictoryConditionALapType (RaceEventVictoryCondition target) {
		return target == RaceEventVictoryCondition.BeatTheTargetLapTime || target == RaceEventVictoryCondition.BeatTheTargetRaceTime || target == RaceEventVictoryCondition.FinishAheadOfTargetRacer || target == RaceEventVictoryCondition.FinishInTargetRacePosition || target == RaceEventVictoryCondition.FinishTargetNumOfLapsIn1stPosition;
	}

	/// <summary>
	/// Waits the given seconds, then plays the effect once.
	/// </summary>
	IEnumerator PlayEffectWithDelay (EffectConfig effect, float delay) {
		yield return new WaitForSeconds (delay);
		Effect.PlayOneShot (effect);
	}

	/// <summary>
	/// Conditions based on position, team, race time, scores kept below a target, or banking the
	/// most points can still flip back after being met, so they never get the permanent icon.
	/// </summary>
	bool canVictoryConditionBeLostAfterItIsAchieved (RaceEventVictoryCondition condition) {

		return condition == RaceEventVictoryCondition.FinishInTargetRacePosition || condition == RaceEventVictoryCondition.FinishAheadOfTargetRacer || condition == RaceEventVictoryCondition.BeOnTheWinningTeam || condition == RaceEventVictoryCondition.BeatTheTargetRaceTime || condition == RaceEventVictoryCondition.ScoreFewerThanTheTargetTotalBankedPoints || condition == RaceEventVictoryCondition.ScoreFewerThanTheTargetRacePoints || condition == RaceEventVictoryCondition.ScoreFewerThanTheTargetPaintPoints || condition == RaceEventVictoryCondition.ScoreFewerThanTheTargetBoostPoints || condition == RaceEventVictoryCondition.BankTheMostPoints || condition == RaceEventVictoryCondition.BankTheMostPointsOnYourTeam;
	}

}
