/// <summary>
/// Connection kinds, with Unknown as the default zero value.
/// </summary>
public enum TrackConnectionType {
    Unknown,
    Normal,
    Drop
}
