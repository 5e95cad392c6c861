/*
 * Drives one day cell of the calendar grid. Init stores the day number, current-day flag and
 * quest, then picks the cell's sprite and colours from a shared DaySpriteReferences asset. Awake
 * hooks selection so that each selection plays a size punch on the selector image.
 * DaySpriteReferences is the ScriptableObject asset that holds those sprites and colours.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using EvsaLin;

public class DayInventorySlotGUI : MonoBehaviour {

    public Button button;
    public Text textTitle;
	public Image imageBase;
	public Image imageSelector;
	public DaySpriteReferences data;

	ActiveQuest _activeQuest;
	public ActiveQuest ActiveQuest {
		get { return _activeQuest; }
	}

    int _day;
    public int DayNumber {
        get { return _day; }
    }

    bool _current;
    public bool Current {
        get { return _current; }
    }

    RectTransform rectTransform {
        get { return transform as RectTransform; }
    }

	/// <summary>
	/// A day of zero or less marks a padding cell: blank title, no sprite and a non-clickable
	/// button. For quest days the sprite depends on completed, failed and current; for example, a
	/// failed quest on the current day uses spriteQuestFailedCurrentDay.
	/// </summary>
	public void Init (int day, bool current, ActiveQuest quest) {
        _day = day;
        _current = current;
        _activeQuest = quest;
		if (day > 0) {
			textTitle.text = day.ToString();
			if (quest != null) {
				if (quest.completed)
					imageBase.overrideSprite = (!quest.failed) ? ((!current) ? data.spriteQuestFullfilled : data.spriteQuestFullfilledCurrentDay) : ((!current) ? data.spriteQuestFailed : data.spriteQuestFailedCurrentDay);
				else
					imageBase.overrideSprite = (!current) ? data.spriteActiveQuest : data.spriteCurrentDayActiveQuest;
				imageBase.color = Color.white;
				textTitle.color = data.colorSpecialDayTitle;
			}
			else if (current) {
				imageBase.overrideSprite = (quest == null) ? data.spriteBaseDay : data.spriteCurrentDayActiveQuest;
				imageBase.color = (quest != null) ? Color.white : data.colorCurrentDay;
				textTitle.color = data.colorSpecialDayTitle;
			}
			else {
				imageBase.overrideSprite = data.spriteBaseDay;
				imageBase.color = data.colorNormalDay;
				textTitle.color = data.colorNormalDayTitle;
			}
			_activeQuest = quest;
			button.interactable = true;
		} else {
			textTitle.text = string.Empty;
			imageBase.overrideSprite = null;
			button.interactable = false;
		}
	}

	void Awake () {
		SelectableEvents se = gameObject.GetOrAddComponent<SelectableEvents> ();
		se.OnSelectEvent += PlayDefaultPunchAnimation;
	}

	void PlayDefaultPunchAnimation () {
		PlaySelectedAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
	}

    Tween targetGraphicTweener;
	/// <summary>
	/// The first call builds a tween that starts the selector at sizeDelta times punchValue and
	/// shrinks it back over 0.3 s (From); for example, 34 at 1.2 starts at 40.8. Later calls only
	/// restart that tween. If it is killed, OnKill resets the size to 34 by 34 and clears the
	/// field, so the next call rebuilds it.
	/// </summary>
	public void PlaySelectedAnimation (float punchValue) {
        if (targetGraphicTweener == null) {
            RectTransform rt = imageSelector.transform as RectTransform;
            targetGraphicTweener = rt.DOSizeDelta(rt.sizeDelta * punchValue, 0.3f).From().OnKill(() => {
				rt.sizeDelta = new Vector2(34, 34);
                targetGraphicTweener = null;
			});
        }
        else {
            targetGraphicTweener.Restart();
        }
	}


}

[CreateAssetMenu (menuName = "Scriptables/GUI/Calendar/DaySpriteReferences")]
public class DaySpriteReferences : ScriptableObject {

	[Header("Calendar")]
	public Sprite spriteQuestFullfilled;
	public Sprite spriteQuestFailed;
	public Sprite spriteQuestFullfilledCurrentDay;
	public Sprite spriteQuestFailedCurrentDay;
	public Sprite spriteActiveQuest;
	public Sprite spriteCurrentDayActiveQuest;
	public Sprite spriteBaseDay;
	[Space]
	public Color colorNormalDayTitle;
	public Color colorSpecialDayTitle;
	public Color colorCurrentDay;
	public Color colorNormalDay;
	[Space]
	public Font fontTitle;

	[Header("Common")]
	public Sprite spriteSelector;
	public Sprite spriteEmpty;

}
