/// <summary>
/// Values of GameSlot.playedTutorial.
/// </summary>
public static class TutorialTypes
{
    /// <summary>
    /// Every tutorial scene has been played (as many as TutorialManager.SCENE_COUNT).
    /// </summary>
    public const int Definitive = 4;
}
