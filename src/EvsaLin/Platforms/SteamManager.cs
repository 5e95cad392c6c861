using Steamworks;
using UnityEngine;

namespace EvsaLin.Platforms
{
    /// <summary>
    /// The Steam platform controller: starts the Steam API once for the whole game, runs its callbacks every
    /// frame and shuts it down on quit. When the API cannot start, the controller stays uninitialized and nothing
    /// waiting on it (achievements, cloud saves) goes on.
    /// </summary>
    [DisallowMultipleComponent]
    public class SteamManager : MonoBehaviour, IPlatformController
    {
        private static SteamManager s_instance;

        private bool m_bInitialized;

        /// <summary>
        /// Made on first use, on an object of its own that is kept between scenes.
        /// </summary>
        public static SteamManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    new GameObject("SteamManager").AddComponent<SteamManager>();
                }
                return s_instance;
            }
        }

        public bool Initialized
        {
            get { return m_bInitialized; }
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            s_instance = this;
            DontDestroyOnLoad(gameObject);

            m_bInitialized = SteamAPI.Init();
            if (!m_bInitialized)
            {
                Debug.LogError("SteamManager - SteamAPI.Init() failed: Steam must be running and own the game");
                return;
            }
            Debug.Log("SteamManager - Initialized for user " + SteamFriends.GetPersonaName());
        }

        private void Update()
        {
            if (m_bInitialized)
            {
                SteamAPI.RunCallbacks();
            }
        }

        private void OnDestroy()
        {
            if (s_instance != this)
            {
                return;
            }
            s_instance = null;

            if (m_bInitialized)
            {
                SteamAPI.Shutdown();
                m_bInitialized = false;
            }
        }
    }
}
