/*
 * Each fixed step RaceCarServiceFixedUpdate casts a ray down the car's up axis onto the
 * TrackSurface layer. A miss marks the car airborne and clears the trail values; a hit records the
 * distance, normal, surface type, mesh and texture coordinate, then sampleTrail has the hex
 * section count each team's paint within the boost radius of that point and sets which trail the
 * car rides. The static collider to renderer cache is shared by every car.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
///     Probes the track surface under the car each fixed step: the distance and normal of the ground, the kind of
///     surface, and how much of the paint under the car belongs to the car's team or to an enemy team.
/// </summary>
[DisallowMultipleComponent]
[AddComponentMenu("")]
public class RaceCarGroundPlane : RaceCarBehaviour
{
    #region Fields
    [Tooltip("Where the car's paint comes from. Defaults to the car itself")]
    public Transform SourcePaint;

    [System.NonSerialized] public bool grounded;
    [System.NonSerialized] public bool groundedOffroad;
    [System.NonSerialized] public bool airbourne = true;

    /// <summary>
    /// After any sample or reset exactly one of these three is true.
    /// </summary>
    [System.NonSerialized] public bool isRidingFriendlyTrail;
    [System.NonSerialized] public bool isRidingEnemyTrail;
    [System.NonSerialized] public bool isNotRidingTrail = true;

    [System.NonSerialized] public Vector3 groundNormal = Vector3.up;
    /// <summary>
    /// Eased towards groundNormal each fixed step by filterGroundNormal.
    /// </summary>
    [System.NonSerialized] public Vector3 groundNormalFiltered = Vector3.up;
    /// <summary>
    /// Capped at hoverHeightAboveTrackMaxLimit; a miss leaves the last value in place.
    /// </summary>
    [System.NonSerialized] public float groundDistance;
    [System.NonSerialized] public TrackSurfaceType groundSurfaceType = TrackSurfaceType.Unknown;
    [System.NonSerialized] public MeshRenderer groundSurfaceMesh;
    [System.NonSerialized] public Vector2 groundSurfaceTextureCoord;

    [System.NonSerialized] public float groundTeamPercent;
    [System.NonSerialized] public float groundEnemyPercent;
    /// <summary>
    /// -1 when no enemy team is dominant.
    /// </summary>
    [System.NonSerialized] public int groundEnemyTeam = -1;

    /// <summary>
    /// One accumulator per team, replaced on every sample so no counts carry over.
    /// </summary>
    private TrackSurfaceAccum[] trackSurfaceAccum;

    private static Dictionary<Collider, MeshRenderer> cachedMeshContacts = new Dictionary<Collider, MeshRenderer>();
    #endregion
    #region Functions
    /// <summary>
    ///     The mesh renderer that shows the surface of a track collider (null if the collider has none).
    /// </summary>
    public static MeshRenderer GetCachedMeshContact(Collider collider)
    {
        if (collider == null)
        {
            return null;
        }

        MeshRenderer meshRenderer;
        // A cached renderer is reused unless it was destroyed; a cached null also leads to a new
        // lookup.
        if (cachedMeshContacts.TryGetValue(collider, out meshRenderer) && meshRenderer != null)
        {
            return meshRenderer;
        }

        // Searches the collider's object and its active children.
        meshRenderer = collider.GetComponentInChildren<MeshRenderer>();
        cachedMeshContacts[collider] = meshRenderer;
        return meshRenderer;
    }

    void Awake()
    {
        if (SourcePaint == null)
        {
            SourcePaint = transform;
        }
    }

    public void ResetGround()
    {
        grounded = false;
        groundedOffroad = false;
        airbourne = true;

        // Both normals restart at the car's up, so the filter starts from its current orientation.
        groundNormal = groundNormalFiltered = transform.up;
        groundDistance = 0.0f;
        groundSurfaceType = TrackSurfaceType.Unknown;
        groundSurfaceMesh = null;
        groundSurfaceTextureCoord = Vector2.zero;

        resetTrail();
    }

    void resetTrail()
    {
        groundTeamPercent = 0.0f;
        groundEnemyPercent = 0.0f;
        groundEnemyTeam = -1;

        isRidingFriendlyTrail = false;
        isRidingEnemyTrail = false;
        isNotRidingTrail = true;
    }

    public void RaceCarServiceFixedUpdate()
    {
        RaceCarMagnetismSettings magnetismSettings = TrailsSettings.raceCarMagnetism;
        int trackLayerMask = 1 << LayerMask.NameToLayer("TrackSurface");

        RaycastHit hit;
        // The ray starts at the car's origin and reaches magnetiseHeightAboveTrack; trigger
        // colliders are ignored.
        bool isTrackBelow = Physics.Raycast(transform.position, -transform.up, out hit, magnetismSettings.magnetiseHeightAboveTrack, trackLayerMask, QueryTriggerInteraction.Ignore);

        if (!isTrackBelow || hit.collider == null)
        {
            grounded = false;
            groundedOffroad = false;
            airbourne = true;
            groundSurfaceType = TrackSurfaceType.Unknown;
            groundSurfaceMesh = null;
            resetTrail();
            // While airborne the filtered normal keeps easing towards the last ground normal.
            filterGroundNormal();
            return;
        }

        grounded = true;
        airbourne = false;
        // A hit at 3.2 with a limit of 2.5 stores 2.5.
        groundDistance = Mathf.Min(hit.distance, magnetismSettings.hoverHeightAboveTrackMaxLimit);
        groundNormal = hit.interpolatedNormal();
        filterGroundNormal();

        groundSurfaceType = TrackSurfaceHexSection.GetCachedColliderTrackSurfaceType(hit.collider);
        groundedOffroad = groundSurfaceType == TrackSurfaceType.Offroad;
        groundSurfaceMesh = GetCachedMeshContact(hit.collider);
        // Unity gives a real texture coordinate only for MeshCollider hits, and zero otherwise.
        groundSurfaceTextureCoord = hit.textureCoord;

        sampleTrail();
    }

    void filterGroundNormal()
    {
        float filterTime = Mathf.Max(TrailsSettings.raceCarMovement.groundNormalFiltering, Time.fixedDeltaTime);
        // The step fraction is fixedDeltaTime over the filter time: a 0.02 s step with 0.1 s
        // filtering moves a fifth of the way; filtering below one step snaps at once.
        groundNormalFiltered = Vector3.Lerp(groundNormalFiltered, groundNormal, Time.fixedDeltaTime / filterTime).normalized;
    }

    void sampleTrail()
    {
        TrackSurfaceHexSection section = groundSurfaceMesh != null ? groundSurfaceMesh.GetComponentInParent<TrackSurfaceHexSection>() : null;
        if (groundSurfaceType != TrackSurfaceType.Paintable || section == null || section.capturedTeamCaches == null
            || RaceController.instance == null || owner.playerController == null
            // Loading to the next race, the race state already counts that race's teams while this track holds the last one's paint
            || GlobalGameState.IsInAnyLoadingState)
        {
            resetTrail();
            return;
        }

        int numOfTeams = RaceController.instance.state.raceMode.numOfTeams;
        // Resized only when the race's team count changes.
        if (trackSurfaceAccum == null || trackSurfaceAccum.Length != numOfTeams)
        {
            trackSurfaceAccum = new TrackSurfaceAccum[numOfTeams];
        }
        for (int i = 0; i < trackSurfaceAccum.Length; i++)
        {
            trackSurfaceAccum[i] = new TrackSurfaceAccum();
        }

        int teamIndex = owner.playerController.state.teamIndex;
        int totalPixelsSearched;
        int totalTeamIndexesFound;
        // Fills the per-team counts for the texels within the boost radius of the texture
        // coordinate and returns how many were searched.
        section.updateTrackSurfaceAccumOnTrackSurface(trackSurfaceAccum, out totalPixelsSearched, out totalTeamIndexesFound,
            groundSurfaceTextureCoord, TrailsSettings.raceCarBoost.boostRadius, owner.playerController.state.playerGUID, Time.time, 1.0f);

        // No texels searched means no trail.
        if (totalPixelsSearched <= 0)
        {
            resetTrail();
            return;
        }

        groundTeamPercent = section.getFriendlyTeamPercentOnTrackSurface(trackSurfaceAccum, teamIndex, totalPixelsSearched);
        groundEnemyPercent = section.getEnemyTeamPercentOnTrackSurface(trackSurfaceAccum, teamIndex, totalPixelsSearched);
        groundEnemyTeam = section.getDominantEnemyIndexOnTrackSurface(trackSurfaceAccum, teamIndex);

        float minPaintedPercentage = TrailsSettings.raceCarBoost.minPaintedPercentageBeforeBoostRadiusIsActive;
        // Friendly needs the minimum share and wins ties: with a 0.3 minimum, 0.4 friendly against
        // 0.4 enemy rides the friendly trail.
        isRidingFriendlyTrail = groundTeamPercent >= minPaintedPercentage && groundTeamPercent >= groundEnemyPercent;
        // An enemy trail also needs a dominant enemy team index.
        isRidingEnemyTrail = !isRidingFriendlyTrail && groundEnemyPercent >= minPaintedPercentage && groundEnemyTeam >= 0;
        isNotRidingTrail = !isRidingFriendlyTrail && !isRidingEnemyTrail;
    }
    #endregion
}
