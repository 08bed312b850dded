/*
 * Records each child terrain's tree, foliage and distance settings once quality is registered,
 * then on every quality change writes those stored values back scaled by the current terrain
 * quality settings. Every instance joins a shared static list in Awake and leaves it in OnDestroy.
 * OnQualityRegistered has to run before OnQualityChanged, because only it fills the terrain
 * snapshot array.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Holds a terrain's settings as they were at construction, so that later scaling always starts
/// from these values rather than from values that were already scaled.
/// </summary>
internal class TerrainDefault
{
    public Terrain terrain;
    public bool drawTreesAndFoliage;
    public float detailObjectDistance;
    public float treeDistance;
    public float treeBillboardDistance;
    public float treeCrossFadeLength;

    public TerrainDefault(Terrain _terrain)
    {
        terrain = _terrain;

        drawTreesAndFoliage = terrain.drawTreesAndFoliage;
        detailObjectDistance = terrain.detailObjectDistance;
        treeDistance = terrain.treeDistance;
        treeBillboardDistance = terrain.treeBillboardDistance;
        treeCrossFadeLength = terrain.treeCrossFadeLength;
    }
}

internal class ReflectionProbeDefault
{
    public ReflectionProbe probe;
    public bool enabled;

    public ReflectionProbeDefault(ReflectionProbe _probe)
    {
        probe = _probe;

        enabled = probe.enabled;
    }
}

public class TrackCosmeticsContainer : BaseQualitySelector
{
    [Header("Color Settings")]
    public Transform sunObject;

    [Header("Debug")]
    public bool hideValidationInfoInSceneView;

    /// <summary>
    /// Static and shared by every instance. It is created by the first Awake and is never cleared
    /// here.
    /// </summary>
    public static List<TrackCosmeticsContainer> instances;

    void Awake()
    {
        if (instances == null)
            instances = new List<TrackCosmeticsContainer>();

        instances.Add(this);
    }

    void OnDestroy()
    {
        if (instances != null)
            instances.Remove(this);
    }

    TerrainDefault[] terrainDefaults;

    public override void OnQualityRegistered()
    {
        // Passing true also picks up terrains on inactive children.
        terrainDefaults = GetComponentsInChildren<Terrain>(true).Select(a => new TerrainDefault(a)).ToArray();
    }

    public override void OnQualityChanged()
    {
        Debug.LogFormat("Track cosmetics scene apply quality settings to {0} terrain objects", terrainDefaults.Length);
        var currentQualitySettings = QualityManager.currentQuality;

        for (int i = 0; i < terrainDefaults.Length; i++)
        {
            var terrainDefault = terrainDefaults[i];
            // Unity's bool conversion skips terrains that have been destroyed since they were
            // captured.
            if (terrainDefault.terrain)
            {
                terrainDefault.terrain.drawTreesAndFoliage = terrainDefault.drawTreesAndFoliage && currentQualitySettings.terrainQuality.draw;
                // The stored value times the scale, for example 80 × 0.5 = 40. Because each call
                // starts from the snapshot, two changes in a row do not compound.
                terrainDefault.terrain.detailObjectDistance = terrainDefault.detailObjectDistance * currentQualitySettings.terrainQuality.detailDistanceScale;
                terrainDefault.terrain.treeDistance = terrainDefault.treeDistance * currentQualitySettings.terrainQuality.treeDistanceScale;
                // Billboard distance and cross-fade length use the tree scale as well.
                terrainDefault.terrain.treeBillboardDistance = terrainDefault.treeBillboardDistance * currentQualitySettings.terrainQuality.treeDistanceScale;
                terrainDefault.terrain.treeCrossFadeLength = terrainDefault.treeCrossFadeLength * currentQualitySettings.terrainQuality.treeDistanceScale;
            }
        }
    }
}
