namespace EvsaLin.Platforms
{
    /// <summary>
    /// The platforms a build can run on; Platform.CurrentPlatform holds the one in use.
    /// </summary>
    public enum SupportedPlatforms
    {
        STEAM,
        DRM_FREE,
        PS4,
        UNIVERSAL_APP,
        XBOX,
        SWITCH
    }
}
