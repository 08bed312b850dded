/*
 * Walks a brush along cached spline samples, one sample for each Update in which dirty is set; the
 * component starts disabled. Each such frame loads the next sample and keeps the previous position
 * as the stroke start. After the last sample it disables itself and rewinds counter to 0.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

[AddComponentMenu("TrackCaptureSpline")]
public class TrackCaptureSpline : TrackCaptureBrush
{
    [ReadOnly] public bool hasDetectedTrack;
    public LayerMask layerMask;

    [ReadOnly] public CurvySpline spline;
    [ReadOnly] public int splineCacheSize;
    [ReadOnly] public Vector3[] splinePositionCache;
    [ReadOnly] public Vector2[] splineTexcoordCache;
    public MeshRenderer[] splineSurfaceCache;
    public TrackCaptureType splineType;
    public int splineTeam;
    public float splineRadius;
    private int counter;


    // Start is called before the first frame update
    void Start()
    {
        enabled = false;
    }

    /// <summary>
    /// Invalid while dirty, that is, until Update has loaded the next sample and cleared the flag.
    /// </summary>
    public override bool isValidBrush() { return !dirty && hasDetectedTrack && isActiveAndEnabled; }

    // Update is called once per frame
    void Update()
    {
        if(dirty) {
            dirty = false;
            {
                type = splineType;
                team = splineTeam;
                radius = splineRadius;
                texcoord = splineTexcoordCache[counter];
                prevPaintingPosition = currPaintingPosition;
                currPaintingPosition = splinePositionCache[counter];
                cachedSurfaceMesh = splineSurfaceCache[counter];
                bounds = new Bounds(currPaintingPosition, Vector3.one * radius);
                // For example, with 10 samples the tenth dirty frame writes index 9, counter
                // reaches 10, and the brush disables and rewinds.
                if((counter +=1 ) >= splinePositionCache.Length) {
                    enabled = false;
                    counter = 0;
                }
            }
        }
    }
}
