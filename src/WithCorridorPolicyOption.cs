/// <summary>
/// Corridor policy choices, from Explore at zero to WideLine at eight.
/// </summary>
public enum WithCorridorPolicyOption {
    Explore,
    Explore0,
    Explore1,
    Explore2,
    Explore3,
    TeamFastest,
    TeamAttack,
    Shortest,
    WideLine
}
