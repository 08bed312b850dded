/*
 * Paints team colours onto track surface sections every frame while a race runs. OnLoaded
 * allocates the painter arrays, creates the painting material, publishes team colours as shader
 * globals, loads every registered section and only then enables the component; OnUnload reverses
 * this. Each Update uploads per-car world-to-local matrices, then gathers race cars and usable
 * capture brushes and keeps the sections that one of them is on. It then draws every painter into
 * each kept section's render texture and applies the same paint per section through drawCircle and
 * the navigation portals. Per-team sample counts from all sections are summed only when they have
 * been marked stale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class TrackSurfaceHexManager : MonoBehaviour, ILoadingEvents
{
    /// <summary>
    /// Sections handled in this order by loading, unloading, painting and accumulation.
    /// </summary>
    [ReadOnly]
    public TrackSurfaceHexSection[] registeredSections;
    [ReadOnly]
    public TrackCaptureBrush[] registeredBrushes;

    public HexTextureSize backingTextureWidth;
    public HexTextureSize backingTextureHeight;
    [ReadOnly]
    public Vector2 textureSize;

    /// <summary>
    /// Working lists rebuilt in each Update by cacheActivePainters and cachePainterSections; they
    /// are allocated in OnLoaded.
    /// </summary>
    private List<TrackSurfaceHexSection> cachedSections;
    private List<TrackCaptureBrush> cachedBrushes;
    private List<RaceCar> cachedRacers;

    /// <summary>
    /// Brushes registered at runtime through addActivePainter; each frame they join the brush list
    /// only while valid and enabled.
    /// </summary>
    private List<TrackCaptureBrush> continuouslyUpdatedBrushes;

    private Material paintMaterial = null;


    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, which sets a default
    /// backing size of 128 by 512.
    /// </summary>
    private void Reset()
    {
        backingTextureWidth = HexTextureSize.Units128;
        backingTextureHeight = HexTextureSize.Units512;
    }

    //During paing we need the location of the rasercar painter
    Matrix4x4[] carLocalFromWorld = new Matrix4x4[maxNumOfTeams];
    /// <summary>
    /// Sizes carLocalFromWorld and the team colour and glow arrays; Update fills carLocalFromWorld
    /// by race car index, one slot per car.
    /// </summary>
    const int maxNumOfTeams = 6;
    /// <summary>
    /// Capacity of the three painter arrays sent to the paint shader; racers fill slots first and
    /// brushes take the rest.
    /// </summary>
    const int maxNoofBrushItems = 64;

    public Vector4[] painterStates { get; private set; }  // x = team value, y = paint-radius
    /// <summary>
    /// Segment end points for each painter this frame; a painter that is not applying paint gets
    /// the same point in both arrays.
    /// </summary>
    public Vector4[] currPainterPositions { get; private set; }
    public Vector4[] prevPainterPositions { get; private set; }

    //Caching of the painting per track buffer.
    //We need all painting painting from center outwards, per string.
    //Each string stores accumulated values per string.
    public bool accumulatorNeedsRecalculating { get; private set; }

    /// <summary>
    /// Marks the summed team samples stale, so the next read of AccumulatorSamples recomputes them.
    /// </summary>
    public void accumulatorHasChanged()
    {
        accumulatorNeedsRecalculating = true;
    }

    public int[] cachedAccumulatorSamples { get; private set; }



    //this is the accumulator
    private void resetSampleAccumulator()
    {
        for (int i = 0; i < cachedAccumulatorSamples.Length; i++)
        {
            cachedAccumulatorSamples[i] = 0;
        }
    }

    /// <summary>
    /// Adds each section's accumulatedTeamSamples into the totals by team index, so each section's
    /// array needs at least as many entries as there are teams; e.g. sections [3,5] and [2,0] give
    /// [5,5].
    /// </summary>
    private void calculateSampleAccumulator()
    {
        for (int i = 0; i < registeredSections.Length; i++)
        {
            TrackSurfaceHexSection surface = registeredSections[i];

            for (int j = 0; j < cachedAccumulatorSamples.Length; j++)
            {
                cachedAccumulatorSamples[j] += surface.accumulatedTeamSamples[j];
            }
        }
    }

    //retieves the accumulated sampes and recalculates if need to.
    public int[] AccumulatorSamples
    {
        get
        {
            // Resetting to zero before summing keeps a recompute from adding the section counts on
            // top of the old totals.
            if (accumulatorNeedsRecalculating)
            {
                accumulatorNeedsRecalculating = false;
                resetSampleAccumulator();
                calculateSampleAccumulator();
            }
            return cachedAccumulatorSamples;
        }
    }

    private void Awake()
    {
        // Stays disabled until OnLoaded has built the lists and arrays that Update relies on.
        enabled = false;
    }

    public void OnLoaded()
    {

        cachedSections = new List<TrackSurfaceHexSection>(registeredSections.Length);
        cachedBrushes = new List<TrackCaptureBrush>(registeredSections.Length);

        // Holds the integer values of the two size enums.
        textureSize = new Vector2((int)backingTextureWidth, (int)backingTextureHeight);

        painterStates = new Vector4[maxNoofBrushItems];
        currPainterPositions = new Vector4[maxNoofBrushItems];
        prevPainterPositions = new Vector4[maxNoofBrushItems];

        createMaterials();

        RaceCarService raceService = RaceCarService.Instance;

        cachedRacers = new List<RaceCar>(raceService.raceCars.Count);

        int numOfTeams = RaceController.instance.state.raceMode.numOfTeams;
        // Sized to the current race mode's team count, which also bounds the loop in
        // syncGlobalShaderParameters.
        cachedAccumulatorSamples = new int[numOfTeams];

        syncGlobalShaderParameters();

        for (int i = 0; i < registeredSections.Length; ++i)
        {
            registeredSections[i].OnLoaded();
        }

        // Enabled last, so Update never runs before the caches, material and sections are ready.
        enabled = true;
    }

    public void OnUnload()
    {
        // Disabled first, so Update stops before the sections unload and the material is
        // destroyed.
        enabled = false;

        for (int i = 0; i < registeredSections.Length; ++i)
        {
            registeredSections[i].OnUnload();
        }

        destroyMaterials();
    }

    private bool createMaterials()
    {
        // Destroys any earlier material first, so loading again does not leave a second instance
        // behind.
        destroyMaterials();

        string shaderName = "Hidden/Trails/Painting";

        try
        {
            // DontSave keeps the material out of the scene and stops it from being unloaded
            // automatically, so destroyMaterials destroys it explicitly. A failure is logged and
            // returned as false.
            paintMaterial = new Material(Shader.Find(shaderName))
            {
                hideFlags = HideFlags.DontSave
            };
        }
        catch (Exception e)
        {
            string shaderError = string.Format("Track Surface Shader exception : {0}",
                e.Message);

            Debug.LogError(shaderError);
            return false;
        }

        return true;
    }

    private void syncGlobalShaderParameters()
    {
        // Both arrays hold six entries whatever the team count; slots past numOfTeams stay zero.
        Vector4[] teamColourArray = new Vector4[maxNumOfTeams];
        Vector4[] teamGlowArray = new Vector4[maxNumOfTeams];
        for (int i = 0; i < RaceController.instance.state.raceMode.numOfTeams; ++i)
        {
            TeamSettings teamSettings = RaceController.instance.getTeamSettingsForTeamIndex(i);

            teamColourArray[i] = (Color)teamSettings.trackColour;
            teamGlowArray[i] = (Color)teamSettings.trackGlow;
        }

        Shader.SetGlobalVectorArray("kHexTrackColors",
            teamColourArray);

        Shader.SetGlobalVectorArray("kHexTrackGlows",
            teamGlowArray);
    }

    private void destroyMaterials()
    {
        if (paintMaterial != null)
        {
            DestroyImmediate(paintMaterial);
            paintMaterial = null;
        }
    }

    /// <summary>
    /// Packs every painter into the shader arrays and returns the number of filled slots. For race
    /// cars, x is the painting team, y is the paint radius times 1/32 (radius 8 gives 0.25), z is
    /// the player GUID, and w is 1 while paint is being applied and 0 otherwise. Destroyed cars are
    /// skipped without taking a slot.
    /// </summary>
    private int cachePainterState()
    {
        int painterIndex = 0;
        for (int i = 0, icount = cachedRacers.Count; i < icount; ++i)
        {
            RaceCar painter = cachedRacers[i];

            if (!painter)
            {
                continue;
            }

            painterStates[painterIndex].x = painter.painting.getCurrentPaintingTeam();
            painterStates[painterIndex].y = painter.painting.paintRadius * 0.03125f;            
			painterStates[painterIndex].z = painter.playerController.state.playerGUID;

            if (painter.painting.isCurrentlyApplyingPaint)
            {
                prevPainterPositions[painterIndex] = painter.painting.prevPaintingPosition;
                currPainterPositions[painterIndex] = painter.painting.currPaintingPosition;
                painterStates[painterIndex].w = 1f;
            }
            else
            {
                prevPainterPositions[painterIndex] = painter.transform.position;
                currPainterPositions[painterIndex] = painter.transform.position;
                painterStates[painterIndex].w = 0f;
            }

            ++painterIndex;
        }

        // Brushes follow the racers in the remaining slots; once all 64 are used, the rest are
        // dropped with a warning.
        for (int i = 0, icount = cachedBrushes.Count; i < icount; ++i)
        {
            if (painterIndex >= maxNoofBrushItems)
            {
                Debug.LogWarning("TrackSurfaceHexManager.cachePainterState - too many painters have been cached.", this);
                break;
            }

            var painter = cachedBrushes[i];
            prevPainterPositions[painterIndex] = painter.prevPaintingPosition;
            currPainterPositions[painterIndex] = painter.currPaintingPosition;
            painter.dirty = true;
            painterStates[painterIndex].x = painter.calculateBrushTeamValue();
            painterStates[painterIndex].y = painter.radius * 0.03125f;
			// Brushes always count as applying paint and have no player, which GUID -1 marks.
			painterStates[painterIndex].z = -1; // GUID for brushes
            painterStates[painterIndex].w = 1f;

            ++painterIndex;
        }

        // Unused slots get -1 states and zero positions, so entries from an earlier frame with
        // more painters do not linger.
        for (int i = painterIndex; i < maxNoofBrushItems; ++i)
        {
            prevPainterPositions[i] = Vector4.zero;
            currPainterPositions[i] = Vector4.zero;
            painterStates[i].x = -1f;
            painterStates[i].y = -1f;
			painterStates[i].z = -1f;
            painterStates[i].w = -1f;
        }

        return painterIndex;
    }

    void Update()
    {
        // Nothing is uploaded or painted outside racing states.
        if (GlobalGameState.IsInAnyRacingState == false)
        {
            return;
        }

        for (int i = 0; i < RaceCarService.Instance.raceCars.Count; ++i)
        {
            carLocalFromWorld[i] = RaceCarService.Instance.raceCars[i].raceCarCosmetics.transform.worldToLocalMatrix;
        }

        // Slots without a car get a fixed upward translation of 1000 units instead of keeping an
        // older car's matrix.
        for (int i = RaceCarService.Instance.raceCars.Count; i < carLocalFromWorld.Length; ++i)
        {
            carLocalFromWorld[i] = Matrix4x4.Translate(Vector3.up * 1000f);
        }

        Shader.SetGlobalMatrixArray("_CarLocalFromWorld", carLocalFromWorld);

        // Each stage ends the frame's painting when it finds nothing to work on: first no
        // painters, then no section that any painter touches.
        if (cacheActivePainters() == false)
        {
            return;
        }

        if (cachePainterSections() == false)
        {
            return;
        }

        performPainting();
    }

    /// <summary>
    /// Passes the same colour index to every registered section's fillDataTexture.
    /// </summary>
    public void fillAllDataTextures(int colourIndex)
    {
        for (int i = 0; i < registeredSections.Length; ++i)
        {
            registeredSections[i].fillDataTexture(colourIndex);
        }
    }

    /// <summary>
    /// A section needs both a painter mesh and a render target to receive paint.
    /// </summary>
    private bool isSurfacePaintable(TrackSurfaceHexSection section)
    {
        return (section.painterMesh != null && section.paintingTarget != null);
    }

    /// <summary>
    /// Counts a racer whose ground mesh is this section even when it is not applying paint;
    /// applyNearbyPainting checks that separately.
    /// </summary>
    private bool isCachedRacerPainting(TrackSurfaceHexSection section)
    {
        for (int j = 0; j < cachedRacers.Count; ++j)
        {
            var racer = cachedRacers[j];

            if (racer.ground.groundSurfaceMesh == section.meshRenderer)
            {
                return true;
            }
        }

        return false;
    }

    private bool isCachedCaptureBrushEngaged(TrackSurfaceHexSection section)
    {
        for (int i = 0, icount = cachedBrushes.Count; i < icount; ++i)
        {
            TrackCaptureBrush brush = cachedBrushes[i];

            if (brush.cachedSurfaceMesh == section.meshRenderer)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs after the shader pass for one section. Each racer applying paint on this section's mesh
    /// stamps a circle at its ground texture coordinate and writes its latest movement into the
    /// navigation portals; each brush on the mesh then does the same with player GUID -1.
    /// </summary>
    private void applyNearbyPainting(TrackSurfaceHexSection section)
    {
        for (int j = 0, jcount = cachedRacers.Count; j < jcount; ++j)
        {
            RaceCar racer = cachedRacers[j];

            RaceCarPainting painting = racer.painting;
            if (!painting.isCurrentlyApplyingPaint)
            {
                continue;
            }

            float diameter = painting.paintRadius;

            if (racer.ground.groundSurfaceMesh == section.meshRenderer)
            {
                int team = painting.getCurrentPaintingTeam();
                Vector2 texCoord = racer.ground.groundSurfaceTextureCoord;

                section.drawCircle(texCoord,
                    diameter,
                    team,
					racer.playerController.state.playerGUID,
                    1f);

                section.writeToNavigationPortals(racer.painting.currPaintingPosition,
                    racer.painting.prevPaintingPosition,
                    diameter, team);
            }

        }

        for (int j = 0, jcount = cachedBrushes.Count; j < jcount; ++j)
        {
            TrackCaptureBrush painting = cachedBrushes[j];

            if (painting.cachedSurfaceMesh == section.meshRenderer)
            {
                int teamValue = painting.calculateBrushTeamValue();
                section.drawCircle(painting.texcoord,
                    painting.radius,
                    teamValue,
                    -1,
                    1f);

                section.writeToNavigationPortals(painting.currPaintingPosition,
                    painting.prevPaintingPosition,
                    painting.radius,
                    teamValue);
            }
        }
    }

    /// <summary>
    /// Refills the frame's lists with every race car, painting or not, each registered brush that
    /// passes isValidBrush, and each runtime brush that is also enabled; returns true when at least
    /// one painter exists.
    /// </summary>
    private bool cacheActivePainters()
    {
        cachedRacers.Clear();

        RaceCarService raceService = RaceCarService.Instance;
        List<RaceCar> raceCars = raceService.raceCars;
        for (int i = 0, icount = raceCars.Count; i < icount; ++i)
        {
            RaceCar car = raceCars[i];
            cachedRacers.Add(car);
        }

        cachedBrushes.Clear();
        for (int i = 0; i < registeredBrushes.Length; ++i)
        {
            TrackCaptureBrush brush = registeredBrushes[i];

            if (brush.isValidBrush())
            {
                cachedBrushes.Add(brush);
            }
        }

        if (continuouslyUpdatedBrushes != null)
        {
            for (int i = 0; i < continuouslyUpdatedBrushes.Count; i++)
            {
                if (continuouslyUpdatedBrushes[i].isValidBrush() && continuouslyUpdatedBrushes[i].enabled)
                {
                    cachedBrushes.Add(continuouslyUpdatedBrushes[i]);
                }

            }
        }

        return (cachedRacers.Count + cachedBrushes.Count) > 0;
    }

    /// <summary>
    /// Creates the list on first use. Adding a brush twice keeps two entries, and each
    /// removeActivePainter call removes only one of them.
    /// </summary>
    public void addActivePainter(TrackCaptureBrush brushToAdd)
    {
        if (continuouslyUpdatedBrushes == null)
        {
            continuouslyUpdatedBrushes = new List<TrackCaptureBrush>();
        }

        continuouslyUpdatedBrushes.Add(brushToAdd);
    }

    public void removeActivePainter(TrackCaptureBrush brushToRemove)
    {
        if (continuouslyUpdatedBrushes != null)
        {
            continuouslyUpdatedBrushes.Remove(brushToRemove);
        }
    }

    /// <summary>
    /// Keeps the sections that can receive paint and that a cached racer or brush is currently on;
    /// returns false when none qualify, so Update skips the render pass.
    /// </summary>
    private bool cachePainterSections()
    {
        cachedSections.Clear();

        for (int i = 0; i < registeredSections.Length; ++i)
        {
            var section = registeredSections[i];

            if (isSurfacePaintable(section) == false)
            {
                continue;
            }

            bool isSectionNeverBeenVisible = false;
            if (isSectionNeverBeenVisible==false && isCachedRacerPainting(section) == false && isCachedCaptureBrushEngaged(section) == false)
            {
                continue;
            }

            cachedSections.Add(section);
        }

        return (cachedSections.Count > 0);
    }

    private void performPainting()
    {
        // The painter arrays are uploaded once and shared by every section drawn below.
        int noofBrushItems = cachePainterState();
        paintMaterial.SetInt("_NoofBrushes", noofBrushItems);
        paintMaterial.SetVectorArray("_BrushPositionPrev", prevPainterPositions);
        paintMaterial.SetVectorArray("_BrushPositionCurr", currPainterPositions);
        paintMaterial.SetVectorArray("_BrushStates", painterStates);

        for (int i = 0; i < cachedSections.Count; ++i)
        {
            var section = cachedSections[i];

            if (section.paintingTarget == null)
            {
                continue;
            }

            // The shader reads the section's current paint from a copy because the target texture
            // is also where it draws. The copy has the target's size and format and is clamped and
            // point-filtered, so texels are read without blending.
            RenderTexture tempTexture = RenderTexture.GetTemporary(section.paintingTarget.width,
                section.paintingTarget.height, 0, section.paintingTarget.format);
            tempTexture.name = "TRAILS-TrackTemp";
            tempTexture.wrapMode = TextureWrapMode.Clamp;
            tempTexture.filterMode = FilterMode.Point;

            // DiscardContents marks the old temporary contents as not needed before the Blit
            // overwrites them.
            tempTexture.DiscardContents();

            Graphics.Blit(section.paintingTarget, tempTexture);

            Graphics.SetRenderTarget(section.paintingTarget);

            // Per-section V range for the shader, set alongside the global setting for painting
            // over enemy paint.
            paintMaterial.SetFloat("_LimitMinV", section.paintingLimitMinV);
            paintMaterial.SetFloat("_LimitMaxV", section.paintingLimitMaxV);


            paintMaterial.SetInt("_CanPaintOverEnemyPaint", TrailsSettings.raceCarPainting.canPaintOverEnemyPaint ? 1 : 0);

            paintMaterial.SetMatrix("_ObjectWorld", section.transform.localToWorldMatrix);
            paintMaterial.SetTexture("_MainTex", tempTexture);

            // The mesh is drawn only if the material's first pass is set up; the temporary texture
            // is released either way.
            if (paintMaterial.SetPass(0))
            {
                Graphics.DrawMeshNow(section.painterMesh,
                    section.transform.localToWorldMatrix);
            }

            RenderTexture.ReleaseTemporary(tempTexture);

            applyNearbyPainting(section);
        }

        // Clears the active render target left by the last SetRenderTarget.
        RenderTexture.active = null;
    }
}
