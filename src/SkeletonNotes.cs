/*
 * A readable skeleton note that stays blocked until the current room is cleared. Start picks a
 * note number, then enables the note at once if the room is already clear or waits for the clear
 * event. Enabling unsubscribes, unblocks the trigger and shows the advisor. Interact stops
 * vibration and, only on the first read, loads the conversation keyed by culture and note number;
 * every read then opens it.
 */
using EvsaLin.Languages.I2;
using UnityEngine;

public class SkeletonNotes : MonoBehaviour {
    public I2Conversation conversation;
    public ActionTrigger trigger;
    public int notesIndex;
    public GameObject advisor;

    bool isRead, isEnable;

    DungeonRoom room;

    public void Start()
    {
        // Random.Range with ints excludes the upper bound, so this yields 1 to 5.
        notesIndex = Random.Range (0, 5) + 1;
        room = DungeonManager.Instance.currentDungeonRoom;
        room.OnAllEnemiesDefeated += EnableNotes;
        trigger.BlockInteraction();
        if (room.AreAllEnemiesDefeated ()) {
            EnableNotes ();
        }
    }

    public void EnableNotes()
    {
        room.OnAllEnemiesDefeated -= EnableNotes;
        isEnable = true;
        trigger.UnblockInteraction ();
        advisor.SetActive (true);
    }

    public void Interact()
    {
        if (isEnable) {
            HeroMerchant.Instance.heroMerchantController.StopVibration();
            if (!isRead) {
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                GameSlot slot = GameManager.Instance.currentGameSlot;
                conversation.Init ("SKELETONS/SKELETON_" + culture.ToString().ToUpper() + "_" + notesIndex);
            }
            conversation.OnWillInteract ();
            isRead = true;
        }
    }
}
