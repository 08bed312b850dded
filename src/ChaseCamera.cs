/*
 * Drives one player's race camera rig. It follows a target race car, eases position, look point,
 * roll, field of view and fisheye from speed and boost state, shakes while boosting, and tints a
 * vignette while the car is staggered. The static members share one list of cameras:
 * createChaseCameras builds one per local human player with authority, and setupSplitScreenCameras
 * gives each a viewport and UI prefab. The component stays disabled from Awake until OnLoaded has
 * cached defaults and subscribed to car events. FixedUpdate computes targetPos and lookTarget,
 * then targetRotation, then writes the pose; Update handles field of view, vignette and shake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Calnelia.ScreenEffects;

/// <summary>
/// Unity calls OnLoaded and OnUnload through ILoadingEvents, and the quality callbacks through
/// BaseQualitySelector; only one such component may sit on a GameObject.
/// </summary>
[DisallowMultipleComponent]
public class ChaseCamera : BaseQualitySelector, ILoadingEvents
{
	/// <summary>
	/// Supplies worldCamera; updateTransform reads that camera's transform as the starting pose for
	/// smoothing.
	/// </summary>
	public ChaseCameraWorld chaseCameraWorld;

	/// <summary>
	/// Receives the computed world position and rotation on each physics step, with the shake
	/// offset added last.
	/// </summary>
	public Transform worldCameraWorldOffset;
	/// <summary>
	/// While enabled and in its "Intro" state, updateTransform returns early and leaves the pose to
	/// this Animator.
	/// </summary>
	public Animator worldCameraAnimationOffset;

	[NonSerialized] public RaceCar targetRaceCar;

	/// <summary>
	/// The clip length divided by the pre-race intro duration sets the intro playback speed in
	/// OnGlobalStateDidChange.
	/// </summary>
	public AnimationClip introAnimationClip;
	[ReadOnly] public int introSpeedHash;
	[ReadOnly] public int playIntroHash;

	private ChaseCameraUI chaseCameraUI;

	/// <summary>
	/// Null until createChaseCameras first runs; getCameraForRaceCar, the split-screen setup and
	/// the enable and remove helpers all read it.
	/// </summary>
	public static List<ChaseCamera> chaseCameras;

	/// <summary>
	/// Set when a shake starts; applyCameraShake scales intensity by the fraction of the target
	/// duration still remaining.
	/// </summary>
	private float cameraShakeTargetDuration;
	private float cameraShakeTargetIntensity;

	/// <summary>
	/// The current duration counts down each frame, and the shake ends when it reaches zero or
	/// below.
	/// </summary>
	private float cameraShakeCurrentDuration;
	private float cameraShakeCurrentIntensity;

	/// <summary>
	/// Random x/y offset rebuilt in Update and added to the world position by updateTransform.
	/// </summary>
	private Vector3 currentCameraShakeOffset;



	/// <summary>
	/// Index into TrailsSettings.chaseCamera.positionTypes; it is reset to 0 on load and cycled by
	/// changeToNextCamera.
	/// </summary>
	private int currentPositionType;
	/// <summary>
	/// Offset in the car's local space, eased toward the active mode's target and turned into world
	/// space with TransformDirection.
	/// </summary>
	private Vector3 currentPositionOffset;

	/// <summary>
	/// Speed used as 100% when blending stationary and top-speed offsets and field of view; taken
	/// from npThrust in OnLoaded.
	/// </summary>
	private float topSpeed;

	/// <summary>
	/// Written by whichever of the strategy, orbit or chase paths runs last in the physics step;
	/// orientateToTrackSpline aims from targetPos toward lookTarget.
	/// </summary>
	private Vector3 targetPos;
	private Vector3 lookTarget;

	/// <summary>
	/// Non-zero magnitude means orbit mode. That mode skips chase positioning, the strategy camera,
	/// boost shake and speed-based field of view, and it snaps the transform.
	/// </summary>
	private Vector2 orbitCameraVector;

	/// <summary>
	/// Velocity state that Vector3.SmoothDamp carries between calls in updateTransform.
	/// </summary>
	private Vector3 currentVelocity;

	private Quaternion targetRotation;

	/// <summary>
	/// Eased roll in degrees, applied around the camera's forward axis after the look rotation.
	/// </summary>
	private float currentRollAngle;

	private TrailsAberrations cameraAberrations;
	/// <summary>
	/// Vignette values captured in OnLoaded so handleBeingStaggered can ease back to them; they
	/// stay zero when the aberrations component is missing.
	/// </summary>
	private Color vignetteDefaultColour;
	private float vignetteDefaultIntensity;
	private float vignetteDefaultBlur;
	private float vignetteDefaultSmoothness;
	private float vignetteDefaultRoundness;
	private float vignetteDefaultDesaturate;

	/// <summary>
	/// Lower bound on boost shake intensity, so any positive value shakes every frame even without
	/// boosting, unless orbiting.
	/// </summary>
	public float forceShake;

	/// <summary>
	/// Disabling here keeps FixedUpdate and Update from running, and keeps OnEnable from
	/// subscribing, until OnLoaded has set everything up.
	/// </summary>
	public void Awake()
	{
		introSpeedHash = Animator.StringToHash("IntroSpeed");
		playIntroHash = Animator.StringToHash("PlayIntro");
		enabled = false;
	}

	/// <summary>
	/// Needs targetRaceCar already assigned, as createChaseCameras does. Defaults and topSpeed are
	/// set before enabling, and moveToInitialPosition needs both.
	/// </summary>
	public void OnLoaded() {
		currentPositionType = 0;

		// The component may be absent; the vignette code checks for it before use.
		cameraAberrations = chaseCameraWorld.worldCamera.GetComponent<TrailsAberrations>();
		if (cameraAberrations) {
			vignetteDefaultColour = cameraAberrations.vignette.color;
			vignetteDefaultIntensity = cameraAberrations.vignette.intensity;
			vignetteDefaultSmoothness = cameraAberrations.vignette.smoothness;
			vignetteDefaultRoundness = cameraAberrations.vignette.roundness;
			vignetteDefaultBlur = cameraAberrations.vignette.blur;
			vignetteDefaultDesaturate = cameraAberrations.vignette.desaturate;
		}

		targetRaceCar.driver.onCameraInput.AddListener(cameraInputDidChange);
		targetRaceCar.stagger.onStagger.AddListener(handleStaggerBegin);
		targetRaceCar.respawn.OnDidRespawn.AddListener(OnRespawn);

		topSpeed = TrailsSettings.raceCarMovement.npThrust;

		// Starts in the first position type, at its stationary offset and field of view.
		ChaseCameraPositionType currentPositionTypeConfig = TrailsSettings.chaseCamera.positionTypes[currentPositionType];
		currentPositionOffset = currentPositionTypeConfig.stationaryPositionOffset;
		chaseCameraWorld.worldCamera.fieldOfView = currentPositionTypeConfig.stationaryFieldOfView;

		updateObliqueFrustum();
		// Enabling runs OnEnable, so the state-change listener is live before the first
		// positioning.
		enabled = true;


		moveToInitialPosition();

		setupLayerCullDistances();
	}

	/// <summary>
	/// Disables first so no further updates run. Then it leaves the shared list and drops the three
	/// car listeners that OnLoaded added.
	/// </summary>
	public void OnUnload() {
		enabled = false;
		// Returns early when the object has already been destroyed.
		if (gameObject == null) {
			return;
		}

		if (chaseCameras != null) {
			chaseCameras.Remove(this);
		}

		if (targetRaceCar) {
			targetRaceCar.driver.onCameraInput.RemoveListener(cameraInputDidChange);
			targetRaceCar.stagger.onStagger.RemoveListener(handleStaggerBegin);
			targetRaceCar.respawn.OnDidRespawn.RemoveListener(OnRespawn);
		}
	}

	/// <summary>
	/// Culling distances come from the current quality level, so they are rebuilt when the level is
	/// registered or changes.
	/// </summary>
	public override void OnQualityRegistered()
	{
		setupLayerCullDistances();
	}

	public override void OnQualityChanged()
	{
		setupLayerCullDistances();
	}

	/// <summary>
	/// The state-change listener follows the enabled flag, so only an active camera reacts to the
	/// pre-race intro.
	/// </summary>
	void OnEnable()
	{
		GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);
	}

	void OnDisable()
	{
		GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
	}

	/// <summary>
	/// Linear search of the shared list; gives null for a null car, an uncreated list or no match.
	/// </summary>
	public static ChaseCamera getCameraForRaceCar(RaceCar car) {
		if (car && chaseCameras != null) {
			for (int i = 0; i < chaseCameras.Count; ++i) {
				if (chaseCameras[i].targetRaceCar == car) {
					return chaseCameras[i];
				}
			}
		}
		return null;
	}

	private void setupLayerCullDistances() {
		chaseCameraWorld.worldCamera.layerCullDistances = getLayerCulling();
	}

	/// <summary>
	/// One entry per Unity layer (32). A zero entry means that layer uses the far clip plane. Both
	/// named layers must exist, because NameToLayer returns -1 for an unknown name and indexing
	/// with -1 throws.
	/// </summary>
	public static float[] getLayerCulling() {
		float[] layerCulling = new float[32];
		var layerEnvironmentDetail = LayerMask.NameToLayer("EnvironmentDetail");
		layerCulling[layerEnvironmentDetail] = QualityManager.currentQuality.environmentDetailLayerCullingDistance;
		var layerCosmeticBarrier = LayerMask.NameToLayer("CosmeticTrackBarrier");
		layerCulling[layerCosmeticBarrier] = QualityManager.currentQuality.cosmeticBarrierLayerCullingDistance;
		return layerCulling;
	}

	/// <summary>
	/// Runs on the stagger event and snaps the vignette straight to the stagger look;
	/// handleBeingStaggered then pulses it each frame and later eases it back.
	/// </summary>
	private void handleStaggerBegin() {
		if (cameraAberrations)
		{
			cameraAberrations.vignette.color = targetRaceCar.stagger.staggerColour;
			cameraAberrations.vignette.intensity = TrailsSettings.chaseCamera.staggerVignetteIntensity;
			cameraAberrations.vignette.blur = TrailsSettings.chaseCamera.staggerVignetteBlur;
			cameraAberrations.vignette.smoothness = TrailsSettings.chaseCamera.staggerVignetteSmoothness;
			cameraAberrations.vignette.roundness = TrailsSettings.chaseCamera.staggerVignetteRoundness;
			cameraAberrations.vignette.desaturate = TrailsSettings.chaseCamera.staggerVignetteDesaturate;
		}
	}

	/// <summary>
	/// Chooses target values (defaults, or stagger values while staggered) and eases each property
	/// by deltaTime times its speed. Mathf.Lerp clamps t to 1, so a large step snaps instead of
	/// overshooting.
	/// </summary>
	private void handleBeingStaggered() {
		Color desiredColor = vignetteDefaultColour;
		float desiredIntensity = vignetteDefaultIntensity;
		float desiredBlur = vignetteDefaultBlur;
		float desiredSmoothness = vignetteDefaultSmoothness;
		float desiredRoundness = vignetteDefaultRoundness;
		float desiredDesaturate = vignetteDefaultDesaturate;

		bool isStaggered = targetRaceCar.stagger.isCurrentlyStaggered;

		if (isStaggered) {
			desiredColor = targetRaceCar.stagger.staggerColour;

			// Maps the sine from -1..1 to 0..1. Example: sine 0 gives pulseT 0.5; with a colour
			// pulse amount of 0.4, the colour is multiplied by 0.8 on all four channels, alpha
			// included.
			float pulseT = (Mathf.Sin(Time.time * TrailsSettings.chaseCamera.staggerVignettePulseSpeed) * 0.5f) + 0.5f;
			desiredColor *= 1f - (pulseT * TrailsSettings.chaseCamera.staggerVignetteColourPulseAmount);
			
			// Same pulse on intensity: base 0.6, pulse amount 0.5, pulseT 1 gives 0.6 * 0.5 = 0.3.
			desiredIntensity = TrailsSettings.chaseCamera.staggerVignetteIntensity *
				(1f - (pulseT * TrailsSettings.chaseCamera.staggerVignetteIntensityPulseAmount));

			desiredBlur = TrailsSettings.chaseCamera.staggerVignetteBlur;
			desiredSmoothness = TrailsSettings.chaseCamera.staggerVignetteSmoothness;
			desiredRoundness = TrailsSettings.chaseCamera.staggerVignetteRoundness;
			desiredDesaturate = TrailsSettings.chaseCamera.staggerVignetteDesaturate;
		}

		if (cameraAberrations) {
			cameraAberrations.vignette.color = Color.Lerp(cameraAberrations.vignette.color,
				desiredColor, Time.deltaTime * TrailsSettings.chaseCamera.staggerVignetteColorSpeed);
			cameraAberrations.vignette.intensity = Mathf.Lerp(cameraAberrations.vignette.intensity,
				desiredIntensity, Time.deltaTime * TrailsSettings.chaseCamera.staggerVignetteIntensitySpeed);
			cameraAberrations.vignette.blur = Mathf.Lerp(cameraAberrations.vignette.blur,
				desiredBlur, Time.deltaTime * TrailsSettings.chaseCamera.staggerVignetteBlurSpeed);
			cameraAberrations.vignette.smoothness = Mathf.Lerp(cameraAberrations.vignette.smoothness,
				desiredSmoothness, Time.deltaTime * TrailsSettings.chaseCamera.staggerVignetteSmoothnessSpeed);
			cameraAberrations.vignette.roundness = Mathf.Lerp(cameraAberrations.vignette.roundness,
				desiredRoundness, Time.deltaTime * TrailsSettings.chaseCamera.staggerVignetteRoundnessSpeed);
			cameraAberrations.vignette.desaturate = Mathf.Lerp(cameraAberrations.vignette.desaturate,
				desiredDesaturate, Time.deltaTime * TrailsSettings.chaseCamera.staggerVignetteDesaturateSpeed);
		}
	}

	/// <summary>
	/// Clears shake duration and orbit input, then snaps every step in dependency order.
	/// handleFieldOfView(true) uses speed fraction 1, so the field of view snaps to the top-speed
	/// value.
	/// </summary>
	private void OnRespawn() {
		// With duration at zero, the next applyCameraShake zeroes intensity and offset as well.
		cameraShakeCurrentDuration = cameraShakeTargetDuration = 0f;
		orbitCameraVector = Vector2.zero;
		updateWorldPosition(true);
		orientateToTrackSpline();
		handleTurnRoll();
		updateTransform(true);
		handleFieldOfView(true);
	}

	/// <summary>
	/// Runs every frame. While orbiting it leaves both shake and chromatic aberration untouched;
	/// otherwise aberration is on only while boosting, and its amount is set per boost level.
	/// </summary>
	private void handleCameraShakeOnBoost() {
		if (orbitCameraVector.magnitude > 0f) {
			return;
		}

		cameraAberrations.chromaticAberration.enabled = targetRaceCar.boosting.isCurrentlyBoosting;

		float shakeIntensity = 0f;

		if (targetRaceCar.boosting.isCurrentlyBoosting) {
			switch (targetRaceCar.boosting.currentBoostLevel) {
				case BoostLevel.None: {
					shakeIntensity = 0f;
					break;
				}
				case BoostLevel.Level1: {
					shakeIntensity = TrailsSettings.chaseCamera.trailBoostCameraShakeLv1;

					cameraAberrations.chromaticAberration.amount = TrailsSettings.chaseCamera.trailBoostCameraAberrationLv1;
					break;
				}
				case BoostLevel.Level2: {
					shakeIntensity = TrailsSettings.chaseCamera.trailBoostCameraShakeLv2;
					cameraAberrations.chromaticAberration.amount = TrailsSettings.chaseCamera.trailBoostCameraAberrationLv2;
					break;
				}
				case BoostLevel.Level3: {
					shakeIntensity = TrailsSettings.chaseCamera.trailBoostCameraShakeLv3;
					cameraAberrations.chromaticAberration.amount = TrailsSettings.chaseCamera.trailBoostCameraAberrationLv3;
					break;
				}
				default: {
					Debug.LogError("Uncaught boost level in handleCameraShakeOnBoost");
					shakeIntensity = 0f;
					break;
				}
			}
		}

		// Example: boost level shake 0.05 and forceShake 0.1 gives 0.1.
		shakeIntensity = Mathf.Max(shakeIntensity, forceShake);
		if (shakeIntensity > 0f) {
			// The duration is three quarters of a frame, so the shake only lasts while this keeps
			// being called; doCameraShake takes it only when it is stronger than the current
			// shake.
			doCameraShake(shakeIntensity, Time.deltaTime * 0.75f);
		}
	}

	/// <summary>
	/// Both update loops stop when there is no track or car, outside backend states, and during the
	/// countdown.
	/// </summary>
	private bool isMovingDisabled {
		get {
			return TrackContainer.instance == null || targetRaceCar == null ||
				!GlobalGameState.IsInAnyBackendState || GlobalGameState.current == GameState.RacingCountdown;
		}
	}

	/// <summary>
	/// Order matters: the strategy and orbit paths set targets, updateWorldPosition returns early
	/// while orbiting, and rotation and roll need the final targetPos and lookTarget.
	/// </summary>
	private void FixedUpdate()
	{
		if (isMovingDisabled) {
			return;
		}

		// When painting without orbit, both this and updateWorldPosition ease
		// currentPositionOffset in the same step, and the later call sets lookTarget and
		// targetPos.
		handleStrategyCamera();
		handleOrbitCamera();

		updateWorldPosition();
		orientateToTrackSpline();
		handleTurnRoll();

		// Orbit moves the camera without smoothing, so orbit input takes effect immediately.
		bool forceInstantUpdate = orbitCameraVector.magnitude > 0f;
		updateTransform(forceInstantUpdate);
	}

	private void Update()
	{
		if (isMovingDisabled) {
			return;
		}
		handleFieldOfView();
		handleBeingStaggered();
		handleCameraShakeOnBoost();
		applyCameraShake();
	}

	/// <summary>
	/// Runs only while the car paints, orbit is idle and the strategy camera is enabled; it eases
	/// toward the strategy offset and looks at the car's origin.
	/// </summary>
	private void handleStrategyCamera() {
		if (!targetRaceCar.painting.isCurrentlyPainting || orbitCameraVector.magnitude > 0f || !TrailsSettings.chaseCamera.strategyCameraEnabled) {
			return;
		}

		Vector3 strategyCameraOffset = TrailsSettings.chaseCamera.strategyCameraPositionOffset;

		lookTarget = targetRaceCar.transform.position;
		currentPositionOffset = Vector3.Lerp(currentPositionOffset, strategyCameraOffset, Time.fixedDeltaTime * TrailsSettings.chaseCamera.cameraTypeChangeSpeed);
		targetPos = targetRaceCar.transform.position + targetRaceCar.transform.TransformDirection(currentPositionOffset);
	}

	/// <summary>
	/// Releasing the input to zero magnitude returns to chase mode through moveToInitialPosition,
	/// which snaps the transform.
	/// </summary>
	private void cameraInputDidChange(Vector2 newCameraInput) {
		orbitCameraVector = newCameraInput;

		if (orbitCameraVector.magnitude <= 0f) {
			moveToInitialPosition();
		}
	}

	/// <summary>
	/// After the race the orbit input is seeded to (0,-1) if idle, then rotated by
	/// postRaceOrbitCamRotationSpeed degrees on each physics step. Outside Racing, player orbit
	/// input is cleared.
	/// </summary>
	private void handleOrbitCamera() {
		if (targetRaceCar.playerController.state.hasFinishedRace || GlobalGameState.current == GameState.RaceResults
			|| GlobalGameState.current == GameState.RaceFinished)
		{
			if (orbitCameraVector.magnitude <= 0f) {
				orbitCameraVector = new Vector2(0f, -1f);
			}

			orbitCameraVector = Quaternion.Euler(0f, 0f, TrailsSettings.chaseCamera.postRaceOrbitCamRotationSpeed) * orbitCameraVector;
		}
		else if (GlobalGameState.current != GameState.Racing) {
			orbitCameraVector = Vector2.zero;
		}

		if (orbitCameraVector.magnitude > 0f) {
			// Orbit Camera is active!

			Vector3 orbitCameraPositionOffset = TrailsSettings.chaseCamera.orbitCameraPositionOffset;

			// Maps the normalised y from -1..1 to 0..1, so z runs from 0 to orbitCameraDistance
			// and x spans ±half the distance. Example: input (1,0) with distance 10 gives x 5, z
			// 5.
			float dirY = orbitCameraVector.normalized.y * 0.5f + 0.5f;
			Vector3 newOrbitCamDirection = new Vector3(orbitCameraVector.normalized.x * TrailsSettings.chaseCamera.orbitCameraDistance * 0.5f,
				TrailsSettings.chaseCamera.orbitCameraHeight,
				dirY * TrailsSettings.chaseCamera.orbitCameraDistance);
			orbitCameraPositionOffset += newOrbitCamDirection;

			// Looks at a point raised along the car's up axis instead of the chase look offset.
			lookTarget = targetRaceCar.transform.position + targetRaceCar.transform.up * TrailsSettings.chaseCamera.orbitCameraYOffset;
			currentPositionOffset = Vector3.Lerp(currentPositionOffset, orbitCameraPositionOffset, Time.fixedDeltaTime * TrailsSettings.chaseCamera.cameraTypeChangeSpeed);
			targetPos = targetRaceCar.transform.position + targetRaceCar.transform.TransformDirection(currentPositionOffset);
		}
	}

	/// <summary>
	/// Blends the offset between stationary and top-speed by horizontal speed. Example: topSpeed 50
	/// and horizontal speed 25 give 0.5, halfway between the two offsets. A forced update snaps to
	/// the stationary offset and skips the look offset.
	/// </summary>
	private void updateWorldPosition(bool forceInstantUpdate=false) {
		if (orbitCameraVector.magnitude > 0f) {
			return;
		}

		// Removes the velocity component along the ground normal, so climbing or falling does not
		// count as speed.
		Vector3 horizontalVelocity = targetRaceCar.rigidbodyRef.velocity -
			Vector3.Project(targetRaceCar.rigidbodyRef.velocity, targetRaceCar.ground.groundNormal);

		lookTarget = targetRaceCar.transform.position;

		ChaseCameraPositionType currentPositionTypeConfig = TrailsSettings.chaseCamera.positionTypes[currentPositionType];

		if (forceInstantUpdate) {
			currentPositionOffset = currentPositionTypeConfig.stationaryPositionOffset;
		}
		else {
			float horizontalSpeed = Mathf.Clamp(horizontalVelocity.magnitude, 0f, topSpeed);
			float speedPercentage = Mathf.Clamp01(horizontalSpeed / topSpeed);

			Vector3 newVelocityParameters = currentPositionTypeConfig.stationaryPositionOffset;
			Vector3 newVelocityParameters2 = currentPositionTypeConfig.topSpeedPositionOffset;
			Vector3 interpolatedVelocityParameters = Vector3.Lerp(newVelocityParameters, newVelocityParameters2, speedPercentage);

			Vector3 cameraLookOffset = Vector3.zero;

			if (TrailsSettings.chaseCamera.strategyCameraEnabled && targetRaceCar.painting.isCurrentlyPainting) {
				cameraLookOffset = TrailsSettings.chaseCamera.strategyCameraLookOffset;
			} else {
				Vector3 cameraNewLookParameters = currentPositionTypeConfig.stationaryCameraLookOffset;
				Vector3 cameraNewLookParameters2 = currentPositionTypeConfig.topSpeedCameraLookOffset;
				cameraLookOffset = Vector3.Lerp(cameraNewLookParameters, cameraNewLookParameters2, speedPercentage);
			}

			// The look offset is in the car's axes: x right, y up, z forward.
			lookTarget += targetRaceCar.transform.right * cameraLookOffset.x;
			lookTarget += targetRaceCar.transform.up * cameraLookOffset.y;
			lookTarget += targetRaceCar.transform.forward * cameraLookOffset.z;

			currentPositionOffset = Vector3.Lerp(currentPositionOffset, interpolatedVelocityParameters, Time.fixedDeltaTime * TrailsSettings.chaseCamera.cameraTypeChangeSpeed);
		}

		targetPos = targetRaceCar.transform.position + targetRaceCar.transform.TransformDirection(currentPositionOffset);
	}

	/// <summary>
	/// Intensity fades linearly with the remaining duration. Example: target 0.2 with 1 of 2
	/// seconds left gives 0.1, so each axis is random in ±0.1.
	/// </summary>
	private void applyCameraShake() {
		if (cameraShakeCurrentDuration > 0f) {
			cameraShakeCurrentIntensity = Mathf.Lerp(0f, cameraShakeTargetIntensity, (cameraShakeCurrentDuration / cameraShakeTargetDuration));
			float randomX = UnityEngine.Random.Range(-cameraShakeCurrentIntensity, cameraShakeCurrentIntensity);
			float randomY = UnityEngine.Random.Range(-cameraShakeCurrentIntensity, cameraShakeCurrentIntensity);

			currentCameraShakeOffset = new Vector3(randomX, randomY, 0f);

			cameraShakeCurrentDuration -= TrailsSettings.chaseCamera.cameraShakeSlowdownSpeed * Time.deltaTime;
		}
		else {
			// Zeroing everything lets the next doCameraShake with any positive intensity start a
			// new shake.
			cameraShakeTargetDuration = cameraShakeTargetIntensity =
				cameraShakeCurrentDuration = cameraShakeCurrentIntensity = 0f;
			currentCameraShakeOffset = Vector3.zero;
		}
	}

	/// <summary>
	/// Up to and including MainMenu in the GameState order, the starting grid slot's up vector
	/// gives the roll reference (the reverse grid in reverse mode); afterwards the car's filtered
	/// ground normal does.
	/// </summary>
	private void orientateToTrackSpline() {
		Vector3 groundNormal;

		if (GlobalGameState.current <= GameState.MainMenu) {
			int startingGridIndex = targetRaceCar.playerController.state.startingGridIndex;
			StartingGrid currentGrid = RaceController.instance.state.isReverseModeEnabled ? TrackContainer.instance.startingGridReverse : TrackContainer.instance.startingGrid;
			groundNormal = currentGrid.startingPositions[startingGridIndex].transform.up;
		}
		else {
			groundNormal = targetRaceCar.ground.groundNormalFiltered;
		}

		Vector3 directionVector = lookTarget - targetPos;
		targetRotation = Quaternion.LookRotation(directionVector, groundNormal);
	}

	/// <summary>
	/// Target roll is steering times the maximum angle, eased by fixedDeltaTime. It is multiplied
	/// onto the rotation from orientateToTrackSpline, so it must run after it, once per step.
	/// </summary>
	private void handleTurnRoll() {
		float RollAngle = targetRaceCar.driver.steeringInput * TrailsSettings.chaseCamera.cameraMaxRollAngle;
		currentRollAngle = Mathf.Lerp(currentRollAngle, RollAngle, Time.fixedDeltaTime * TrailsSettings.chaseCamera.cameraRollAngleRotationSpeed);

		targetRotation = targetRotation * Quaternion.Euler(0f, 0f, currentRollAngle);
	}

	/// <summary>
	/// Smoothing starts from worldCamera's current pose. Shake is added after both branches, so
	/// snapped moves shake too. Only the x component is checked for NaN.
	/// </summary>
	private void updateTransform(bool forceInstantUpdate=false) {
		if (worldCameraAnimationOffset.enabled) {
			if (worldCameraAnimationOffset.GetCurrentAnimatorStateInfo(0).IsName("Intro")) {
				return;
			}
		}

		if (float.IsNaN(targetPos.x))
		{
			Debug.LogWarning("Transform.position is NaN for " + targetRaceCar + ": " + targetRaceCar.transform.position);
			return;
		}

		if (forceInstantUpdate) {
			worldCameraWorldOffset.position = targetPos;
			worldCameraWorldOffset.rotation = targetRotation;
		}
		else {
			worldCameraWorldOffset.position = Vector3.SmoothDamp(chaseCameraWorld.worldCamera.transform.position,
				targetPos, ref currentVelocity, TrailsSettings.chaseCamera.cameraCatchupTime);
			float currentCameraRotationSpeed = TrailsSettings.chaseCamera.cameraWorldRotationSpeed;
			worldCameraWorldOffset.rotation = Quaternion.Lerp(chaseCameraWorld.worldCamera.transform.rotation,
				targetRotation,
				Time.fixedDeltaTime * currentCameraRotationSpeed);
		}

		worldCameraWorldOffset.transform.position += currentCameraShakeOffset;
	}

	/// <summary>
	/// Speed here is the full velocity magnitude. Boost level, painting and orbit then override the
	/// speed-based value, and the field of view and fisheye each use their own speed for rising and
	/// falling.
	/// </summary>
	private void handleFieldOfView(bool doInstantUpdate=false) {
		float desiredFieldOfView = 0f;
		float desiredFisheye = 0f;
		if (orbitCameraVector.magnitude <= 0f) {
			float horizontalSpeed = Mathf.Clamp(targetRaceCar.rigidbodyRef.velocity.magnitude, 0f, topSpeed);
			float speedPercentage = doInstantUpdate ? 1f : Mathf.Clamp01(horizontalSpeed / topSpeed);

			ChaseCameraPositionType currentPositionTypeConfig = TrailsSettings.chaseCamera.positionTypes[currentPositionType];
			float cameraFieldOfViewA = currentPositionTypeConfig.stationaryFieldOfView;
			float cameraFieldOfViewB = currentPositionTypeConfig.topSpeedFieldOfView;

			float newFOV = cameraFieldOfViewB - cameraFieldOfViewA;

			// Example: stationary 60, top-speed 80, half speed gives 70.
			desiredFieldOfView = Mathf.Clamp(cameraFieldOfViewA + newFOV * speedPercentage, cameraFieldOfViewA, cameraFieldOfViewB);

			desiredFisheye = 0f;

			if (targetRaceCar.boosting.isCurrentlyBoosting) {
				float progressTowardNextLevel = targetRaceCar.boosting.progressTowardNextLevel;

				// Each level blends from its own value toward the level below as
				// progressTowardNextLevel grows. Example: Level2 at 80, Level1 at 70, progress
				// 0.25 gives 77.5. BoostLevel.None falls into the Level1 branch.
				switch (targetRaceCar.boosting.currentBoostLevel) {
					case BoostLevel.Level1:
					default: {
						desiredFieldOfView = Mathf.Lerp(currentPositionTypeConfig.boostingFieldOfViewLv1, desiredFieldOfView, progressTowardNextLevel);
						desiredFisheye = currentPositionTypeConfig.boostingFisheyeLv1;
						break;
					}
					case BoostLevel.Level2: {
						desiredFieldOfView = Mathf.Lerp(currentPositionTypeConfig.boostingFieldOfViewLv2, currentPositionTypeConfig.boostingFieldOfViewLv1, progressTowardNextLevel);
						desiredFisheye = currentPositionTypeConfig.boostingFisheyeLv2;
						break;
					}
					case BoostLevel.Level3: {
						desiredFieldOfView = Mathf.Lerp(currentPositionTypeConfig.boostingFieldOfViewLv3, currentPositionTypeConfig.boostingFieldOfViewLv2, Mathf.Clamp01(progressTowardNextLevel * TrailsSettings.chaseCamera.boostingFieldOfViewsLv3BlendRate));
						desiredFisheye = currentPositionTypeConfig.boostingFisheyeLv3;
						break;
					}
				}
			}

			if (TrailsSettings.chaseCamera.strategyCameraEnabled && targetRaceCar.painting.isCurrentlyPainting) {
				desiredFieldOfView = TrailsSettings.chaseCamera.strategyCameraFieldOfView;
			}

			if (doInstantUpdate) {
				chaseCameraWorld.worldCamera.fieldOfView = desiredFieldOfView;
				cameraAberrations.distortion.amount = desiredFisheye;
			}
			else {
				float lerpingAmountFieldOfView = Time.deltaTime;
				float currentFieldOfView = chaseCameraWorld.worldCamera.fieldOfView;
				// Example: deltaTime 0.016 and speed-up 5 give t 0.08, so 60 toward 70 reaches
				// 60.8 this frame.
				if (desiredFieldOfView > currentFieldOfView) {
					lerpingAmountFieldOfView = Mathf.Clamp01(lerpingAmountFieldOfView * TrailsSettings.chaseCamera.cameraFieldOfViewChangeSpeedUp);
				}
				else {
					lerpingAmountFieldOfView = Mathf.Clamp01(lerpingAmountFieldOfView * TrailsSettings.chaseCamera.cameraFieldOfViewChangeSpeedDown);
				}
				
				chaseCameraWorld.worldCamera.fieldOfView = Mathf.Lerp(currentFieldOfView, desiredFieldOfView, lerpingAmountFieldOfView);



				float lerpingAmountFisheye = Time.deltaTime;
				float currentFisheye = cameraAberrations.distortion.amount;
				if (desiredFisheye > currentFisheye) {
					lerpingAmountFisheye = Mathf.Clamp01(lerpingAmountFisheye * TrailsSettings.chaseCamera.cameraFisheyeChangeSpeedUp);
				}
				else {
					lerpingAmountFisheye = Mathf.Clamp01(lerpingAmountFisheye * TrailsSettings.chaseCamera.cameraFisheyeChangeSpeedDown);
				}

				cameraAberrations.distortion.amount = Mathf.Lerp(currentFisheye, desiredFisheye, lerpingAmountFisheye);
			}
		} else {
			// Orbit uses a fixed field of view and leaves the fisheye amount as it was.
			chaseCameraWorld.worldCamera.fieldOfView = TrailsSettings.chaseCamera.orbitCameraFieldOfView;
		}
	}

	/// <summary>
	/// Toggles only each Camera component; the ChaseCamera scripts keep running.
	/// </summary>
	public static void setAllCamerasEnabled(bool areEnabled) {
		if (chaseCameras == null || chaseCameras.Count <= 0) {
			return;
		}

		for (int i = 0; i < chaseCameras.Count; ++i) {
			ChaseCamera c = chaseCameras[i];
			if (c.chaseCameraWorld != null) {
				c.chaseCameraWorld.worldCamera.enabled = areEnabled;
			}
		}
	}

	/// <summary>
	/// Unity defers Destroy to the end of the frame, so iterating the list here is not disturbed;
	/// this method does not change the list itself.
	/// </summary>
	public static void removeAllCameras() {
		if (chaseCameras == null || chaseCameras.Count <= 0) {
			return;
		}

		foreach (ChaseCamera cc in chaseCameras) {
			Destroy(cc.gameObject);
		}
	}

	/// <summary>
	/// Appends to the shared list without clearing it. Each new camera is linked to its car's state
	/// and named before OnLoaded runs.
	/// </summary>
	public static void createChaseCameras() {
		if (chaseCameras == null) {
			chaseCameras = new List<ChaseCamera>();
		}

		for (int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; ++i) {
			TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];

			if (!playerController.hasAuthority || !playerController.state.isHuman) {
				continue;
			}

			ChaseCamera chaseCameraInstance = Instantiate(TrailsSettings.chaseCamera.chaseCameraPrefab);
			SceneManager.MoveGameObjectToScene(chaseCameraInstance.gameObject, LoadingController.dynamicObjectsScene);
			ChaseCamera chaseCamera = chaseCameraInstance.GetComponent<ChaseCamera>();
			// Gives the car state a back-reference to its camera.
			playerController.raceCar.state.chaseCamera = chaseCamera;

			chaseCamera.targetRaceCar = playerController.raceCar;
			chaseCamera.updateGameObjectName();

			chaseCameras.Add(chaseCamera);
		}
	}

	/// <summary>
	/// Replaces any existing UI: type 2 picks the Splitscreen2 prefab, 3 the Splitscreen3 prefab,
	/// any other value the full-screen one. Parenting ties the UI's lifetime to this camera.
	/// </summary>
	public void spawnChaseCameraUI(int cameraType) {
		if (chaseCameraUI != null) {
			Destroy(chaseCameraUI.gameObject);
		}

		GameObject prefab = TrailsSettings.chaseCameraUI.chaseCameraUIPrefab.gameObject;

		if (cameraType == 2) {
			prefab = TrailsSettings.chaseCameraUI.chaseCameraUIPrefabSplitscreen2.gameObject;	
		} else if (cameraType == 3) {
			prefab = TrailsSettings.chaseCameraUI.chaseCameraUIPrefabSplitscreen3.gameObject;
		}
		
		GameObject chaseCameraUIInstance = Instantiate(prefab);
		// Copying the prefab name drops the "(Clone)" suffix that Instantiate adds.
		chaseCameraUIInstance.name = prefab.name;
		chaseCameraUIInstance.transform.SetParent(transform);
		chaseCameraUI = chaseCameraUIInstance.GetComponent<ChaseCameraUI>();
	}

	/// <summary>
	/// Grid coordinates are cell indices, scaled by cell size into a viewport rect whose origin is
	/// bottom-left. Example: (1,1,0.5,0.5) gives x 0.5, y 0.5, the top-right quarter.
	/// </summary>
	public static Rect calculateCameraRect(float gridCoordX, float gridCoordY, float widthPercent, float heightPercent) {
		return new Rect(gridCoordX * widthPercent, gridCoordY * heightPercent, widthPercent, heightPercent);
	}

	/// <summary>
	/// Needs at least one camera; it fills the whole screen.
	/// </summary>
	public static void setupSplitScreenSingle(List<ChaseCamera> cameras) {
		ChaseCamera c = cameras[0];
		c.spawnChaseCameraUI(1);
		c.chaseCameraWorld.worldCamera.rect = calculateCameraRect(0, 0, 1f, 1f);
	}

	/// <summary>
	/// First player on the top half (y 0.5), second on the bottom half.
	/// </summary>
	public static void setupSplitScreenSplit2(List<ChaseCamera> cameras) {
		float widthPercent = 1f;
		float heightPercent = 0.5f;

		ChaseCamera c1 = cameras[0];
		c1.spawnChaseCameraUI(3);
		float p1x = 0f;
		float p1y = 1f;
		c1.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p1x, p1y, widthPercent, heightPercent);

		ChaseCamera c2 = cameras[1];
		c2.spawnChaseCameraUI(3);
		float p2x = 0f;
		float p2y = 0f;
		c2.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p2x, p2y, widthPercent, heightPercent);
	}

	/// <summary>
	/// Two quarters across the top, and the third player full width across the bottom half.
	/// </summary>
	public static void setupSplitScreenSplit3(List<ChaseCamera> cameras) {
		ChaseCamera c1 = cameras[0];
		c1.spawnChaseCameraUI(2);
		float p1x = 0f;
		float p1y = 1f;
		c1.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p1x, p1y, 0.5f, 0.5f);

		ChaseCamera c2 = cameras[1];
		c2.spawnChaseCameraUI(2);
		float p2x = 1f;
		float p2y = 1f;
		c2.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p2x, p2y, 0.5f, 0.5f);

		ChaseCamera c3 = cameras[2];
		c3.spawnChaseCameraUI(3);
		float p3x = 0f;
		float p3y = 0f;
		c3.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p3x, p3y, 1f, 0.5f);
	}

	/// <summary>
	/// Quadrants in reading order: top-left, top-right, bottom-left, bottom-right.
	/// </summary>
	public static void setupSplitScreenSplit4(List<ChaseCamera> cameras) {
		float widthPercent = 0.5f;
		float heightPercent = 0.5f;

		ChaseCamera c1 = cameras[0];
		c1.spawnChaseCameraUI(2);
		float p1x = 0f;
		float p1y = 1f;
		c1.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p1x, p1y, widthPercent, heightPercent);

		ChaseCamera c2 = cameras[1];
		c2.spawnChaseCameraUI(2);
		float p2x = 1f;
		float p2y = 1f;
		c2.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p2x, p2y, widthPercent, heightPercent);

		ChaseCamera c3 = cameras[2];
		c3.spawnChaseCameraUI(2);
		float p3x = 0f;
		float p3y = 0f;
		c3.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p3x, p3y, widthPercent, heightPercent);

		ChaseCamera c4 = cameras[3];
		c4.spawnChaseCameraUI(2);
		float p4x = 1f;
		float p4y = 0f;
		c4.chaseCameraWorld.worldCamera.rect = calculateCameraRect(p4x, p4y, widthPercent, heightPercent);
	}

	/// <summary>
	/// Sorts a copy, so the shared list keeps its order, and lays out by local player index. The
	/// default case also takes counts of 0 and above 4, and the single layout needs an element at
	/// index 0.
	/// </summary>
	public static void setupSplitScreenCameras() {
		List<ChaseCamera> cameras = new List<ChaseCamera>(chaseCameras);
		cameras.Sort((ChaseCamera x, ChaseCamera y) =>
		{
			return x.targetRaceCar.playerController.state.localPlayerIndex.CompareTo(
				y.targetRaceCar.playerController.state.localPlayerIndex);
		});

		switch (cameras.Count) {
			case 1:
			default: {
				setupSplitScreenSingle(cameras);
				break;
			}
			case 2: {
				setupSplitScreenSplit2(cameras);
				break;
			}
			case 3: {
				setupSplitScreenSplit3(cameras);
				break;
			}
			case 4: {
				setupSplitScreenSplit4(cameras);
				break;
			}
		}
	}

	/// <summary>
	/// Wraps past the last position type back to 0; the new offset is eased in by later updates.
	/// </summary>
	public void changeToNextCamera() {
		currentPositionType++;
		if (currentPositionType >= TrailsSettings.chaseCamera.positionTypes.Length) {
			currentPositionType = 0;
		}
	}

	/// <summary>
	/// Ignores non-positive input. Only a stronger shake replaces the current one, and its duration
	/// is taken only if it is also longer. Example: current 0.3, a request of 0.5 with a shorter
	/// duration raises intensity and keeps the old timing.
	/// </summary>
	public void doCameraShake(float shakeIntensity, float shakeDuration) {
		if (shakeIntensity <= 0f || shakeDuration <= 0f) {
			return;
		}

		if (shakeIntensity > cameraShakeCurrentIntensity) {
			cameraShakeTargetIntensity = cameraShakeCurrentIntensity = shakeIntensity;

			if (shakeDuration > cameraShakeCurrentDuration) {
				cameraShakeTargetDuration = cameraShakeCurrentDuration = shakeDuration;
			}
		}
	}

	/// <summary>
	/// Position and field of view use their smoothed paths, so they move one easing step, but the
	/// transform snaps to the result.
	/// </summary>
	private void moveToInitialPosition() {
		updateWorldPosition();
		orientateToTrackSpline();
		handleTurnRoll();
		handleFieldOfView();
		updateTransform(true);
	}

	/// <summary>
	/// Entering the intro snaps the pose, then plays the intro at clip length divided by intro
	/// duration. Example: a 4 s clip over 2 s gives speed 2. Any other state stops the Animator and
	/// resets both local offsets.
	/// </summary>
	private void OnGlobalStateDidChange() {
		if (GlobalGameState.current == GameState.RacingPreRaceIntro) {
			updateWorldPosition(true);
			orientateToTrackSpline();
			handleFieldOfView(true);
			updateTransform(true);

			float introAnimationSpeed = introAnimationClip.length / TrailsSettings.ui.preRaceIntroDuration;
			worldCameraAnimationOffset.SetFloat(introSpeedHash, introAnimationSpeed);
			worldCameraAnimationOffset.SetTrigger(playIntroHash);
			worldCameraAnimationOffset.enabled = true;
		}
		else {
			worldCameraAnimationOffset.enabled = false;
			worldCameraAnimationOffset.transform.localPosition = chaseCameraWorld.transform.localPosition = Vector3.zero;
			worldCameraAnimationOffset.transform.localRotation = chaseCameraWorld.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Example name: ChaseCamera_Local_Human_Team1_ followed by the display name; a negative team
	/// index gives NoTeam_.
	/// </summary>
	public void updateGameObjectName()  {

		if (targetRaceCar == null) {
			return;
		}

		string playerName = targetRaceCar.playerController.displayName;
		TrailsPlayerState playerState = targetRaceCar.playerController.state;
		string namePrefix = "ChaseCamera_";
		namePrefix += targetRaceCar.playerController.hasAuthority ? "Local_" : "Network_";
		namePrefix += playerState.isHuman ? "Human_" : "AI_";
		string nameSuffix = playerState.teamIndex >= 0 ? "Team" + playerState.teamIndex + "_" : "NoTeam_";
		gameObject.name = namePrefix + nameSuffix + playerName;
	}

	/// <summary>
	/// Writes shear terms into the projection matrix to shift the centre of projection horizontally
	/// and vertically; it runs only when enabled in the settings.
	/// </summary>
	private void updateObliqueFrustum() {
		if (TrailsSettings.chaseCamera.obliqueEnabled) {
			Matrix4x4 m = chaseCameraWorld.worldCamera.projectionMatrix;
			m[0, 2] = TrailsSettings.chaseCamera.horizontalOblique;
			m[1, 2] = TrailsSettings.chaseCamera.verticalOblique;
			chaseCameraWorld.worldCamera.projectionMatrix = m;
		}
	}
}
