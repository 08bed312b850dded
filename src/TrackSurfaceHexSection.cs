/*
 * Keeps a grid of paint samples for one section of track surface, recording for each sample the
 * owning team, the painter and the time it was painted. It also keeps running per-team tallies
 * that tell the parent manager when they change. OnLoaded must run before anything else: it
 * creates the render target, sizes the tallies from the race's team count, allocates and clears
 * the caches, and pushes hex geometry and global settings into the matching materials. Painting
 * runs drawCircle → traverseDataInsideCircleAndWrite, which maps a mesh UV and world radius into
 * sample space and updates caches and tallies. Detection runs
 * updateTrackSurfaceAccumOnTrackSurface → traverseDataInsideCircleAndCount, which fills a per-team
 * TrackSurfaceAccum array that the percent and dominant-enemy methods then score.
 */
using System;
using System.Collections.Generic;
using Calnelia;
using UnityEngine;

// Represents a (mostly) independent section of the track surface, subdividing into its own hexagons.
[RequireComponent(typeof(TrackSurfaceProperties))]
[ExecuteInEditMode]
[DisallowMultipleComponent]
public class TrackSurfaceHexSection : MonoBehaviour {
    /// <summary>
    /// Lower V bound of the mesh UV range this section covers; transformMeshUVToLocalUV remaps
    /// [min, max] onto [0, textureSize.y], and the shader gets the same range, so min and max must
    /// differ because both divide by their difference.
    /// </summary>
    [ReadOnly]
    public float paintingLimitMinV;

    [ReadOnly]
    public float paintingLimitMaxV;

    [ReadOnly]
    public Mesh painterMesh;

    /* The details of the track surface */
    public TrackSurfaceProperties trackSurfaceProperties;

    /// <summary>
    /// Length of the section along V, used by getAdjustedRadius to turn a world radius into a
    /// sample count along the track.
    /// </summary>
    [ReadOnly]
    public float sectionLength;

    public TrackSurfaceHexManager parentHexManager;

    /// <summary>
    /// Length across the section along U; getAdjustedRadius divides by it and by the local track
    /// width.
    /// </summary>
    [ReadOnly]
    public float crossSectionLength;

    /// <summary>
    /// Half-float linear target sized from the parent's backing texture, with point filtering so
    /// texels are read unblended; fillDataTexture clears every channel to -1, which the half format
    /// can hold.
    /// </summary>
    public RenderTexture paintingTarget { get; private set; }

    // For displaying the painter show itself
    public MeshRenderer meshRenderer;
    /// <summary>
    /// Only the renderer's materials whose shader name contains "TrackSurfaceHexellent"; null when
    /// there are none, in which case updateRenderingParameters pushes nothing.
    /// </summary>
    public Material[] cachedMaterials { get; private set; }

    /// <summary>
    /// Built on the first writeToNavigationPortals call from the paintable portals whose bounds
    /// meet this renderer's bounds; it stays null, and the search is retried, while
    /// TrackNavigationPortal.paintableCache is null.
    /// </summary>
    TrackNavigationPortal[] navigationPortals;

    // How fine the grain of each hexagonal panel is, between a minimum of 8x8 and a maximum of 512x512.
    [Header("Hexagons")]
    [Range(8, 512)]
    public int noofHexesU = 128;
    [Range(8, 512)]
    public int noofHexesV = 256;

    /// <summary>
    /// Count of samples owned by any team; the clear, write and overwrite paths keep it equal to
    /// the sum of accumulatedTeamSamples.
    /// </summary>
    public int accumulatedSampleTotal { get; private set; }
    /// <summary>
    /// One counter per team, sized in OnLoaded from the race mode's numOfTeams.
    /// </summary>
    public int[] accumulatedTeamSamples { get; private set; }
    /// <summary>
    /// Owning team per sample, stored row-major at y * width + x; -1 means unowned, and a value
    /// equal to numOfTeams is never painted over.
    /// </summary>
    public int[] capturedTeamCaches { get; private set; }
    /// <summary>
    /// Painter index per sample, -1 when none; the count pass uses it to skip a detector's own
    /// fresh paint.
    /// </summary>
    public int[] capturedPainterCaches { get; private set; }
    /// <summary>
    /// Time.time of the last paint per sample; 0 means never painted, which the write pass treats
    /// as free.
    /// </summary>
    public float[] capturedTimeCaches { get; private set; }

