using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;

// The root of a track's gameplay scene: holds the track's settings, its painting and navigation parts and its starting grids.
// The loading controller waits for its instance before it spawns the race cars.
[DisallowMultipleComponent]
public class TrackContainer : MonoBehaviour
{
    public static TrackContainer instance { get; private set; }

    [Header("Track")]
    public TrackSettings trackSettings;

    [Header("Painting")]
    public TrackSurfaceHexManager hexManager;
    public TrackPainterManager painterManager;

    [Header("Navigation")]
    public TrackNavigationAnalyser currentTrackAnalyser;

    [Header("Starting Grid")]
    public StartingGrid startingGrid;
    public StartingGrid startingGridReverse;
    public TrackProgressSegment startingGridAnchorSegment;

    [Header("Presentation")]
    public RuntimeAnimatorController trackIntroAnimationController;
    public PostProcessingProfile postProcessingProfile;

    void Awake()
    {
        instance = this;

        // Painting writes team annotations to the portals of the paintable surface
        TrackNavigationPortal.configurePaintableCache(findPaintablePortals());
    }

    void OnDestroy()
    {
        if (instance != this)
            return;

        TrackNavigationPortal.configurePaintableCache(null);
        instance = null;
    }

    TrackNavigationPortal[] findPaintablePortals()
    {
        var analysers = GetComponentsInChildren<TrackNavigationAnalyser>();
        if (analysers.Length == 0)
            return null;

        // The portals of each direction the track holds, as a race either way may run on the loaded track
        var paintable = new List<TrackNavigationPortal>();
        foreach (var analyser in analysers)
        {
            for (int i = 0; analyser.navigationPortals != null && i < analyser.navigationPortals.Length; ++i)
            {
                var portal = analyser.navigationPortals[i];
                if (portal != null && portal.type.surface == TrackSurfaceType.Paintable)
                    paintable.Add(portal);
            }
        }

        return paintable.ToArray();
    }
}
