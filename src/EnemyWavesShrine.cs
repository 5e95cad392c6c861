/*
 * Runs a locked-room battle. Pressing the shrine locks the room, disables the room's other
 * action-trigger colliders, starts the open animation and sound, and replaces the chests.
 * OnOpennedPortals then shows the warp spawners built in Start and listens for the room's clear
 * event, which is acted on only while the status is Battle. Clearing stops the warps and effects,
 * unlocks the chests and doors, and raises chestTier. chestTier sets both the next wave's enemies
 * per warp and the chest ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class EnemyWavesShrine : MonoBehaviour, IActionable {
    /// <summary>
    /// Init holds before any press, Battle while a wave runs, and Chest after a wave is cleared. A
    /// press from Init or Chest starts the next wave.
    /// </summary>
    private enum WaveStatus {
        Init,
        Battle,
        Chest,
    }

    public GameObject warpPrefab;

    DungeonRoom myRoom;
    Animator animator;

    public bool used;

    int chestTier;

    public List<ParticleSystem> effects;
    List<Chest> chests;
    List<EnemyWarpSpawner> warps;
    WaveStatus currentStatus = WaveStatus.Init;
    PlaySoundResult openedSound;

    List<Collider2D> triggerColliders;

    /// <summary>
    /// Enemies per warp, indexed by chestTier: tier 0 sends 1 per warp and tier 2 sends 3.
    /// IsInstantActionBlocked reports blocked once chestTier exceeds 3.
    /// </summary>
    List<int> enemiesPerWave = new List<int> () { 1, 2, 3, 3, 3 };

    void Start () {
        chests = new List<Chest> ();
        warps = new List<EnemyWarpSpawner> ();
        myRoom = DungeonManager.Instance.currentDungeonRoom;
        animator = GetComponent<Animator> ();

        // Only door boundaries 0, 2 and 3 get warps. AddWarp skips null entries, so a room with
        // fewer of these doors gets fewer warps.
        AddWarp (myRoom.roomDoorsBoundaries[0]);
        AddWarp (myRoom.roomDoorsBoundaries[2]);
        AddWarp (myRoom.roomDoorsBoundaries[3]);
    }

    void AddWarp (GameObject door) {
        if (door != null) {
            GameObject warp = Instantiate (warpPrefab, myRoom.transform);

            warp.transform.position = door.transform.position;
            warp.transform.eulerAngles = door.transform.eulerAngles;

            warp.SetActive (false);

            EnemyWarpSpawner wp = warp.GetComponent<EnemyWarpSpawner> ();
            wp.room = myRoom;
            wp.isActive = false;
            warps.Add (wp);
        }
    }

    void DisableRoomActionTriggers () {
        // The disabled colliders are recorded, so EnableRoomActionTriggers turns back on exactly
        // these and no others.
        triggerColliders = new List<Collider2D>();
        
        ActionTrigger[] triggers = myRoom.GetComponentsInChildren<ActionTrigger> ();
        foreach (ActionTrigger trigger in triggers) {
            Collider2D collider2D = trigger.GetComponent<Collider2D> ();

            if (collider2D) {
                collider2D.enabled = false;
                triggerColliders.Add (collider2D);
            }
        }
    }

    /// <summary>
    /// Must run only after DisableRoomActionTriggers has built the list. Colliders destroyed in the
    /// meantime are skipped, and the list is set to null afterwards.
    /// </summary>
    public void EnableRoomActionTriggers () {
        foreach (Collider2D triggerCollider in triggerColliders)
        {
            if (triggerCollider)
            {
                triggerCollider.enabled = true;
            }
        }
        triggerColliders = null;
    }

    void OnAllEnemiesDefeated () {
        if (currentStatus == WaveStatus.Battle) 
        {
            // Unsubscribing pairs with the subscription in OnOpennedPortals, so each wave handles
            // its clear event once.
            myRoom.OnAllEnemiesDefeated -= OnAllEnemiesDefeated;

            if (openedSound != null)
            {
                openedSound.ActingVariation.Stop();
            }

            animator.ResetTrigger ("Open");
            animator.SetTrigger ("Close");

            DOVirtual.DelayedCall (0.4f, () => MasterAudio.PlaySound ("dungeon_secret_room_bubble_shot_close"));

            currentStatus = WaveStatus.Chest;
            HeroMerchant.Instance.IsInCombat = false;

            // effects is indexed in step with warps, so it needs at least as many entries as there
            // are warps.
            for (int i = 0; i < warps.Count; i++) {
                warps[i].isActive = false;
                warps [i].gameObject.SetActive (false);
                effects[i].Stop();
            }

            for (int i = 0; i < chests.Count; i++)
                chests[i].isLocked = false;

            if (chests.Count > 0)
                chests[0].PlayUnlockChestSound();

            myRoom.isLocked = false;
            myRoom.OpenAllDoors ();

            // chestTier rises by one for each cleared wave; the fourth clear takes it from 3 to 4
            // and unlocks the achievement.
            chestTier++;

            if (chestTier == 4)
                EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("3_WAVES_SECRET_ROOM");
        }
    }

    public void OnButtonPressed () {
        if (currentStatus != WaveStatus.Battle) 
        {
            DisableRoomActionTriggers ();

            used = true;
            currentStatus = WaveStatus.Battle;
            HeroMerchant.Instance.IsInCombat = true;

            animator.ResetTrigger ("Close");
            animator.SetTrigger ("Open");


            DOVirtual.DelayedCall (0.9f, () => 
                {
                    MasterAudio.PlaySound ("dungeon_secret_room_bubble_shot"); 
                    // Any idle loop still playing is stopped before the new one starts, so
                    // openedSound holds at most one.
                    if (openedSound != null)
                    {
                        openedSound.ActingVariation.Stop();
                    }
                    openedSound = MasterAudio.PlaySound3DAtTransform("dungeon_secret_room_bubble_shot_idle", this.transform);
                }).SetUpdate(false);

            ChestSpawn ();

            HeroMerchant.Instance.heroMerchantController.VibrateForTime (Constants.GetFloat ("actionVibrationIntesity"), Constants.GetFloat ("actionVibrationDuration"));
            myRoom.isLocked = true;
        }
    }

    public void ParticleStart () {
        for (int i = 0; i < warps.Count; i++) {
            effects[i].Play();
        }
    }

    public void OnOpennedPortals () {
        for (int i = 0; i < warps.Count; i++) {
            warps [i].gameObject.SetActive (true);
            warps [i].enemiesToSpawn = enemiesPerWave[chestTier];
            warps [i].ResetSpawn ();
        }
        myRoom.OnAllEnemiesDefeated += OnAllEnemiesDefeated;
    }

    void ChestSpawn (){
        foreach (Chest chest in chests) {
            Destroy (chest.gameObject);
        }

        chests.Clear ();

        string[] chestsIDS = Constants.GetStringArray ("ChestsIDs");
        // The index is clamped to the last ID. With three IDs, tiers 2, 3 and 4 all use the third
        // one.
        string chestID = chestsIDS[Mathf.Min(chestTier, chestsIDS.Length - 1)];

        int middleIndexX = 0, middleIndexY = 0;
        myRoom.TranslatePositionToTile (this.transform.position, ref middleIndexX, ref middleIndexY);

        int gridSizeX = (int)Constants.GetFloat ("roomTileCountX");
        int gridSizeY = (int)Constants.GetFloat ("roomTileCountY");

        // These are the corner tiles of a row-major grid; for a 10 by 6 grid they are 0, 9, 50 and
        // 59.
        List<int> spawnPositions = new List<int> () {
            0,
            gridSizeX - 1,
            gridSizeX * (gridSizeY - 1),
            gridSizeX * gridSizeY - 1,
        };

        // Spawns level + 1 chests, filled in corner order. The level must be at most 3 for the
        // index to stay within the four corners.
        var chestsCount = DungeonManager.Instance.level + 1;
        for (int i = 0; i < chestsCount; i++)
        {
            GameObject chest = myRoom.SpawnChest(spawnPositions[i], chestID);

            Chest dungeonChest = chest.GetComponent<Chest>();
            if (dungeonChest)
            {
                chests.Add(dungeonChest);
            }
        }
    }

    void OnDestroy()
    {
        if (openedSound != null)
        {
            openedSound.ActingVariation.Stop();
        }
    }

    public bool IsInstantActionBlocked () {
        bool ret = false;
        // Reports blocked after the fourth clear, or during a battle while any active warp still
        // has enemies left to spawn.
        if (chestTier > 3) {
            ret = true;
        }
        if (currentStatus == WaveStatus.Battle) {
            foreach (EnemyWarpSpawner wp in warps) {
                if (wp.isActive && wp.currentEnemiesToSpawn > 0) {
                    ret = true;
                    break;
                }
            }
        }
        return ret;
    }

    public string GetInstantActionText () {
        return EvsaLin.Languages.I2.Localization.Get ("GUI/ACTION_TRIGGER_USE");
    }

    public string GetLongPressedActionText () {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked () {
        return false;
    }

}
