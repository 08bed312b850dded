/// <summary>
/// Joinability states, with NotJoinable as the default zero value.
/// </summary>
public enum RichPresenceState {
    NotJoinable,
    Joinable,
    NotJoinableInRace
}
