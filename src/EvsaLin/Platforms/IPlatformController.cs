namespace EvsaLin.Platforms
{
    /// <summary>
    /// The platform's main service (user, licence); the other controllers wait until it is initialized.
    /// </summary>
    public interface IPlatformController
    {
        bool Initialized { get; }
    }
}
