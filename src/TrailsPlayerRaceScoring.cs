using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// TrailsPlayerRaceScoring component.
/// </summary>
[DisallowMultipleComponent]
public class TrailsPlayerRaceScoring : MonoBehaviour, ILoadingEvents
{
	#pragma warning disable 0649
	[ReadOnly]
	public TrailsPlayerController owner;
	#pragma warning restore 0649

	public float currentMultiplier { get; private set; }

	#region MonoBehaviour

	void OnEnable ()
	{
		currentMultiplier = 1;
		timeOfLastPointScore = Time.time;
	}

	#endregion
	#region ILoadingEvents

	public void OnLoaded()
	{
		// May not be wired up properly yet
		if (owner.raceCar)
		{
			owner.state.OnLapFinished.AddListener (OnLapFinished);
			owner.raceCar.collision.onBarrierCollision.AddListener (OnBarrierCollision);
			owner.raceCar.collision.onCarCollision.AddListener(OnCarCollision);
			owner.raceCar.respawn.OnDidRespawn.AddListener (OnRespawn);
			owner.raceCar.painting.onDidHitEnemyRaceCarWithPaintPuck.AddListener (OnDidHitEnemyRaceCarWithPaintPuck);
		}
		
		RaceController.instance.OnNewFastestLap.AddListener(OnNewFastestLap);
		PaintGate.OnPaintGateActivated.AddListener (OnPaintGateActivated);
	}
	
	public void OnUnload()
	{
		// May not be wired up properly yet
		if (owner.raceCar)
		{
			owner.state.OnLapFinished.RemoveListener (OnLapFinished);
			owner.raceCar.collision.onBarrierCollision.RemoveListener (OnBarrierCollision);
			owner.raceCar.collision.onCarCollision.RemoveListener(OnCarCollision);
			owner.raceCar.respawn.OnDidRespawn.RemoveListener (OnRespawn);
			owner.raceCar.painting.onDidHitEnemyRaceCarWithPaintPuck.RemoveListener (OnDidHitEnemyRaceCarWithPaintPuck);
		}
		
		RaceController.instance.OnNewFastestLap.RemoveListener(OnNewFastestLap);
		PaintGate.OnPaintGateActivated.RemoveListener (OnPaintGateActivated);
	}
	
	#endregion

	#region Loop

	void Update()
	{
		// Only allow updating when:
		// 1) The game state is currently accepting point accumulations
		// 2) If the race car is loaded - some object refs are only valid then
		// 3) If we have authority
		// 4) If we haven't finished the race
		if ((GlobalGameState.IsInAnyRacingState == false) || (owner.raceCar==null) || (owner.hasAuthority==false) || (owner.state.hasFinishedRace==true))
			return;

		checkForPointsScored ();
		checkForPointsBanking ();
	}

	#endregion

	float timeOfLastPointScore;
	float timeOfLastPointCancel;
	RacePointsType lastScoredPointsType;

	/// <summary>
	/// Checks for streaming points
	/// </summary>
	void checkForPointsScored()
	{
		// Only allow streaming points every so often
		if (Time.time - timeOfLastPointScore < TrailsSettings.game.timeBetweenPlayerPointScoring)
			return;

		// Only while the race car is making forward progress
		if (owner.raceCar.progress.isMakingNewForwardProgress==false)
			return;

		// Priority 1: Paintables
		if (owner.raceCar.painting.isCurrentlyPainting && owner.raceCar.ground.groundSurfaceType == TrackSurfaceType.Paintable)
		{
			// Different points depending on whether we're painting over an enemy trail
			if (owner.raceCar.ground.isRidingEnemyTrail)
			{
				doPointsScore (RacePointsType.PaintOver);
				return;
			}
			if (!owner.raceCar.ground.isRidingFriendlyTrail)
			{
				doPointsScore (RacePointsType.Paint);
				return;
			}
		}
		// Priority 2: Boost
		if (owner.raceCar.boosting.isCurrentlyBoosting && owner.raceCar.cachedData.speed >= TrailsSettings.raceCarBoost.minimumCarSpeedBeforeBoostPointAccumulation)
		{
			var level = owner.raceCar.boosting.currentBoostLevel;
			if (owner.raceCar.boosting.isCurrentlyBoosting == false)
				level = BoostLevel.None;

			switch (level)
			{
			case BoostLevel.None: return;
			case BoostLevel.Level1: doPointsScore (RacePointsType.BoostLevel1); return;
			case BoostLevel.Level2: doPointsScore (RacePointsType.BoostLevel2); return;
			case BoostLevel.Level3: doPointsScore (RacePointsType.BoostLevel3); return;
			default: Debug.LogError ("Uncaught boost level in race scoring module: " + owner.raceCar.boosting.currentBoostLevel); return;
			}
		}
		// Priority 3: Airtime & drifting
		if (owner.raceCar.ground.airbourne)
			doPointsScore (RacePointsType.Airtime);
		if (owner.raceCar.movement.drifting)
			doPointsScore (RacePointsType.Drifting);
	}
	
