// Stand-in for Unity Standard Assets cinematic effects (UnityStandardAssets.CinematicEffects), written for the .NET build: inert camera effects toggled by `enabled`.
namespace UnityStandardAssets.CinematicEffects
{
    public class AmbientOcclusion : UnityEngine.MonoBehaviour { }
    public class LensAberrations : UnityEngine.MonoBehaviour { }
    public class DepthOfField : UnityEngine.MonoBehaviour { }
    public class Bloom : UnityEngine.MonoBehaviour { }
}
