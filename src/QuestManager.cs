using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The quests visitors can propose, read from the "quests" data file on first use.
/// </summary>
public class QuestManager : ScriptableObject
{
    /// <summary>
    /// The catalogue item that kill quests' proof items are cloned from.
    /// </summary>
    const string KillQuestItemTemplate = "Enemy Notes";

    static QuestManager _instance;
    static QuestManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = CreateInstance<QuestManager>();
                _instance.hideFlags = HideFlags.HideAndDontSave;
                JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("quests").text, _instance);
            }
            return _instance;
        }
    }

    public List<Quest> quests = new List<Quest>();

    public static List<Quest> GetQuests(Predicate<Quest> predicate = null)
    {
        List<Quest> all = Instance.quests;
        return predicate != null ? all.FindAll(predicate) : new List<Quest>(all);
    }

    /// <summary>
    /// A kill quest's proof item (killQuestTarget) is not in the catalogue: it is cloned from the
    /// notes template the first time the quest is given or loaded, so enemies can drop it.
    /// </summary>
    public static void GenerateItemForQuest(Quest quest)
    {
        if (quest == null || string.IsNullOrEmpty(quest.killQuestTarget) || ItemDatabase.HasItem(quest.killQuestTarget))
        {
            return;
        }
        ItemDatabase.CloneItem(quest.killQuestTarget, quest.killQuestTargetKey, ItemDatabase.GetItemByName(KillQuestItemTemplate));
    }
}
