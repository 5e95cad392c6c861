/*
 * A single scene-wide instance that shows each village character when the current save marks it
 * unlocked and shows its Blocked counterpart otherwise. After updating them, it asks the
 * night-time handler to refresh. OnUnlockCharacter changes no state itself: it picks the Blocked
 * object for a staff type and passes it, with a flag, to a TownCinematics object if one exists.
 */
using System;
using UnityEngine;

public class VillageManager : MonoBehaviour
{
    private static VillageManager _instance;
    /// <summary>
    /// Awake checks and assigns this public field. The first instance is kept, and any later one
    /// destroys its whole GameObject.
    /// </summary>
    public static VillageManager Instance;

    public GameObject Witch;
    public GameObject Blacksmith;
    public GameObject Rival;
    public GameObject Banker;
    public GameObject Hawker;

    public GameObject BlockedWitch;
    public GameObject BlockedBlacksmith;
    public GameObject BlockedRival;
    public GameObject BlockedBanker;
    public GameObject BlockedHawker;

    public GameObject willShopOutdoorEntrancePoint;
    public GameObject dungeonEntrancePoint;
    public GameObject villageEntrancePointEast;
    public GameObject lastVillageEntrancePoint;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // Characters are refreshed once here. UpdateCharacters must be called again for a later
        // unlock to show.
        UpdateCharacters();
    }

    [ContextMenu("Update Characters")]
    public void UpdateCharacters()
    {
        GameSlot currentGame = GameManager.Instance.currentGameSlot;
        // The five character objects are required, while the Blocked objects below are
        // null-checked and may be left unassigned.
        Blacksmith.SetActive(currentGame.townboardSaveInfo.IsBlacksmithUnlocked());
        Witch.SetActive(currentGame.townboardSaveInfo.IsWitchUnlocked());
        Rival.SetActive(currentGame.townboardSaveInfo.IsRivalUnlocked());
        Hawker.SetActive(currentGame.townboardSaveInfo.IsHawkerUnlocked());
        Banker.SetActive(currentGame.townboardSaveInfo.IsBankerUnlocked());

        if (BlockedWitch) BlockedWitch.SetActive(!currentGame.townboardSaveInfo.IsWitchUnlocked());
        if (BlockedBlacksmith) BlockedBlacksmith.SetActive(!currentGame.townboardSaveInfo.IsBlacksmithUnlocked());
        if (BlockedRival) BlockedRival.SetActive(!currentGame.townboardSaveInfo.IsRivalUnlocked());
        if (BlockedHawker) BlockedHawker.SetActive(!currentGame.townboardSaveInfo.IsHawkerUnlocked());
        if (BlockedBanker) BlockedBanker.SetActive(!currentGame.townboardSaveInfo.IsBankerUnlocked());

        // Requires a NightTownInstanceHandler in the scene. Without one, FindObjectOfType returns
        // null and this call throws.
        FindObjectOfType<NightTownInstanceHandler>().UpdateTime();
    }

    internal void OnUnlockCharacter(TownBoardStaffPanel.TownBoardStaffEntry.Type type)
    {
        GameObject blockedChar = null;
        // The flag stays true for Blacksmith and Banker and is set false for Witch, Rival and
        // Hawker. Any other type leaves blockedChar null and the flag true.
        bool addition = true;
        if (type == TownBoardStaffPanel.TownBoardStaffEntry.Type.Blacksmith)
        {
            blockedChar = BlockedBlacksmith;
        } else if (type == TownBoardStaffPanel.TownBoardStaffEntry.Type.Witch)
        {
            blockedChar = BlockedWitch;
            addition = false;
        } else if (type == TownBoardStaffPanel.TownBoardStaffEntry.Type.Rival)
        {
            blockedChar = BlockedRival;
            addition = false;
        } else if (type == TownBoardStaffPanel.TownBoardStaffEntry.Type.Banker)
        {
            blockedChar = BlockedBanker;
        }
        else if (type == TownBoardStaffPanel.TownBoardStaffEntry.Type.Hawker)
        {
            blockedChar = BlockedHawker;
            addition = false;
        }

        TownCinematics cinematic = FindObjectOfType<TownCinematics>();
        // If no TownCinematics exists, the call is skipped and nothing else happens.
        if (cinematic) cinematic.PlayUnlockCharacterAnimation(blockedChar, addition, type);


    }
}
