// Stand-in for the Unity engine (not the real engine): Application, Screen, SystemInfo, QualitySettings, Cursor, Debug.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum ScreenOrientation { LandscapeRight = 4 }

    public static class Application
    {
        // Env var PERSISTENT_DATA_PATH, else ./save; the folder is created.
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "save");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static bool isEditor => false;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Engine.QuitRequested = true;
        public static bool CanStreamedLevelBeLoaded(string levelName) => !string.IsNullOrEmpty(levelName) && (Engine.CanBuildScene?.Invoke(levelName) ?? true);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, whereas Unity reports the real window or display size.
        /// </summary>
        public static int width { get; } = 1280;
        public static int height { get; } = 720;
        public static ScreenOrientation orientation { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel => "PC";
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        /// <summary>
        /// Prints to standard output just like Log, with no error marking or stack trace as in
        /// Unity's console.
        /// </summary>
        public static void LogError(object message) => Console.WriteLine(message ?? "Null");
    }
}
