// Scene "TrailsSettings": the TrailsSettings object holding every settings asset, each loaded from Assets/Settings by
// its class name.
using UnityEngine;

/// <summary>
/// Builds the settings holder in one call and makes a new object each time it runs, so calling
/// Build twice leaves two TrailsSettings objects.
/// </summary>
public static class TrailsSettingsScene
{
    public static void Build()
    {
        // The GameObject and its TrailsSettings component are made in one step, and every field
        // below is filled on that component.
        var settings = new GameObject("TrailsSettings").AddComponent<TrailsSettings>();
        // Each asset is found by a string that must match its asset name. Resources.Load returns
        // null when no asset of that name and type is found, so a renamed or missing asset leaves
        // its field null with no error here. It fails only where the field is read.
        settings.gameSettings = Resources.Load<GameSettings>("GameSettings");
        settings.uiSettings = Resources.Load<UISettings>("UISettings");
        settings.networkingSettings = Resources.Load<NetworkingSettings>("NetworkingSettings");
        settings.interactiveTrackElementSettings = Resources.Load<InteractiveTrackElementSettings>("InteractiveTrackElementSettings");
        settings.saveGameSettings = Resources.Load<SaveGameSettings>("SaveGameSettings");
        settings.fontSettings = Resources.Load<FontSettings>("FontSettings");
        settings.chaseCameraSettings = Resources.Load<ChaseCameraSettings>("ChaseCameraSettings");
        settings.chaseCameraUISettings = Resources.Load<ChaseCameraUISettings>("ChaseCameraUISettings");
        settings.raceCarPaintingSettings = Resources.Load<RaceCarPaintingSettings>("RaceCarPaintingSettings");
        settings.raceCarAISettings = Resources.Load<RaceCarAISettings>("RaceCarAISettings");
        settings.raceCarAudioSettings = Resources.Load<RaceCarAudioSettings>("RaceCarAudioSettings");
        settings.raceCarBoostSettings = Resources.Load<RaceCarBoostSettings>("RaceCarBoostSettings");
        settings.raceCarMovementSettings = Resources.Load<RaceCarMovementSettings>("RaceCarMovementSettings");
        settings.raceCarMagnetismSettings = Resources.Load<RaceCarMagnetismSettings>("RaceCarMagnetismSettings");
        settings.raceCarRespawnSettings = Resources.Load<RaceCarRespawnSettings>("RaceCarRespawnSettings");
        settings.raceCarStaggerSettings = Resources.Load<RaceCarStaggerSettings>("RaceCarStaggerSettings");
        settings.rubberBandingSettings = Resources.Load<RubberBandingSettings>("RubberBandingSettings");
        settings.sparksSettings = Resources.Load<SparksSettings>("SparksSettings");
        settings.trackSurfaceSettings = Resources.Load<TrackSurfaceSettings>("TrackSurfaceSettings");
    }
}
