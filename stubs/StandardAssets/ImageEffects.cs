// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects), written for the .NET build: inert camera effects toggled by `enabled`.
namespace UnityStandardAssets.ImageEffects
{
    public class EdgeDetection : UnityEngine.MonoBehaviour { }
    public class ScreenOverlay : UnityEngine.MonoBehaviour { }
    public class VignetteAndChromaticAberration : UnityEngine.MonoBehaviour { }
    public class MotionBlur : UnityEngine.MonoBehaviour { }

    public class SunShafts : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Transform sunTransform;
    }
}
