// Stand-in for UnityEngine.Application, Screen and SystemInfo (headless engine stand-in).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, Chinese = 6, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Play state, focus, platform, language and reachability are fixed values here, not
        /// queried from the device as Unity does.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isFocused { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string identifier { get { return "com.fenbetor.valroren"; } }
        public static string productName { get { return "Valroren"; } }
        public static string companyName { get { return "FendaDex"; } }
        public static string version { get { return "1.0.0"; } }
        public static string unityVersion { get { return "2018.4.0f1"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static string persistentDataPath
        {
            get
            {
                // Unity derives this path from the platform and product; this stub reads
                // GAME_DATA_DIR, else a .valroren folder in the user profile, and creates the
                // directory on each read.
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".valroren");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var dir = Path.Combine(persistentDataPath, "Cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string dataPath { get { return DataFolder.Root; } }
        public static string streamingAssetsPath { get { return Path.Combine(DataFolder.Root, "StreamingAssets"); } }

        public static event Action<string, string, LogType> logMessageReceived;
        public static event Action quitting;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
        }

        public static void Quit()
        {
            if (quitting != null) quitting();
            Engine.Quit();
        }

        /// <summary>
        /// The exit code is ignored here, whereas Unity hands it to the process as it exits.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Quit();
        }

        public static void OpenURL(string url)
        {
            // Only logs the address, whereas Unity opens it in the system browser.
            Debug.Log("[Application] OpenURL " + url);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get { return 420f; } }
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "headless-device"; } }
        public static string deviceModel { get { return "Headless"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int systemMemorySize { get { return 4096; } }
    }

    internal static class DataFolder
    {
        static string root;

        internal static string Root
        {
            get
            {
                if (root != null) return root;
                var env = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR");
                if (!string.IsNullOrEmpty(env) && Directory.Exists(env)) return root = env;
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                {
                    var dir = new DirectoryInfo(start);
                    while (dir != null)
                    {
                        var candidate = Path.Combine(dir.FullName, "data");
                        if (File.Exists(Path.Combine(candidate, "Scenes", "build.json"))) return root = candidate;
                        dir = dir.Parent;
                    }
                }
                return root = Path.Combine(Directory.GetCurrentDirectory(), "data");
            }
        }
    }
}
