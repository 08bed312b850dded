/*
 * Serves the inspector-assigned forwardsOnly and backwardsOnly segment arrays as Forwards and
 * Backwards, returning those same array instances, which may be null.
 */
using UnityEngine;


using FluffyUnderware.Curvy;

[AddComponentMenu("TrackSplineConnections")]
public class TrackSplineConnections : MonoBehaviour, ITrackSplineConnection
{
    public TrackSplineSegment[] forwardsOnly;
    public TrackSplineSegment[] backwardsOnly;
    
    public TrackSplineSegment[] Forwards
    {
        get
        {
            return forwardsOnly;
        }
    }

    public TrackSplineSegment[] Backwards
    {
        get
        {
            return backwardsOnly;
        }
    }
}
