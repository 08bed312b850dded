using UnityEngine;

/// <summary>Represents result of TrackProbe raycast.</summary>
[System.Serializable]
public struct TrackProbeSample {
    public TrackProbeType type;
    public TrackSurfaceType surface;
    public Vector3 position;
    public Vector3 up;
}
