// Stand-in for Steamworks.NET: a plain platform on this machine. One local user; the user's stats
// and achievements kept under the data folder (EngineLoop.DataFolder/steam_stats.txt: read when
// they are first asked for in a run, written on StoreStats); remote storage files kept there too
// (EngineLoop.DataFolder/steam_remote). Async results are queued and answered through
// CallResult<T> and Callback<T> on the next SteamAPI.RunCallbacks().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultInvalidParam = 8,
        k_EResultFileNotFound = 9,
    }

    public struct AppId_t : IEquatable<AppId_t>
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public static bool operator ==(AppId_t a, AppId_t b) { return a.m_AppId == b.m_AppId; }
        public static bool operator !=(AppId_t a, AppId_t b) { return !(a == b); }
        public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
        public override bool Equals(object other) { return other is AppId_t && Equals((AppId_t)other); }
        public override int GetHashCode() { return m_AppId.GetHashCode(); }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall == b.m_SteamAPICall; }
        public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) { return !(a == b); }
        public bool Equals(SteamAPICall_t other) { return m_SteamAPICall == other.m_SteamAPICall; }
        public override bool Equals(object other) { return other is SteamAPICall_t && Equals((SteamAPICall_t)other); }
        public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
        public override string ToString() { return m_SteamAPICall.ToString(); }
    }

    /// <summary>A game id of the plain "app" kind: its value is the app id.</summary>
    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
        public static explicit operator ulong(CGameID that) { return that.m_GameID; }
        public override string ToString() { return m_GameID.ToString(); }
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct NumberOfCurrentPlayers_t
    {
        public byte m_bSuccess;
        public int m_cPlayers;
    }

    public struct RemoteStorageFileWriteAsyncComplete_t
    {
        public EResult m_eResult;
    }

    public struct RemoteStorageFileReadAsyncComplete_t
    {
        public SteamAPICall_t m_hFileReadAsync;
        public EResult m_eResult;
        public uint m_cubRead;
    }

    public static class SteamAPI
    {
        internal static AppId_t s_AppId = new AppId_t(480);
        internal static bool s_Initialized;
        static ulong s_NextCall;
        static readonly List<KeyValuePair<SteamAPICall_t, object>> s_Pending = new List<KeyValuePair<SteamAPICall_t, object>>();
        internal static readonly Dictionary<Type, List<Delegate>> s_Callbacks = new Dictionary<Type, List<Delegate>>();
        internal static readonly List<ICallResult> s_CallResults = new List<ICallResult>();

        static SteamAPI()
        {
            EngineLoop.Resetting += Reset;
        }

        static void Reset()
        {
            s_Initialized = false;
            s_Pending.Clear();
            s_Callbacks.Clear();
            s_CallResults.Clear();
        }

        /// <summary>
        /// Always succeeds in this stub, whereas Steamworks returns false when the Steam client is
        /// not running or the app cannot be tied to a logged-in user.
        /// </summary>
        public static bool Init()
        {
            s_Initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            s_Initialized = false;
            s_Pending.Clear();
        }

        /// <summary>Answers the results queued since the last call, in order.</summary>
        public static void RunCallbacks()
        {
            var due = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var entry in due)
            {
                foreach (var result in s_CallResults.ToArray())
                    result.TryDispatch(entry.Key, entry.Value);
                List<Delegate> list;
                if (s_Callbacks.TryGetValue(entry.Value.GetType(), out list))
                    foreach (var d in list.ToArray())
                        d.DynamicInvoke(entry.Value);
            }
        }

        internal static SteamAPICall_t NewCall() { return new SteamAPICall_t(++s_NextCall); }

        internal static SteamAPICall_t Queue(object result) { return Queue(NewCall(), result); }

        internal static SteamAPICall_t Queue(SteamAPICall_t handle, object result)
        {
            s_Pending.Add(new KeyValuePair<SteamAPICall_t, object>(handle, result));
            return handle;
        }
    }

    /// <summary>
    /// A delegate passed to Create stays registered until EngineLoop resets, because this stub has
    /// no Unregister or Dispose, both of which Steamworks.NET's Callback has.
    /// </summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate m_Func;

        Callback(DispatchDelegate func) { m_Func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            List<Delegate> list;
            if (!SteamAPI.s_Callbacks.TryGetValue(typeof(T), out list))
                SteamAPI.s_Callbacks[typeof(T)] = list = new List<Delegate>();
            list.Add(func);
            return callback;
        }

    }

    internal interface ICallResult
    {
        void TryDispatch(SteamAPICall_t handle, object result);
    }

    public sealed class CallResult<T> : ICallResult where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        APIDispatchDelegate m_Func;
        SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        CallResult(APIDispatchDelegate func) { m_Func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            var result = new CallResult<T>(func);
            SteamAPI.s_CallResults.Add(result);
            return result;
        }

        /// <summary>Waits for the answer to hAPICall; an earlier call still waiting is dropped.</summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                m_Func = func;
            m_hAPICall = hAPICall;
        }

        void ICallResult.TryDispatch(SteamAPICall_t handle, object result)
        {
            if (handle != m_hAPICall || !(result is T))
                return;
            m_hAPICall = SteamAPICall_t.Invalid;
            // The IO-failure flag is always false in this stub, whereas Steamworks.NET passes true
            // when the call failed to complete.
            if (m_Func != null)
                m_Func((T)result, false);
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() { return SteamAPI.s_AppId; }
    }

    public static class SteamFriends
    {
        /// <summary>
        /// Gives the operating system's user name, where Steamworks returns the user's Steam
        /// display name.
        /// </summary>
        public static string GetPersonaName() { return Environment.UserName; }
    }

    public static class SteamUserStats
    {
        static readonly Dictionary<string, float> s_Stats = new Dictionary<string, float>();
        // Achievements the platform has heard of, in the order first named, with their state.
        static readonly List<string> s_AchievementNames = new List<string>();
        static readonly Dictionary<string, bool> s_Achieved = new Dictionary<string, bool>();
        static readonly List<string> s_UnlockedSinceStore = new List<string>();
        static bool s_Loaded;

        static SteamUserStats()
        {
            EngineLoop.Resetting += Reset;
        }

        static void Reset()
        {
            s_Stats.Clear();
            s_AchievementNames.Clear();
            s_Achieved.Clear();
            s_UnlockedSinceStore.Clear();
            s_Loaded = false;
        }

        // The file of the user's stats (lines "stat NAME VALUE") and achievements ("achievement NAME 0|1").
        static string StatsFile { get { return Path.Combine(EngineLoop.DataFolder, "steam_stats.txt"); } }

        // The user's stats and achievements as the platform kept them, read the first time they are asked for in a run.
        static void Load()
        {
            if (s_Loaded)
                return;
            s_Loaded = true;
            if (!File.Exists(StatsFile))
                return;
            foreach (var line in File.ReadAllLines(StatsFile))
            {
                var parts = line.Split('\t');
                if (parts[0] == "stat")
                    s_Stats[parts[1]] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                else
                {
                    s_AchievementNames.Add(parts[1]);
                    s_Achieved[parts[1]] = parts[2] == "1";
                }
            }
        }

        static ulong GameId { get { return (ulong)new CGameID(SteamAPI.s_AppId); } }

        /// <summary>Fails only when the platform is not initialized (no user logged in).</summary>
        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.s_Initialized)
                return false;
            Load();
            SteamAPI.Queue(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        /// <summary>Stores the user's stats and achievements in the data folder; the store and the achievements set since the last one are answered on the next RunCallbacks.</summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.s_Initialized)
                return false;
            Load();
            var lines = new List<string>();
            foreach (var stat in s_Stats)
                lines.Add("stat\t" + stat.Key + "\t" + stat.Value.ToString("R", CultureInfo.InvariantCulture));
            foreach (var name in s_AchievementNames)
                lines.Add("achievement\t" + name + "\t" + (s_Achieved[name] ? "1" : "0"));
            File.WriteAllLines(StatsFile, lines);
            SteamAPI.Queue(new UserStatsStored_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            foreach (var name in s_UnlockedSinceStore)
                SteamAPI.Queue(new UserAchievementStored_t { m_nGameID = GameId, m_rgchAchievementName = name });
            s_UnlockedSinceStore.Clear();
            return true;
        }

        /// <summary>
        /// Any non-empty name is taken and kept as a stat here, unlike Steamworks, which returns
        /// false for a stat that is not defined for the app.
        /// </summary>
        public static bool SetStat(string pchName, float fData)
        {
            if (string.IsNullOrEmpty(pchName))
                return false;
            Load();
            s_Stats[pchName] = fData;
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            Load();
            return s_Stats.TryGetValue(pchName ?? string.Empty, out pData);
        }

        /// <summary>
        /// Any non-empty name becomes a known achievement here, unlike Steamworks, which returns
        /// false for an achievement that is not defined for the app.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            if (string.IsNullOrEmpty(pchName))
                return false;
            Load();
            if (!s_Achieved.ContainsKey(pchName))
                s_AchievementNames.Add(pchName);
            bool was;
            s_Achieved.TryGetValue(pchName, out was);
            s_Achieved[pchName] = true;
            if (!was)
                s_UnlockedSinceStore.Add(pchName);
            return true;
        }

        /// <summary>False for an achievement the platform has not heard of.</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            Load();
            return s_Achieved.TryGetValue(pchName ?? string.Empty, out pbAchieved);
        }

        /// <summary>No display data is known on this machine, so every attribute is empty.</summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey) { return string.Empty; }

        /// <summary>
        /// Counts only the achievements read from the stats file or set during this run, not a list
        /// defined for the app as in Steamworks.
        /// </summary>
        public static uint GetNumAchievements()
        {
            Load();
            return (uint)s_AchievementNames.Count;
        }

        public static string GetAchievementName(uint iAchievement)
        {
            Load();
            return iAchievement < s_AchievementNames.Count ? s_AchievementNames[(int)iAchievement] : string.Empty;
        }

        /// <summary>
        /// The reset stays in memory until the next StoreStats writes the file, whereas Steamworks
        /// stores a reset at once.
        /// </summary>
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            Load();
            s_Stats.Clear();
            if (bAchievementsToo)
                foreach (var name in s_AchievementNames)
                    s_Achieved[name] = false;
            return true;
        }

        /// <summary>The local user is the only player on this machine.</summary>
        public static SteamAPICall_t GetNumberOfCurrentPlayers()
        {
            return SteamAPI.Queue(new NumberOfCurrentPlayers_t { m_bSuccess = 1, m_cPlayers = 1 });
        }
    }

    public static class SteamRemoteStorage
    {
        static bool s_CloudEnabledForApp = true;
        static readonly Dictionary<SteamAPICall_t, byte[]> s_Reads = new Dictionary<SteamAPICall_t, byte[]>();

        static SteamRemoteStorage()
        {
            EngineLoop.Resetting += Reset;
        }

        static void Reset()
        {
            s_CloudEnabledForApp = true;
            s_Reads.Clear();
        }

        static string Folder { get { return Path.Combine(EngineLoop.DataFolder, "steam_remote"); } }

        static string PathOf(string file) { return Path.Combine(Folder, file); }

        /// <summary>
        /// Always true in this stub, whereas Steamworks follows the user's own Steam Cloud setting.
        /// </summary>
        public static bool IsCloudEnabledForAccount() { return true; }
        public static bool IsCloudEnabledForApp() { return s_CloudEnabledForApp; }
        public static void SetCloudEnabledForApp(bool bEnabled) { s_CloudEnabledForApp = bEnabled; }

        public static bool FileExists(string pchFile)
        {
            return !string.IsNullOrEmpty(pchFile) && File.Exists(PathOf(pchFile));
        }

        public static int GetFileSize(string pchFile)
        {
            return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0;
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            if (string.IsNullOrEmpty(pchFile) || pvData == null || cubData < 0 || cubData > pvData.Length)
                return false;
            try
            {
                string path = PathOf(pchFile);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    stream.Write(pvData, 0, cubData);
                return true;
            }
            catch (IOException e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        /// <summary>Reads up to cubDataToRead bytes into pvData; returns the count read.</summary>
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            if (!FileExists(pchFile) || pvData == null)
                return 0;
            byte[] bytes = File.ReadAllBytes(PathOf(pchFile));
            int count = Math.Min(Math.Min(cubDataToRead, bytes.Length), pvData.Length);
            Array.Copy(bytes, pvData, count);
            return count;
        }

        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
        {
            if (pvData == null || cubData > pvData.Length)
                return SteamAPICall_t.Invalid;
            bool ok = FileWrite(pchFile, pvData, (int)cubData);
            return SteamAPI.Queue(new RemoteStorageFileWriteAsyncComplete_t { m_eResult = ok ? EResult.k_EResultOK : EResult.k_EResultFail });
        }

        /// <summary>Reads the range now; the bytes are handed out by FileReadAsyncComplete once the result has been answered.</summary>
        public static SteamAPICall_t FileReadAsync(string pchFile, uint nOffset, uint cubToRead)
        {
            if (!FileExists(pchFile))
                return SteamAPICall_t.Invalid;
            byte[] bytes = File.ReadAllBytes(PathOf(pchFile));
            if (nOffset > bytes.Length)
                return SteamAPICall_t.Invalid;
            uint count = Math.Min(cubToRead, (uint)bytes.Length - nOffset);
            var data = new byte[count];
            Array.Copy(bytes, nOffset, data, 0, count);
            var handle = SteamAPI.NewCall();
            s_Reads[handle] = data;
            return SteamAPI.Queue(handle, new RemoteStorageFileReadAsyncComplete_t { m_hFileReadAsync = handle, m_eResult = EResult.k_EResultOK, m_cubRead = count });
        }

        public static bool FileReadAsyncComplete(SteamAPICall_t hReadCall, byte[] pvBuffer, uint cubToRead)
        {
            byte[] data;
            if (pvBuffer == null || !s_Reads.TryGetValue(hReadCall, out data))
                return false;
            s_Reads.Remove(hReadCall);
            Array.Copy(data, pvBuffer, Math.Min(Math.Min(cubToRead, (uint)data.Length), (uint)pvBuffer.Length));
            return true;
        }

        static string[] Files()
        {
            if (!Directory.Exists(Folder))
                return new string[0];
            var files = Directory.GetFiles(Folder, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
                files[i] = Path.GetRelativePath(Folder, files[i]).Replace('\\', '/');
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        public static int GetFileCount() { return Files().Length; }

        public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
        {
            var files = Files();
            if (iFile < 0 || iFile >= files.Length)
            {
                pnFileSizeInBytes = 0;
                return string.Empty;
            }
            pnFileSizeInBytes = GetFileSize(files[iFile]);
            return files[iFile];
        }
    }
}
