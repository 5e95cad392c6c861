/*
 * Reads and writes save files synchronously under Application.persistentDataPath, joining that
 * folder and the given file name with the platform separator.
 */
using System;
using UnityEngine;

namespace EvsaLin.Platforms {
    public class DRMFreeCloudSaveController : IPersistenFilesController {
        public bool Exists(String file) {
            String filePath = String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), new String[] {
                Application.persistentDataPath, file
            });

            return System.IO.File.Exists(filePath);
        }

        public void ExistsAsync(String file, Action<bool> callback, Action corruptedCallback = null) {
            //Not implemented
        }

        public byte[] ReadBytes(String file) {
            String filePath = String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), new String[] {
                Application.persistentDataPath, file
            });

            // A missing file makes File.ReadAllBytes throw rather than return null.
            return System.IO.File.ReadAllBytes(filePath);
        }

        public void ReadBytesAsync(String file, Action<byte[]> callback, Action corruptedCallback) {
            //Not implemented
        }

        public bool WriteBytes(String file, byte[] data) {
            String filePath = String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), new String[] {
                Application.persistentDataPath, file
            });

            // Creates or overwrites the file, but its folder must already exist; an IO failure
            // surfaces as an exception, so the true below is only reached on success.
            System.IO.File.WriteAllBytes(filePath, data);

            return true;
        }


        public void WriteBytesAsync(String file, byte[] data, Action callback) {
            //Not implemented
        }

    }

}
