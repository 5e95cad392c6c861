/*
 * Fills the quest-detail panel for one calendar day. Init either blanks every widget through
 * SetVoid or sets the title and hands the slot's quest to SetQuest. SetQuest plays the giver's
 * looping sprite animation and shows the target as an item sprite or, failing that, as an enemy
 * animation. It then chooses between the quest description and a finished-status line. The
 * description is localized by an I2 Localize component whose callback, bound in Awake, runs
 * OnLocalize to fill placeholders from lastQuest.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;
using EvsaLin;

public class DayInfoPanel : MonoBehaviour {

    [Header("Day Info")]
	public Sprite spriteSuccess;
	public Sprite spriteFail;
	public Sprite spriteEmpty;
	[Space]
	public SpriteAnimationDataCollection questGiverAnimations;

	[Space, Header("References")]
    public Text textTitle;
    public Image imageQuestGiver;
    public Text textQuestQuantity;
    public Image imageQuestTarget;
    public Text textQuestTargetName;
    public Text textQuestDescription;
    public Image imageStatus;
    public Text textStatus;
    public Text textReward;

	/// <summary>
	/// lastQuest is the quest whose placeholders OnLocalize substitutes.
	/// </summary>
	Localize _description;
	LocalizationParamsManager _descriptionParams;
	Quest lastQuest;
	void Awake () {
		_description = textQuestDescription.GetOrAddComponent<Localize>();
		_descriptionParams = textQuestDescription.GetOrAddComponent<LocalizationParamsManager>();
		// The callback is bound by method name, so renaming OnLocalize stops placeholder
		// substitution.
		_description.LocalizeCallBack.Target = this;
		_description.LocalizeCallBack.MethodName = "OnLocalize";
	}

	public void Init (DayInventorySlotGUI day) {
        if (day.ActiveQuest == null) {
            textTitle.text = string.Empty;
            SetVoid();
        }
        else {
            textTitle.text = EvsaLin.Languages.I2.Localization.Get("GUI/QUEST_DAY") + " " + day.DayNumber.ToString("#.");
            SetQuest(day.ActiveQuest);
        }
	}

	void SetQuest(ActiveQuest activeQuest) {
		// Assigned before any term is set below, because OnLocalize reads it.
		lastQuest = activeQuest.quest;
		//GAME QUEST GIVER
		imageQuestGiver.DOKill();
		SpriteAnimationData anim;
		if (questGiverAnimations.TryGetValue(activeQuest.giverVisitorPrefabName, out anim)) {
			anim.PlayOnImage(imageQuestGiver)
				.SetLoops(-1);
			imageQuestGiver.DOFade(1f, 0);
		}
		else {
			Debug.LogErrorFormat("Quest vistior {0} does not have animation", activeQuest.giverVisitorPrefabName);
			imageQuestGiver.sprite = spriteEmpty;
			imageQuestGiver.DOFade(0, 0);
		}

		//GAME QUEST QTY
        textQuestQuantity.text = string.Format("{0:#.}x", activeQuest.quest.quantity);

		//GAME QUEST TARGET
		imageQuestTarget.DOKill();
        //Check for item sprite
        Sprite targetSprite = ItemDatabase.GetSprite(ItemDatabase.GetItemByName(activeQuest.quest.target));
		// Items take priority: only when the target name yields no item sprite is it treated as a
		// kill target and looked up by culture and name.
		if (targetSprite) {
			imageQuestTarget.sprite = targetSprite;
			imageQuestTarget.SetNativeSize();
			textQuestTargetName.text = ItemDatabase.GetItemByName(activeQuest.quest.target).displayName;
			imageQuestTarget.DOFade(1f,0);
		}
		else {
			//Check for enemy sprite
			ItemMaster.Culture c = activeQuest.quest.culture + 1;
			string n = activeQuest.quest.target;
			anim = EnemiesPrefabRegister.GetEnemyAnimation(c, n);
			if (anim != null) {
				imageQuestTarget.sprite = anim.sprites [0];
				imageQuestTarget.SetNativeSize();
				anim.PlayOnImage(imageQuestTarget)
					.SetLoops(-1);
			}
			textQuestTargetName.text = EvsaLin.Languages.I2.Localization.Get("QUESTS/" + activeQuest.quest.killQuestTargetKey);
			imageQuestTarget.DOFade(1f, 0);
		}
		string headGender = (activeQuest.giverVisitorIsMale)? "MALE" : "FEMALE";
		// Days left is completeDay minus TotalDays. While it is zero or more, the quest's own
		// description is shown, with GENDER in its key replaced by MALE or FEMALE from the giver.
		// Once it is negative, only the failed or completed term is shown.
		if (activeQuest.completeDay - MoonlighterCalendar.TotalDays >= 0) {
			_description.SetTerm("QUESTS/" + activeQuest.quest.description.Replace("GENDER", headGender));
			ActiveQuest.SetQuestDescriptionParams(activeQuest, _descriptionParams);
		}
		else {
			_description.SetTerm("GUI/" + (activeQuest.failed ? "QUEST_STATUS_FAILED" : "QUEST_STATUS_COMPLETED"));
		}

		//GAME QUEST STATUS
		if (activeQuest.completed) {
			imageStatus.sprite = (activeQuest.failed) ? spriteFail : spriteSuccess;
			imageStatus.DOFade(1f,0);
			string m_status = EvsaLin.Languages.I2.Localization.Get("GUI/" + ((activeQuest.failed) ? "QUEST_STATUS_FAILED" : "QUEST_STATUS_COMPLETED"));
			textStatus.text = m_status;
		} else {
			imageStatus.sprite = spriteEmpty;
			// The remaining-days count picks the wording. For example, completeDay 12 at TotalDays
			// 10 uses QUEST_REMAINING_DAYS with 2 substituted, while a difference of 1 or less
			// uses the singular QUEST_REMAINING_DAY key.
			string m_status = EvsaLin.Languages.I2.Localization.Get("GUI/" + ((activeQuest.completeDay - MoonlighterCalendar.TotalDays <= 1) ? "QUEST_REMAINING_DAY" : "QUEST_REMAINING_DAYS"));
            m_status = m_status.Replace("{[DAYS_REMAINING]}", (activeQuest.completeDay - MoonlighterCalendar.TotalDays) + "");
			textStatus.text = m_status;
		}
		textReward.text = activeQuest.quest.reward.ToString("N0");
	}

	/// <summary>
	/// Empties every text and hides the three images with instant fades, killing their tweens first
	/// so looping animations from a previous quest stop.
	/// </summary>
	void SetVoid() {
		imageQuestGiver.sprite = spriteEmpty;
		imageQuestGiver.DOKill();
		imageQuestGiver.DOFade(0, 0);
		textQuestQuantity.text = string.Empty;

		imageQuestTarget.sprite = spriteEmpty;
		imageQuestTarget.DOKill();
		imageQuestTarget.DOFade(0, 0);

		textQuestTargetName.text = string.Empty;
		textQuestDescription.text = string.Empty;

		imageStatus.sprite = spriteEmpty;
		imageStatus.DOKill();
		imageStatus.DOFade(0, 0);
		textStatus.text = string.Empty;

		textReward.text = string.Empty;
	}

	/// <summary>
	/// Edits MainTranslation in place after I2 translates the description term. Item quests get the
	/// quantity and item name; when the target is not an item, the enemy count and localized enemy
	/// name are substituted instead. Empty translations are skipped.
	/// </summary>
	void OnLocalize() {
		if (!string.IsNullOrEmpty(Localize.MainTranslation)) {
			Localize.MainTranslation = Localize.MainTranslation.Replace("{[ITEMS_NUM]}", lastQuest.quantity.ToString("N0"));
			ItemMaster item = ItemDatabase.GetItemByName(lastQuest.target);
			if (item != null) {
				Localize.MainTranslation = Localize.MainTranslation.Replace("{[ITEM_NAME]}", item.displayName);
			} else {
				// Enemy kill quest
				Localize.MainTranslation = Localize.MainTranslation.Replace("{[ENEMY_NOTES_NUM]}", lastQuest.quantity.ToString("N0"));
				Localize.MainTranslation = Localize.MainTranslation.Replace("{[ENEMY_NAME]}", EvsaLin.Languages.I2.Localization.Get("QUESTS/" + lastQuest.killQuestTargetKey));
			}
		}
	}
}
