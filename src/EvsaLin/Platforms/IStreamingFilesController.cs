namespace EvsaLin.Platforms
{
    /// <summary>
    /// Files shipped with the game (streaming assets, bundles), by path.
    /// </summary>
    public interface IStreamingFilesController
    {
        byte[] ReadBytes(string filePath);
    }
}
