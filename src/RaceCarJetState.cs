/// <summary>
/// Jet state: unavailable, available or firing; Unavailable is the zero default.
/// </summary>
public enum RaceCarJetState
{
    Unavailable,
    Available,
    Firing,
}
