using System;

namespace EvsaLin.Platforms
{
    /// <summary>
    /// Files kept for the user (saves, options), by name; where they lie is the platform's business.
    /// </summary>
    public interface IPersistenFilesController
    {
        bool Exists(string file);
        byte[] ReadBytes(string file);
        bool WriteBytes(string file, byte[] data);
        void ExistsAsync(string file, Action<bool> callback, Action corruptedCallback);
        void ReadBytesAsync(string file, Action<byte[]> callback, Action corruptedCallback);
    }
}
