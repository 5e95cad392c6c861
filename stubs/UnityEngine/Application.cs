// Stand-in for UnityEngine.Application: the data paths lie under the start's data folder
// (EngineLoop.DataFolder); reading one makes no folder; Quit ends EngineLoop.Run.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32 }

    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, ChineseSimplified = 40, Unknown = 43 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string dataPath { get { return Folder("game_Data"); } }
        public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isConsolePlatform { get { return false; } }
        public static string version { get { return "1.0"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }

        [Obsolete("Use SceneManager.GetActiveScene")]
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

        public static bool isQuitting { get; internal set; }

        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            World.SendToAll("OnApplicationQuit");
        }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }

        static string Folder(string name) { return Path.Combine(EngineLoop.DataFolder, name); }
    }
}
