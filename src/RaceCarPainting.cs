using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public class RaceCarPainting : RaceCarBehaviour, ILoadingEvents
{
	bool _isCurrentlyPainting;

	[System.NonSerialized]
	public Vector3 currPaintingPosition;
	[System.NonSerialized]
	public Vector3 prevPaintingPosition;

	[Range(0, 1)]
	[System.NonSerialized]
	public float currentPaintRemaining;

	float teamLeaderTimer;


	[System.Serializable]
	public class UnityEventWithRaceCar : UnityEngine.Events.UnityEvent<RaceCar>
	{
	}

	[Header("Output Events")]
	public UnityEngine.Events.UnityEvent onPaintingBegin;
	public UnityEngine.Events.UnityEvent onPaintingEnd;
	public UnityEngine.Events.UnityEvent onPaintDepleted;
	public UnityEngine.Events.UnityEvent onPaintCharged;
	public UnityEventWithFloat onPaintPuckFired;
	public UnityEventWithRaceCar onDidHitEnemyRaceCarWithPaintPuck = new UnityEventWithRaceCar ();


	public bool isCurrentlyPainting {
		get {
			return _isCurrentlyPainting;
		}
		set {
			bool paintChanged = (_isCurrentlyPainting != value);

			if (paintChanged) {
				if (value) {
					startPainting ();
				} else {
					stopPainting ();
				}
			}
		}
	}

	public bool isWaitingToRecharge {
		get {
			return !isCurrentlyPainting && rechargeTimer > 0;
		}
	}

	public bool isCurrentlyRecharging {
		get {
			return !isCurrentlyPainting && rechargeTimer <= 0 && currentPaintRemaining < 1;
		}
	}

	public float rechargeTimer { get; private set; }

	public float rechargeTimerTotal { get; private set; }

	public bool isCurrentlyApplyingPaint {
		get {
			//We can only paint if the race has started
			return GlobalGameState.IsInAnyRacingState &&
			isCurrentlyPainting &&
			owner.ground.groundSurfaceMesh != null &&
			owner.ground.groundSurfaceType == TrackSurfaceType.Paintable &&
			!owner.ground.airbourne;
		}
	}

	public bool isPaintingDisabled {
		get {
			if (RaceController.instance.state.raceMode.isPaintingDisabled) {
				return true;
			}

			bool isOnFinalLap = owner.playerController.state.currentLapNum >= RaceController.instance.state.numOfLaps - 1 && !RaceController.instance.state.isInfiniteRace;
			bool painingIsDisabled = TrailsSettings.game.disablePaintingOnFinalLap && isOnFinalLap;

			return painingIsDisabled;
		}
	}

	public bool isPaintAttackingDisabled {
		get {
			if (RaceController.instance.state.raceMode.isPaintAttackingDisabled) {
				return true;
			}

			bool isOnFinalLap = owner.playerController.state.currentLapNum >= RaceController.instance.state.numOfLaps - 1 && !RaceController.instance.state.isInfiniteRace;
			bool painingIsDisabled = TrailsSettings.game.disablePaintingOnFinalLap && isOnFinalLap;

			return painingIsDisabled;
		}
	}

	public float paintRadius {
		get {
			return TrailsSettings.raceCarPainting.trailRadius;
		}
	}

	public Bounds paintBounds {
		get {
			return new Bounds (owner.ground.SourcePaint.position, Vector3.one * paintRadius / 32);
		}
	}


	public void Awake ()
	{
		enabled = false;
	}

	public void OnLoaded ()
	{
		if (!gameObject.activeSelf) {
			return;
		}

		GlobalGameState.OnStateChanged.AddListener (OnRaceStateChanged);

		owner.driver.onPaintTriggered.AddListener (paintTriggered);
		owner.driver.onPaintUntriggered.AddListener (paintUntriggered);

		owner.driver.onPuckTriggered.AddListener (puckTriggered);

		owner.playerController.state.OnLapFinished.AddListener (refillPaintOnLap);

		owner.stagger.onStagger.AddListener (drainAllPaintOnStagger);

		if (owner.playerController.hasAuthority) {
			addToPaintStore (TrailsSettings.raceCarPainting.startingPaintAmount);
		}

		enabled = true;
	}

	public void OnUnload ()
	{
		if (!gameObject.activeSelf) {
			return;
		}

		GlobalGameState.OnStateChanged.RemoveListener (OnRaceStateChanged);

		owner.driver.onPaintTriggered.RemoveListener (paintTriggered);
		owner.driver.onPaintUntriggered.RemoveListener (paintUntriggered);

		owner.driver.onPuckTriggered.RemoveListener (puckTriggered);

		owner.playerController.state.OnLapFinished.RemoveListener (refillPaintOnLap);

		owner.stagger.onStagger.RemoveListener (drainAllPaintOnStagger);

		enabled = false;
	}

	void OnRaceStateChanged ()
	{
		if (owner.playerController.hasAuthority) {
			if (!GlobalGameState.WasInAnyRacingState) {
				//The game has just entered a racing state from a non-racing state
				rechargeTimerTotal = rechargeTimer = TrailsSettings.raceCarPainting.delayBeforePaintRechargesAtStartOfRace;
			}
		}
	}

	void paintTriggered ()
	{
		if (GlobalGameState.IsInAnyRacingState) {
			if (!isCurrentlyPainting) {
				if (!owner.stagger.isCurrentlyStaggered && owner.painting.currentPaintRemaining > 0 && !isPaintingDisabled) {
					isCurrentlyPainting = true;
				}
			}
		}
	}

	void paintUntriggered ()
	{
		if (GlobalGameState.IsInAnyRacingState) {
			if (isCurrentlyPainting) {
				isCurrentlyPainting = false;
			}
		}
	}

	void puckTriggered ()
	{
		//Humans paint puck = a proprtion of their progress bar
		//AIs paint puick = maximum possible
		float paintToTakeForPuck = currentPaintRemaining;
		if (!owner.playerController.state.isHuman) {
			paintToTakeForPuck = 1;
		}

		//This car's profile can fine-tune how much paint they spend
		float paintDrainMultiplier = owner.raceCarProfile.paintingDrainSpeedMultiplier;
		if (paintDrainMultiplier > 0) {
			paintToTakeForPuck /= paintDrainMultiplier;

		}

		fireNewPaintPuck (paintToTakeForPuck);
	}

	public void fireNewPaintPuck (float puckPower)
	{
		if (!TrailsSettings.raceCarPainting.puckEnabled) {
			return;
		}

		if (owner.playerController.state.isHuman && owner.playerController.hasAuthority && TrailsSettings.raceCarPainting.mustHaveFullPaintBarToFirePuck && currentPaintRemaining < 1f) {
			return;
		}

		if (GlobalGameState.IsInAnyRacingState) {
			if (!isCurrentlyPainting) {
				if (!owner.stagger.isCurrentlyStaggered && !isPaintAttackingDisabled) {
					PaintPuck.addNewPuck (owner, false, puckPower);
					currentPaintRemaining = 0;
					rechargeTimerTotal = rechargeTimer = TrailsSettings.raceCarPainting.delayBeforePaintRechargeBeginsAfterFiringPuck;

                    onPaintPuckFired.Invoke(puckPower);
				}
			}
		}
	}

	public void fireNewPaintPuckWithSpecifics (float puckPower, Vector3 origin, Quaternion rotation, float ownerSpeed)
	{
		if (!TrailsSettings.raceCarPainting.puckEnabled) {
			return;
		}

		if (owner.playerController.state.isHuman && owner.playerController.hasAuthority && TrailsSettings.raceCarPainting.mustHaveFullPaintBarToFirePuck && currentPaintRemaining < 1f) {
			return;
		}

		if (GlobalGameState.IsInAnyRacingState) {
			if (!isCurrentlyPainting) {
				if (!owner.stagger.isCurrentlyStaggered && !isPaintAttackingDisabled) {
					PaintPuck.addNewPaintPuckAtPosition (owner, puckPower, origin, rotation, ownerSpeed, false);
					currentPaintRemaining = 0;
					rechargeTimerTotal = rechargeTimer = TrailsSettings.raceCarPainting.delayBeforePaintRechargeBeginsAfterFiringPuck;

					onPaintPuckFired.Invoke (puckPower);
				}
			}
		}
	}

	void Update ()
	{
		if (!RaceController.instance.isRaceCarMovementAllowed) {
			return;
		}

		if (owner.playerController.hasAuthority) {
			handlePaintBarRecharging ();

			//Stop painting if we've been staggered
			if (owner.stagger.isCurrentlyStaggered && isCurrentlyPainting) {
				stopPainting ();
			}
		}

		if (isCurrentlyPainting) {
			if (!owner.playerController.state.hasFinishedRace) {
				owner.playerController.state.totalPaintDuration += Time.deltaTime;
			}

			//Cache the previous paint position so we can paint between the points
			prevPaintingPosition = currPaintingPosition;

			//Cache the paint position since it changes rapidly
			currPaintingPosition = owner.ground.SourcePaint.position;

			//Only the race car with authority should be responsible for draining the paint store
			if (owner.playerController.hasAuthority) {
				handlePaintBarDraining ();
			}
		} else if (isPaintingDisabled && owner.playerController.hasAuthority) {
			//If painting has been disabled (final lap), drain the paint store
			//Only the race car with authority should be responsible for draining the paint store
			handlePaintBarDraining ();
		}


		//Keep the Team Leader painting if in the right race mode
		//Only the race car with authority should be responsible for doing this
		if (owner.playerController.hasAuthority && RaceController.instance.state.raceMode.shouldTeamLeaderAutoPaint) {
			bool isTeamLeader = owner.playerController.state.currentTeamRacePosition == 0;

			bool teamLeaderBoostInEffect = owner.boosting.remainingForcedBoostingTime > 0;


			if (isTeamLeader) {
				teamLeaderTimer += Time.deltaTime;

				//Start a boost when this car becomes the new team leader
				if (!teamLeaderBoostInEffect && teamLeaderTimer > TrailsSettings.raceCarBoost.followTheLeaderTimeBeforeNewLeaderBoost) {
					//Only boost if the car isn't already painting
					if (!isCurrentlyPainting) {
						owner.boosting.doForcedBoost (TrailsSettings.raceCarBoost.followTheLeaderNewLeaderBoostLevel, TrailsSettings.raceCarBoost.followTheLeaderNewLeaderBoostDuration);
					}

					isCurrentlyPainting = true;
				}
			} else {
				stopPainting ();
				teamLeaderTimer = 0;
			}
		}
	}

	public int getCurrentPaintingTeam ()
	{
		return owner.playerController.state.teamIndex;
	}

	public Color getCurrentPaintingColor ()
	{
		int currentPaintingTeam = getCurrentPaintingTeam ();
		TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex (currentPaintingTeam);
		return teamSettings.trackColour;
	}

	void handlePaintBarDraining ()
	{
		if (RaceController.instance.state.raceMode.shouldTeamLeaderAutoPaint && owner.playerController.state.currentTeamRacePosition == 0) {
			return;
		}

		//Stop the car from painting once it runs out of paint
		if (isCurrentlyPainting && currentPaintRemaining <= 0) {
			stopPainting ();
			return;
		}

		//Calculate the painting drain speed based on the car's profile. Some cars are able to paint more efficently.
		float actualPaintDrainSpeed = TrailsSettings.raceCarPainting.paintDrainSpeed * owner.raceCarProfile.paintingDrainSpeedMultiplier;

		//Calculate the painting drain
		float prevPaintStore = currentPaintRemaining;
		currentPaintRemaining -= Time.deltaTime * actualPaintDrainSpeed;


		//If the car has just drained its last bit of paint, fire the relevant event once
		if (prevPaintStore > 0 && currentPaintRemaining <= 0) {
			onPaintDepleted.Invoke ();
		}
	}

	void handlePaintBarRecharging ()
	{
		//Don't enable refilling if painting is disabled
		if (isPaintingDisabled) {
			return;
		}

		//Wait recharge delay
		if (isCurrentlyPainting) {
			//Reset rechargeTimer
			rechargeTimerTotal = rechargeTimer = TrailsSettings.raceCarPainting.delayBeforePaintRechargeBegins;
			return;
		}

		//Stop if the paint is full or if the game mode doesn't have it enabled
		if (!TrailsSettings.raceCarPainting.doesPaintAutoRefill || currentPaintRemaining >= 1) {
			return;
		}

		//Determine if the paint bar can refill based on the game modes rules
		if (
			(TrailsSettings.raceCarPainting.shouldPaintRechargeOnFriendlyTrails && owner.ground.isRidingFriendlyTrail) ||
			(TrailsSettings.raceCarPainting.shouldPaintRechargeOnEnemyTrails && owner.ground.isRidingEnemyTrail) ||
			(TrailsSettings.raceCarPainting.shouldPaintRechargeOnUnpaintedTrack && owner.ground.isNotRidingTrail)
		) {
			//Wait recharge delay
			if (rechargeTimer > 0) {
				rechargeTimer -= Time.deltaTime;
				return;
			}

			float rechargeSpeed = TrailsSettings.raceCarPainting.paintRechargeSpeed;
			currentPaintRemaining += Time.deltaTime * rechargeSpeed;

			if (currentPaintRemaining > 1) {
				onPaintCharged.Invoke ();
				currentPaintRemaining = 1;
			}
		}
	}

	public float timePaintingStopped { get; private set; }

	void startPainting ()
	{
		if (Time.time - timePaintingStopped <= TrailsSettings.raceCarPainting.delayAfterPaintingBeforePaintingIsAvailableAgain) {
			return;
		}

		prevPaintingPosition = currPaintingPosition = owner.ground.SourcePaint.position;

		onPaintingBegin.Invoke ();

		if (TrailsSettings.raceCarPainting.paintingOnEnemyTrailCausesStagger && owner.ground.isRidingEnemyTrail && owner.driver.throttleInput > 0) {
			int staggerWithTrailsTeamIndex = owner.ground.groundEnemyTeam;
			TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex (staggerWithTrailsTeamIndex);
			Color paintColor = teamSettings.emissionColour;

			owner.stagger.DoStagger (paintColor);
		} else {
			_isCurrentlyPainting = true;
		}
	}

	void stopPainting ()
	{
		bool isTeamLeader = owner.playerController.state.currentTeamRacePosition == 0;
		bool failingToStopPainting = RaceController.instance.state.raceMode.shouldTeamLeaderAutoPaint && isTeamLeader;

		//Make it so the team leader can't stop painting
		if (!_isCurrentlyPainting || failingToStopPainting) {
			return;
		}

		timePaintingStopped = Time.time;

		prevPaintingPosition = currPaintingPosition = owner.ground.SourcePaint.position;

		_isCurrentlyPainting = false;

		onPaintingEnd.Invoke ();
	}

	public bool isBoostingAllowed {
		get {
			return !isCurrentlyPainting;
		}
	}

	public void refillPaintStore ()
	{
		if (!owner.playerController.hasAuthority) {
			return;
		}


		currentPaintRemaining = 1;
	}

	public void addToPaintStore (float amountToAdd)
	{
		if (!owner.playerController.hasAuthority) {
			return;
		}

		currentPaintRemaining = Mathf.Clamp01 (currentPaintRemaining + amountToAdd);
	}

	void refillPaintOnLap (RaceCar raceCar)
	{
		if (owner.playerController.hasAuthority) {
			if (TrailsSettings.raceCarPainting.doesPaintRefillOnLapFinish) {
				refillPaintStore ();
			}
		}

		//If painting has been disabled (final lap), end painting
		if (isPaintingDisabled) {
			stopPainting ();
		}
	}

	void drainAllPaintOnStagger ()
	{
		//Only remove paint from the player with authority - the clients will update from there via the player state
		if (!owner.playerController.hasAuthority || !TrailsSettings.raceCarStagger.gettingStaggeredClearsPaintSupply) {
			return;
		}


		stopPainting ();
		currentPaintRemaining = 0;
	}
}
