/*
 * Binds one InControl input device to a per-player action set and throttles held menu directions
 * before passing them to the character select screen. Assigning a non-null inputDevice creates the
 * PlayerInputActions on first use and points it at that device; assigning null, or destroying the
 * component, destroys the action set. Each Update runs handlePlayerInput, which compares the
 * current menuMove vector with the one from the last handled frame and uses two timestamps to
 * impose a first-press delay and a repeat delay, both taken from the persistent input module.
 */
using UnityEngine;
using Calnelia;
using InControl;

public class TrailsPlayerInput : MonoBehaviour
{
	/// <summary>
	/// Handed to CharacterSelectScreen.handleExistingPlayerInput so the screen knows which player
	/// produced the input.
	/// </summary>
	public TrailsPlayerController owner;

	private InputDevice _inputDevice;

	public InputDevice inputDevice {
		get {
			return _inputDevice;
		}
		// Swapping one non-null device for another keeps the existing action set and only
		// retargets it; null tears it down, so handlePlayerInput early-outs until a new device
		// arrives.
		set {
			_inputDevice = value;
			if( _inputDevice != null ) {
				if( inputActions == null ) createInputActions( inputDevice );

				inputActions.Device = inputDevice;
			}
			else if( inputActions != null ) {
				destroyActions();
			}
		}
	}

	public PlayerInputActions inputActions { get; private set; }
	/// <summary>
	/// lastInputTime and firstPressTime hold -1 while the stick is released, so the delay checks in
	/// handlePlayerInput measure from a point before zero.
	/// </summary>
	private float lastInputTime;
	private float firstPressTime;

	void Start() {
		lastInputTime = Time.time;
	}

	private void OnDestroy() {
		destroyActions();
	}
	
	private void Update() {
		handlePlayerInput();
	}

	private Vector2 lastFrameInputDirection;

	private void handlePlayerInput() {
		// Early out if inputDevice has been destroyed
		if( inputDevice == null ) return;
		
		// Restart the repeat delay when the input direction changes
		if (lastFrameInputDirection.magnitude > 0) {
			// Only compared when both last frame and this frame have a direction: if
			// Mathx.SameSign reports a mismatch on either axis, the first-press timer restarts.
			// Going from right (1,0) to left (-1,0) therefore waits the full first delay again
			// instead of continuing the repeat.
			if(inputActions.menuMove.Vector.magnitude > 0) {
				if(!(Mathx.SameSign(lastFrameInputDirection.x, inputActions.menuMove.X) && Mathx.SameSign(lastFrameInputDirection.y, inputActions.menuMove.Y))) {
					firstPressTime = Time.time;
					lastFrameInputDirection = inputActions.menuMove.Vector;
				}
			}
		}

		// Reset the repeat timers once the input is released
		if(inputActions.menuMove.Vector.magnitude < 0.8f) {
			// The 0.8 magnitude is the threshold for a held direction; below it both timers drop
			// to -1 so the next press is timed from scratch.
			firstPressTime = lastInputTime = -1f;
		}

		// Early out if the event system is disabled
		if( !PersistentObjects.eventSystem.enabled ) return;

		// Only send move inputs once the repeat delays have passed
		if(Time.time - firstPressTime < PersistentObjects.inputModule.moveRepeatFirstDuration || Time.time - lastInputTime < PersistentObjects.inputModule.moveRepeatDelayDuration) return;

		// Reached only once both delays have elapsed, and also on frames with no direction held.
		// The screen is fetched only if it is registered, so getScreen is never asked for a
		// missing key.
		if( UIScreenManager.activeScreen == UIScreen.CharacterSelectScreen && UIScreenManager.screens.ContainsKey((int)UIScreen.CharacterSelectScreen)) {	
			CharacterSelectScreen charSelectScreen = UIScreenManager.getScreen<CharacterSelectScreen>(UIScreen.CharacterSelectScreen);
			charSelectScreen.handleExistingPlayerInput(owner);
		}

		// Worked case with first duration 0.5 and repeat delay 0.1: a press at t=1.0 passes the
		// gate because both timers are -1, and both are stamped 1.0. Later frames return early
		// until t=1.5, then one input passes every 0.1s while firstPressTime stays 1.0.
		if(inputActions.menuMove.Vector.magnitude >= 0.8f) {
			// Sets debounce value
			if(lastFrameInputDirection.magnitude < 0.8f) {
				firstPressTime = Time.time;
			}

			lastInputTime = Time.time;
		}
		else {
			lastInputTime = firstPressTime = -1f;
		}

		// Skipped on gated frames, so while throttled this still holds the vector from the last
		// handled frame or the last direction change.
		lastFrameInputDirection = inputActions.menuMove.Vector;
	}

