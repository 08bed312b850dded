/*
 * Single access point to the platform subsystems. A scene object holds serialized references to
 * the saved-data, networking, stats, player-info, hardware, error, voice and title-data
 * components, and static properties expose them through the instance set in Awake. Initialisation
 * keeps the object alive across scene loads and applies frame-rate, physics-rate and vsync
 * settings. Every static accessor returns null while no instance is set, that is before Awake or
 * after ShutdownService.
 */
using UnityEngine;

[ScriptExecutionOrder(-1000)]
public class PlatformService : MonoBehaviour, IPlatformService
{
    private enum DebuggerState
    {
        None,
        Profiles,
        Networking,
        Max
    }

    #region platform service interface members

    static bool everInitialized = false;
    public static PlatformService instance;

    [SerializeField]
    protected PlatformSavedData _savedData;
    [SerializeField]
    protected PlatformNetworking _networking;
    [SerializeField]
    protected PlatformStats _stats;
    [SerializeField]
    protected PlatformPlayerInfo _playerInfo;
    [SerializeField]
    protected PlatformHardware _hardware;
    [SerializeField]
    protected PlatformErrors _platformErrors;
    [SerializeField]
    protected PlatformVoiceComms _platformVoiceComms;
    [SerializeField]
    protected PlatformTitleData _platformTitleData;

    public void DoPeriodicHousekeeping()
    {
    }

    public uint GetTargetFrameRate
    {
        get { return 0; }
    }

    public uint GetTargetPhysicsRate
    {
        get { return 60; }
    }

    public uint GetVSyncCount
    {
        get { return 1; }
    }

    public static void DoEarlyInitialisation()
    {
    }

    /// <summary>
    /// Only reports whether the instance field is set; it does not check the component references.
    /// </summary>
    public static bool isInitialized
    {
        get { return (instance != null); }
    }

    public static PlatformSavedData savedData
    {
        get { return (instance != null) ? instance._savedData : null; }
    }

    public static PlatformNetworking networking
    {
        get { return (instance != null) ? instance._networking : null; }
    }

    public static PlatformStats stats
    {
        get { return (instance != null) ? instance._stats : null; }
    }

    public static PlatformPlayerInfo playerInfo
    {
        get { return (instance != null) ? instance._playerInfo : null; }
    }

    public static PlatformHardware hardware
    {
        get { return (instance != null) ? instance._hardware : null; }
    }

    public static PlatformErrors errors
    {
        get { return (instance != null) ? instance._platformErrors : null; }
    }

    public static PlatformVoiceComms voiceComms
    {
        get { return (instance != null) ? instance._platformVoiceComms : null; }
    }

    public static PlatformTitleData titleData
    {
        get { return (instance != null) ? instance._platformTitleData : null; }
    }

    public string GUID
    {
        get { return "generic"; }
    }

    public string BranchIdentifier
    {
        get;
        private set;
    }

    public DistributionBranch currentDistributionBranch
    {
        get { return DistributionBranch.Production; }
    }

    void InitService()
    {
        // Keeps this object across scene loads, so the static accessors stay valid after level
        // changes.
        DontDestroyOnLoad(this);
        everInitialized = true;
        instance = this;
        enabled = true;
        // Reads this class's own properties: target frame rate 0, physics step 1/60, about 0.0167
        // seconds, and vsync count 1.
        Application.targetFrameRate = (int)instance.GetTargetFrameRate;
        // The 1.0f literal makes this floating-point division; integer division of 1 by 60 would
        // give 0.
        Time.fixedDeltaTime = 1.0f / instance.GetTargetPhysicsRate;
        QualitySettings.vSyncCount = (int)instance.GetVSyncCount;
    }

    void ShutdownService()
    {
        // Clears only the instance reference. Afterwards every static accessor returns null,
        // though the object itself is not destroyed.
        instance = null;
    }

    void QuitService()
    {
        Application.Quit();
    }

    #endregion

    #region unity specific service members

    void Awake()
    {
        // Outside play mode nothing is initialised and instance stays null.
        if (!Application.isPlaying)
        {
            return;
        }
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        InitService();
    }

    #endregion


    #region debugger parts of IPlatformService

    [Header("Debug")]
    DebuggerState debuggerState = DebuggerState.None;
    Vector2 debuggerScrollPos = new Vector2();

    public static string[] LocalPlayerPlatformBlockList;
    #endregion
}
