/*
 * Disabled from Awake until OnLoaded enables it; OnUnload releases the controller and disables it
 * again. Each Update picks the controller (dead reckoning without authority, the player's input
 * for a live human, the AI otherwise), switches to it with OnRelinquish and OnPossession, then
 * asks it for each input, passing the previous value. setInputs clamps the values, keeps the
 * throttle hold timer and raises the paint, puck and camera events only when those values change.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
///     The driver takes the car's inputs from whichever controller possesses the car: the player's input for a local
///     human, the AI for a local AI or a car forced to AI, and the network's dead reckoning for a remote car.
/// </summary>
[DisallowMultipleComponent]
[AddComponentMenu("")]
public class RaceCarDriver : RaceCarBehaviour, ILoadingEvents
{
    #region Fields
    [System.NonSerialized] public float steeringInput;
    [System.NonSerialized] public float throttleInput;
    [System.NonSerialized] public float reverseInput;
    [System.NonSerialized] public float throttleHeldTime;
    [System.NonSerialized] public bool bPainting;
    [System.NonSerialized] public bool bFirePuck;
    [System.NonSerialized] public Vector2 cameraInput;

    /// <summary>
    /// These events fire only on a change, from setInputs.
    /// </summary>
    public UnityEvent onPaintTriggered = new UnityEvent();
    public UnityEvent onPaintUntriggered = new UnityEvent();
    public UnityEvent onPuckTriggered = new UnityEvent();
    public UnityEvent<Vector2> onCameraInput = new UnityEvent<Vector2>();

    /// <summary>
    /// The controller possessing the car, compared each Update with the one selectController picks.
    /// </summary>
    private IRaceCarController currentController;
    #endregion
    #region Functions
    public void Awake()
    {
        enabled = false;
    }

    public void OnLoaded()
    {
        // activeSelf reads only this object's own flag, so a deactivated driver ignores load
        // events.
        if (!gameObject.activeSelf)
        {
            return;
        }

        enabled = true;
    }

    public void OnUnload()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        // The controller is released before disabling, so it gets OnRelinquish.
        possess(null);
        enabled = false;
    }

    void OnDisable()
    {
        // Inputs are zeroed directly here, so no untrigger events fire.
        resetInputs();
    }

    IRaceCarController selectController()
    {
        TrailsPlayerController playerController = owner.playerController;
        if (playerController == null)
        {
            return null;
        }

        if (!playerController.hasAuthority)
        {
            // A car without authority always follows dead reckoning, human or not.
            return owner.networkReckoning;
        }

        // A human who has finished the race, or whose car is forced to AI, is driven by the AI.
        if (playerController.state.isHuman && !owner.state.forceAIOverride && !playerController.state.hasFinishedRace)
        {
            return owner.player;
        }

        return owner.ai;
    }

    void possess(IRaceCarController controller)
    {
        if (controller == currentController)
        {
            return;
        }

        // The cast to UnityEngine.Object and its bool test skip a controller component that has
        // already been destroyed.
        if (currentController != null && (Object)currentController)
        {
            currentController.OnRelinquish();
        }

        currentController = controller;

        if (currentController != null)
        {
            currentController.OnPossession();
        }

        // Fired on every change of controller, including to none, whenever the car has a player
        // input part.
        if (owner.player != null)
        {
            owner.player.onAssignController.Invoke();
        }
    }

    void Update()
    {
        IRaceCarController controller = selectController();
        // A destroyed controller component is treated as no controller.
        if (controller != null && !(Object)controller)
        {
            controller = null;
        }
        possess(controller);

        // A player's input is only read while the player's controls are live
        bool isControllerLive = currentController != null
            && (!ReferenceEquals(currentController, owner.player) || owner.player.arePlayerControlsEnabled);

        if (!isControllerLive)
        {
            setInputs(0.0f, 0.0f, 0.0f, false, false, Vector2.zero);
            return;
        }

        // Each controller gets the previous value and may build on it or ignore it.
        float steering = currentController.CalculateSteering(steeringInput);
        if (owner.stagger.isCurrentlyStaggered)
        {
            // With a dampening of 0.25, steering is scaled by 0.75; the clamp keeps the factor
            // between 0 and 1.
            steering *= 1.0f - Mathf.Clamp01(TrailsSettings.raceCarStagger.staggerSteeringDampening);
        }

        setInputs(steering,
            currentController.CalculateThrottle(throttleInput),
            currentController.CalculateReverseBrake(reverseInput),
            currentController.CalculatePainting(bPainting),
            currentController.CalculateFirePuck(bFirePuck),
            currentController.CalculateCameraInput(cameraInput));
    }

    void setInputs(float steering, float throttle, float reverse, bool painting, bool firePuck, Vector2 camera)
    {
        // Steering ends up in -1..1, throttle and reverse in 0..1, whatever the controller
        // returns.
        steeringInput = Mathf.Clamp(steering, -1.0f, 1.0f);
        throttleInput = Mathf.Clamp01(throttle);
        reverseInput = Mathf.Clamp01(reverse);

        // How long the throttle has been held without letting go (the start grid boost is timed by it)
        throttleHeldTime = throttleInput > 0.0f ? throttleHeldTime + Time.deltaTime : 0.0f;

        // The paint events fire on the edge: triggered on false to true, untriggered on true to
        // false.
        if (painting != bPainting)
        {
            bPainting = painting;
            if (bPainting)
            {
                onPaintTriggered.Invoke();
            }
            else
            {
                onPaintUntriggered.Invoke();
            }
        }

        // Only the press of the fire button raises an event; its release just updates the flag.
        if (firePuck != bFirePuck)
        {
            bFirePuck = firePuck;
            if (bFirePuck)
            {
                onPuckTriggered.Invoke();
            }
        }

        if (camera != cameraInput)
        {
            cameraInput = camera;
            onCameraInput.Invoke(cameraInput);
        }
    }

    void resetInputs()
    {
        steeringInput = throttleInput = reverseInput = throttleHeldTime = 0.0f;
        bPainting = bFirePuck = false;
        cameraInput = Vector2.zero;
    }
    #endregion
}
