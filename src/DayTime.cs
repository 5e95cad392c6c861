/// <summary>
/// The two parts of a day: the shop opens in the morning, the dungeons are visited in the afternoon and night.
/// </summary>
public enum DayTime
{
    Morning,
    Afternoon
}
