/*
 * Holds a per-physics-step snapshot of one race car: its enabled state, player id, the engine
 * clocks, transform matrices, velocities and gameplay flags. Other systems can then read plain
 * values instead of querying components. RaceCarService calls UpdateCachedData for every
 * registered car at the start of its FixedUpdate loop, before that car's ground and movement
 * steps, so those steps read values from the same step.
 */
using UnityEngine;

public struct RaceCarCached
{
    public bool isActiveAndEnabled;
    public int GUID;

    public float time;
    public float deltaTime;

    public float fixedTime;
    public float fixedDeltaTime;

    public Matrix4x4 localToWorld;
    public Matrix4x4 worldToLocal;

    public Vector3 relativeVelocity;
    public Vector3 linearVelocity;
    public Vector3 angularVelocity;

    public float speed;

    public bool isAbleToBoost;
    public bool isCurrentlyStaggered;
    public bool isPainting;
    public bool isBoosting;
    public float reverseInput;

    public bool isMovementAllowed;

    /// <summary>
    /// The axis properties transform unit vectors by the cached matrix, so they give the pose from
    /// the last refresh, not the live transform. The position property uses MultiplyPoint, so the
    /// matrix translation is included.
    /// </summary>
    public Vector3 localToWorldUp       { get { return localToWorld.MultiplyVector(Vector3.up); } }
    public Vector3 localToWorldRight    { get { return localToWorld.MultiplyVector(Vector3.right); } }
    public Vector3 localToWorldForward  { get { return localToWorld.MultiplyVector(Vector3.forward); } }
    public Vector3 localToWorldPosition { get { return localToWorld.MultiplyPoint(Vector3.zero); } }

    public void UpdateCachedData(RaceCar _raceCar)
    {
        isActiveAndEnabled      = _raceCar.isActiveAndEnabled; 
        GUID                    = _raceCar.playerController.state.playerGUID;

        time                    = Time.time;
        deltaTime               = Time.deltaTime;
        fixedTime               = Time.fixedTime;
        fixedDeltaTime          = Time.fixedDeltaTime;

        localToWorld            = _raceCar.transform.localToWorldMatrix;
        worldToLocal            = _raceCar.transform.worldToLocalMatrix;

        linearVelocity          = _raceCar.rigidbodyRef.velocity;
        angularVelocity         = _raceCar.rigidbodyRef.angularVelocity;
        // Expresses the world velocity in the car's local axes; a car moving straight ahead at 10
        // units/s gives about (0, 0, 10) whatever its heading. It depends on worldToLocal being
        // set two lines above.
        relativeVelocity        = worldToLocal.MultiplyVector(linearVelocity);
        speed                   = linearVelocity.magnitude;

        isAbleToBoost           = _raceCar.boosting.isAbleToBoost;
        isCurrentlyStaggered    = _raceCar.stagger.isCurrentlyStaggered;
        isPainting              = _raceCar.painting.isCurrentlyPainting;
        isBoosting              = _raceCar.boosting.isCurrentlyBoosting;
        reverseInput            = _raceCar.driver.reverseInput;

        isMovementAllowed       = RaceController.instance.isRaceCarMovementAllowed;
    }
}
