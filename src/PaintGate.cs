/*
 * Turns a gate on the track into a pickup that paints a stretch of spline in the colour of the car
 * that drives through it. On load it reads the race mode to decide whether to take part at all. It
 * then spawns a trigger object from a shared prefab, subscribes to every current car's
 * lap-finished event and can start a respawn poller. A car touching the trigger reaches
 * triggerSwitch, which allocates BrushAllowance brushes and starts PaintRoutine; that coroutine
 * walks the cached spline arrays frame by frame and returns the brushes when it runs past the end.
 * The counter field links the two coroutines: PaintRoutine sets it to -1 when it finishes, and
 * CheckForRespawn reads that as "drawing done". The final-lap flag and the highest recorded lap
 * are static, so every gate shares them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FluffyUnderware.Curvy;

[AddComponentMenu("PaintGate")]
public class PaintGate : MonoBehaviour, ILoadingEvents
{    
    [ReadOnly] public bool hasDetectedTrack;
    public LayerMask layerMask;

    [ReadOnly] public CurvySpline spline;
    [ReadOnly] public int splineCacheSize;
    /// <summary>
    /// The position, texcoord and surface arrays are parallel, read at the same index. PaintRoutine
    /// clamps its step to splineCacheSize - 1 and indexes all three arrays with the result, so each
    /// must be at least that long.
    /// </summary>
    [ReadOnly] public Vector3[] splinePositionCache;
    [ReadOnly] public Vector2[] splineTexcoordCache;
    public MeshRenderer[] splineSurfaceCache;

    [ReadOnly] public PaintGateTrigger trigger;
    /// <summary>
    /// Under the ActivatingPerLap layout a negative value keeps the gate off for the whole race. A
    /// value of 0 makes it available from the start, and a positive value switches it on when the
    /// leading lap count reaches it.
    /// </summary>
    [Tooltip("Set to -1 to only activate in GateChase mode")] public int lapToActivateOn;
    [System.NonSerialized] public bool isAvailable;
    [ReadOnly] public Quaternion initialSwitchRotationForwards;
    [ReadOnly] public Quaternion initialSwitchRotationReverse;
    /// <summary>
    /// Number of brushes taken from the painter manager on each activation; PaintRoutine spreads
    /// them evenly over each stretch it advances.
    /// </summary>
    public int BrushAllowance = 5;
    private List<TrackCaptureBrush> activeBrushes = new List<TrackCaptureBrush>();
    /// <summary>
    /// Static, so once any car triggers the final-lap rule every gate stops accepting triggers;
    /// OnLoaded clears it.
    /// </summary>
    public static bool isDisabledDueToFinalLap{get; private set;}
    private int counter;
    public float timeOfLastTrigger {get; private set;}
    /// <summary>
    /// True while within paintGateRespawnTime of the last trigger, e.g. with 5 seconds and a
    /// trigger at 10, it is true at 13 and false at 15. A timeOfLastTrigger of 0, as set in
    /// OnLoaded, means the gate has not been triggered.
    /// </summary>
    private bool isCurrentlyRespawning => timeOfLastTrigger > 0 && (Time.time - timeOfLastTrigger) < TrailsSettings.interactiveTrackElement.paintGateRespawnTime;
    /// <summary>
    /// Also true when there are no active brushes. PaintRoutine moves the brushes only when this is
    /// true, so after it clears every dirty flag it waits until each brush has been marked dirty
    /// again.
    /// </summary>
    private bool AllBrushesAreDirty {
        get {
            bool allBrushesDirty = true;
            for(int i = 0; i < activeBrushes.Count; i += 1) {
                if(!activeBrushes[i].dirty) {
                    allBrushesDirty = false;
                }
            }
            return allBrushesDirty;
        }
    }
    private bool isReversed;
    /// <summary>
    /// Highest lap number recorded by any car, shared by all gates so per-lap activation follows
    /// the leading car.
    /// </summary>
    private static int highestRecordedLap = 0;

    private void Awake() 
    {
        // The animator parameter hash is static and computed only by the first gate to wake.
        if(isDisabledHash == 0) {
            isDisabledHash = Animator.StringToHash("isDisabled");
        }
    }

    public void OnLoaded()
    {
        PaintGateLayout modeGateSettings = RaceController.instance.state.raceMode.paintGateLayout;
        bool shouldBeDisabled = false;
        // Only AllForewarnedButUnavailable, and ActivatingPerLap with a negative lapToActivateOn,
        // disable the gate; any other layout leaves shouldBeDisabled false.
        switch(modeGateSettings) {
            case PaintGateLayout.AllForewarnedButUnavailable:
                shouldBeDisabled = true;
            break;
            case PaintGateLayout.ActivatingPerLap:
                shouldBeDisabled = lapToActivateOn < 0;
            break;
        }
        // Early out if we aren't activating this paint gate for this race mode.
        if(shouldBeDisabled) {
            return;
        }
        isReversed = RaceController.instance.state.isReverseModeEnabled;
        GameObject triggerGO = TrailsSettings.interactiveTrackElement.switchTriggerPrefab.gameObject;
        bool isActiveState = triggerGO.gameObject.activeSelf;
        // To allow for easier configuration when we change this, we only actually care about the PaintGateTrigger component when constructing a gate.
        triggerGO.gameObject.SetActive(false);
        GameObject instantiateTriggerGO = Instantiate(triggerGO.gameObject);
        triggerGO.gameObject.SetActive(isActiveState);
        instantiateTriggerGO.name = this.gameObject.name + "_Trigger";
        this.trigger = instantiateTriggerGO.GetComponent<PaintGateTrigger>();
        trigger.parentPaintGate = this;
        trigger.transform.SetParent(this.transform);
        // Forward races place the trigger on the first cached spline point and reverse races on
        // the last, e.g. index 49 for 50 points.
        int positionIndex = !isReversed ? 0 : (splinePositionCache.Length -1);
        Quaternion initialRotation = !isReversed ? initialSwitchRotationForwards : initialSwitchRotationReverse;
        trigger.transform.SetPositionAndRotation(splinePositionCache[positionIndex], initialRotation);
        trigger.gameObject.layer = LayerMask.NameToLayer("TrackInteractiveElement");
        updateFromSettings();
        // Subscription needs to happen before we allow for a respawn coroutine to activate.
        for(int i= 0; i< RaceCarService.Instance.raceCars.Count; i++) {
            RaceCar raceCar = RaceCarService.Instance.raceCars[i];
            raceCar.playerController.state.OnLapFinished.AddListener(raceCarDidFinishLap);
        }
        if(!TrailsSettings.interactiveTrackElement.paintGatesShouldNeverRespawn) {
            StartCoroutine(CheckForRespawn());
        }
        // Each gate resets the shared race state when it loads, so these values start fresh for
        // every race.
        isDisabledDueToFinalLap = false;
        timeOfLastTrigger = 0;
        highestRecordedLap = 0;
        // Available immediately when lapToActivateOn is 0 or the layout activates all gates at the
        // start. The trigger object is activated before its collider and animator are set.
        bool startAvailable = lapToActivateOn == 0 || modeGateSettings == PaintGateLayout.AllActivatedAtStart;
        instantiateTriggerGO.SetActive(true);
        toggleSwitchAvailability(startAvailable);
    }

    public void OnUnload()
    {
        if(trigger) {
            Destroy(trigger.gameObject);
            trigger = null;
        }
        if(RaceCarService.Instance) {
            for(int i = 0; i < RaceCarService.Instance.raceCars.Count; i +=1) {
                RaceCar raceCar = RaceCarService.Instance.raceCars[i];
                raceCar.playerController.state.OnLapFinished.RemoveListener(raceCarDidFinishLap);
            }
        }
    }

    private void updateFromSettings() {
        if(trigger) {
            float scale = TrailsSettings.interactiveTrackElement.paintGateScale;
            trigger.transform.localScale = new Vector3(scale, scale, scale);
        }
    }

    private void raceCarDidFinishLap(RaceCar raceCar) {
        // highestRecordedLap only grows, following whichever car has recorded the most laps.
        int lap = raceCar.playerController.state.highestLapNumRecorded;
        if(lap > highestRecordedLap) {
            highestRecordedLap = lap;
        }
        if(TrailsSettings.game.disablePaintingOnFinalLap) {
            if(!isDisabledDueToFinalLap) {
                // Once true it stays true for the race. For example, with numOfLaps 3 it becomes
                // true when a finishing car's currentLapNum is 2 or more, unless the race is
                // infinite.
                isDisabledDueToFinalLap = raceCar.playerController.state.currentLapNum >= RaceController.instance.state.numOfLaps-1 && !RaceController.instance.state.isInfiniteRace;
            }
        }
        if(isDisabledDueToFinalLap && isAvailable) {
            toggleSwitchAvailability(false);
        }else{
            PaintGateLayout modeGateSettings = RaceController.instance.state.raceMode.paintGateLayout;
            switch(modeGateSettings) {
                case PaintGateLayout.ActivatingPerLap:
                    // Switches on only when the leading lap equals lapToActivateOn, e.g. a gate
                    // set to 2 turns on when any car first records lap 2.
                    if(highestRecordedLap == lapToActivateOn && !isAvailable) {
                        toggleSwitchAvailability(true);
                    }
                    break;
            }
        }
    }

    public static int isDisabledHash = 0;

    /// <summary>
    /// Requests to turn on are dropped during the respawn window or after the final-lap disable,
    /// while requests to turn off always apply. When turned on, the gate resets the beam to white
    /// and plays the respawn effect; the animator's isDisabled bool always mirrors the result.
    /// </summary>
    public void toggleSwitchAvailability(bool available){
        if(available) {
            if(isCurrentlyRespawning || isDisabledDueToFinalLap) {
                return;
            }
        }
        isAvailable = available;
        trigger.triggerCollider.enabled = available;
        if(available) {
            trigger.beam.material.SetColor("_TintColor", Color.white);
            Effect.PlayOneShot(TrailsSettings.interactiveTrackElement.paintGateRespawnEffect);
        }
        trigger.animator.SetBool(isDisabledHash, !available);
    }

    public void triggerSwitch(RaceCar triggerCar)
    {
        // OnTriggerStay calls this every physics step while a car is inside, and isAvailable,
        // cleared below on success, stops repeat activations.
        if(!GlobalGameState.IsInAnyRacingState || !isAvailable || isDisabledDueToFinalLap || isCurrentlyRespawning) {
            return;
        }
        // When the setting is on, a car that is already painting cannot take the gate.
        bool shouldNotTriggerDueToPainting = TrailsSettings.interactiveTrackElement.paintGateMustNotBePainting && triggerCar.painting.isCurrentlyPainting;
        if(isDisabledDueToFinalLap || shouldNotTriggerDueToPainting) {
            return;
        }
        // The time is recorded before availability is switched off, so the respawn window starts
        // from this trigger.
        timeOfLastTrigger = Time.time;
        toggleSwitchAvailability(false);
        TeamSettings ts = RaceController.instance.getTeamSettingsForTeamIndex(triggerCar.playerController.state.teamIndex);
        trigger.beam.material.SetColor("_TintColor", ts.uiColour);
        // The starting index is 0 going forward and the last texcoord index in reverse.
        int startingSplineTexcoord =  !isReversed ? 0 : splineTexcoordCache.Length - 1;
        // Every brush starts on the gate's first spline point in the direction of travel, and
        // PaintRoutine fans them out from there.
        for(int i= 0; i< BrushAllowance; i++) {
            TrackCaptureBrush brush = TrackContainer.instance.painterManager.AllocateBrush();
            {
                brush.radius = TrailsSettings.raceCarPainting.trailRadius;
                brush.team = triggerCar.playerController.state.teamIndex;
                brush.type = TrackCaptureType.Captured;
                brush.dirty = false;
                brush.texcoord = splineTexcoordCache[startingSplineTexcoord];
                brush.prevPaintingPosition = splinePositionCache[startingSplineTexcoord];
                brush.currPaintingPosition = splinePositionCache[startingSplineTexcoord];
                brush.cachedSurfaceMesh = splineSurfaceCache[startingSplineTexcoord];
                brush.bounds = new Bounds(brush.currPaintingPosition, Vector3.one * brush.radius);
            }
            activeBrushes.Add(brush);
        }
        StartCoroutine(PaintRoutine());
        triggerCar.playerController.state.numOfActivatedPaintGates+=1;
        Effect.PlayOneShot(TrailsSettings.interactiveTrackElement.paintGateActivatedEffect);
        OnPaintGateActivated.Invoke(this, triggerCar);
    }
    [System.Serializable] 
    public class UnityEventWithPaintGateAndRaceCar : UnityEvent <PaintGate, RaceCar>{}
    /// <summary>
    /// A single static event shared by all gates; listeners receive the gate and the car that
    /// activated it.
    /// </summary>
    public static UnityEventWithPaintGateAndRaceCar OnPaintGateActivated = new UnityEventWithPaintGateAndRaceCar();

    public void handleCollision(Collider other) {
        if(!GlobalGameState.IsInAnyRacingState) {
            return;
        }
        if(other.gameObject.layer == LayerMask.NameToLayer("RaceCar")) {
            RaceCar tmpcar = other.transform.GetComponentInParent<RaceCar>();
            triggerSwitch(tmpcar);
        }
    }

    /// <summary>
    /// Hands each active brush back to the painter manager and empties the list, so the next
    /// activation starts with none.
    /// </summary>
    private void ClearActiveBrushes() {
        for (int i = 0; i < activeBrushes.Count; i += 1) {
            TrackContainer.instance.painterManager.ClearBrush(activeBrushes[i]);
        }
        activeBrushes.Clear();
    }

    /// <summary>
    /// Advances a shared position along the spline while the brushes lag one step behind it. The
    /// step per move is paintGatePaintDrawSpeed scaled by 60 over the measured frame rate and
    /// truncated to an int. For example, a speed of 4 gives 8 samples at 30 fps, 4 at 60 fps and 2
    /// at 90 fps.
    /// </summary>
    private IEnumerator PaintRoutine(){
        counter = 0;
        float expectedFrameRate = 60;
        float actualFrameRate = 1/Time.unscaledDeltaTime;
        while(counter >= 0) {
            if(AllBrushesAreDirty) {
                // In reverse the index is mirrored, e.g. with 100 samples, counter 0 maps to index
                // 99.
                int initBrushSplineIndex = !isReversed ? (counter) : (splineTexcoordCache.Length - counter - 1);
            
                int targetCounter = counter + (int)((float)TrailsSettings.interactiveTrackElement.paintGatePaintDrawSpeed * (expectedFrameRate/actualFrameRate));
                // Clamping keeps the brushes on the last valid sample even when targetCounter runs
                // past the end.
                int clampCounter = Mathf.Clamp(targetCounter, 0, splineCacheSize-1);

                int targetBrushSplineIndex = !isReversed ? (clampCounter) : (splineTexcoordCache.Length - clampCounter - 1);

                for(int i= 0; i < activeBrushes.Count; i += 1)
                { 
                    TrackCaptureBrush brush = activeBrushes[i];
                    int indexRange = targetBrushSplineIndex - initBrushSplineIndex;
                    // Brush i sits i/Count of the way through the stretch. For example, 5 brushes
                    // over a range of 10 land at offsets 0, 2, 4, 6 and 8, so no brush reaches the
                    // target until the next step.
                    int targetIndex = initBrushSplineIndex + Mathf.RoundToInt(((float)i/(float)(activeBrushes.Count))*indexRange);
                    // Clearing dirty makes AllBrushesAreDirty false, so the routine pauses here
                    // until every brush has been marked dirty again.
                    brush.dirty = false;
                    brush.texcoord = splineTexcoordCache[targetIndex];
                    brush.prevPaintingPosition = brush.currPaintingPosition;
                    brush.currPaintingPosition = splinePositionCache[targetIndex];
                    brush.cachedSurfaceMesh = splineSurfaceCache[targetIndex];
                    brush.bounds = new Bounds(brush.currPaintingPosition, Vector3.one * brush.radius);
                }
                // The frame rate is sampled again here for the next step, so each step adapts to
                // the most recent frame time.
                actualFrameRate = 1/Time.unscaledDeltaTime;
                // Steps counter up to targetCounter one at a time and sets it to -1 once it
                // reaches the number of cached positions. That ends the outer loop and signals
                // CheckForRespawn.
                while(counter < targetCounter) {
                    if((counter +=1 ) >= splinePositionCache.Length) {
                        counter = -1; // terminate on next loop.
                        break; // be sure to terminate the routine so we don't go out of bounds.
                    }
                }
            }
            yield return null;
        }
        // Runs only after counter becomes -1, so the brushes stay allocated for the whole stroke.
        ClearActiveBrushes();
    }

    private IEnumerator CheckForRespawn() {
        // The poll interval is drawn once per gate, between 1 and 2 seconds.
        WaitForSeconds waitTimer = new WaitForSeconds(1 + Random.Range(0,1.0f));
        while(true) {
            // A gate that has never been triggered keeps counter at 0, so this poller does not
            // enable it; OnLoaded and the lap events handle that case.
            bool didFinishDrawing = counter < 0;
            if(!isAvailable && !isDisabledDueToFinalLap && didFinishDrawing && !TrailsSettings.interactiveTrackElement.paintGatesShouldNeverRespawn && !isCurrentlyRespawning) {
                toggleSwitchAvailability(true);
            }
            yield return waitTimer;
        }
    }
}
