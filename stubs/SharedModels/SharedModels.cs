// Stand-in for the SharedModels namespace, imported but unused by the game's scripts; the internal placeholder class only lets `using SharedModels;` resolve.
namespace SharedModels
{
    internal static class NamespacePlaceholder { }
}
