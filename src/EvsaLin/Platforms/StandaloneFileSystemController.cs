/*
 * Thin wrapper over System.IO and AssetBundle.LoadFromFile that uses each path exactly as given,
 * with no base folder added.
 */
using System; 
using UnityEngine;
using System.IO;

namespace EvsaLin.Platforms
{
    public class StandaloneFileSystemController : IStreamingFilesController {
        public bool Exists(String file) { return File.Exists(file); }

        public AssetBundle ReadAssetBundle(String file)
        {
            return AssetBundle.LoadFromFile(file);
        }

        public byte[] ReadBytes(string filePath) {
            // A missing file yields null instead of an exception.
            if (!File.Exists(filePath)) {
                return null;
            }

            return File.ReadAllBytes(filePath); 
        }

        public void WriteBytes(string filePath, byte[] data) {
            File.WriteAllBytes(filePath, data); 
        }
    }
}
