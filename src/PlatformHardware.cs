/*
 * Answers hardware and capability queries with fixed values. Only two read the running
 * environment: the thread-pool minimum, and the OS language mapped onto the game's language enum.
 */
using UnityEngine;
using System.Threading;

public class PlatformHardware : MonoBehaviour, IPlatformHardware
{
    #region stub parts of IPlatformHardware

    public bool IsQuitAllowed
    {
        get { return true; }
    }

    public int MaxNumOfLocalPlayers
    {
        // Four local players; PlatformPlayerInfo.GetAllSignedInProfilePlatformIds also builds
        // exactly four profile ids.
        get { return 4; }
    }

    public bool CanOnlineUserIdsBeAssociatedWithInputDevices
    {
        get { return false; }
    }

    public uint NumOfWorkerThreads
    {
        get
        {
            int minWorkerThreads;
            // GetMinThreads also returns the minimum I/O completion-port count, which is
            // discarded. The result is the pool's minimum worker count, not its maximum.
            ThreadPool.GetMinThreads(out minWorkerThreads, out _);
            return (uint)minWorkerThreads;

        }
    }

    public CalneliaSystemLanguage CurrentSystemLanguage
    {
        get { return GetCalneliaSystemLanguageFromSystemLanguage(); }
    }

    public bool IsChangeScreenResolutionAllowed
    {
        get { return true; }
    }

    public bool IsChangeToWindowedModeAllowed
    {
        get { return true; }
    }

    public bool IsChangingGraphicsQualityAllowed
    {
        get { return true; }
    }
    #endregion

    /// <summary>
    /// Maps Application.systemLanguage onto the game's languages. Portuguese becomes PortugueseBR,
    /// and any language without a case here, English included, falls through to EnglishGB.
    /// </summary>
    public static CalneliaSystemLanguage GetCalneliaSystemLanguageFromSystemLanguage()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French: return CalneliaSystemLanguage.French;
            case SystemLanguage.Italian: return CalneliaSystemLanguage.Italian;
            case SystemLanguage.German: return CalneliaSystemLanguage.German;
            case SystemLanguage.Spanish: return CalneliaSystemLanguage.Spanish;
            case SystemLanguage.Portuguese: return CalneliaSystemLanguage.PortugueseBR;
            case SystemLanguage.Japanese: return CalneliaSystemLanguage.Japanese;
            default: return CalneliaSystemLanguage.EnglishGB;
        }
    }

    #region stub parts of IPlatformHardware

    public string UniqueDeviceIdentifier
    {
        // Every device gets the same fixed string, so it cannot tell two machines apart.
        get { return "GENERIC_DEVICE"; }
    }

    public bool IsControllerVibrationSupported
    {
        get { return true; }
    }

    public bool ShouldSwapSubmitAndCancelButtonsInUI
    {
        get { return false; }
    }
    #endregion
}
