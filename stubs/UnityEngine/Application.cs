// Stand-in for UnityEngine.Application: the data paths lie under the start's data folder
// (EngineLoop.DataFolder); reading one makes no folder; Quit ends EngineLoop.Run.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string dataPath { get { return Folder("game_Data"); } }
        public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }
        /// <summary>
        /// This is fixed at LinuxPlayer whatever the host is, while Unity reports the platform that
        /// is actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// This is always true here, while in Unity it is false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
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

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }

        static string Folder(string name) { return Path.Combine(EngineLoop.DataFolder, name); }
    }
}
