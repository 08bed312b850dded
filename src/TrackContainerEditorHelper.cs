/*
 * Stores target path and cross resolutions for track extrusion, each limited to 1–40 in the
 * inspector, plus flags for optimising path and cross.
 */
using System;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.DevTools;
using UnityEngine;
using Random = UnityEngine.Random;

public class TrackContainerEditorHelper : MonoBehaviour
{
    private const int minRange = 1;
    private const int maxRange = 40;

    [Range(minRange, maxRange)]
    public int targetTrackExtrusionPathResolution;
    [Range(minRange, maxRange)]
    public int targetTrackExtrusionCrossResolution;
    public bool shouldOptimisePath;
    public bool shouldOptimiseCross;

    /// <summary>
    /// Unity calls Reset when the component is added or reset, which starts both resolutions at 19
    /// with both optimisations on.
    /// </summary>
    private void Reset()
    {
        int defaultResolution = 19;
        targetTrackExtrusionPathResolution = defaultResolution;
        targetTrackExtrusionCrossResolution = defaultResolution;
        shouldOptimisePath = shouldOptimiseCross = true;
    }
}
