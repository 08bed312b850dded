/// <summary>
/// Probe hit kinds, with Empty as the default zero value.
/// </summary>
public enum TrackProbeType {
    Empty,
    Drivable,
    Barrier
}
