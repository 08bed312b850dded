/// <summary>
/// Plain value bundle of system settings: resolution, graphics quality, windowed mode, three
/// volumes, cross-platform play type and matchmaking region.
/// </summary>
public struct SystemPreferencesData {
    // Resolution
    public uint screenResolutionWidth;
    public uint screenResolutionHeight;
    public uint screenRefreshRate;

    // Graphics
    public uint graphicsQuality;

    // Screen mode
    public bool runInWindowedMode;

    // Audio
    public uint sfxVolume;
    public uint musicVolume;
    public uint voiceCommsVolume;

    // Play type
    public CrossPlatformPlayType crossPlatformPlayType;

    // Matchmaking region
    public CloudRegionCode matchmakingRegion;
}
