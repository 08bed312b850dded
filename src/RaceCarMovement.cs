/*
 * Moves a race car's rigidbody each physics step. It reads the driver's inputs and, for human
 * cars, decides whether the car is reversing or drifting. It then builds a thrust value from
 * boost, offroad, stagger and AI catch-up terms, and applies braking and directional drag.
 * Steering torque is a blend of normal torque and drift torque. Last, unless the magnets are
 * deactivated, spring-damper forces hold the car at hover height and keep it aligned to the
 * ground. The component stays disabled until OnLoaded has set up the physics and placed the car on
 * the starting grid.
 */
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public class RaceCarMovement : RaceCarBehaviour, ILoadingEvents
{
	/// <summary>
	/// Counted down once per RaceCarServiceFixedUpdate; while it is above zero, the hover force and
	/// ground orientation are skipped for that step.
	/// </summary>
	[System.NonSerialized]
	public float remainingMagnetDeactivatedTime = 0;

	/// <summary>
	/// driftLevel moves toward 1 while drifting and toward 0 otherwise, at 5 per second, so a full
	/// change takes 0.2 s; it blends steering torque and drag between normal and drift values.
	/// </summary>
	public bool drifting;
	public float driftLevel;
	/// <summary>
	/// Sign of the steering input when the drift began; steering the other way ends the drift.
	/// </summary>
	public float driftSteeringDir;

	public bool reversing;

	/// <summary>
	/// Reset to false at the start of every calculateGroundForce, so applyGroundConstraints never
	/// pushes a force computed in an earlier step.
	/// </summary>
	bool validGroundForce;
	Vector3 calculatedGroundForce;

	[Header("Debug Ground Constraints")]
	public bool disableGroundForce;
	public bool disableOrientToGround;


	public float currentLossOfTraction { get; private set; }


	public void Awake ()
	{
		// Stays disabled until OnLoaded has finished physics setup and grid placement.
		enabled = false;
	}

	public void OnLoaded ()
	{
		// The same check guards OnUnload, so the listener is added and removed in matching pairs.
		if (!gameObject.activeSelf) {
			return;
		}

		GlobalGameState.OnStateChanged.AddListener (OnRaceStateChanged);


		// Physics is reset before the car is placed, so it starts on the grid with zero velocity;
		// the body only becomes non-kinematic afterwards.
		setupPhysics ();
		moveToStartingGrid ();

		enabled = true;

		owner.rigidbodyRef.isKinematic = false;
	}

	public void OnUnload ()
	{
		if (!gameObject.activeSelf) {
			return;
		}

		GlobalGameState.OnStateChanged.RemoveListener (OnRaceStateChanged);
	}

	public void setupPhysics ()
	{
		// The center of mass comes from the local position of the owner's centerOfMass transform.
		owner.rigidbodyRef.centerOfMass = owner.centerOfMass.localPosition;

		owner.rigidbodyRef.mass = owner.raceCarProfile.rigidbodyMass;

		resetPhysics ();
	}

	public void resetPhysics ()
	{
		owner.rigidbodyRef.angularVelocity = owner.rigidbodyRef.velocity = Vector3.zero;
		owner.rigidbodyRef.drag = 0f;
		owner.rigidbodyRef.angularDrag = TrailsSettings.raceCarMovement.angularDrag;
	}


	/// <summary>
	/// Removes speed along one axis in either direction without ever reversing it. Example:
	/// velocity along direction -20, coefficient 3, step 0.02: magnitude 20, change -1.2, new speed
	/// 18.8, and a +1.2 velocity change leaves -18.8. When coefficient times step is 1 or more, the
	/// speed clamps to 0.
	/// </summary>
	void AddClampedBiDirectionalDrag (float dragCoefficent, Vector3 direction)
	{
		float dotProduct = Vector3.Dot (owner.rigidbodyRef.velocity, direction);
		float sign = Mathf.Sign (dotProduct);
		dotProduct *= sign;
		float drag = -dotProduct * dragCoefficent;

		float speedChange = Time.fixedDeltaTime * drag;

		float newSpeed = Mathf.Max (dotProduct + speedChange, 0);
		speedChange = newSpeed - dotProduct;
		speedChange *= sign;

		owner.rigidbodyRef.AddForce (direction * speedChange, ForceMode.VelocityChange);
	}


	public void RaceCarServiceFixedUpdate ()
	{
		Rigidbody body = owner.rigidbodyRef;
		RaceCarMovementSettings movementsSettings = TrailsSettings.raceCarMovement;

		Vector3 forward = transform.forward;
		Vector3 right = transform.right;

		// Inputs stay zero when movement is not allowed, so the car only coasts under drag.
		float throttle = 0;
		float steering = 0;
		float brake = 0;

		if (RaceController.instance.isRaceCarMovementAllowed) {
			throttle = owner.driver.throttleInput;
			brake = owner.driver.reverseInput;
			steering = owner.driver.steeringInput;
		}

		//Drifting and reversing
		if (RaceController.instance.isRaceCarMovementAllowed &&
		    owner.playerController.state.isHuman &&
		    !owner.state.forceAIOverride) {

			//Reverse
			if (throttle == 0 && brake > 0 && Mathf.Abs (Vector3.Dot (body.velocity, forward)) < 10) {
				// Reversing starts when throttle is zero, brake is held and the forward speed is
				// under 10 in either direction; steering is mirrored so the car turns the way the
				// player expects while going backwards.
				reversing = true;
				steering = -steering * TrailsSettings.raceCarMovement.reverseSteeringResponsiveness;
			} else {
				reversing = false;
			}

			if (!reversing) {

				//Drifting
				if (!drifting) {

					// Not drifting: the blend decays, and a drift starts only with brake plus
					// steering above the minimum drift speed.
					driftLevel = Mathf.MoveTowards (driftLevel, 0, Time.fixedDeltaTime * 5);

					if ((brake > 0) && Mathf.Abs (steering) > 0) {

						if (body.velocity.magnitude > movementsSettings.npMinDriftVelocity) {
							drifting = true;
							driftSteeringDir = Mathf.Sign (steering);
						}

					}

				} else {

					driftLevel = Mathf.MoveTowards (driftLevel, 1, Time.fixedDeltaTime * 5);

					//DriftingEndConditions
					if (body.velocity.magnitude < movementsSettings.npMinDriftVelocity * 0.75f) {
						// A drift ends below 75% of its start speed, so a car near the threshold
						// does not toggle every step.
						drifting = false;
					} else if (steering == 0 || Mathf.Sign (steering) != driftSteeringDir) {
						// Releasing the steering or steering the other way ends the drift.
						drifting = false;
					}

				}
			}
		}


		float thrust = movementsSettings.npThrust;

		if (!reversing) {
			if (owner.boosting.isBoostingDesired &&
			    owner.boosting.isCurrentlyBoosting &&
			    movementsSettings.npBoostThrusts.Length > 0) {
				// The boost level is clamped into the array. Example: level 5 with 3 entries uses
				// index 2, and a negative level uses index 0.
				int level = (int)owner.boosting.currentBoostLevel;
				if (level >= movementsSettings.npBoostThrusts.Length) {
					level = movementsSettings.npBoostThrusts.Length - 1;
				} else if (level < 0) {
					level = 0;
				}

				thrust = movementsSettings.npBoostThrusts [level];
			}

			//Scale thrust by throttle
			thrust *= throttle;
		} else {
			// While reversing, the brake input drives thrust; its direction is flipped further
			// down.
			thrust *= brake * TrailsSettings.raceCarMovement.reverseThrustAmount;
		}

		if (owner.ground.groundedOffroad) {
			thrust *= movementsSettings.npOffroadThrustMultiplier;
		}

		if (owner.stagger.isCurrentlyStaggered) {
			thrust *= movementsSettings.npStaggeredThrustMultiplier;
		}

		//If the race has started and this is an AI, add rubber banding to this AI
		if (RaceController.instance.isRaceCarMovementAllowed &&
		    !owner.playerController.state.isHuman) {

			//Only if the car is moving fast enough
			if (owner.rigidbodyRef.velocity.magnitude > TrailsSettings.rubberBanding.minimumSpeedForRubberBandingToBeInEffect) {


				//Catch up to the human
				if (owner.playerController.state.currentRacePosition > 0) {
					// Catch-up toward the leading human applies only when this car is not in first
					// position.
					RaceCar leadingHumanCar = RaceController.instance.findLeadingHumanCar ();

					if (leadingHumanCar) {

						// The difficulty comes from the tournament event when a tournament is
						// active, and is used as an index into the per-difficulty arrays.
						int aiDifficulty;
						if (TournamentController.instance.isTournamentActive) {
							aiDifficulty = (int)TournamentController.instance.currentRaceEvent.aiDifficulty;
						} else {
							aiDifficulty = (int)RaceController.instance.state.aiDifficulty;
						}

						//Figure out how much faster to make this AI
						float maxExtraThrust = TrailsSettings.rubberBanding.aiRubberBanding_HumanCatchUp_MaxExtraThrust [aiDifficulty];
						// The gap is clamped to 0..1, so the boost is zero when the car is ahead
						// and at full strength from a gap of 1. Example: gap 0.4 with a maximum of
						// 100 adds 40.
						float distanceToHuman = leadingHumanCar.progress.currentTotalDistance - owner.progress.currentTotalDistance;
						distanceToHuman = Mathf.Clamp01 (distanceToHuman);
						float extraThrust = maxExtraThrust * distanceToHuman;

						//Apply extra thrust
						thrust += extraThrust;
					}
				}


				//Catch up to the main pack
				//Only apply if this is not an infinite race
				//Only apply if this car's laps aren't above a certain proportion of the race
				if (!RaceController.instance.state.isInfiniteRace) {

					int aiDifficulty;
					if (TournamentController.instance.isTournamentActive) {
						aiDifficulty = (int)TournamentController.instance.currentRaceEvent.aiDifficulty;
					} else {
						aiDifficulty = (int)RaceController.instance.state.aiDifficulty;
					}

					float maxExtraThrustPerLap = TrailsSettings.rubberBanding.aiRubberBanding_LapBased_ExtraThrustPerLap [aiDifficulty];

					// Example: lap 1 of 4 gives 0.25; if that is within the cap, extra thrust is
					// 0.75 times the per-lap value, shrinking as the race goes on.
					float numOfLapsAsProportion = owner.playerController.state.currentLapNum / (float)RaceController.instance.state.numOfLaps;

					if (numOfLapsAsProportion <= TrailsSettings.rubberBanding.aiRubberBanding_LapBased_MaxNumOfLapsWorthOfThrustToApply [aiDifficulty]) {

						float amountToCatchUpToMainPack = (1f - numOfLapsAsProportion) * maxExtraThrustPerLap;
						thrust += amountToCatchUpToMainPack;
					}
				}
			}
		}

		//Apply the thrust forces
		Vector3 plusThrust = forward * thrust * Time.fixedDeltaTime;
		if (reversing) {
			// Reverse thrust is the same magnitude pointed backwards.
			plusThrust = -plusThrust;
		}
		// On the ground, the component along the normal is removed, leaving thrust tangent to the
		// track.
		if (owner.ground.grounded) {
			//If the race car is on the ground, project the vector onto the orthogonal in relation to the ground normal
			//We remove this force because the ground constraints force takes care of our movement along the ground
			plusThrust -= Vector3.Dot (owner.ground.groundNormal, plusThrust) * owner.ground.groundNormal;
		} else {
			// In the air, thrust may pull down but never lift the car.
			plusThrust.y = Mathf.Min (0, plusThrust.y);
		}
		body.AddForce (plusThrust, ForceMode.Acceleration);



		//Apply any counter force
		float brakingDragAmount = brake * movementsSettings.npBrakingDrag; // this is never a negative number
		// Braking drag acts along forward in both directions, so it slows reverse motion too.
		AddClampedBiDirectionalDrag (brakingDragAmount, forward);



		//Work out how much turning force to apply
		float normalTorque = steering * movementsSettings.GetTurningTorqueForCar (owner) * Time.fixedDeltaTime;

		float driftTorque;
        {
            // Local velocity is flattened and normalized, then rotated by 90 times steering
            // degrees; Atan2 gives that heading relative to the car. Example: straight ahead with
            // steering 1 gives π/2, so the target yaw rate is π/2 divided by the step; the
            // correction is clamped by the profile's drift torque.
            Vector3 vel = transform.InverseTransformVector(body.velocity);
            vel.y = 0;
            vel = vel.normalized;

            Vector3 targetDir = Quaternion.AngleAxis(90*steering, Vector3.up) * vel;
            float targetOrientation = Mathf.Atan2(targetDir.x, targetDir.z);

            if (targetOrientation > Mathf.PI)
            {
                targetOrientation -= 2*Mathf.PI;
            }

            float targetAngularVelocity = targetOrientation / Time.fixedDeltaTime;

            // Current yaw rate in local space, so the drift torque only adds what is missing.
            float currentAngularVelocity = transform.InverseTransformVector(body.angularVelocity).y;
            driftTorque =
                Mathf.Clamp(targetAngularVelocity - currentAngularVelocity,
                    -owner.raceCarProfile.npDriftTurningTorque*Time.fixedDeltaTime,
                    owner.raceCarProfile.npDriftTurningTorque*Time.fixedDeltaTime);
        }

		// At driftLevel 0 this is pure normal steering; at 1 it is pure drift torque.
		float lerpedTorque = Mathf.Lerp (normalTorque, driftTorque, driftLevel);
		
		//Add torque for turning
		body.AddRelativeTorque (Vector3.up * lerpedTorque, ForceMode.Acceleration);


		//Calculate the car's drag
		float longitudinalDrag = Mathf.Lerp (movementsSettings.GetLongitudinalDragForCar (owner), movementsSettings.npDriftLongitudinalDrag, driftLevel);
		if (owner.ground.groundedOffroad) {
			longitudinalDrag *= movementsSettings.npOffroadLongitudinalDragMultiplier;
		}

		float lateralDrag = Mathf.Lerp (movementsSettings.GetLateralDragForCar (owner), owner.raceCarProfile.npDriftLateralDrag, driftLevel);
		if (owner.ground.groundedOffroad) {
			lateralDrag *= movementsSettings.npOffroadLateralDragMultiplier;
		}

		//Add the drag components to the RigidBody
		AddClampedBiDirectionalDrag (longitudinalDrag, forward);
		// Lateral drag resists sideways sliding; its lower drift value lets the car slide.
		AddClampedBiDirectionalDrag (lateralDrag, right);



		//While the magnets are temporarily deactivated, skip the ground constraints
		if (remainingMagnetDeactivatedTime > 0) {
			// The countdown clamps at zero; returning here skips the hover and orientation forces
			// for this step.
			remainingMagnetDeactivatedTime -= Time.fixedDeltaTime;
			if (remainingMagnetDeactivatedTime < 0) {
				remainingMagnetDeactivatedTime = 0;
			}
			return;
		}

		//Ground Constraints
		calculateGroundForce ();
		orientToGround ();

		// Must follow calculateGroundForce, which sets the force and the validGroundForce flag
		// this reads.
		applyGroundConstraints ();
	}


	/// <summary>
	/// Spring-damper: K times (hover height minus ground distance) minus C times local vertical
	/// velocity. Example: hover 1, distance 0.8, K 10 gives 2 before damping; it is applied as an
	/// impulse along local up.
	/// </summary>
	void calculateGroundForce ()
	{

		validGroundForce = false;

		if (owner.ground.grounded) {

			//Calculate magnetic force counter-force (for sticking with the track)
			Vector3 localAngularVelocity = transform.InverseTransformDirection (owner.rigidbodyRef.velocity);
			float heightError = TrailsSettings.raceCarMagnetism.hoverHeightAboveTrack - owner.ground.groundDistance;
			float updatedFMagnetic = TrailsSettings.raceCarMagnetism.magneticForceDampingCoeffK * heightError - TrailsSettings.raceCarMagnetism.magneticForceDampingCoeffC * localAngularVelocity.y;

			calculatedGroundForce = Vector3.up * updatedFMagnetic;
			validGroundForce = true;

		}
	}

	void applyGroundConstraints ()
	{
		if (!disableGroundForce && validGroundForce) {
			owner.rigidbodyRef.AddRelativeForce (calculatedGroundForce, ForceMode.Impulse);
		}
	}

	void orientToGround ()
	{
		if (disableOrientToGround) {
			return;
		}

		// Airborne cars keep their rotation unless in-air controls are allowed.
		if (owner.ground.airbourne && !TrailsSettings.raceCarMovement.npAllowInAirControls) {
			return;
		}

		Vector3 upVector;

		// In the air, the target up is perpendicular to the velocity within its vertical plane;
		// the pitch scale changes how steeply the nose follows the vertical velocity.
		if (owner.ground.airbourne) {
			Vector3 xzVel = owner.rigidbodyRef.velocity;
			xzVel.y *= TrailsSettings.raceCarMagnetism.inAirPitchScale;

			Vector3 xzTangent = Vector3.Cross (xzVel, Vector3.up);
			upVector = Vector3.Cross (xzTangent, xzVel);

			if (owner.playerController.input.inputActions != null) {
				// Pitch input tilts the target up around the sideways tangent.
				upVector = Quaternion.AngleAxis (owner.playerController.input.inputActions.pitch * -TrailsSettings.raceCarMagnetism.inAirPitchControl, xzTangent) * upVector;
			}
		} else {
			upVector = owner.ground.groundNormal;
		}

		//Calculate the required world space torque to rotate by the pitch velocity 
		//from the forward vector to the direction it should be aiming down if in the air
		//The difference between the up vector and the ground normal
		Quaternion differenceBetweenTargetAndCurrentRotation = Quaternion.FromToRotation (transform.up, upVector);
		Vector3 axis;
		float angle;
		differenceBetweenTargetAndCurrentRotation.ToAngleAxis (out angle, out axis);
		float radAngle = angle * Mathf.Deg2Rad;

		// Angular velocity along the correction axis, used to damp the orientation spring.
		float localAngularVelocity = Vector3.Dot (owner.rigidbodyRef.angularVelocity, axis);

		//Apply the counter-forces
		float updatedFDamper = TrailsSettings.raceCarMagnetism.magneticForceOrientationCoeffK * radAngle - TrailsSettings.raceCarMagnetism.magneticForceOrientationCoeffC * localAngularVelocity;
		owner.rigidbodyRef.AddTorque (axis * updatedFDamper, ForceMode.Impulse);
	}

	public void temporarilyDeactivateMagnets (float timeToDeactivate)
	{
		// Overwrites any remaining time rather than adding to it.
		remainingMagnetDeactivatedTime = timeToDeactivate;
	}

	public void moveToStartingGrid ()
	{
		// Uses the reverse grid only when a RaceController exists and reverse mode is on.
		bool isReverse = RaceController.instance && RaceController.instance.state.isReverseModeEnabled;
		StartingGrid grid = !isReverse ? TrackContainer.instance.startingGrid : TrackContainer.instance.startingGridReverse;
		Transform desiredStartTransform = grid.startingPositions [owner.playerController.state.startingGridIndex];

		// Grid markers sit a fixed height above the track; shifting along the marker's up places
		// the car at hover height. Example: hover 1 with markers at 0.5 moves it up 0.5.
		float hoverOffset = TrailsSettings.raceCarMagnetism.hoverHeightAboveTrack - grid.startPositionsHeightAboveTrackSurface;
		Vector3 desiredPosition = desiredStartTransform.position + desiredStartTransform.transform.up * hoverOffset;

		transform.SetPositionAndRotation (desiredPosition, desiredStartTransform.rotation);

		// While loading to the backend the car is frozen; OnRaceStateChanged unfreezes it on
		// entering Racing.
		if (LoadingController.isLoadingToBackend) {
			setRaceCarFrozen (true);
		}
	}

	public void setRaceCarFrozen (bool frozen)
	{
		// isKinematic is set false in both cases, so freezing relies on constraints alone.
		owner.rigidbodyRef.constraints = frozen ? RigidbodyConstraints.FreezeAll : RigidbodyConstraints.None;
		owner.rigidbodyRef.isKinematic = false;
	}

	void OnRaceStateChanged ()
	{
		if (GlobalGameState.current == GameState.Racing) {
			//We can start moving again on a 'Resume'
			setRaceCarFrozen (false);
		}
	}
}
