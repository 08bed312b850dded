/// <summary>
/// Vibration strengths; None is last at 3, not the default zero.
/// </summary>
public enum VibrationLevel {
    Small,
    Medium,
    Big,
    None
}
