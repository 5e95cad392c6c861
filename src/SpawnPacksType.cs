/// <summary>
/// What a spawn pack places, and so where its prefabs are looked up.
/// </summary>
public enum SpawnPacksType
{
    Obstacles,
    Enemies,
    Chests
}
