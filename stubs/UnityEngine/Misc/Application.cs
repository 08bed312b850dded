// Stand-in for UnityEngine's Application, Screen, QualitySettings and Cursor, written for the .NET build.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXDashboardPlayer = 4, WindowsEditor = 7,
        LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32
    }

    public enum SystemLanguage
    {
        English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Portuguese = 28, Spanish = 34, Unknown = 42
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Application
    {
        internal static bool quitRequested;

        // Host settings (stand-in only): TRAILS_PLATFORM and TRAILS_LANGUAGE name an enum member; Reset keeps them.
        public static RuntimePlatform platform { get; set; } = FromEnv("TRAILS_PLATFORM", RuntimePlatform.LinuxPlayer);
        public static SystemLanguage systemLanguage { get; set; } = FromEnv("TRAILS_LANGUAGE", SystemLanguage.English);
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Defaults to the working directory; Unity gives a per-user folder named from the company
        /// and product.
        /// </summary>
        public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string version { get; set; } = "1.0";

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static bool runInBackground { get; set; }

        // Asks the engine loop to stop (it reads quitRequested).
        public static void Quit() => quitRequested = true;
        /// <summary>
        /// The exit code is ignored here; Unity uses it as the process exit code on quitting.
        /// </summary>
        public static void Quit(int exitCode) => quitRequested = true;

        static T FromEnv<T>(string variable, T fallback) where T : struct
            => Enum.TryParse(Environment.GetEnvironmentVariable(variable), true, out T v) ? v : fallback;

        // The state the game changes goes back to a fresh start; the host settings above stay. Also resets the rest of the misc stand-ins.
        internal static void ResetState()
        {
            quitRequested = false;
            targetFrameRate = -1;
            backgroundLoadingPriority = ThreadPriority.Normal;
            runInBackground = false;
            Debug.ResetState();
            Screen.ResetState();
            QualitySettings.ResetState();
            Cursor.ResetState();
            Shader.ResetState();
            Graphics.ResetState();
            Gizmos.ResetState();
            Assertions.Assert.raiseExceptions = false;
            RenderTexture.ResetState();
            Camera.ResetState();
            AudioListener.ResetState();
            AssetBundle.ResetState();
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static Resolution[] available = DefaultResolutions();
        static int screenWidth, screenHeight, screenRefresh;
        // As the player does, the last resolution set is kept in the PlayerPrefs file and restored at the next start.
        const string widthKey = "Screenmanager Resolution Width", heightKey = "Screenmanager Resolution Height",
            refreshKey = "Screenmanager Resolution Refresh Rate", fullScreenKey = "Screenmanager Is Fullscreen mode";

        static Screen() => ResetState();

        static Resolution[] DefaultResolutions() => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static int width => screenWidth;
        public static int height => screenHeight;
        /// <summary>
        /// Fixed at 96 here; Unity reports the display's real DPI, or 0 when it is unknown.
        /// </summary>
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution => new Resolution { width = screenWidth, height = screenHeight, refreshRate = screenRefresh };
        // Settable by the host (stand-in only); never empty.
        public static Resolution[] resolutions
        {
            get => (Resolution[])available.Clone();
            set => available = value != null && value.Length > 0 ? (Resolution[])value.Clone() : DefaultResolutions();
        }

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // The new size shows in width and height at once; Unity applies a resolution switch
            // only when the current frame ends. A refresh rate of 0 or less keeps the last one
            // here.
            screenWidth = width;
            screenHeight = height;
            if (preferredRefreshRate > 0) screenRefresh = preferredRefreshRate;
            fullScreen = fullscreen;
            PlayerPrefs.SetInt(widthKey, screenWidth);
            PlayerPrefs.SetInt(heightKey, screenHeight);
            PlayerPrefs.SetInt(refreshKey, screenRefresh);
            PlayerPrefs.SetInt(fullScreenKey, fullscreen ? 1 : 0);
        }

        internal static void ResetState()
        {
            screenWidth = PlayerPrefs.GetInt(widthKey, 1920); screenHeight = PlayerPrefs.GetInt(heightKey, 1080); screenRefresh = PlayerPrefs.GetInt(refreshKey, 60);
            fullScreen = PlayerPrefs.GetInt(fullScreenKey, 1) != 0;
        }
    }

    public static class QualitySettings
    {
        // Unity's six default levels plus the level the game's TrailsQualitySettings name by default; the host may set its own list.
        static string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra", "ArtTarget" };
        static int level = 5;

        public static string[] names
        {
            get => (string[])levelNames.Clone();
            set { levelNames = value?.ToArray() ?? new string[0]; level = Math.Min(level, Math.Max(0, levelNames.Length - 1)); }
        }
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (levelNames.Length > 0) level = Math.Max(0, Math.Min(index, levelNames.Length - 1));
        }

        internal static void ResetState() { level = Math.Min(5, Math.Max(0, levelNames.Length - 1)); vSyncCount = 1; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        internal static void ResetState() { visible = true; lockState = CursorLockMode.None; }
    }
}