	#region Conditional points (these are instant rather than streamed)
	
	void OnLapFinished(RaceCar raceCar)
	{
		int currentLap = owner.raceCar.playerController.state.currentLapNum;
		
		if ((GlobalGameState.IsInAnyRacingState == false) || currentLap<0)
			return;
		
		RacePointsType type = RacePointsType.LapFinishedIn1st;
		
		if (owner.raceCar.playerController.state.hasFinishedRace)
			type = (RacePointsType) ((int)RacePointsType.RaceFinishedIn1st + owner.raceCar.playerController.state.finishRacePosition);
		else
			type = (RacePointsType) ((int)RacePointsType.LapFinishedIn1st + owner.raceCar.playerController.state.currentRacePosition);
		
		doPointsScore (type);
	}
	
	void OnNewFastestLap(TrailsPlayerController fastestPlayer)
	{
		if (GlobalGameState.IsInAnyRacingState == false)
			return;
		
		if (fastestPlayer == owner.raceCar.playerController)
			doPointsScore(RacePointsType.FastestLap);
	}
	
	#endregion
	#region Banking / Cancelling Scores & Combos
	
	void OnBarrierCollision(Collision collision)
	{
		if (GlobalGameState.IsInAnyRacingState == false)
			return;
		
		// Any accumulating combos will auto-bank whenever we collide, but there are some that we can cancel:
		if (TrailsSettings.game.shouldCollisionsWithBarriersLoseAccumulatingCombos)
			cancelAnyAccumulatingCombos ();
	}

	void OnCarCollision(Collision collision)
	{
		if (GlobalGameState.IsInAnyRacingState == false)
			return;
	}

	void OnRespawn()
	{
		if (GlobalGameState.IsInAnyRacingState == false)
			return;

		// When we respawn without banking our points or after losing a race, those combos WERE NEVER MADE!
		cancelAnyAccumulatingCombos ();
	}

	void OnPaintGateActivated(PaintGate paintGate, RaceCar raceCar)
	{
		if (GlobalGameState.IsInAnyRacingState == false)
			return;
		
		if (raceCar == owner.raceCar)
			doPointsScore (RacePointsType.ActivatedPaintGate);
	}

	void OnDidHitEnemyRaceCarWithPaintPuck(RaceCar enemyRaceCar)
	{
		if (GlobalGameState.IsInAnyRacingState == false)
			return;

		doPointsScore (RacePointsType.HitEnemyRaceCarWithTrailAttack);

		// We hit an enemy, which also RESETS OUR COMBO! If that enemy car's race score controller is here,
		// just call the CancelAnyAccumulatingCombos function on that as well so the visual effect is the same.
		if (enemyRaceCar != null) {
			enemyRaceCar.playerController.scoring.cancelAnyAccumulatingCombos ();
		}
	}

	RacePointsTypeCategory getRacePointsTypeCategory(RacePointsType pointsType)
	{
        if (pointsType == RacePointsType.LapFinishedIn1st || pointsType == RacePointsType.LapFinishedIn2nd || pointsType == RacePointsType.LapFinishedIn3rd || pointsType == RacePointsType.LapFinishedIn4th || pointsType == RacePointsType.LapFinishedIn5th || pointsType == RacePointsType.LapFinishedIn6th ||
             pointsType == RacePointsType.RaceFinishedIn1st || pointsType == RacePointsType.RaceFinishedIn2nd || pointsType == RacePointsType.RaceFinishedIn3rd || pointsType == RacePointsType.RaceFinishedIn4th || pointsType == RacePointsType.RaceFinishedIn5th || pointsType == RacePointsType.RaceFinishedIn6th ||
			 pointsType == RacePointsType.FastestLap ||
			 pointsType == RacePointsType.Airtime ||
			 pointsType == RacePointsType.Drifting) {
			return RacePointsTypeCategory.Race;
		}
		if (pointsType == RacePointsType.Paint || pointsType == RacePointsType.PaintOver || pointsType == RacePointsType.ActivatedPaintGate || pointsType == RacePointsType.HitEnemyRaceCarWithTrailAttack) {
			return RacePointsTypeCategory.Paint;
		}
		if (pointsType == RacePointsType.BoostLevel1 || pointsType == RacePointsType.BoostLevel2 || pointsType == RacePointsType.BoostLevel3) {
			return RacePointsTypeCategory.Boost;
		}

		Debug.LogError ("Unknown points type category: " + pointsType);
		return RacePointsTypeCategory.Race;
	}

