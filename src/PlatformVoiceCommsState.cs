/// <summary>
/// Lifecycle stages of platform voice comms, starting at Uninitialised as zero.
/// </summary>
public enum PlatformVoiceCommsState
{
    Uninitialised = 0,
    Initialising,
    Initialised,
    ShuttingDown,
}
