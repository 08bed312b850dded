/*
 * Watches a race car that this client has authority over and puts it back onto its current track
 * segment when it seems lost. Once loading finishes, Update runs four checks at a throttled rate:
 * time spent outside every respawn volume, time spent airborne, too little distance gained by an
 * AI driver, and driving on a surface not linked to the current progress segment. The volume check
 * depends on a counter. A sphere overlap recounts it when the countdown starts and after each
 * respawn, and enter and exit callbacks adjust it in between. Every respawn goes through
 * respawnCarAtLastCheckpoint, which clears the timers and fires OnDidRespawn.
 */
using UnityEngine;
using UnityEngine.Events;

[AddComponentMenu("")]
[DisallowMultipleComponent]
public class RaceCarRespawn : RaceCarBehaviour, ILoadingEvents
{
    #region Properties
    /// <summary>
    /// Number of respawn volumes the car overlaps right now; zero counts as off track for
    /// checkForVolumeRespawn.
    /// </summary>
    public int volumeCollidingCount { get; private set; }

    public UnityEvent OnDidRespawn;

    private float timeOfLastRespawn;
    /// <summary>
    /// A negative value means the car is not being timed; otherwise it holds the Time.time at which
    /// it was first seen with no overlapping volume.
    /// </summary>
    private float timeWhenFirstNotInRespawnVolume = -1.0f;
    /// <summary>
    /// A negative value means the car is not being timed; otherwise it holds the Time.time at which
    /// it was first seen airborne.
    /// </summary>
    private float timeWhenGravityWasSwitchedOn = -1.0f;
    /// <summary>
    /// Zero or less means no baseline exists, so the next AI check records one instead of
    /// comparing.
    /// </summary>
    private float lastAIProgressCheckTime = 0.0f;
    private float lastAIProgress = 0.0f;
    private float timeEnteredInvalidTrackSpace;
    private float timeOfLastRespawnCheck;
    #endregion
    #region Functions
    public void Awake()
    {
        // Update does nothing until OnLoaded turns the component on.
        enabled = false;
    }

    /// <summary>
    ///     Called after all scene specific objects have Awoke and Started. 
    /// </summary>
    public void OnLoaded()
    {
        if (!gameObject.activeSelf)
            return;

        enabled = true;

        // Subscribes so the volume counter is rebuilt from the physics scene when the countdown
        // begins.
        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
    }

    /// <summary>
    ///     Called before a scene is closed/changes.
    /// </summary>
    public void OnUnload()
    {
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);

        if (!gameObject.activeSelf)
            return;

