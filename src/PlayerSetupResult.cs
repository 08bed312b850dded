/// <summary>
/// Result of setting up a player for a device; every failure kind precedes Success.
/// </summary>
public enum PlayerSetupResult
{
    FailedSignIn,
    FailedLoad,
    FailedPermission,
    FailedBusy,
    FailedTimeout,
    Failed,
    Success
}
