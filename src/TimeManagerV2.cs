/*
 * Keeps the town's morning or afternoon state and broadcasts every change through OnDayTimeChange.
 * GameManager events drive it: a town load swaps the time, a load from the main menu sets morning
 * from the calendar, and dungeon saves copy the time into the game slot. Going from afternoon to
 * morning adds a calendar day.
 */
using UnityEngine;

public class TimeManagerV2 : MonoBehaviour {
    private static TimeManagerV2 _instance;

    public static TimeManagerV2 Instance {
        get {
            // Found on first access and cached; it stays null if the scene has no instance.
            if (_instance == null) {
                _instance = FindObjectOfType<TimeManagerV2>();
            }

            return _instance;
        }
    }

    private DayTime currentDayTime;

    public DayTime CurrrentDayTime {
        get { return currentDayTime; }
    }

    public event System.Action<DayTime> OnDayTimeChange;

    // Use this for initialization
    void Start () {
        GameManager.Instance.OnTownLoadedFromMainMenu += UpdateDaysFromCalendar;
        GameManager.Instance.OnTownLoaded += OnTownLoaded;
        GameManager.Instance.OnSaveFromDungeon += GameManager_OnSaveFromDungeon;
        GameManager.Instance.OnSaveToDungeon += GameManager_OnSaveToDungeon;
    }

    /// <summary>
    /// Restores the slot's saved time and announces it without touching the calendar.
    /// </summary>
    public void Init() {
        currentDayTime = GameManager.Instance.currentGameSlot.dayTime;

        if(OnDayTimeChange != null) {
            OnDayTimeChange(currentDayTime);
        }
    }

    private void GameManager_OnSaveToDungeon(GameSlot obj) {
        obj.dayTime = currentDayTime;
    }

    private void GameManager_OnSaveFromDungeon(GameSlot obj) {
        obj.dayTime = currentDayTime;
    }


    void OnTownLoaded() {
        SwapDayTime();

        PlaylistManager.Instance.StartTownPlaylist();
    }

    [ContextMenu("Swap Day Time")]
    public void SwapDayTime() {
        Debug.Log("Swap day time");
        // Any value other than Morning counts as afternoon, so leaving it always adds a day.
        if (currentDayTime == DayTime.Morning) {
            ChangeToAfternoon();
        } else {
            ChangeToMorning();
        }
    }

    [ContextMenu("ChangeToMorning")]
    public void ChangeToMorning() {
        MoonlighterCalendar.AddDay();
        UpdateDaysFromCalendar();
    }

    void UpdateDaysFromCalendar() {
        // Copies the calendar's total into the game slot before announcing morning.
        GameManager.Instance.currentGameSlot.daysPassed = MoonlighterCalendar.TotalDays;
        currentDayTime = DayTime.Morning;

        if (OnDayTimeChange != null) {
            OnDayTimeChange(currentDayTime);
        }
    }

    [ContextMenu("ChangeToAfternoon")]
    public void ChangeToAfternoon() {
        currentDayTime = DayTime.Afternoon;

        if (OnDayTimeChange != null) {
            OnDayTimeChange(currentDayTime);
        }
    }
}