        enabled = false;
    }

    private void OnGlobalStateChanged()
    {
        if (GlobalGameState.current == GameState.RacingCountdown)
        {
            CacheStartingRespawnVolumesCount();
        }
    }

    public void CacheStartingRespawnVolumesCount()
    {        
        int respawnLayerMask = 1 << LayerMask.NameToLayer("TrackRespawnVolume");

        // The sphere has a radius of 1.5 and is centred on the car's pivot. Trigger colliders are
        // included, and the result replaces the counter outright rather than adjusting it.
        var collisions = Physics.OverlapSphere(transform.position, 1.5f, respawnLayerMask, QueryTriggerInteraction.Collide);

        volumeCollidingCount = collisions.Length;        
    }

    public void OnEnteredRespawnVolume(RespawnVolume volume)
    {
        volumeCollidingCount++;
    }

    public void OnExitedRespawnVolume(RespawnVolume volume)
    {
        // The counter is clamped at zero, so an exit with no counted enter, such as one after a
        // recount, cannot push it negative.
        if (volumeCollidingCount > 0)
        {
            volumeCollidingCount--;
        }
    }

    void Update()
    {
        if (!owner.playerController.hasAuthority)
        {
            return;
        }

        if (!GlobalGameState.IsInAnyRacingState || !RaceController.instance.isRaceCarMovementAllowed)
            return;

        // The timestamp is only written after all four checks run. For example, with a spacing of
        // 0.5, checks happen at most twice per second.
        if (Time.time - timeOfLastRespawnCheck < TrailsSettings.raceCarRespawn.timeBetweenRespawnChecks)
            return;

        checkForVolumeRespawn();
        checkForGravityRespawn();
        checkForAIProgressRespawn();
        checkForWrongGroundForOurCurrentGate();

        timeOfLastRespawnCheck = Time.time;
    }

    void checkForVolumeRespawn()
    {
        // For the first stretch of the race, equal to the off-track threshold, the volume check is
        // skipped entirely.
        if (owner.progress.elapsedRaceTime < TrailsSettings.raceCarRespawn.timeOffTrackBeforeCarVolumeRespawns)
            return;

        if (volumeCollidingCount == 0 && timeWhenFirstNotInRespawnVolume < 0.0f)
        {
            timeWhenFirstNotInRespawnVolume = Time.time;
        }
        else if(volumeCollidingCount > 0)
        {
            timeWhenFirstNotInRespawnVolume = -1.0f;
        }

        if (timeWhenFirstNotInRespawnVolume < 0.0f)
            return;

        float timeSinceFirstNotInRespawnVolume = Time.time - timeWhenFirstNotInRespawnVolume;

        // The comparison is strict. If the threshold is 3 and the car left all volumes at 10, the
        // respawn comes on the first check after 13.
        if (timeSinceFirstNotInRespawnVolume > TrailsSettings.raceCarRespawn.timeOffTrackBeforeCarVolumeRespawns)
        {
            Debug.LogWarning($"Respawning {gameObject.name} at last checkpoint (volume)");
            respawnCarAtLastCheckpoint();
        }
    }

    void checkForGravityRespawn()
    {
        if (owner.progress.elapsedRaceTime < TrailsSettings.raceCarRespawn.timeOffTrackBeforeCarGravityRespawns)
            return;

        if (owner.ground.airbourne && timeWhenGravityWasSwitchedOn < 0.0f)
        {
            timeWhenGravityWasSwitchedOn = Time.time;
        }
        else if(!owner.ground.airbourne)
        {
            timeWhenGravityWasSwitchedOn = -1.0f;
        }

        if (timeWhenGravityWasSwitchedOn < 0.0f)
            return;

        float timeSinceGravityOn = Time.time - timeWhenGravityWasSwitchedOn;

        // This uses >= where the volume check uses >, so exactly reaching the threshold is enough
        // here.
        if (timeSinceGravityOn >= TrailsSettings.raceCarRespawn.timeOffTrackBeforeCarGravityRespawns)
        {
            Debug.LogWarning($"Respawning {gameObject.name} at last checkpoint (gravity)");
            respawnCarAtLastCheckpoint();
        }
    }

    private void checkForAIProgressRespawn()
    {
        // A human car is only checked when the AI override is forced on, and it also needs an
        // enabled AI.
        if (owner.playerController.state.isHuman && !owner.state.forceAIOverride)
            return;
        if (!owner.ai.enabled)
            return;

        if (lastAIProgressCheckTime <= 0)
        {
            lastAIProgressCheckTime = Time.time;
            lastAIProgress = owner.progress.currentTotalDistance;
            return;
        }

        if (Time.time - lastAIProgressCheckTime > TrailsSettings.raceCarRespawn.timeBetweenAIProgressChecks)
        {
            float currentProgress = owner.progress.currentTotalDistance;
            // Both samples must be positive. With a minimum of 5, going from 100 to 103 triggers a
            // respawn, but going from 100 to 106 does not.
            if (currentProgress > 0 && lastAIProgress > 0 && (currentProgress - lastAIProgress) < TrailsSettings.raceCarRespawn.minimumProgressRequiredSinceLastCheck)
            {
                Debug.LogWarning($"Respawning {gameObject.name} at last checkpoint (AI Progress: {currentProgress}/{lastAIProgress})");
                respawnCarAtLastCheckpoint();

            }

            // Clearing both values makes the next call take a fresh baseline, so each comparison
            // window starts again after a check.
            lastAIProgressCheckTime = lastAIProgress = 0;
        }
    }

    private void checkForWrongGroundForOurCurrentGate()
    {
        if (owner.ground.groundSurfaceMesh == null)
            return;

        var surface = owner.ground.groundSurfaceMesh.GetComponent<TrackSurfaceProperties>();
        // Offroad and Outside surfaces, and surfaces with no linked segment list, never trigger
        // this respawn.
        if (surface != null && surface.trackSurfaceType != TrackSurfaceType.Offroad && surface.trackSurfaceType != TrackSurfaceType.Outside && surface.linkedProgressSegments != null)
        {
            if (!surface.linkedProgressSegments.Contains(owner.progress.currentTrackSegment))
            {
                Debug.LogWarning($"Respawning {gameObject.name} at last checkpoint (Wrong Ground For Gate). Ground: {owner.ground.groundSurfaceMesh.gameObject.name}, Gate: {owner.progress.currentTrackSegment.gameObject.name}", surface.gameObject);
                respawnCarAtLastCheckpoint();
            }
        }
    }

    public void respawnCarAtLastCheckpoint()
    {
        if (!owner.playerController.hasAuthority)
            return;

        // The cooldown applies only to human-driven cars; AI cars can respawn on every check.
        if (owner.playerController.state.isHuman && !owner.state.forceAIOverride && (Time.time - timeOfLastRespawn < TrailsSettings.raceCarRespawn.minimumTimeBetweenPlayerRespawns))
            return;

        var useSegment = owner.progress.currentTrackSegment;
        timeOfLastRespawn = Time.time;

        if (owner.progress.currentTrackSegment == TrackContainer.instance.startingGridAnchorSegment)
        {
            // The grid anchor segment is swapped for its first forward segment.
            useSegment = TrackContainer.instance.startingGridAnchorSegment.primaryForwards[0];
        }

        // Maps an offset of -1..1 to a lerp factor of 0..1. For example, -1 gives the left
        // boundary, 0 the midpoint, and 0.5 gives t = 0.75.
        float t = (useSegment.horizontalRespawnOffset + 1) * 0.5f;
        var position = Vector3.zero;
        if (!RaceController.instance.state.isReverseModeEnabled)
        {                
            position = Vector3.Lerp(useSegment.leftBoundary, useSegment.rightBoundary, t);
        }
        else
        {                
            // In reverse mode the boundaries swap, so the same offset is measured from the
            // opposite edge.
            position = Vector3.Lerp(useSegment.rightBoundary, useSegment.leftBoundary, t);
        }

        // The car is lifted along the segment's up vector to 1.25 times the hover height.
        transform.position = position + (useSegment.up * TrailsSettings.raceCarMagnetism.hoverHeightAboveTrack * 1.25f);

        owner.rigidbodyRef.rotation = useSegment.rotation;
        owner.ground.ResetGround();

        owner.movement.resetPhysics();

        // Reset other flags for reset position.
        timeWhenFirstNotInRespawnVolume = -1.0f;
        timeWhenGravityWasSwitchedOn = -1.0f;
        owner.painting.isCurrentlyPainting = false;
        owner.rigidbodyRef.useGravity = true;

        // The car has been teleported, so the counter is recounted at the new position rather than
        // left to the enter and exit callbacks.
        CacheStartingRespawnVolumesCount();

        // Listeners run only after the position, physics and timers have all been reset.
        OnDidRespawn.Invoke();
    }
    #endregion
}
