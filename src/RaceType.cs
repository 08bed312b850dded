/// <summary>
/// Race modes, with Race as the default zero value.
/// </summary>
public enum RaceType {
    Race,
    TimeTrial
}
