namespace EvsaLin.Platforms
{
    /// <summary>
    /// The input layouts whose button prompts the GUI can show. KEYBOARD is 0 and COUNT stays last:
    /// ControllerButtonsEntry.sprites is indexed by these values, and COUNT as a parameter means "the current
    /// layout".
    /// </summary>
    public enum SupportedControllerLayout
    {
        KEYBOARD,
        XBOX_ONE,
        PLAYSTATION_4,
        SWITCH,
        GENERIC,
        EMULATOR_CONTROLS,
        COUNT
    }
}
