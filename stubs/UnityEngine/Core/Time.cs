// Stand-in for UnityEngine.Time, advanced by the engine loop (not the wall clock), written for the .NET build.
namespace UnityEngine
{
    public static class Time
    {
        internal static float frameTime, frameDelta, unscaledFrameTime, unscaledFrameDelta, fixedNow, levelLoadTime;
        internal static bool inFixedStep;

        public static float time => inFixedStep ? fixedNow : frameTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedTime => fixedNow;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime => unscaledFrameTime;
        public static float unscaledDeltaTime => unscaledFrameDelta;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        /// <summary>
        /// This stub returns the raw frame delta with no smoothing. Unity's smoothDeltaTime is a
        /// smoothed average over recent frames.
        /// </summary>
        public static float smoothDeltaTime => frameDelta;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => unscaledFrameTime;
        public static float timeSinceLevelLoad => frameTime - levelLoadTime;
        public static bool inFixedTimeStep => inFixedStep;
        public static int captureFramerate { get; set; }

        internal static void ResetState()
        {
            frameTime = frameDelta = unscaledFrameTime = unscaledFrameDelta = fixedNow = levelLoadTime = 0f;
            inFixedStep = false; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 0.3333333f;
        }
    }
}
