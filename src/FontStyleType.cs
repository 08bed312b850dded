/// <summary>
/// Internal font style names: normal, outlined, title and countdown text.
/// </summary>
enum FontStyleType
{
    Normal,
    Outlined,
    Title,
    Countdown,
}