	/// <summary>
	/// Gameplay and menu actions share the same physical controls. Submit and cancel swap between
	/// Action1 and Action2 according to the platform flag, and isPainting follows the submit
	/// button. Menu, Start and Options drive both togglePause and menuSubmit.
	/// </summary>
	void createInputActions( InputDevice inputDevice ) {
		inputActions = new PlayerInputActions();
		inputActions.steerLeft.AddDefaultBinding( InputControlType.DPadLeft );
		inputActions.steerLeft.AddDefaultBinding( InputControlType.LeftStickLeft );
		inputActions.steerRight.AddDefaultBinding( InputControlType.DPadRight );
		inputActions.steerRight.AddDefaultBinding( InputControlType.LeftStickRight );

        inputActions.pitchUp.AddDefaultBinding( InputControlType.DPadUp );
		inputActions.pitchUp.AddDefaultBinding( InputControlType.LeftStickUp );
		inputActions.pitchDown.AddDefaultBinding( InputControlType.DPadDown );
		inputActions.pitchDown.AddDefaultBinding( InputControlType.LeftStickDown );

        if( PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI ) inputActions.isPainting.AddDefaultBinding( InputControlType.Action2 );
        else inputActions.isPainting.AddDefaultBinding( InputControlType.Action1 );
		inputActions.firePuck.AddDefaultBinding( InputControlType.Action4 );

		inputActions.accelerate.AddDefaultBinding( InputControlType.RightTrigger );
		inputActions.brake.AddDefaultBinding( InputControlType.LeftTrigger );

		inputActions.changeCamera.AddDefaultBinding( InputControlType.LeftBumper );
		inputActions.manualRespawn.AddDefaultBinding( InputControlType.RightBumper );

		inputActions.orbitCameraLeft.AddDefaultBinding( InputControlType.RightStickLeft );
		inputActions.orbitCameraRight.AddDefaultBinding( InputControlType.RightStickRight );
		inputActions.orbitCameraUp.AddDefaultBinding( InputControlType.RightStickUp );
		inputActions.orbitCameraDown.AddDefaultBinding( InputControlType.RightStickDown );

		inputActions.togglePause.AddDefaultBinding( InputControlType.Menu );
		inputActions.togglePause.AddDefaultBinding( InputControlType.Start );
		inputActions.togglePause.AddDefaultBinding( InputControlType.Options );

        if( PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI ) inputActions.menuSubmit.AddDefaultBinding( InputControlType.Action2 );
        else inputActions.menuSubmit.AddDefaultBinding( InputControlType.Action1 );
		inputActions.menuSubmit.AddDefaultBinding( InputControlType.Menu );
		inputActions.menuSubmit.AddDefaultBinding( InputControlType.Start );
		inputActions.menuSubmit.AddDefaultBinding( InputControlType.Options );
		inputActions.menuSubmit.AddDefaultBinding( InputControlType.Plus );

        if( PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI ) inputActions.menuCancel.AddDefaultBinding( InputControlType.Action1 );
        else inputActions.menuCancel.AddDefaultBinding( InputControlType.Action2 );
		inputActions.menuCancel.AddDefaultBinding( InputControlType.Back );
		inputActions.menuCancel.AddDefaultBinding( InputControlType.Minus );

		inputActions.menuAltOption1.AddDefaultBinding( InputControlType.Action3 );
		inputActions.menuAltOption2.AddDefaultBinding( InputControlType.Action4 );

		inputActions.menuLeft.AddDefaultBinding( InputControlType.LeftStickLeft );
		inputActions.menuLeft.AddDefaultBinding( InputControlType.DPadLeft );
		inputActions.menuRight.AddDefaultBinding( InputControlType.LeftStickRight );
		inputActions.menuRight.AddDefaultBinding( InputControlType.DPadRight );
		inputActions.menuUp.AddDefaultBinding( InputControlType.LeftStickUp );
		inputActions.menuUp.AddDefaultBinding( InputControlType.DPadUp );
		inputActions.menuDown.AddDefaultBinding( InputControlType.LeftStickDown );
		inputActions.menuDown.AddDefaultBinding( InputControlType.DPadDown );
	}

