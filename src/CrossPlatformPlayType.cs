/// <summary>
/// Cross-platform play preference with explicit values; zero means no preference set.
/// </summary>
public enum CrossPlatformPlayType
{
    NoPreferenceSet = 0,
    Disabled = 1,
    EnabledAgainstAll = 2,
    EnabledAgainstPS4AndPCOnly = 3,
}
