/// <summary>
/// Overwrite rules: always, or only when the new value is higher or lower.
/// </summary>
public enum WriteMode {
    AlwaysOverwrite,
    OverwriteIfHigher,
    OverwriteIfLower
}
