/*
 * A pooled projectile fired from a race car that slides along the track surface, painting it in
 * the owner's team colour and staggering enemy cars it touches. The static factory methods
 * reactivate an inactive pooled puck or instantiate a new one from the prefab, then run a setup
 * routine that colours, scales and places it and allocates brushes from the track painter manager.
 * Each frame Update checks for expiry by time or distance, moves the puck forward and snaps it to
 * the ground found by a downward raycast. It then samples points along that frame's path to give
 * each dirty brush a new paint position. killMe hands the brushes back to the painter manager and
 * deactivates the object so the factories can reuse it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PaintPuck : MonoBehaviour
{
    [ReadOnly]
    public RaceCar owner;

    public Transform[] raycasters;

    [ReadOnly]
    public CapsuleCollider puckCollider;

    public List<TrackCaptureBrush> activeBrushes = new List<TrackCaptureBrush>();

    /// <summary>
    /// True only when every brush has its dirty flag set; the loop does not stop early, and an
    /// empty brush list yields true.
    /// </summary>
    private bool AllBrushesAreDirty
    {
        get
        {
            bool result = true;
            for (int i = 0; i < activeBrushes.Count; i++)
            {
                if (!activeBrushes[i].dirty)
                {
                    result = false;
                }
            }
            return result;
        }
    }
    
    /// <summary>
    /// Forward speed in world units per second, fixed at setup as the owner's speed plus
    /// puckMovementSpeed.
    /// </summary>
    private float velocity;
    /// <summary>
    /// Time.time at setup, compared against the scaled lifetime when expiry uses FixedTime.
    /// </summary>
    private float fireTime;
    /// <summary>
    /// Clamped to 0..1 at setup and used to scale both the lifetime and the maximum travel
    /// distance.
    /// </summary>
    private float puckPower;
    /// <summary>
    /// Position at setup, compared against the scaled maximum distance when expiry uses
    /// FixedDistance.
    /// </summary>
    private Vector3 startPosition;
    
    #region ManualCacheManagement
    /// <summary> Every PaintPuck created through the helper methods is added to this list </summary>
    public static List<PaintPuck> puckCache { get; private set; }

    private void Awake()
    {
    }

    /// <summary> Helper method for grabbing an existing inactive puck, or instantiating a new one </summary>
    public static PaintPuck addNewPuck(RaceCar owner, bool firingBackwards = false, float startingPuckPower = 1f)
    {
        // The list is created lazily and keeps its pucks until clearCache empties it.
        if (puckCache == null)
        {
            puckCache = new List<PaintPuck>();
        }
        
        // Reuse scan: the first cached puck that is inactive in the hierarchy is reactivated and
        // reconfigured. Owner is assigned before setup because setup reads the owner's team,
        // transform and rigidbody.
        for (int ii = 0; ii < puckCache.Count; ii++)
        {
            if (puckCache[ii].gameObject.activeInHierarchy == false)
            {
                puckCache[ii].gameObject.SetActive(true);
                puckCache[ii].owner = owner;
                puckCache[ii].doSetup(firingBackwards, startingPuckPower);

                return puckCache[ii];
            }
        }

        // disable main asset to prevent awake/start functions being called
        var assetGO = TrailsSettings.raceCarPainting.puckPrefab.gameObject;
        assetGO.SetActive(false);

        GameObject obj = Instantiate<GameObject>(assetGO);
        
        // enable asset again in case we need to it in future
        assetGO.SetActive(true);

        // The clone has a PaintPuck component because it is copied from the puck prefab.
        PaintPuck puck = obj.GetComponent<PaintPuck>();

        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(obj, (LoadingController.dynamicObjectsScene));

        puck.owner = owner;
        puck.doSetup(firingBackwards, startingPuckPower);

        // Adding the new puck to the cache lets later calls reuse it after killMe deactivates it.
        puckCache.Add(puck);

        // The clone is enabled only after owner, position and brushes are configured, so it first
        // becomes active fully set up.
        obj.SetActive(true);
        return puck;
    }

    /// <summary>
    /// Same pooling flow as addNewPuck, but the caller supplies the start position, rotation and
    /// base speed instead of reading them from the owner's transform and rigidbody.
    /// </summary>
    public static PaintPuck addNewPaintPuckAtPosition(RaceCar owner, float startingPuckPower, Vector3 origin, Quaternion rotation, float ownerSpeed, bool firingBackwards = false)
    {
        if (puckCache == null)
        {
            puckCache = new List<PaintPuck>();
        }
        
        for (int ii = 0; ii < puckCache.Count; ii++)
        {
            if (puckCache[ii].gameObject.activeInHierarchy == false)
            {
                puckCache[ii].gameObject.SetActive(true);
                puckCache[ii].owner = owner;
                puckCache[ii].doManualSetup(firingBackwards, startingPuckPower, origin, rotation, ownerSpeed);

                return puckCache[ii];
            }
        }

        // disable main asset to prevent awake/start functions being called
        var assetGO = TrailsSettings.raceCarPainting.puckPrefab.gameObject;
        assetGO.SetActive(false);

        GameObject obj = Instantiate<GameObject>(assetGO);
        
        // enable asset again in case we need to it in future
        assetGO.SetActive(true);

        PaintPuck puck = obj.GetComponent<PaintPuck>();

        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(obj, (LoadingController.dynamicObjectsScene));

        puck.owner = owner;
        puck.doManualSetup(firingBackwards, startingPuckPower, origin, rotation, ownerSpeed);

        puckCache.Add(puck);

        obj.SetActive(true);

        return puck;
    }

    public static void clearCache()
    {
        // Some things in the cache won't necessarily be destroyed / GC'd (they seem to persist?) so we need to clear them here.
        if (puckCache != null)
        {
            // Only the references are dropped; any pooled puck objects still in the scene are not
            // destroyed here.
            puckCache.Clear();
        }
    }
    #endregion
    
    #region PuckControl
    private void doSetup(bool isFiringBackwards, float startingPuckPower)
    {
        // Reading .material gives this renderer its own material instance, so setting one puck's
        // team colour does not recolour other pucks.
        Material mat = GetComponent<MeshRenderer>().material;
        TeamSettings settings = RaceController.instance.getTeamSettingsForTeamIndex(owner.playerController.state.teamIndex);
        
        Color emissionColor = settings.trackColour;
        // The emission uses the team colour unchanged, while the base colour gets puckAlpha as its
        // alpha.
        mat.SetColor("_EmissionColor", emissionColor);
        emissionColor.a = TrailsSettings.raceCarPainting.puckAlpha;
        mat.color = emissionColor;

        float height = TrailsSettings.raceCarPainting.puckHeight;
        float radius = TrailsSettings.raceCarPainting.puckRadius;
        // Radius scales the X and Z axes and height scales Y.
        transform.localScale = new Vector3(radius, height, radius);

        transform.position = owner.transform.position;
        // A backwards shot needs both the caller's request and the settings flag; the turn is 180
        // degrees about the car's own up axis.
        if(isFiringBackwards && TrailsSettings.raceCarPainting.puckShootingBackwardsEnabled){
            transform.rotation = owner.transform.rotation * Quaternion.AngleAxis(180, Vector3.up);
        } else {
            transform.rotation = owner.transform.rotation;
        }
        
        gameObject.name = "PaintPuck_" + owner.name;

        // Brushes are allocated only when painting is on, puckPainterAllowance of them. Each
        // starts with zero radius and matching previous and current positions, so its first
        // segment has no length.
        if(TrailsSettings.raceCarPainting.puckShouldPaintTrack)
        {
            // Setup our default "brushes"
            for (int ii = 0; ii < TrailsSettings.raceCarPainting.puckPainterAllowance; ii++)
            {
                TrackCaptureBrush brush = TrackContainer.instance.painterManager.AllocateBrush();
                brush.team = owner.playerController.state.teamIndex;
                brush.type = TrackCaptureType.Captured;
                brush.radius = 0;
                brush.currPaintingPosition = transform.position;
                brush.prevPaintingPosition = brush.currPaintingPosition;
                activeBrushes.Add(brush);
            }
        }

        // This pass sets the paint radius on every allocated brush. Its enabled flag also follows
        // the paint setting.
        for(int ii=0; ii < activeBrushes.Count; ii++)
        {
            TrackCaptureBrush brush = activeBrushes[ii];
            brush.radius = TrailsSettings.raceCarPainting.puckPaintRadius;

            brush.enabled = TrailsSettings.raceCarPainting.puckShouldPaintTrack;
        }

        // Example: a car moving at 30 units/s with puckMovementSpeed 20 fires a puck at 50
        // units/s.
        velocity = owner.rigidbodyRef.velocity.magnitude + TrailsSettings.raceCarPainting.puckMovementSpeed;
        puckCollider.radius = TrailsSettings.raceCarPainting.puckCollisionRadius;
        fireTime = Time.time;
        startPosition = transform.position;
        // A power of 1.5 clamps to 1, so the puck never outlives puckLifetime or travels past
        // puckMaxDistance.
        puckPower = Mathf.Clamp01(startingPuckPower);
    }
    
    /// <summary>
    /// Identical to doSetup except that position, rotation and base speed come from the parameters
    /// rather than from the owner.
    /// </summary>
    private void doManualSetup(bool isFiringBackwards, float startingPuckPower, Vector3 origin, Quaternion rotation, float ownerSpeed)
    {
        Material mat = GetComponent<MeshRenderer>().material;
        TeamSettings settings = RaceController.instance.getTeamSettingsForTeamIndex(owner.playerController.state.teamIndex);
        
        Color emissionColor = settings.trackColour;
        mat.SetColor("_EmissionColor", emissionColor);
        emissionColor.a = TrailsSettings.raceCarPainting.puckAlpha;
        mat.color = emissionColor;

        float height = TrailsSettings.raceCarPainting.puckHeight;
        float radius = TrailsSettings.raceCarPainting.puckRadius;
        transform.localScale = new Vector3(radius, height, radius);

        transform.position = origin;
        if(isFiringBackwards && TrailsSettings.raceCarPainting.puckShootingBackwardsEnabled){
            transform.rotation = rotation * Quaternion.AngleAxis(180, Vector3.up);
        } else {
            transform.rotation = rotation;
        }
        
        gameObject.name = "PaintPuck_" + owner.name;

        if(TrailsSettings.raceCarPainting.puckShouldPaintTrack)
        {
            // Setup our default "brushes"
            for (int ii = 0; ii < TrailsSettings.raceCarPainting.puckPainterAllowance; ii++)
            {
                TrackCaptureBrush brush = TrackContainer.instance.painterManager.AllocateBrush();
                brush.team = owner.playerController.state.teamIndex;
                brush.type = TrackCaptureType.Captured;
                brush.radius = 0;
                brush.currPaintingPosition = transform.position;
                brush.prevPaintingPosition = brush.currPaintingPosition;
                activeBrushes.Add(brush);
            }
        }

        for(int ii=0; ii < activeBrushes.Count; ii++)
        {
            TrackCaptureBrush brush = activeBrushes[ii];
            brush.radius = TrailsSettings.raceCarPainting.puckPaintRadius;

            brush.enabled = TrailsSettings.raceCarPainting.puckShouldPaintTrack;
        }

        velocity = ownerSpeed + TrailsSettings.raceCarPainting.puckMovementSpeed;
        puckCollider.radius = TrailsSettings.raceCarPainting.puckCollisionRadius;
        fireTime = Time.time;

        startPosition = transform.position;
        puckPower = Mathf.Clamp01(startingPuckPower);
    }

    void Update()
    {
        LayerMask mask = TrailsSettings.raceCarPainting.puckLayerMask;

        // Expiration tests
        if(TrailsSettings.raceCarPainting.puckDimensionConstant == DimensionConstant.FixedTime){
            // Example: puckLifetime 3 and puckPower 0.5 expire the puck 1.5 seconds after firing.
            bool hasExpiredTime = (Time.time - fireTime >= (TrailsSettings.raceCarPainting.puckLifetime * puckPower));
            if (hasExpiredTime)
            {
                killMe();
                return;
            }
        } else if(TrailsSettings.raceCarPainting.puckDimensionConstant == DimensionConstant.FixedDistance){
            // Measured as straight-line distance from the start, not the length of the path
            // travelled.
            bool hasExpiredDistance = (Vector3.Distance(transform.position, startPosition) >= (TrailsSettings.raceCarPainting.puckMaxDistance * puckPower));
            if (hasExpiredDistance)
            {
                killMe();
                return;
            }
        }

        // Cast a ray forwards to see if the puck will be hitting stuff
        Vector3 prevPosition = transform.position;

        // Steps along the puck's current forward axis by this frame's travel distance.
        Vector3 movePosition = transform.position + (velocity * Time.deltaTime) * transform.forward;
        Vector3 finalPosition = movePosition;

        // Cast a ray "up" slightly above the puck
        Vector3 origin = movePosition + (transform.up * (TrailsSettings.raceCarPainting.puckHeightAboveGround));
        Vector3 normal = -transform.up;

        RaycastHit hit;
        if (Physics.Raycast(origin, normal, out hit, 100f, mask))
        {
            // The two cross products project the forward direction onto the hit surface's plane,
            // so the puck tilts to follow slopes while keeping its heading.
            Vector3 surfaceRight = Vector3.Cross(hit.normal, transform.forward);
            Vector3 surfaceForward = Vector3.Cross(surfaceRight, hit.normal);
            // The puck hovers puckHeightAboveGround above the hit point along the surface normal.
            finalPosition = hit.point + (hit.normal * (TrailsSettings.raceCarPainting.puckHeightAboveGround));

            transform.rotation = Quaternion.LookRotation(surfaceForward, hit.normal);
            transform.position = finalPosition;

            if(TrailsSettings.raceCarPainting.raycastDebuggingEnabled){
                // @TEST: Draw a debug ball on each point we normal-cast
                var tempGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                tempGO.transform.position = finalPosition;
                tempGO.GetComponent<Renderer>().material.color = Color.blue;
            }
        }
        else
        {
            // With no ground under the stepped position, as when leaving the track edge, the puck
            // is retired at once.
            killMe();
            return;
        }

        // Cast a ray forwards for "subdivision" if we need extra cast-ons
        for (int ii = 0; ii < activeBrushes.Count; ii++)
        {
            TrackCaptureBrush brush = activeBrushes[ii];

            // Split the origin distance between each a coordinate between our start and end position for this frame
            if(brush.dirty){
                // Brush ii samples the fraction ii/count of this frame's path. With 4 brushes
                // these are 0, 0.25, 0.5 and 0.75, so the frame's end point itself is never
                // sampled.
                Vector3 currOrigin = Vector3.Lerp(prevPosition, finalPosition, (float)ii / (float)activeBrushes.Count);

                RaycastHit newHit;
                if (Physics.Raycast(currOrigin + (transform.up * (TrailsSettings.raceCarPainting.puckHeightAboveGround)), normal, out newHit, 100f, mask))
                {
                    if (newHit.collider == null)
                    {
                        // @CRASH PREVENTION: A crash report indicated it's possible to reach this condition.
                        // Even through we check "if (Physics.Raycast" before this, hit.collider can be null apparently if the raycast hits the edge of the collider (!)
                        continue;
                    }

                    // Consistency check:
                    // Don't try and paint track if the objects we are hitting don't have a Mesh Renderer they would apply a raycasthit's texture coord to.
                    MeshRenderer surfaceMesh = newHit.collider.GetComponentInChildren<MeshRenderer>();
                    if (surfaceMesh == null)
                    {
                        continue;
                    }

                    var hitSurfaceType = TrackSurfaceHexSection.GetCachedColliderTrackSurfaceType(newHit.collider);
                    // Only paintable surfaces update the brush; on any other surface it keeps its
                    // old position and stays dirty.
                    if (hitSurfaceType == TrackSurfaceType.Paintable)
                    {
                        // @NOTE: Setting dirty to false will prevent the track from calculating any "Painting" logic for this brush each frame
                        brush.dirty = false;
                        // Shifting the old current position into previous makes the brush paint a
                        // segment from its last sample to the new one.
                        brush.prevPaintingPosition = brush.currPaintingPosition;
                        brush.texcoord = newHit.textureCoord;
                        brush.cachedSurfaceMesh = surfaceMesh;
                        brush.currPaintingPosition = Vector3.Lerp(prevPosition, finalPosition, (float)ii / (float)activeBrushes.Count);
                        // The bounds are centred on the new sample, with every side equal to the
                        // brush radius.
                        brush.bounds = new Bounds(brush.currPaintingPosition, Vector3.one * brush.radius);
                    }
                }

                if (TrailsSettings.raceCarPainting.raycastDebuggingEnabled)
                {
                    // @TEST: Draw a debug ball on each point we normal-cast
                    var tempGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    tempGO.transform.position = brush.currPaintingPosition;
                    tempGO.GetComponent<Renderer>().material.color = Color.Lerp(Color.white, Color.black, (float)ii / (float)activeBrushes.Count);
                }
            }
        }
    }

    /// <summary>
    /// Returns each brush to the painter manager before emptying the list, so the next setup starts
    /// with no brushes. Deactivating marks the puck as free for the factories to reuse.
    /// </summary>
    public void killMe()
    {
        for(int ii=0; ii < activeBrushes.Count; ii++)
        {
            TrackContainer.instance.painterManager.ClearBrush(activeBrushes[ii]);
        }
        
        activeBrushes.Clear();
        gameObject.name = "PaintPuck_Inactive";
        gameObject.SetActive(false);
    }
    #endregion
    
    #region CollisionEffects
    /// <summary>
    /// The firing-car check reads other.transform.parent, so colliders on the RaceCar layer are
    /// expected to have a parent.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // don't react if we've collided with the car that fired us
        if (isActiveAndEnabled && other.gameObject.layer == LayerMask.NameToLayer("RaceCar") && other.transform.parent.gameObject != owner.gameObject)
        {
            RaceCar otherCar = other.transform.GetComponentInParent<RaceCar>();

            int myTeam = owner.playerController.state.teamIndex;
            int otherTeam = otherCar.playerController.state.teamIndex;

            bool isOnDifferentTeams = myTeam != otherTeam;
            // When the defence setting is on, a car that is currently painting is immune to
            // stagger, but its boost can still be drained below.
            bool isPenaltyForPainting = TrailsSettings.raceCarPainting.paintingBackwardsIsDefenceAgainstPucks && otherCar.painting.isCurrentlyPainting;

            // Stagger the hit race car and speed ourselves up
            if(TrailsSettings.raceCarPainting.puckShouldStaggerEnemyCars && isOnDifferentTeams && !isPenaltyForPainting && !otherCar.stagger.isCurrentlyStaggered){
                // These are the firing car's team settings, so the stagger uses the shooter's
                // emission colour.
                TeamSettings otherTeamSettings = RaceController.instance.getTeamSettingsForTeamIndex(owner.playerController.state.teamIndex);
                otherCar.stagger.DoStagger(otherTeamSettings.emissionColour);
                makeImpactShockwave(owner, otherCar);
                
                // Listeners on the firing car receive the car that was hit.
                owner.painting.onDidHitEnemyRaceCarWithPaintPuck.Invoke(otherCar);

				owner.playerController.state.attackCount++;

                // Play SFX and vis effects
                if (isOnDifferentTeams)
                {
                    // Sound plays only for a locally controlled human; the firing car is checked
                    // first, then the car that was hit.
                    if (owner.playerController.state.isHuman && owner.playerController.hasAuthority)
                    {
                        Effect.PlayOneShot(TrailsSettings.raceCarAudio.paintAttackHitOpponent);
                        // The delayed effect runs on RaceController because coroutines on this
                        // puck would stop once killMe deactivates it.
                        RaceController.instance.StartCoroutine(PlayEffectAfterDelay(owner.playerController.state.characterProfile.winningEffect, 1f));
                    }
                    else if (otherCar.playerController.state.isHuman && otherCar.playerController.hasAuthority)
                    {
                        Effect.PlayOneShot(TrailsSettings.raceCarAudio.paintAttackHitPlayer);
                        RaceController.instance.StartCoroutine(PlayEffectAfterDelay(owner.playerController.state.characterProfile.winningEffect, 1f));
                    }
                }
            }

            // Consume the "power" from the other team
            if(TrailsSettings.raceCarPainting.puckShouldDrainEnemyCarsBoostLevel && isOnDifferentTeams){
                // Boost is drained on any enemy contact, even when the stagger conditions above
                // were not met.
                otherCar.boosting.cancelAnyExistingBoostLevel();
            }
        }
    }

    /// <summary>
    /// Waits the given time in scaled seconds, then plays the effect once.
    /// </summary>
    private IEnumerator PlayEffectAfterDelay(EffectConfig effectToPlay, float delay)
    {
        yield return new WaitForSeconds(delay);
        Effect.PlayOneShot(effectToPlay);
    }
    #endregion

    /// <summary>
    /// When shockwaves are enabled, spawns one in the firing car's paint at the struck car's
    /// position, with its radius scaled by the collision multiplier.
    /// </summary>
    private void makeImpactShockwave(RaceCar sourceCar, RaceCar targetCar)
    {
        if (!TrailsSettings.raceCarPainting.shockwaveEnabled)
            return;

        // An explosion in the firing car's paint where the puck hit, which paints the track but leaves the cars alone
        PaintShockwave shockwave = PaintShockwave.addNewShockwave(sourceCar, true, TrailsSettings.raceCarPainting.puckCollisionShockwaveRadiusMultiplier);
        shockwave.transform.position = targetCar.transform.position;
    }
}
