/// <summary>
/// The distribution branch a build reports through IPlatformService.currentDistributionBranch.
/// </summary>
public enum DistributionBranch
{
    Development,
    Beta,
    Production,
}
