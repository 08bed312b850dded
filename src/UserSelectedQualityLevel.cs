/// <summary>
/// Three quality presets, from RunsTheBest at zero to LooksTheBest at two.
/// </summary>
public enum UserSelectedQualityLevel {
    RunsTheBest,
    Balanced,
    LooksTheBest
}
