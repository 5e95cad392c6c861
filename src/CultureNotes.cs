/*
 * Opens a localized skeleton note chosen by the dungeon's current culture and level when the
 * player interacts.
 */
using UnityEngine;
using I2.Loc;

public class CultureNotes : MonoBehaviour
{
    public I2Conversation conversation;
    public int notesIndex;
    private bool isRead;
    private DungeonRoom room;

    public void Start()
    {
        // Level 0 shows note 1; the number is fixed once in Start.
        notesIndex = DungeonManager.Instance.level + 1;
        room = DungeonManager.Instance.currentDungeonRoom;
    }

    public void Interact()
    {
        ItemMaster.Culture culture = DungeonManager.Instance.culture;
        conversation.Init("SKELETONS/NOTE_"+culture.ToString().ToUpper()+"_"+notesIndex);
        conversation.OnWillInteract();
        isRead = true;
    }
}
