/// <summary>
/// Language options, with Unknown as the default zero value.
/// </summary>
public enum CalneliaSystemLanguage {
    Unknown,
    EnglishGB,
    EnglishUS,
    French,
    Italian,
    German,
    Spanish,
    PortugueseBR,
    Japanese
}
