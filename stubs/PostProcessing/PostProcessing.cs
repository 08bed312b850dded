// Stand-in for Unity's Post-processing Stack v1 (UnityEngine.PostProcessing), written for the .NET build: profiles keep their models and settings; nothing renders.
using System;

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public FogModel fog = new FogModel();
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
        public MotionBlurModel motionBlur = new MotionBlurModel();
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public VignetteModel vignette = new VignetteModel();
    }

    [Serializable]
    public abstract class PostProcessingModel
    {
        [SerializeField] bool m_Enabled;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    /// <summary>
    /// Only enabled is kept here, while each of the library's models also has a settings struct.
    /// </summary>
    [Serializable] public class FogModel : PostProcessingModel { }
    [Serializable] public class AmbientOcclusionModel : PostProcessingModel { }
    [Serializable] public class DepthOfFieldModel : PostProcessingModel { }
    [Serializable] public class MotionBlurModel : PostProcessingModel { }
    [Serializable] public class BloomModel : PostProcessingModel { }
    [Serializable] public class VignetteModel : PostProcessingModel { }

    [Serializable]
    public class AntialiasingModel : PostProcessingModel
    {
        public enum Method { Fxaa, Taa }

        [Serializable]
        public struct Settings
        {
            /// <summary>
            /// Only the method, while the library's struct also holds FXAA and TAA settings.
            /// </summary>
            public Method method;
        }

        [SerializeField] Settings m_Settings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
    }

    [Serializable]
    public class ColorGradingModel : PostProcessingModel
    {
        [Serializable]
        public struct LogWheelsSettings
        {
            public Color slope;
        }

        [Serializable]
        public struct ColorWheelsSettings
        {
            public LogWheelsSettings log;
        }

        [Serializable]
        public struct Settings
        {
            /// <summary>
            /// Holds only the wheels, while the library's struct also has tonemapping, curves and
            /// more.
            /// </summary>
            public ColorWheelsSettings colorWheels;
        }

        [SerializeField] Settings m_Settings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
    }
}
