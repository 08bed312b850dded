/// <summary>
/// Chooses whether probe channel results are filtered or unfiltered.
/// </summary>
public enum TrackProbeChannelOption {
    Filtered,
    NoFiltering
}