	/// <summary>
	/// The null guard lets both OnDestroy and the inputDevice setter call this without checking
	/// first.
	/// </summary>
	private void destroyActions() {
		if( inputActions != null ) {
			inputActions.Destroy();
			inputActions = null;
		}
	}

	/// <summary>
	/// Each composite axis is built from its directional actions, given as negative X, positive X,
	/// negative Y, positive Y. menuMove, which handlePlayerInput reads, is composed from menuLeft,
	/// menuRight, menuDown and menuUp.
	/// </summary>
	public class PlayerInputActions : PlayerActionSet
	{
		public PlayerAction steerLeft;
		public PlayerAction steerRight;

		public PlayerAction pitchUp;
		public PlayerAction pitchDown;

		public PlayerAction accelerate;
		public PlayerAction brake;

		public PlayerAction isPainting;
		public PlayerAction firePuck;

		public PlayerAction manualRespawn;
		public PlayerAction changeCamera;

		public PlayerAction orbitCameraLeft;
		public PlayerAction orbitCameraRight;
		public PlayerAction orbitCameraUp;
		public PlayerAction orbitCameraDown;
		public PlayerTwoAxisAction orbitCamera;

		public PlayerAction togglePause;

		// Convenience Axis
		public PlayerOneAxisAction steering;
		public PlayerOneAxisAction pitch;

		// CharSelect
		public PlayerTwoAxisAction menuMove;
		public PlayerAction menuSubmit;
		public PlayerAction menuCancel;
		public PlayerAction menuAltOption1;
		public PlayerAction menuAltOption2;
		public PlayerAction menuSwitchMinus;

		public PlayerAction menuLeft;
		public PlayerAction menuRight;
		public PlayerAction menuUp;
		public PlayerAction menuDown;

		public PlayerInputActions() {
			steerLeft = CreatePlayerAction( "Steering Left" );
			steerRight = CreatePlayerAction( "Steering Right" );
			pitchUp = CreatePlayerAction( "Pitching Up" );
			pitchDown = CreatePlayerAction( "Pitching Down" );
			accelerate = CreatePlayerAction( "Accelerating" );
			brake = CreatePlayerAction( "Braking" );
			isPainting = CreatePlayerAction( "Is Painting" );
			firePuck = CreatePlayerAction( "Fire Puck" );
			manualRespawn = CreatePlayerAction( "Manual Respawn" );
			changeCamera = CreatePlayerAction( "Change Camera" );

			orbitCameraLeft = CreatePlayerAction( "Orbit Camera Left" );
			orbitCameraRight = CreatePlayerAction( "Orbit Camera Right" );
			orbitCameraUp = CreatePlayerAction( "Orbit Camera Up" );
			orbitCameraDown = CreatePlayerAction( "Orbit Camera Down" );
			orbitCamera = CreateTwoAxisPlayerAction( orbitCameraLeft, orbitCameraRight, orbitCameraDown, orbitCameraUp );
			togglePause = CreatePlayerAction( "Pause" );

			steering = CreateOneAxisPlayerAction( steerLeft, steerRight );
			pitch = CreateOneAxisPlayerAction( pitchDown, pitchUp );
			
			menuSubmit = CreatePlayerAction( "Submit" );
			menuCancel = CreatePlayerAction( "Cancel" );
			menuAltOption1 = CreatePlayerAction( "Modifier1" );
			menuAltOption2 = CreatePlayerAction( "Modifier2" );
			menuSwitchMinus = CreatePlayerAction( "SwitchMinus" );
			menuLeft = CreatePlayerAction( "Move Left" );
			menuRight = CreatePlayerAction( "Move Right" );
			menuUp = CreatePlayerAction( "Move Up" );
			menuDown = CreatePlayerAction( "Move Down" );
			menuMove =  CreateTwoAxisPlayerAction( menuLeft, menuRight, menuDown, menuUp );
		}
	}
}
