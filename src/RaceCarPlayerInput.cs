/*
 * Turns a human player's input device into driving, camera and menu actions for a race car, and
 * drives the controller's rumble. OnPossession enables the component and OnRelinquish disables it.
 * While it is enabled, Update first handles the pause, respawn and camera-change buttons, then
 * mixes pending vibration requests into left and right motor strengths. The Calculate methods
 * return raw input values and ignore the current value passed in; steering and horizontal camera
 * orbit are sign-flipped in mirror mode. Both paths read the device through the player's input
 * actions, which are null when the player controller has no input object.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
///     The player input class is the gateway between user controllable input, such as keyboard or controller input, and RaceCars.
///     All RaceCar inputs are received from the vehicles Input component. AI cars may choose not to use this, but
///     player controlled cars must receive their inputs from this class.
/// </summary>
[AddComponentMenu("")]
[DisallowMultipleComponent]
public class RaceCarPlayerInput : RaceCarBehaviour, IRaceCarController
{
    #region Fields
    /// <summary>
    /// Seconds of rumble still owed for each vibration level, indexed by VibrationLevel;
    /// kVibrations gives each level's motor strength.
    /// </summary>
    private float[] leftVibrationRemaining = new float[3];
    private float[] rightVibrationRemaining = new float[3];
    private float[] kVibrations = { 0.25f, 0.5f, 1.0f };

    public UnityEvent onAssignController;
    #endregion
    #region Functions

    public void RequestVibration(VibrationLevel level, float time)
    {
        // Levels outside the strength table are ignored. Each motor keeps the longer of its
        // pending time and the requested time, so a short request never cuts a longer one short;
        // both motors get the same time.
        if ((int)level < kVibrations.Length)
        {
            int levelIndex = (int)level;

            leftVibrationRemaining[levelIndex] = Mathf.Max(leftVibrationRemaining[levelIndex], time);
            rightVibrationRemaining[levelIndex] = Mathf.Max(rightVibrationRemaining[levelIndex], time);
        }
    }
    #endregion
    #region Custom Bindings
    private TrailsPlayerInput.PlayerInputActions inputActions
    {
        get
        {
            if (owner.playerController.input)
                return owner.playerController.input.inputActions;
            return null;
        }
    }

    public bool arePlayerControlsEnabled
    {
        get
        {
            return inputActions != null
                && inputActions.Device != null
                && owner.playerController.hasAuthority
                && owner.playerController.state.isHuman
                && !owner.state.forceAIOverride
                && !owner.playerController.state.hasFinishedRace
                && GlobalGameState.current       != GameState.RacingPaused
                && GlobalGameState.IsInAnyRacingState
                && owner.playerController.hasAuthority
                ;
        }
    }

    public void Awake()
    {
        onAssignController = new UnityEvent();
        // Starts disabled, so no input is polled and no rumble is driven until OnPossession turns
        // it on.
        enabled = false;        
    }

    void OnDestroy()
    {
        if (PlatformService.isInitialized
            && PlatformService.hardware.IsControllerVibrationSupported 
            && inputActions != null && inputActions.Device != null)
        {
            inputActions.Device.StopVibration();
        }
    }

    void Update()
    {
        getPlayerRaceInput();
        handleControllerHardware();
    }

    void getPlayerRaceInput()
    {
        if (!arePlayerControlsEnabled)
            return;

        if (inputActions.togglePause.WasReleased)
        {
            var screen = UIScreenManager.getScreen<PauseScreen>(UIScreen.PauseScreen);
            screen.controllingPlayer = owner.playerController;
            UIScreenManager.getScreen<InGameScreen>(UIScreen.InGameScreen).PauseButtonPressed();
        }

        if (inputActions.manualRespawn.WasReleased && GlobalGameState.current == GameState.Racing)
            owner.respawn.respawnCarAtLastCheckpoint();

        if (inputActions.changeCamera.WasReleased)
        {
            ChaseCamera camera = ChaseCamera.getCameraForRaceCar(owner);
            if (camera)
                camera.changeToNextCamera();
        }
    }

    void handleControllerHardware()
    {
        if (!PlatformService.hardware.IsControllerVibrationSupported)
            return;

        // Outside active racing, after finishing, or without usable controls, the motors are
        // stopped and the pending times are left as they are.
        if (GlobalGameState.current != GameState.Racing || owner.playerController.state.hasFinishedRace || !arePlayerControlsEnabled)
        {
            if (inputActions != null && inputActions.Device != null)
                inputActions.Device.StopVibration();
            return;
        }
        
        float l = 0.0f, r = 0.0f;
        float fadeTime = 0.2f;
         
        for (int i = 0; i < kVibrations.Length; i++)
        {
            {
                // Strength ramps down over the last 0.2 s of each level's remaining time: 0.1 s
                // left gives 0.5, so a level of 1.0 adds 0.5, and anything above 0.2 s gives full
                // strength. Remaining time is then reduced by the frame's delta and floored at 0.
                float strength = Mathf.Clamp01(leftVibrationRemaining[i] / fadeTime);
                leftVibrationRemaining[i] = Mathf.Max(0.0f, leftVibrationRemaining[i] - Time.deltaTime);
                l += kVibrations[i] * strength;

            }
            {
                float strength = Mathf.Clamp01(rightVibrationRemaining[i] / fadeTime);
                rightVibrationRemaining[i] = Mathf.Max(0.0f, rightVibrationRemaining[i] - Time.deltaTime);
                r += kVibrations[i] * strength;
            }
        }           

        // Contributions from all levels are summed and then clamped; for example, 0.25 + 0.5 + 1.0
        // at full strength gives 1.75, which is sent as 1.
        inputActions.Device.Vibrate(Mathf.Clamp01(l), Mathf.Clamp01(r));
    }
    #endregion
    #region IRaceCarController
    public void OnPossession()
    {
        enabled = true;
    }

    public float CalculateSteering(float currentSteering)
    {
        // Mirror mode negates the steering value, so an input of -1 becomes 1.
        float mirrorModeScalar = RaceController.instance.state.isMirrorModeEnabled ? -1.0f : 1.0f;
        return inputActions.steering.Value * mirrorModeScalar;
    }

    public float CalculatePitch(float currentPitch)
    {
        return inputActions.pitch.Value;
    }

    public float CalculateThrottle(float currentThrottle)
    {
        return inputActions.accelerate.Value;
    }

    public float CalculateReverseBrake(float currentReverse)
    {
        return inputActions.brake.Value;
    }

    public bool CalculatePainting(bool currentPainting)
    {
        return inputActions.isPainting.IsPressed;
    }

    public bool CalculateFirePuck(bool currentFirePuck)
    {
        return inputActions.firePuck.IsPressed;
    }

    public Vector2 CalculateCameraInput(Vector2 currentCameraInput)
    {
        float mirrorModeScalar = RaceController.instance.state.isMirrorModeEnabled ? -1.0f : 1.0f;

        // The orbit stick vector is negated, then zeroed as a whole when its length is under the
        // configured deadzone; only the x component is flipped for mirror mode.
        var orbitInput = -inputActions.orbitCamera.Vector;
        if (orbitInput.magnitude < TrailsSettings.chaseCamera.orbitCameraDeadzone)
            return Vector2.zero;

        orbitInput.x *= mirrorModeScalar;

        return orbitInput;
    }

    public void OnRelinquish()
    {
        enabled = false;
    }
    #endregion
}
