using UnityEngine;


namespace EvsaLin.Platforms
{
    /// <summary>
    /// This class is used as a point of wrapped Platform Controllers
    /// Will try and use the best platform dependent on the build.
    /// </summary>
    public class Platform
    {
        /// <summary>
        /// The current instance of platform
        /// </summary>
        private static Platform _instance;
        /// <summary>
        /// Created on first use by any static member.
        /// </summary>
        private static Platform Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Platform();

                return _instance;
            }
        }

        /// <summary>
        /// Is platform Controller intialized?
        /// </summary>
        private bool m_Initialized = false;

        #region IPlatformControllers
        /// <summary>
        /// Main Platform Controller
        /// </summary>
        private IPlatformController m_Controller;
        /// <summary>
        /// This and the other controllers stay null until Init runs.
        /// </summary>
        public static IPlatformController Controller
        {
            get
            {
                return Instance.m_Controller;
            }
        }

        /// <summary>
        /// Cloud Save Functionality
        /// </summary>
        private IPersistenFilesController m_CloudSave;
        public static IPersistenFilesController CloudSave
        {
            get
            {
                return Instance.m_CloudSave;
            }
        }

        /// <summary>
        /// Achievements 
        /// </summary>
        private IAchievementController m_Achievements;
        public static IAchievementController Achievements
        {
            get
            {
                return Instance.m_Achievements;
            }
        }

        /// <summary>
        /// Streaming Files (Mods/Skins/ect...)
        /// </summary>
        private IStreamingFilesController m_FileSystem;
        public static IStreamingFilesController FileSystem
        {
            get
            {
                return Instance.m_FileSystem;
            }
        }
        #endregion

        /// <summary>
        /// Is the Controller initialized?
        /// </summary>
        public static bool IsControllerInitialized
        {
            get
            {
                // When uninitialised, the first check short-circuits, so the null controller is
                // never read.
                return Instance.m_Initialized && Instance.m_Controller.Initialized;
            }
        }

        public static SupportedPlatforms CurrentPlatform;
        /// <summary>
        /// Repeat calls only log. The flag is set last, so if a step throws, Init can be called
        /// again. Only Steam is wired up.
        /// </summary>
        public static void Init()
        {
            if (Instance.m_Initialized)
            {
                Debug.Log("Platform - Aleady Initialized");
                return;
            }

            // Steam only
            var steam = SteamManager.Instance;

            // Platform Controller
            Instance.m_Controller = steam;

            // Cloud Save
            Instance.m_CloudSave = steam.GetOrAddComponent<SteamCloudSaveController>();

            // Achievements
            Instance.m_Achievements = steam.GetOrAddComponent<CustomSteamAchievementController>();

            // Filesystem
            Instance.m_FileSystem = new StandaloneFileSystemController();

            // Keeps its default value until Init completes.
            CurrentPlatform = SupportedPlatforms.STEAM;

            Debug.Log("Platform - Initialized");
            Instance.m_Initialized = true;
        }
    }
}