    bool isLapTypePoints(RacePointsType pointsType)
    {
        return pointsType == RacePointsType.LapFinishedIn1st || pointsType == RacePointsType.LapFinishedIn2nd || pointsType == RacePointsType.LapFinishedIn3rd || pointsType == RacePointsType.LapFinishedIn4th || pointsType == RacePointsType.LapFinishedIn5th || pointsType == RacePointsType.LapFinishedIn6th ||
            pointsType == RacePointsType.RaceFinishedIn1st || pointsType == RacePointsType.RaceFinishedIn2nd || pointsType == RacePointsType.RaceFinishedIn3rd || pointsType == RacePointsType.RaceFinishedIn4th || pointsType == RacePointsType.RaceFinishedIn5th || pointsType == RacePointsType.RaceFinishedIn6th ||
            pointsType == RacePointsType.FastestLap;
    }

	#endregion
	#region Helpers

	/// <summary>
	/// Adds points of a given type, or adds a new points combo to the list
	/// </summary>
	/// <param name="pointsType">Points type.</param>
	void doPointsScore(RacePointsType pointsType)
	{
		// There is a cool down between point cancelling (e.g. paint dried up) and point scoring start back up again, so
		// that we can lose control of the hover car for a moment.
        bool isPointCancellingCooldown = Time.time - timeOfLastPointCancel < TrailsSettings.game.timeAfterPointsCancellingBeforeScoringIsAllowedAgain;
        bool isServerPoints = isLapTypePoints(pointsType);

        if (isPointCancellingCooldown && !isServerPoints)
			return;

		// Get the number of points to add/start with from settings:
		int numOfPoints = 0;

		switch (pointsType) {
		case RacePointsType.LapFinishedIn1st: numOfPoints = TrailsSettings.game.pointsForFinishingLapIn1st; break;
        case RacePointsType.LapFinishedIn2nd: numOfPoints = TrailsSettings.game.pointsForFinishingLapIn2nd; break;
        case RacePointsType.LapFinishedIn3rd: numOfPoints = TrailsSettings.game.pointsForFinishingLapIn3rd; break;
        case RacePointsType.LapFinishedIn4th: numOfPoints = TrailsSettings.game.pointsForFinishingLapIn4th; break;
        case RacePointsType.LapFinishedIn5th: numOfPoints = TrailsSettings.game.pointsForFinishingLapIn5th; break;
        case RacePointsType.LapFinishedIn6th: numOfPoints = TrailsSettings.game.pointsForFinishingLapIn6th; break;
        case RacePointsType.RaceFinishedIn1st: numOfPoints = TrailsSettings.game.pointsForFinishingRaceIn1st * (int)RaceController.instance.state.numOfLaps; break;
        case RacePointsType.RaceFinishedIn2nd: numOfPoints = TrailsSettings.game.pointsForFinishingRaceIn2nd * (int)RaceController.instance.state.numOfLaps; break;
        case RacePointsType.RaceFinishedIn3rd: numOfPoints = TrailsSettings.game.pointsForFinishingRaceIn3rd * (int)RaceController.instance.state.numOfLaps; break;
        case RacePointsType.RaceFinishedIn4th: numOfPoints = TrailsSettings.game.pointsForFinishingRaceIn4th * (int)RaceController.instance.state.numOfLaps; break;
        case RacePointsType.RaceFinishedIn5th: numOfPoints = TrailsSettings.game.pointsForFinishingRaceIn5th * (int)RaceController.instance.state.numOfLaps; break;
        case RacePointsType.RaceFinishedIn6th: numOfPoints = TrailsSettings.game.pointsForFinishingRaceIn6th * (int)RaceController.instance.state.numOfLaps; break;
        case RacePointsType.FastestLap: numOfPoints = TrailsSettings.game.pointsForFastestLap; break;
		case RacePointsType.Airtime: numOfPoints = TrailsSettings.game.pointsForAirtime; break;
		case RacePointsType.Drifting: numOfPoints = TrailsSettings.game.pointsForDrifting; break;
		case RacePointsType.Paint: numOfPoints = TrailsSettings.game.pointsForPaintingOnNormalTrack; break;
		case RacePointsType.PaintOver: numOfPoints = TrailsSettings.game.pointsForPaintingOnEnemyTrail; break;
		case RacePointsType.BoostLevel1: numOfPoints = TrailsSettings.game.pointsForBoostingAtLevel1; break;
		case RacePointsType.BoostLevel2: numOfPoints = TrailsSettings.game.pointsForBoostingAtLevel2; break;
		case RacePointsType.BoostLevel3: numOfPoints = TrailsSettings.game.pointsForBoostingAtLevel3; break;
		case RacePointsType.ActivatedPaintGate: numOfPoints = TrailsSettings.game.pointsForActivatingPaintGate; break;
		case RacePointsType.HitEnemyRaceCarWithTrailAttack: numOfPoints = TrailsSettings.game.pointsForHittingEnemyCarWithTrailAttack; break;
		default: Debug.LogError("Uncaught RacePoints state in doPointsScore"); break;
		}

		// Alter points depending on current multiplier
		bool CountAsMultiplierCause = isServerPoints || pointsType==RacePointsType.HitEnemyRaceCarWithTrailAttack || pointsType==RacePointsType.ActivatedPaintGate;
		if (CountAsMultiplierCause==false)
		{
			if (lastScoredPointsType!=pointsType && currentMultiplier<TrailsSettings.game.scoringMaxMultiplier)
				currentMultiplier += TrailsSettings.game.scoringMultiplierIncrement;
			
			lastScoredPointsType = pointsType;
			
			numOfPoints *= Mathf.FloorToInt(currentMultiplier);
		}

		// Get current combos
		var state = owner.raceCar.playerController.state;

		// Try to find an open (accumulating) combo with the given points type. 
		for (int i=state.raceCombos.Count-1; i>=0; i--)
		{
			var existingCombo = state.raceCombos[i];
			if (existingCombo.state==RacePointsCombo.ComboState.Accumulating && existingCombo.pointsType==pointsType)
			{
				// We found one! Add the value and return. Once we've added our points to 
				// it, return immediately because we have no more work to do.
				existingCombo.numOfPoints += numOfPoints;
				existingCombo.lastScoreTime = Time.time;
				timeOfLastPointScore = Time.time;
				return;
			}
		}

		// Create a new accumulating combo with only the score for this type
		var combo = new RacePointsCombo ();
		combo.pointsType = pointsType;
		combo.numOfPoints = numOfPoints;
		combo.state = RacePointsCombo.ComboState.Accumulating;
		combo.lastScoreTime = Time.time;
		state.raceCombos.Add (combo);

		// Notify everyone
		state.OnRacePointsComboStarted.Invoke (combo);

		// When did we last score?
		timeOfLastPointScore = Time.time;
	}

