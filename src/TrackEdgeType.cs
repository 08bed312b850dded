/// <summary>
/// Edge kinds; Unknown (zero) is a separate value from None (one).
/// </summary>
public enum TrackEdgeType {
    Unknown,
    None,
    Drop,
    Barrier
}
