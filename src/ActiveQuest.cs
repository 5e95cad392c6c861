using I2.Loc;
using UnityEngine;

/// <summary>
/// A quest the hero accepted: who gave it and the day the giver comes back for it. Saved with the
/// game slot.
/// </summary>
[System.Serializable]
public class ActiveQuest
{
    public Quest quest;
    public int completeDay;
    public string giverVisitorPrefabName;
    public bool giverVisitorIsMale;
    public bool completed;
    public bool failed;

    private ActiveQuest()
    {
    }

    public ActiveQuest(Quest quest, QuestVisitor giver)
        : this(quest, giver.isMale, giver.GetComponent<Animator>().runtimeAnimatorController.name)
    {
    }

    /// <summary>
    /// The giver returns daysToComplete days from today, a day later while the shop has a delay
    /// stat, and never on a day another quest giver returns.
    /// </summary>
    public ActiveQuest(Quest quest, bool isMale, string giverName)
    {
        this.quest = quest;
        giverVisitorIsMale = isMale;
        giverVisitorPrefabName = giverName;
        completeDay = MoonlighterCalendar.TotalDays + quest.daysToComplete;
        if (ShopManager.Instance && ShopManager.Instance.shopStats["delay"] > 0)
        {
            completeDay++;
        }
        if (HeroMerchant.Instance)
        {
            while (!HeroMerchant.Instance.IsDayFreeOfQuests(completeDay))
            {
                completeDay++;
            }
        }
        QuestManager.GenerateItemForQuest(quest);
    }

    /// <summary>
    /// Fills the description term's parameters: the quantity, the item or enemy asked for and the
    /// days left.
    /// </summary>
    public static void SetQuestDescriptionParams(ActiveQuest activeQuest, LocalizationParamsManager parameters)
    {
        Quest quest = activeQuest.quest;
        parameters.SetParameterValue("ITEMS_NUM", quest.quantity.ToString("N0"), true);
        ItemMaster item = ItemDatabase.GetItemByName(quest.target);
        if (item != null)
        {
            parameters.SetParameterValue("ITEM_NAME", item.displayName, true);
        }
        else
        {
            parameters.SetParameterValue("ENEMY_NOTES_NUM", quest.quantity.ToString("N0"), true);
            parameters.SetParameterValue("ENEMY_NAME", EvsaLin.Languages.I2.Localization.Get("QUESTS/" + quest.killQuestTargetKey), true);
        }
        parameters.SetParameterValue("DAYS_REMAINING", (activeQuest.completeDay - MoonlighterCalendar.TotalDays).ToString("N0"), true);
    }
}
