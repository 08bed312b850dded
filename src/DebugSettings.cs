/*
 * Editor and test switches grouped by area: loading and feature toggles, a frontend track
 * override, launch options for starting straight in a track scene, matchmaking overrides, language
 * and player-name overrides, and simulated command-line arguments. It derives directly from
 * ScriptableObject rather than TrailsSettingsBase, so it has no asset-bundle loading step.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

/// <summary>
/// Plain class wrapping a single character index.
/// </summary>
public class DebugModeCharacterIndex {
    public int characterIndex;
}

[CreateAssetMenu(menuName="Trails/DebugSettings")]
public class DebugSettings : ScriptableObject
{
    [Header("General Debug")]
    public bool isControllerVibrationDisabled;
    public bool dontLoadCosmeticScenes;
    public bool dontLoadLightingScene;
    public bool dontLoadAudioScenes;
    public bool unlockAllTournamentChapters;
    public bool forceSpecificColourPairToBeUsed;
    public int colourPairIndexToForceTo;
    public bool enableLiveUpdateTeamColors;
    public bool allowRightStickButtonToTakeScreenshotsInEditor;
	/// <summary>
	/// FormerlySerializedAs keeps values that were saved under the old field name.
	/// </summary>
	[FormerlySerializedAs("dontUseAssetBundles")]
	public bool dontUseAssetBundlesInEditor;
    public bool enableLiveUpdateGraphicsProperties;

    [Header("Frontend Debug")]
    [Tooltip("Force a particular track scene to load in the background of the frontend, rather than it defaulting to random")]
    public TrackSettings forceLoadSpecificFrontendTrackScene;

	// Race settings
    [Header("Launch settings when loading directly into track scene")]
    public RaceMode debugRaceMode;
    public DebugModeBool disableAllAICars;
    public int numOfLapsInDebugRace;
    public DebugModeBool forceInfiniteRace;
    public DebugModeBool forceMirrorMode;
    public DebugModeBool forceReverseMode;
    public CharacterProfile forcePlayerCharacter;

    [Header("Multiplayer Debug")]
    public bool disableCrossPlatformMultiplayer;
    [Tooltip("Only matchmake with users who also have the same key set")]
    public string uniqueMatchmakingPoolKey;
    public TrackSettings forceMatchmakingTrack;
    public RaceMode forceMatchmakingRaceMode;
    public bool dontShuffleTeamsInMatchmaking;
    public bool disableAIInMatchmaking;
	public DebugModeBool forceMirrorModeInMatchmaking;
	public DebugModeBool forceReverseModeInMatchmaking;
	public bool isVoiceCommsDisabled;

    // Adjust language for localisation testing
    [Header("Localisation")]
    public bool overrideSystemLanguage;
    public CalneliaSystemLanguage languageToOverrideTo;
    public bool overridePlayerName;
    public string playerNameToOverrideTo;

    [Header("System")]
    public string[] simulatedCommandLineArguments;

    private void Awake()
    {
    }
}
