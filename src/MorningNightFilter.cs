/*
 * Switches a SimpleLUT color-grading lookup and its strength to match the time of day and
 * location. UpdateTime runs at Start, after each dungeon generation, on each TimeManagerV2
 * day-time change and on every assignment to currentDayTime. The fade methods let other code
 * animate the same Amount through one stored DOTween tween, and each new fade or snap stops the
 * previous one first.
 */
using DG.Tweening;
using UnityEngine;
using DigitalRuby.SimpleLUT;

public class MorningNightFilter : MonoBehaviour
{
    DayTime _currentDayTime;
    public DayTime currentDayTime
    {
        get { return _currentDayTime; }
        // Assigning the property applies the new day time to the filter at once through
        // UpdateTime.
        set
        {
            _currentDayTime = value;
            UpdateTime();
        }
    }

    public Texture2D townNightFilter;
    public Texture2D shopNightFilter;
    public Texture2D pirateDungeonFilter;
    public SimpleLUT nightEffect_v2;

    public bool isShop;


    [ContextMenu("DoNight")]
    public void DoNight()
    {
        currentDayTime = DayTime.Afternoon;

        isShop = !isShop;
    }

    private void Start()
    {
        UpdateTime();

        // Both subscriptions are removed in OnDestroy, where the extra check covers TimeManagerV2
        // having been destroyed first.
        DungeonGenerator.OnGeneratedDungeon += UpdateTime;
        TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
    }

    private void OnDestroy()
    {
        DungeonGenerator.OnGeneratedDungeon -= UpdateTime;
        if (TimeManagerV2.Instance != null)
            TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
    }

    private void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        currentDayTime = obj;
        UpdateTime();
    }

    public void UpdateTime()
    {
        isShop = ShopManager.Instance != null && ShopManager.Instance.isWillInShop;

        bool willInDungeon = GameManager.Instance && GameManager.Instance.IsWillInDungeon() && DungeonManager.Instance != null && DungeonManager.Instance.culture == ItemMaster.Culture.Unknown;
        // The dungeon texture takes priority over shop and town.
        nightEffect_v2.Convert(willInDungeon ? pirateDungeonFilter : (isShop ? shopNightFilter : townNightFilter));

        // The filter is at full strength (1) when the dungeon lookup is active, or in the
        // Afternoon with no dungeon scene loaded, and off (0) otherwise; for example, Morning in
        // town gives 0 and Afternoon in town gives 1.
        float amount = (GameManager.Instance.IsDungeonSceneLoaded() || currentDayTime != DayTime.Afternoon) && !willInDungeon ? 0 : 1;
        SetFade(amount);
    }

    public const string NIGHT_FILTER_TWEEN_ID = "MorningNightFilter";

    private Tween nightEffect_v2Tween;

    public float GetFade()
    {
        return nightEffect_v2.Amount;
    }

    public void SetFade(float v)
    {        
        StopFade();
        nightEffect_v2.Amount = v;
    }

    /// <summary>
    /// Builds a linear tween toward v over time seconds and stores it so Pause, Resume and Stop can
    /// reach it; SetUpdate(false) keeps it on scaled time.
    /// </summary>
    public Tween SetFade(float v, float time)
    {
        StopFade();
        nightEffect_v2Tween = nightEffect_v2.DOAmount(v, time)
            .SetEase(Ease.Linear)
            .SetRecyclable(false)
            .SetUpdate(false);
        return nightEffect_v2Tween;
    }

    public void PauseFade()
    {
        if (nightEffect_v2Tween != null)
            nightEffect_v2Tween.Pause();
    }

    public void ResumeFade()
    {
        if (nightEffect_v2Tween != null)
            nightEffect_v2Tween.Play();
    }

    /// <summary>
    /// With complete true the tween jumps to its end value before it is killed; otherwise Amount
    /// stays wherever the tween left it.
    /// </summary>
    public void StopFade(bool complete = false)
    {
        if (complete)
            nightEffect_v2Tween.Complete();
        nightEffect_v2Tween.Kill();
    }


}
