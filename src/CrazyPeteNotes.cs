/*
 * Picks which of the current culture's three notes this object shows, then opens that note's
 * localized conversation and records it as read when the player interacts. Start searches the
 * culture's block of three indices for the first one not yet in the save slot's read list, and
 * picks one of the three at random when all are read. Interact builds the conversation key from
 * the culture name and the note's position inside the block. The first read of a note is stored in
 * the save slot and reported to the platform achievements.
 */
using System.Collections.Generic;
using EvsaLin.Platforms;
using UnityEngine;
using I2.Loc;

public class CrazyPeteNotes : MonoBehaviour
{
    public I2Conversation conversation;
    public string[] cultureNames = { "Merchant", "Golem", "Forest", "Desert", "Tesla", "Unknown" };
    public int crazyPeteNoteIndex;
    private bool isRead;

    public void Start()
    {
        ItemMaster.Culture culture = DungeonManager.Instance.culture;
        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        List<int> readNotes = currentGameSlot.achievements.crazyPeteNotesRead;

        const int notesPerCulture = 3;

        // Each culture owns a block of three indices, e.g. (int)culture 2 starts at 3 and covers 3
        // to 5.
        crazyPeteNoteIndex = notesPerCulture * ((int)culture - 1);

        for (int i = 0; i < 3; i++)
        {
            if (readNotes.IndexOf(crazyPeteNoteIndex) != -1)
            {
                crazyPeteNoteIndex++;
            }
            else
            {
                break;
            }
        }

        // The loop moves past the block only when all three are read, e.g. index 6 for culture 2;
        // Random.Range's upper bound is exclusive, so the pick lands in 3 to 5.
        if (crazyPeteNoteIndex >= ((int)culture * notesPerCulture))
        {
            crazyPeteNoteIndex = notesPerCulture * ((int)culture - 1) + Random.Range(0, notesPerCulture);
        }
    }

    public void Interact()
    {
        if (!isRead)
        {
            ItemMaster.Culture culture = DungeonManager.Instance.culture;
            GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;

            // The suffix is the 1-based position inside the block, e.g. index 4 gives 2.
            conversation.Init("PETE_NOTES/PETE_NOTE_" + cultureNames[(int)culture].ToString().ToUpper() + "_" + ((crazyPeteNoteIndex % 3) + 1));

            Debug.Log("Trying to read crazy pete note: PETE_NOTES/PETE_NOTE_" + culture.ToString().ToUpper() + "_" + ((crazyPeteNoteIndex % 3) + 1));

            // Only a note's first read is stored and counted, so the stat holds distinct notes.
            if (currentGameSlot.achievements.crazyPeteNotesRead.IndexOf(crazyPeteNoteIndex) == -1)
            {
                currentGameSlot.achievements.crazyPeteNotesRead.Add(crazyPeteNoteIndex);

                Platform.Achievements.SetStatValue("CRAZY_PETE_READ_NOTES", currentGameSlot.achievements.crazyPeteNotesRead.Count);
                
                // Twelve distinct notes unlock the completion achievement.
                if(currentGameSlot.achievements.crazyPeteNotesRead.Count >= 12)
                {
                    Platform.Achievements.UnlockAchievement("ALL_CRAZY_PETE_NOTES");
                }
            }
        }

        // The conversation still opens on later interactions; isRead only skips the recording
        // above.
        conversation.OnWillInteract();
        isRead = true;
    }
}
