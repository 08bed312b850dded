/// <summary>
/// Surface kinds with explicit values from 0 to 4, with Unknown as zero.
/// </summary>
public enum TrackSurfaceType {
    Unknown = 0,
    Paintable = 1,
    Unpaintable = 2,
    Offroad = 3,
    Outside = 4
}
