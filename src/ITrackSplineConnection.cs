/// <summary>
/// Lists the spline segments reachable forwards and backwards from a connection.
/// </summary>
public interface ITrackSplineConnection
{
    TrackSplineSegment[] Forwards { get; }
    TrackSplineSegment[] Backwards { get; }
}