	void checkForPointsBanking()
	{
		var state = owner.raceCar.playerController.state;

		if (owner.state.hasFinishedRace==false) {
			for (int i = 0; i < state.raceCombos.Count; i++) {
				var combo = state.raceCombos [i];
				if (combo.state == RacePointsCombo.ComboState.Accumulating && Time.time - combo.lastScoreTime < TrailsSettings.game.timeBeforeComboIsBanked) {
					// There is still some time left before we bank the combo, so lets not process anything
					return;
				}
			}
		}

		// No combo is still waiting to be banked. Auto bank everything.
		bankAllAccumulatingCombos ();
	}

	public void bankAllAccumulatingCombos()
	{
		var state = owner.raceCar.playerController.state;

		bool didBankPoints = false;
		
		// All combos that would be in the accumulating state have waited too long. Bank all accumulating combos:
		for (int i = 0; i < state.raceCombos.Count; i++) {
			var combo = state.raceCombos [i];
			if (combo.state == RacePointsCombo.ComboState.Accumulating) {
				combo.state = RacePointsCombo.ComboState.Banked;
				
				var typeCategory = getRacePointsTypeCategory (combo.pointsType);
				if (typeCategory == RacePointsTypeCategory.Race) {
					state.totalBankedRacePoints += (uint)combo.numOfPoints;
				} else if (typeCategory == RacePointsTypeCategory.Paint) {
					state.totalBankedPaintPoints += (uint)combo.numOfPoints;
				} else if (typeCategory == RacePointsTypeCategory.Boost) {
					state.totalBankedBoostPoints += (uint)combo.numOfPoints;
				} else {
					Debug.LogError ("Unknown points category type: " + typeCategory + " (" + combo.pointsType + ")");
				}

				didBankPoints = true;
				state.OnRacePointsBanked.Invoke (combo);
			}
		}

		currentMultiplier = 1;

		if ( didBankPoints && state.isHuman && owner.raceCar.playerController.hasAuthority )
			Effect.PlayOneShot( TrailsSettings.raceCarAudio.bankPoints );
	}

	void cancelAnyAccumulatingCombos()
	{
		var state = owner.raceCar.playerController.state;

		for (int i = state.raceCombos.Count - 1; i >= 0; i--) 
		{
			var combo = state.raceCombos [i];

	        // Do not lose lap type points
	        if ( combo.state == RacePointsCombo.ComboState.Accumulating && isLapTypePoints(combo.pointsType)==false) {
				combo.state = RacePointsCombo.ComboState.Cancelled;
				combo.cancelTime = Time.time;

				// Notify everyone
				state.OnRacePointsCancelled.Invoke (combo);
			}
		}

		currentMultiplier = 1;
		timeOfLastPointCancel = Time.time;
	}

	#endregion

}
