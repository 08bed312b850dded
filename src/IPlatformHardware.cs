/// <summary>
/// Reports what the current platform allows, all as read-only properties, so callers only query and
/// never set. It covers quitting, the local player limit, worker thread count, system language, and
/// changes to resolution, windowed mode and graphics quality. It also covers a machine identifier,
/// controller vibration, whether devices stay tied to online user ids, and whether UI swaps its
/// submit and cancel buttons.
/// </summary>
public interface IPlatformHardware
{
    bool IsQuitAllowed { get; }
    int MaxNumOfLocalPlayers { get; } // 0 for unlimited.

    bool CanOnlineUserIdsBeAssociatedWithInputDevices { get; } // True if the device that uses an online user id will always use that input device.

    uint NumOfWorkerThreads { get; } // The number of physical threads available to run tasks on.

    CalneliaSystemLanguage CurrentSystemLanguage { get; } // Return the language of the system, if available, otherwise how else to decide what language to display?

    bool IsChangeScreenResolutionAllowed { get; }
    bool IsChangeToWindowedModeAllowed { get; }
    bool IsChangingGraphicsQualityAllowed { get; }

    string UniqueDeviceIdentifier { get; } // Something that can be used as a machine GUID.

    bool IsControllerVibrationSupported { get; } // Some systems like Switch can support multiple types of vibration, but can only use one at once. We might want to disallow giving controller vibration feedback, because it's implied to the user when they do it.

    bool ShouldSwapSubmitAndCancelButtonsInUI { get; }
}
