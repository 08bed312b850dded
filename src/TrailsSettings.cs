/*
 * The object of scene "TrailsSettings": holds every settings asset and hands each out through a
 * static accessor, which is null while there is no TrailsSettings (before its scene has loaded or
 * after it has been destroyed). Setup fills the assets' references from the asset bundles when
 * bundles are in use, checks every asset and then raises OnSettingsDidLoad.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TrailsSettings : MonoBehaviour
{
    public static TrailsSettings instance;

    /// <summary>
    /// Raised each time a setup has finished, once the values can be used.
    /// </summary>
    public static UnityEvent OnSettingsDidLoad = new UnityEvent();

    public GameSettings gameSettings;
    public UISettings uiSettings;
    public NetworkingSettings networkingSettings;
    public InteractiveTrackElementSettings interactiveTrackElementSettings;
    public SaveGameSettings saveGameSettings;
    public FontSettings fontSettings;
    public ChaseCameraSettings chaseCameraSettings;
    public ChaseCameraUISettings chaseCameraUISettings;
    public RaceCarPaintingSettings raceCarPaintingSettings;
    public RaceCarAISettings raceCarAISettings;
    public RaceCarAudioSettings raceCarAudioSettings;
    public RaceCarBoostSettings raceCarBoostSettings;
    public RaceCarMovementSettings raceCarMovementSettings;
    public RaceCarMagnetismSettings raceCarMagnetismSettings;
    public RaceCarRespawnSettings raceCarRespawnSettings;
    public RaceCarStaggerSettings raceCarStaggerSettings;
    public RubberBandingSettings rubberBandingSettings;
    public SparksSettings sparksSettings;
    public TrackSurfaceSettings trackSurfaceSettings;

    public static GameSettings game { get { return instance ? instance.gameSettings : null; } }
    public static UISettings ui { get { return instance ? instance.uiSettings : null; } }
    public static NetworkingSettings networking { get { return instance ? instance.networkingSettings : null; } }
    public static InteractiveTrackElementSettings interactiveTrackElement { get { return instance ? instance.interactiveTrackElementSettings : null; } }
    public static SaveGameSettings saveGame { get { return instance ? instance.saveGameSettings : null; } }
    public static FontSettings fonts { get { return instance ? instance.fontSettings : null; } }
    public static ChaseCameraSettings chaseCamera { get { return instance ? instance.chaseCameraSettings : null; } }
    public static ChaseCameraUISettings chaseCameraUI { get { return instance ? instance.chaseCameraUISettings : null; } }
    public static RaceCarPaintingSettings raceCarPainting { get { return instance ? instance.raceCarPaintingSettings : null; } }
    public static RaceCarAISettings raceCarAI { get { return instance ? instance.raceCarAISettings : null; } }
    public static RaceCarAudioSettings raceCarAudio { get { return instance ? instance.raceCarAudioSettings : null; } }
    public static RaceCarBoostSettings raceCarBoost { get { return instance ? instance.raceCarBoostSettings : null; } }
    public static RaceCarMovementSettings raceCarMovement { get { return instance ? instance.raceCarMovementSettings : null; } }
    public static RaceCarMagnetismSettings raceCarMagnetism { get { return instance ? instance.raceCarMagnetismSettings : null; } }
    public static RaceCarRespawnSettings raceCarRespawn { get { return instance ? instance.raceCarRespawnSettings : null; } }
    public static RaceCarStaggerSettings raceCarStagger { get { return instance ? instance.raceCarStaggerSettings : null; } }
    public static RubberBandingSettings rubberBanding { get { return instance ? instance.rubberBandingSettings : null; } }
    public static SparksSettings sparks { get { return instance ? instance.sparksSettings : null; } }
    public static TrackSurfaceSettings trackSurface { get { return instance ? instance.trackSurfaceSettings : null; } }

    void Awake()
    {
        if(!instance)
        {
            instance = this;
        }
    }

    void OnDestroy()
    {
        if(instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Started by EntryPoint on its own object, which it destroys soon after; the setup itself
    /// runs on this object, so it still completes. Without asset bundles it completes at once.
    /// </summary>
    public IEnumerator DoEarlySetup()
    {
        yield return StartCoroutine(setupAllSettings());
    }

    /// <summary>
    /// Called by LoadingController once the persistent asset bundles have loaded.
    /// </summary>
    public void DoSetup()
    {
        StartCoroutine(setupAllSettings());
    }

    TrailsSettingsBase[] allSettings()
    {
        return new TrailsSettingsBase[] {
            gameSettings, uiSettings, networkingSettings, interactiveTrackElementSettings, saveGameSettings,
            fontSettings, chaseCameraSettings, chaseCameraUISettings, raceCarPaintingSettings, raceCarAISettings,
            raceCarAudioSettings, raceCarBoostSettings, raceCarMovementSettings, raceCarMagnetismSettings,
            raceCarRespawnSettings, raceCarStaggerSettings, rubberBandingSettings, sparksSettings, trackSurfaceSettings
        };
    }

    IEnumerator setupAllSettings()
    {
        TrailsSettingsBase[] settings = allSettings();

        for(int i = 0; i < settings.Length; i++)
        {
            if(settings[i])
            {
                yield return StartCoroutine(settings[i].LinkReferences());
            }
        }

        for(int i = 0; i < settings.Length; i++)
        {
            if(settings[i])
            {
                settings[i].CheckReferences();
            }
        }

        OnSettingsDidLoad.Invoke();
    }
}
