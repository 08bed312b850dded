/// <summary>
/// Identifies the platform and gives its branch, frame, physics and vsync targets, plus periodic
/// housekeeping.
/// </summary>
public interface IPlatformService
{
    string GUID { get; }

    DistributionBranch currentDistributionBranch { get; }

    void DoPeriodicHousekeeping();

    uint GetTargetFrameRate { get; }
    uint GetTargetPhysicsRate { get; }
    uint GetVSyncCount { get; }
}
