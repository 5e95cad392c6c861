/// <summary>
/// A quest a visitor can propose, read from the quests data file (QuestManager). The target is an
/// item name, or an enemy name for a kill quest, whose proof is the generated item named
/// killQuestTarget. description is a QUESTS/ term where "GENDER" stands for the giver's gender.
/// </summary>
[System.Serializable]
public class Quest
{
    public string name;
    public string description;
    public ItemMaster.Culture culture;
    public int floor;
    public QuestVisitorMind.QuestVisitorType giverType;
    public string target;
    public int quantity;
    public int reward;
    public int daysToComplete;
    public string killQuestTarget;
    public string killQuestTargetKey;
}
