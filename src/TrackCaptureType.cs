/// <summary>
/// Capture states with explicit values from 0 to 3, with Wildcard as zero.
/// </summary>
public enum TrackCaptureType {
    Wildcard = 0,
    Captured = 1,
    Contested = 2,
    Static = 3,
}
