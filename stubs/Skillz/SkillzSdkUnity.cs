// Stand-in for the Skillz SDK namespace (SkillzSdkUnity), imported but unused by the game's scripts; the internal placeholder class only lets `using SkillzSdkUnity;` resolve.
namespace SkillzSdkUnity
{
    internal static class NamespacePlaceholder { }
}
