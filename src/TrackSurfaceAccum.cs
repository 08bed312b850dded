// A per-team counter of track surface samples; the caller holds one per team and the hex sections count into it.
public struct TrackSurfaceAccum
{
    public int accum;
}