    /// <summary>
    /// Static and shared by every section, so one section's OnUnload empties it for all of them.
    /// </summary>
    public static Dictionary<Collider, TrackSurfaceType> cachedColliderTrackSurfaceTypes = new Dictionary<Collider, TrackSurfaceType>();

    #region Initialisation

    void Awake()
    {
    
    }

    /// <summary>
    /// The order matters: the target must exist before fillDataTexture clears it, and the tally
    /// array must exist before generateDataTexturesAndCaches, because the fill indexes that array
    /// through clearSampleAccumulator.
    /// </summary>
    public void OnLoaded() {
        paintingTarget = new RenderTexture((int)parentHexManager.backingTextureWidth, (int)parentHexManager.backingTextureHeight, 0,
            RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
        paintingTarget.name = "ColourTarget";
        paintingTarget.filterMode = FilterMode.Point;

        accumulatedSampleTotal = 0;
        accumulatedTeamSamples = new int[RaceController.instance.state.raceMode.numOfTeams];
        generateDataTexturesAndCaches();

        cachedMaterials = GetTrackMaterialsInRenderer();

        updateRenderingParameters();

        enabled = true;
    }

    /// <summary>
    /// Besides releasing this section's target, this clears the shared track surface caches and the
    /// static collider cache, which affects every other section.
    /// </summary>
    public void OnUnload()
    {
        enabled = false;
        if (paintingTarget != null)
            paintingTarget.Release();
        TrackSurfaceUtility.clearTrackSurfaceCaches();

        cachedColliderTrackSurfaceTypes.Clear();
    }

    private Material[] GetTrackMaterialsInRenderer()
    {
        // In play mode .materials gives this renderer its own instances, so the later SetFloat
        // calls leave the shared assets alone; edit mode uses the shared materials directly.
        var mats = Application.isPlaying ? meshRenderer.materials : meshRenderer.sharedMaterials;

        if (mats == null)
        {
            Debug.LogWarning("No materials found on MeshRenderer: " + meshRenderer.name, gameObject);
            return null;
        }

        var outputMats = new List<Material>();

        for (int i = 0; i < mats.Length; ++i)
        {
            if (mats[i].shader.name.Contains("TrackSurfaceHexellent"))
                outputMats.Add(mats[i]);
        }

        if (outputMats.Count <= 0)
        {
            Debug.LogWarning("No suitable hex track surface shader found in MeshRenderer: " + meshRenderer.name, gameObject);
            return null;
        }

        return outputMats.ToArray();
    }

    /// <summary>
    /// Derives hex cell sizes in UV units. For noofHexesU = 128: units = 127 * 3 = 381, hw = 1/381
    /// ≈ 0.0026, hh = 4/381 ≈ 0.0105, hr = 2/381; for noofHexesV = 256 the row height is 1/256.
    /// Note that _HexWidth receives hh and _HexHeight receives the row height.
    /// </summary>
    void PushSectionParameters(Material mat)
    {
        // paintingTarget is only created by OnLoaded at runtime, so edit mode skips binding it.
        if (Application.isPlaying)
        {
            mat.SetTexture("_MainTex", paintingTarget);
            mat.SetTextureScale("_MainTex", Vector3.one);
        }

        mat.SetFloat("_NoofHexesX", noofHexesU);
        mat.SetFloat("_NoofHexesY", noofHexesV);

        mat.SetFloat("_LimitMinV", paintingLimitMinV);
        mat.SetFloat("_LimitMaxV", paintingLimitMaxV);

        float hexWidthInclBordersInUnits = (noofHexesU - 1) * 3;

        float hw = 1.0f / hexWidthInclBordersInUnits;
        float hh = 4 * hw;
        float hr = hh / 2;

        float remainderBorder = 1.0f / noofHexesV;

        // For limits 0.25 to 0.75 this is 1 / 0.5 = 2, letting the shader remap V with a multiply.
        mat.SetFloat("_InvLimitVRange", 1.0f / (paintingLimitMaxV - paintingLimitMinV));

        mat.SetFloat("_HexWidthOver4NoofUnits", hexWidthInclBordersInUnits);
        mat.SetFloat("_HexWidthOver4", hw);
        mat.SetFloat("_HexWidth", hh);
        mat.SetFloat("_HexHeight", remainderBorder);
        mat.SetFloat("_HexRadius", hr);
        mat.SetFloat("_InvHexWidth", 1.0f / hh);
        mat.SetFloat("_InvHexHeight", 1.0f / remainderBorder);
        mat.SetFloat("_InvHexRadius", 1.0f / hr);
        // With 128 by 256 hexes the aspect vector is (1, 2).
        mat.SetVector("_TrackAspectRatio", new Vector4(1.0f, (float)noofHexesV / (float)noofHexesU));
    }

    /// <summary>
    /// Copies the global track-surface settings into one material, precomputing inverses for the
    /// shader. The LED count scales with the hex count, so 4 LEDs per hexagon across 128 hexes
    /// gives 512.
    /// </summary>
    void PushSettingsParameters(Material mat) {
        var s = TrailsSettings.trackSurface;
        mat.SetFloat("_GlassGlossiness", s.GlassGlossiness);
        mat.SetFloat("_GlassMetallic", s.GlassMetallic);
        mat.SetFloat("_RimGlossiness", s.RimGlossiness);
        mat.SetFloat("_RimMetallic", s.RimMetallic);
        mat.SetFloat("_TransitionLength", s.TransitionTime);
        mat.SetFloat("_InvTransitionLength", 1f / s.TransitionTime);
        mat.SetFloat("_EmissionToAlbedoBleed", s.EmissionToAlbedoBleed);
        mat.SetFloat("_EmissionScale", s.EmissionScale);
        var ledCount = s.LedsPerHexagon * noofHexesU;
        mat.SetFloat("_LedCount", ledCount);
        mat.SetFloat("_InvLedCount", 1f / ledCount);
        mat.SetFloat("_LedBaseSize", s.LedBaseSize);
        mat.SetColor("_LedBaseColor", s.LedBaseColor);
        mat.SetFloat("_LedCoronaSize", s.LedCoronaSize);
        mat.SetFloat("_LedBloom", s.LedBloom);
        mat.SetColor("_LowDetailLedBaseColor", s.LowDetailLedBaseColor);
        mat.SetFloat("_LowDetailLedBrightness", s.LowDetailLedBrightness);
        mat.SetTexture("_Icons", s.Icons);
        mat.SetTexture("_Detail", s.DetailMask);
        mat.SetTexture("_BumpMap", s.BumpMap);
        mat.SetFloat("_IconTiling", s.IconTiling);
        mat.SetFloat("_IconScrollSpeed", s.IconScrollSpeed);
    }

    #endregion Initialisation

    /// <summary>
    /// Returns Unknown for a null collider or one without TrackSurfaceProperties on its GameObject;
    /// those misses are not cached, so they repeat the component lookup on each call, while hits
    /// stay cached until an OnUnload clears them.
    /// </summary>
    public static TrackSurfaceType GetCachedColliderTrackSurfaceType(Collider collider) {
        if (collider == null)
            return TrackSurfaceType.Unknown;

        TrackSurfaceType cachedType;
        if (cachedColliderTrackSurfaceTypes.TryGetValue(collider, out cachedType))
            return cachedType;

        var properties = collider.gameObject.GetComponent<TrackSurfaceProperties>();
        if (properties == null)
            return TrackSurfaceType.Unknown;

        cachedColliderTrackSurfaceTypes.Add(collider, properties.trackSurfaceType);
        return properties.trackSurfaceType;
    }

    #region State storing caches

    /// <summary>
    /// Sample count is the floor of textureSize.x * textureSize.y, so 64 by 128 gives 8192 entries
    /// in each of the three caches, which fillDataTexture(-1) then marks as unowned and unpainted.
    /// </summary>
    void generateDataTexturesAndCaches()
    {
        if (parentHexManager != null) {
            int totLength = Mathf.FloorToInt(parentHexManager.textureSize.x * parentHexManager.textureSize.y);
            capturedTeamCaches = new int[totLength];
            capturedPainterCaches = new int[totLength];
            capturedTimeCaches = new float[totLength];
            fillDataTexture(-1);
        }
        else {
            Debug.LogWarning("TrackSurfaceHexSection - Hex section being used in scene without a parentHexManager. This is currently ok if the scene is a frontend scene but might want to be revisited.",gameObject);
        }
    }

    /// <summary>
    /// Any negative index collapses to -1 (unowned). The tallies are reset first, and a valid team
    /// index is credited with every sample, matching the caches it fills.
    /// </summary>
    public void fillDataTexture(int colourIndex = -1) {
        if (colourIndex < 0)
            colourIndex = -1;

        clearSampleAccumulator(colourIndex);

        capturedTeamCaches.Fill(colourIndex);
        capturedPainterCaches.Fill(-1);
        capturedTimeCaches.Fill(0);

        // Clears the GPU target to -1 in every channel, then restores whichever render texture was
        // active before, so other rendering is left as it was.
        if (paintingTarget) {
            var oldRT = RenderTexture.active;
            RenderTexture.active = paintingTarget;
            GL.Begin(GL.TRIANGLES);
            GL.Clear(true, true, new Color(-1, -1, -1, -1));
            GL.End();
            RenderTexture.active = oldRT;
        }
    }

    /// <summary>
    /// The parent is told before the counters change, then the total and each team's count go to
    /// zero.
    /// </summary>
    void resetSampleAccumulator() {
        parentHexManager.accumulatorHasChanged();

        accumulatedSampleTotal = 0;
        for (int i = 0; i < accumulatedTeamSamples.Length; ++i) {
            accumulatedTeamSamples[i] = 0;
        }
    }

    /// <summary>
    /// After the reset, a valid team gets both its count and the total set to the full sample
    /// count, for example 8192; an invalid index leaves everything at zero.
    /// </summary>
    void clearSampleAccumulator(int teamIndex) {
        resetSampleAccumulator();

        if (teamIndex >= 0 && teamIndex < accumulatedTeamSamples.Length) {
            accumulatedTeamSamples[teamIndex] = (accumulatedSampleTotal = capturedTeamCaches.Length);
        }
    }

    /// <summary>
    /// No bounds check here; the callers check teamIndex against the tally length first.
    /// </summary>
    void writeSampleAccumulator(int teamIndex) {
        parentHexManager.accumulatorHasChanged();

        accumulatedTeamSamples[teamIndex]++;
        accumulatedSampleTotal++;
    }

    #endregion State storing caches

    #region Rendering

    /// <summary>
    /// A coarse test: it returns true on the first car that is applying paint and whose paint
    /// bounds overlap this renderer's bounds. It returns false if there is no car list or no such
    /// car.
    /// </summary>
    public bool isNearbyRacerPainting()
    {
        var carStructure = RaceCarService.Instance;
        if (carStructure.raceCars == null)
            return false;

        var ourTrackSurfaceBounds = meshRenderer.bounds;

        // Get rough bounds of paint area
        for (int i = 0; i < carStructure.raceCars.Count; ++i) {
            RaceCar totCar = carStructure.raceCars[i];
            RaceCarPainting carPainting = totCar.painting;
            bool roughlyOn = carPainting.isCurrentlyApplyingPaint;

            if (!roughlyOn) continue;

            // Check if we intersect
            if (!ourTrackSurfaceBounds.Intersects(carPainting.paintBounds)) continue;

            // this car may be painting on us.
            return true;
        }

        return false;
    }

    /// <summary>
    /// With no matching materials nothing is pushed, including the reflection parameters, which are
    /// centred on the renderer's bounds.
    /// </summary>
    void updateRenderingParameters() {
        if (cachedMaterials == null) return;

        for (int i = 0; i < cachedMaterials.Length; ++i) {
            var mat = cachedMaterials[i];
            PushSectionParameters(mat);
            PushSettingsParameters(mat);
        }

        Reflections.ApplyShaderParameters(meshRenderer.bounds.center, cachedMaterials);
    }

    // Converts a world radius into sample units along each axis, correcting for the aspect ratio of the section.
    Vector2 getAdjustedRadius(float radiusToAdjust, Vector2 uvPos, float trackWidthAtCurrentPosition) {
        // For radius 2, crossSectionLength 10, track width 1 and textureSize.x 64: 2 / 10 / 1 * 2
        // = 0.4 samples. Along V, sectionLength 100 and textureSize.y 128 give 2 / 100 * 4 = 0.08.
        float radiusU = radiusToAdjust / crossSectionLength / trackWidthAtCurrentPosition * (parentHexManager.textureSize.x / 32.0f);
        float radiusV = radiusToAdjust / sectionLength * (parentHexManager.textureSize.y / 32.0f);
        return new Vector2(radiusU, radiusV);
    }

    // Maps a mesh UV into sample coordinates of this section's caches.
    Vector2 transformMeshUVToLocalUV(Vector2 uvToTransform) {
        // With textureSize (64, 128) and V limits 0.25 to 0.75, UV (0.5, 0.5) maps to (32, 64).
        uvToTransform.x *= parentHexManager.textureSize.x;
        uvToTransform.y = (uvToTransform.y - paintingLimitMinV) / (paintingLimitMaxV - paintingLimitMinV);
        uvToTransform.y *= parentHexManager.textureSize.y;
        return uvToTransform;
    }

    // Based on current brush size, fills an ellipse of samples with the team's colour.
    public void traverseDataInsideCircleAndWrite(Vector2 uvPos, float radius, float trackWidthAtCurrentPosition, int teamIndex, int painterIndex) {
        // A non-positive radius writes nothing and leaves the tallies untouched.
        if (radius <= 0.0f) return;

        bool canPaintOverEnemy = TrailsSettings.raceCarPainting.canPaintOverEnemyPaint;
        Vector2 centre = transformMeshUVToLocalUV(uvPos);
        Vector2 adjustedRadius = getAdjustedRadius(radius, uvPos, trackWidthAtCurrentPosition);

        // Bounding box of the ellipse in whole samples; the loops below treat the max values as
        // exclusive.
        int minX = Mathf.RoundToInt(centre.x - adjustedRadius.x);
        int maxX = Mathf.RoundToInt(centre.x + adjustedRadius.x);
        int minY = Mathf.RoundToInt(centre.y - adjustedRadius.y);
        int maxY = Mathf.RoundToInt(centre.y + adjustedRadius.y);
        float invRadiusXSq = 1.0f / (adjustedRadius.x * adjustedRadius.x);
        float invRadiusYSq = 1.0f / (adjustedRadius.y * adjustedRadius.y);

        int width = Mathf.RoundToInt(parentHexManager.textureSize.x);
        if (minX < 0) minX = 0;
        // Clamping max to width (not width - 1) is enough, because the loop stops before it.
        if (maxX >= width) maxX = width;

        int height = Mathf.RoundToInt(parentHexManager.textureSize.y);
        if (minY < 0) minY = 0;
        if (maxY >= height) maxY = height;

        for (int x = minX; x < maxX; ++x) {
            for (int y = minY; y < maxY; ++y) {
                float dx = x - centre.x;
                float dy = y - centre.y;
                // Normalised ellipse test: dx = 1 with a U radius of 2 and dy = 0 gives 0.25,
                // which is inside.
                if (dx * dx * invRadiusXSq + dy * dy * invRadiusYSq > 1.0f) continue;

                int index = y * width + x;
                int currentTeam = capturedTeamCaches[index];
                float paintedTime = capturedTimeCaches[index];

                // A sample marked with numOfTeams, one past the last team, is left as it is.
                if (currentTeam == RaceController.instance.state.raceMode.numOfTeams) continue;
                // A sample that has a paint time but no owner is skipped.
                if (paintedTime > 0.0f && currentTeam < 0) continue;
                // Samples stamped at or after the current Time.time, including the painter's own,
                // are skipped unless painting over enemy paint is enabled.
                if (paintedTime >= Time.time && !canPaintOverEnemy) continue;

                // Enemy paint only takes the new painter, unless painting over it is allowed
                bool keepsEnemyColour = paintedTime > 0.0f && currentTeam != teamIndex && !canPaintOverEnemy;

                // The accumulator follows each sample that changes team
                if (!keepsEnemyColour && currentTeam != teamIndex) {
                    // Moves one sample between tallies. When team 0 paints over a team 1 sample,
                    // team 1 loses one and team 0 gains one, so the total stays the same; painting
                    // an unowned sample raises the total.
                    if (currentTeam >= 0) {
                        parentHexManager.accumulatorHasChanged();
                        accumulatedTeamSamples[currentTeam]--;
                        accumulatedSampleTotal--;
                    }
                    // An out-of-range teamIndex such as -1 only removes the previous owner's
                    // count, which erases the sample from the tallies.
                    if (teamIndex >= 0 && teamIndex < accumulatedTeamSamples.Length)
                        writeSampleAccumulator(teamIndex);
                }

                // Time and painter are updated even when the enemy colour is kept, so the sample's
                // paint time is refreshed.
                capturedTimeCaches[index] = Time.time;
                if (!keepsEnemyColour)
                    capturedTeamCaches[index] = teamIndex;
                capturedPainterCaches[index] = painterIndex;
            }
        }
    }

    // Counts how many samples of each team lie inside an ellipse around uvPos.
    public void traverseDataInsideCircleAndCount(Vector2 uvPos, float radius, int detectorIndex, float currentTimeStamp, float trackWidthAtCurrentPosition, TrackSurfaceAccum[] trackSurfaceAccum, out int totalPixelsSearched, out int totalTeamIndexesFound) {
        // Only direct callers reach this with a non-positive radius; they still search a small 0.1
        // radius, whereas the wrapper returns early.
        if (radius <= 0.0f) radius = 0.1f;

        Vector2 centre = transformMeshUVToLocalUV(uvPos);
        Vector2 adjustedRadius = getAdjustedRadius(radius, uvPos, trackWidthAtCurrentPosition);

        int minX = Mathf.RoundToInt(centre.x - adjustedRadius.x);
        int maxX = Mathf.RoundToInt(centre.x + adjustedRadius.x);
        int minY = Mathf.RoundToInt(centre.y - adjustedRadius.y);
        int maxY = Mathf.RoundToInt(centre.y + adjustedRadius.y);
        float invRadiusXSq = 1.0f / (adjustedRadius.x * adjustedRadius.x);
        float invRadiusYSq = 1.0f / (adjustedRadius.y * adjustedRadius.y);

        totalPixelsSearched = 0;
        totalTeamIndexesFound = 0;

        for (int x = minX; x < maxX; ++x) {
            // Bounds are enforced inside the loops with break and continue, so the box is never
            // clamped.
            if (x >= parentHexManager.textureSize.x) break;
            if (x < 0) continue;

            for (int y = minY; y < maxY; ++y) {
                if (y >= parentHexManager.textureSize.y) break;
                if (y < 0) continue;

                float dx = x - centre.x;
                float dy = y - centre.y;
                if (dx * dx * invRadiusXSq + dy * dy * invRadiusYSq > 1.0f) continue;

                // textureSize is a float vector, so the row-major index is rounded back to an int.
                int index = Mathf.RoundToInt(y * parentHexManager.textureSize.x + x);
                float paintedTime = capturedTimeCaches[index];
                int painter = capturedPainterCaches[index];

                // The detector's own fresh paint can't be boosted on yet
                if (painter == detectorIndex && currentTimeStamp - paintedTime < TrailsSettings.raceCarBoost.timeBeforeNewPaintCanBeBoostedOn) continue;

                // Counted only after the freshness check, so the detector's own recent paint
                // counts as neither searched nor found.
                totalPixelsSearched++;
                if (paintedTime < 0.0f) continue;

                int team = capturedTeamCaches[index];
                // Unowned samples count as searched but add to no team.
                if (team < 0) continue;

                // trackSurfaceAccum is indexed by team, so it must be at least numOfTeams long;
                // counts add to whatever it already holds.
                trackSurfaceAccum[team].accum++;
                totalTeamIndexesFound++;
            }
        }
    }

    /// <summary>
    /// Track width defaults to 1, which leaves the U radius unscaled by width.
    /// </summary>
    public void drawCircle(Vector2 uvPos, float radius, int teamIndex, int painterIndex, float trackWidthAtCurrentPosition = 1.0f) {
        if (radius <= 0) return;

        traverseDataInsideCircleAndWrite(uvPos, radius, trackWidthAtCurrentPosition, teamIndex, painterIndex);
    }

    #endregion Rendering

    /// <summary>
    /// Finds the nearest point on each nearby portal's left-to-right segment to this step's
    /// movement, and annotates portals within range with the team.
    /// </summary>
    public void writeToNavigationPortals(Vector3 currentPosition, Vector3 previousPosition, float radius, int teamIndex) {
        if (navigationPortals == null) {
            // Find local navigation portals
            if (TrackNavigationPortal.paintableCache != null) {
                var portalSet = TrackNavigationPortal.paintableCache;
                var tmpList = new List<TrackNavigationPortal>();
                for (int i = 0; i < portalSet.Length; ++i) {
                    var port = portalSet[i];
                    var portBounds = new Bounds(port.position, Vector3.one);
                    portBounds.Encapsulate(port.Right);
                    portBounds.Encapsulate(port.Left);
                    // The box starts as a unit cube at the portal, grows to its left and right
                    // ends, then grows up and down along the normal by half its extent magnitude.
                    portBounds.Encapsulate(port.position + port.normal.up * portBounds.extents.magnitude * .5f); // give a bit more to top and bottom of boxes
                    portBounds.Encapsulate(port.position - port.normal.up * portBounds.extents.magnitude * .5f);
                    if (portBounds.Intersects(meshRenderer.bounds)) {
                        tmpList.Add(port);
                    }
                }
                navigationPortals = tmpList.ToArray();
            }
        }

        if (navigationPortals != null) {
            // Try and write to portals
            for (int i = 0; i < navigationPortals.Length; ++i) {
                var po = navigationPortals[i];
                // Both positions are projected onto the plane through the portal's position with
                // the portal's up as normal, so height above the portal does not count toward
                // distance.
                var p1 = currentPosition - po.normal.up * Vector3.Dot(po.normal.up, currentPosition - po.position); // project to flat of portal
                var pp = previousPosition - po.normal.up * Vector3.Dot(po.normal.up, previousPosition - po.position);
                Vector3 p2 = Vector3.zero;
                // If this throws, the error is logged with the portal as context and p2 stays at
                // zero for the distance test.
                try {
                    Vectorx.closestPointsOnTwoSegments(p1, pp, po.Left, po.Right, out p2);
                }
                catch (Exception ex) {
                    Debug.LogError(ex, po); // So we can click to find the portal
                }

                var diff = (p2 - p1); // nearest point on portal to us
                var dist2 = Vector3.Dot(diff, diff); // distance squared too
                var rad = radius * 1.0f;
                // The world radius is scaled by 1/32, the same factor used in getAdjustedRadius.
                // Radius 3.2 gives 0.1, so the squared distance must be at most 0.01.
                rad = rad * 0.03125f; // 1/32nd of a unit.

                if (dist2 > rad * rad) continue; // not in range

                // Line from this part of the painting point this pass to the last pass
                Debug.DrawLine(pp, p1, Color.magenta);

                // The projected current position and the scaled radius are handed to the portal's
                // annotation.
                TrackNavigationPortal.writeTeamAnnotation(po, p1, teamIndex, rad);
            }
        }
    }

    public void updateTrackSurfaceAccumOnTrackSurface(TrackSurfaceAccum[] trackSurfaceAccum, out int totalPixelsSearched, out int totalTeamIndexesFound, Vector2 uvPos, float radius, int detectorIndex, float currentTimeStamp, float trackWidthAtCurrentPosition) {
        // The outs are zeroed before the radius check, so a non-positive radius reports zero
        // searched and zero found.
        totalPixelsSearched = 0;
        totalTeamIndexesFound = 0;
        if (radius <= 0.0f) return;
        traverseDataInsideCircleAndCount(uvPos, radius, detectorIndex, currentTimeStamp, trackWidthAtCurrentPosition, trackSurfaceAccum, out totalPixelsSearched, out totalTeamIndexesFound);
    }

    #region Race Car Drink Boosting

    // Scores how much of a team is clustered around this location.  Can be used to score
    // how effective it is to accelerate from where we are.
    public float getFriendlyTeamPercentOnTrackSurface(TrackSurfaceAccum[] trackSurfaceAccum, int teamIndex, int totalPixelsSearched) {
        // Only the entry at teamIndex is summed. For 30 friendly samples out of 120 searched this
        // gives 0.25; with a searched count of zero, the float division gives NaN or infinity.
        float accum = 0.0f;
        for (int i = 0; i < trackSurfaceAccum.Length; ++i) {
            if (i == teamIndex)
                accum += trackSurfaceAccum[i].accum;
        }

        return accum / (float)totalPixelsSearched;
    }

    // Given a known array of possible paintActivityLocations, returns an aggregate of enemy activity at these points.
    public float getEnemyTeamPercentOnTrackSurface(TrackSurfaceAccum[] trackSurfaceAccum, int teamIndex, int totalPixelsSearched) {
        // Sums every team except teamIndex. With accum [30, 20, 10], team 0 and 120 searched, this
        // gives 30 / 120 = 0.25.
        float accum = 0.0f;
        for (int i = 0; i < trackSurfaceAccum.Length; ++i) {
            if (i == teamIndex)
                continue;

            accum += trackSurfaceAccum[i].accum;
        }

        return accum / (float)totalPixelsSearched;
    }

    // Returns the enemy team with the most paint on the surface passed in.
    public int getDominantEnemyIndexOnTrackSurface(TrackSurfaceAccum[] trackSurfaceAccum, int teamIndex) {
        // Returns -1 when no enemy has an accum above the small threshold. Because of the strict
        // comparison, ties keep the lower index: accum [30, 20, 20] for team 0 gives 1.
        int bestEnemy = -1;
        float mostEnemy = 0.0001f; // seek out the bare essentials
        for (int i = 0; i < trackSurfaceAccum.Length; ++i) {
            if (i == teamIndex)
                continue;

            var accum = trackSurfaceAccum[i].accum;
            if (accum > mostEnemy) {
                mostEnemy = accum;
                bestEnemy = i;
            }
        }

        return bestEnemy;
    }

    #endregion Race Car Drink Boosting
}
