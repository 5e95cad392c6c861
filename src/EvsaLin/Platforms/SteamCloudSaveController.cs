/*
 * Wraps Steam Remote Storage as a backend for persistent files. The blocking calls read, write and
 * check files at once. The async calls store the caller's callback in a field and pass the work to
 * Steam. Steam's completion callbacks, which Start registers, invoke the stored callback and then
 * clear it. Start first waits for the platform controller to be initialized, so async completions
 * are only received after it has run. Each kind of request keeps a single pending callback, so a
 * second request of the same kind made before completion replaces the first caller's callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

namespace EvsaLin.Platforms
{
    [DisallowMultipleComponent]
    public class SteamCloudSaveController : MonoBehaviour, IPersistenFilesController
    {
        /// <summary>
        /// Set in Start from the running app's ID.
        /// </summary>
        private CGameID m_GameID;
        /// <summary>
        /// Kept in fields so the callback registrations created in Start stay referenced for as
        /// long as the component lives.
        /// </summary>
        private Steamworks.Callback<RemoteStorageFileWriteAsyncComplete_t> m_FileWriteAsync;
        private Steamworks.Callback<RemoteStorageFileReadAsyncComplete_t> m_FileReadAsync;

        /// <summary>
        /// Single-slot pending callbacks. The read and write slots are cleared after their
        /// completion runs, while the corrupted slot is shared by ExistsAsync and ReadBytesAsync.
        /// </summary>
        private System.Action<bool> m_ExistsCallback;
        private System.Action<byte[]> m_ReadCallback;
        private System.Action m_ReadCorruptedCallback;
        private System.Action m_WriteCallback;


        /// <summary>
        /// Unity runs this as a coroutine, checking the platform controller once per frame until it
        /// reports initialized.
        /// </summary>
        private IEnumerator Start()
        {
            // To wait for other components to initialize
            while (!Platform.IsControllerInitialized)
                yield return null;

            m_GameID = new CGameID(Steamworks.SteamUtils.GetAppID());


            // Completions of FileWriteAsync arrive in OnFileWrited, and those of FileReadAsync
            // arrive in OnFileReaded.
            m_FileWriteAsync = Steamworks.Callback<RemoteStorageFileWriteAsyncComplete_t>.Create(OnFileWrited);

            m_FileReadAsync = Steamworks.Callback<RemoteStorageFileReadAsyncComplete_t>.Create(OnFileReaded);

            Debug.Log("SteamCloudSaveController - Initialized");
            Debug.Log("SteamCloudSaveController - IsCloudSaveEnabledForApp " + IsCloudEnabledForApp());
            Debug.Log("SteamCloudSaveController - IsCloudSaveEnabledForAccount " + IsCloudEnabledForAccount());
            EnumerateFiles();
        }

        /// <summary>
        /// Callback from the cloud steamengine
        /// </summary>
        /// <param name="param"></param>
        private void OnFileWrited(RemoteStorageFileWriteAsyncComplete_t param)
        {
            // The write callback runs whatever the result is; the status is only logged.
            Debug.Log("SteamCloudSaveController - File Write status " + param.m_eResult);
            if (m_WriteCallback != null)
                m_WriteCallback();

            // Cleared so that a later completion does not call the same caller again.
            m_WriteCallback = null;
        }

        /// <summary>
        /// Callback from the cloud steamengine
        /// </summary>
        /// <param name="param"></param>
        private void OnFileReaded(RemoteStorageFileReadAsyncComplete_t param)
        {
            Debug.Log("SteamCloudSaveController - File Read status " + param.m_eResult);

            if (param.m_eResult == Steamworks.EResult.k_EResultOK)
            {
                // The buffer is sized to the byte count Steam reports as read, and
                // FileReadAsyncComplete copies the data into it.
                byte[] data = new byte[param.m_cubRead];
                SteamRemoteStorage.FileReadAsyncComplete(param.m_hFileReadAsync, data, param.m_cubRead);

                if (m_ReadCallback != null)
                    m_ReadCallback(data);
            }
            else
            {
                // On a failed read only the corrupted callback runs; the read callback is skipped
                // but still cleared below.
                if (m_ReadCorruptedCallback != null)
                    m_ReadCorruptedCallback();

            }

            // Only the read slot is cleared here; the corrupted slot keeps its value until the
            // next ExistsAsync or ReadBytesAsync replaces it.
            m_ReadCallback = null;
        }

        #region Sync Actions
        /// <summary>
        /// Same check as Exists; both forward to SteamRemoteStorage.FileExists.
        /// </summary>
        public bool FileExists(string filename)
        {
            return SteamRemoteStorage.FileExists(filename);
        }

        /// <summary>
        /// Command to check if account can access the cloud
        /// </summary>
        /// <returns></returns>		
        public static bool IsCloudEnabledForAccount()
        {
            return SteamRemoteStorage.IsCloudEnabledForAccount();
        }

        /// <summary>
        /// Command to check if the current application has cloud enabled
        /// </summary>
        /// <returns></returns>
        public static bool IsCloudEnabledForApp()
        {
            return SteamRemoteStorage.IsCloudEnabledForApp();
        }
        /// <summary>
        /// Command to enable or not the cloud feauture on the current application
        /// </summary>
        public static void SetCloudEnabledForApp(bool enabled)
        {
            // Static like the two checks above, so it can be called without an instance.
            SteamRemoteStorage.SetCloudEnabledForApp(enabled);
        }

        /// <summary>
        /// Check if file is saved in the cloud
        /// </summary>
        /// <param name="file">Path to the file</param>
        /// <returns></returns>
        public bool Exists(string file)
        {
            return SteamRemoteStorage.FileExists(file);
        }

        /// <summary>
        /// Writes the content of byte data to Steam file system
        /// </summary>
        /// <param name="file">Target file</param>
        /// <param name="data">Content</param>
        public bool WriteBytes(string file, byte[] data)
        {
            // Uses data.Length as the byte count and returns Steam's success flag.
            return SteamRemoteStorage.FileWrite(file, data, data.Length);
        }

        /// <summary>
        /// Reads the content of the file from Steam file system
        /// </summary>
        /// <param name="file">File path</param>
        public byte[] ReadBytes(string file)
        {
            // Returns null when the file is missing; otherwise the array is sized from
            // GetFileSize, so a 2048-byte file gives a 2048-byte array filled by FileRead.
            if (SteamRemoteStorage.FileExists(file))
            {
                int size = SteamRemoteStorage.GetFileSize(file);
                byte[] data = new byte[size];
                SteamRemoteStorage.FileRead(file, data, size);
                return data;
            }
            return null;
        }
        #endregion

        #region Async Actions
        /// <summary>
        /// The answer is given during this call rather than from a Steam callback;
        /// corruptedCallback is only stored for a later read failure.
        /// </summary>
        public void ExistsAsync(string file, System.Action<bool> callback, System.Action corruptedCallback)
        {
            m_ExistsCallback = callback;
            m_ReadCorruptedCallback = corruptedCallback;

            if (m_ExistsCallback != null)
                m_ExistsCallback(SteamRemoteStorage.FileExists(file));
        }

        public void WriteBytesAsync(string file, byte[] data, System.Action callback)
        {
            m_WriteCallback = callback;

            // The length is cast to uint for the Steam API; the result arrives later through
            // OnFileWrited.
            SteamAPICall_t handler = SteamRemoteStorage.FileWriteAsync(file, data, (uint)data.Length);

            if (handler == SteamAPICall_t.Invalid)
                Debug.Log("SteamCloudSaveController - File Write failed");
        }

        public void ReadBytesAsync(string file, System.Action<byte[]> callback, System.Action corruptedCallback)
        {
            // Replaces any callbacks still pending from an earlier read.
            m_ReadCallback = callback;
            m_ReadCorruptedCallback = corruptedCallback;
            Debug.Log("SteamCloudSaveController - File Read All from " + file);
            if (SteamRemoteStorage.FileExists(file))
            {
                uint size = (uint)SteamRemoteStorage.GetFileSize(file);
                // Requests the whole file, from offset 0 for its full reported size.
                SteamAPICall_t handler = SteamRemoteStorage.FileReadAsync(file, 0, size);
                if (handler == SteamAPICall_t.Invalid)
                {
                    // On both failure paths the corrupted callback runs right away inside this
                    // call, not from a Steam completion.
                    if (m_ReadCorruptedCallback != null)
                        m_ReadCorruptedCallback();
                    Debug.Log("SteamCloudSaveController - File Read failed");
                }
            }
            else
            {
                if (m_ReadCorruptedCallback != null)
                    m_ReadCorruptedCallback();
                Debug.Log("SteamCloudSaveController - File Read failed");
            }
        }
        #endregion


        #region Debug Actions

        /// <summary>
        /// Logs each cloud file's name and size in bytes; Start calls it once after registering the
        /// callbacks.
        /// </summary>
        public static void EnumerateFiles()
        {
            int i, fileCount = SteamRemoteStorage.GetFileCount();
            for (i = 0; i < fileCount; i++)
            {
                int sizeInByutes;
                string fileName = SteamRemoteStorage.GetFileNameAndSize(i, out sizeInByutes);
                Debug.LogFormat("{0} - {1}", fileName, sizeInByutes);
            }
        }

        #endregion
    }
}
