/*
 * Final boss room with two boss phases: on entry it teleports the hero in, subscribes to hero
 * death, runs the base entry logic, and remembers the first-phase boss. ReplaceBoss swaps the room
 * layout and moves the boss event handlers to the second boss, whose death only records the
 * culture as beaten, without the base chest and key sequence.
 */
using UnityEngine;
using DG.Tweening;

public class DungeonFinalBossRoom : DungeonBossRoom
{
    [Header("DungeonFinalBossRoom")]
    public GameObject firstPhaseRoom;
    public GameObject secondPhaseRoom;
    public DungeonRoom previousRoom;

    private BossBehaviour bossPhase1;
    public BossBehaviour bossPhase2;
    private Vector2 bossInitialPosition;

    public override void EnterRoom()
    {
        CameraManager.Instance.followForwardPlayer = false;
        HeroMerchant.Instance.heroMerchantController.TeleportTo(transform.position);
        HeroMerchant.OnDie -= OnWillDeath;
        HeroMerchant.OnDie += OnWillDeath;

        // The base call sets hasBeenVisited, so the flag is read first; on a repeat visit the boss
        // alert area is reactivated.
        bool hasBeenVisited = this.hasBeenVisited;
        base.EnterRoom();

        CameraManager.Instance.StopFollowingTarget();
        CameraFollowPlayer();

        bossPhase1 = Boss;
        bossInitialPosition = Boss.transform.position;

        if (hasBeenVisited)
        {
            GetComponentInChildren<DungeonRoomBossAlertArea>(true).gameObject.SetActive(true);
        }

		CameraManager.Instance.nightFilter.nightEffect_v2.Amount = 0.8f;
    }

    public void ReplaceBoss()
    {
        firstPhaseRoom.SetActive(false);
        secondPhaseRoom.SetActive(true);
        // Handlers move from the first boss to bossPhase2, so Boss always refers to the boss
        // currently fighting.
        Boss.OnBossEndedStartAnimation -= BossStartAnimationEnded;
        Boss.OnBossDeath -= InternalOnBossDeath;
        Boss.gameObject.SetActive(false);
        Boss = bossPhase2;
        Boss.gameObject.SetActive(true);
        StartBossAwakeAnimation();
        Boss.OnBossEndedStartAnimation += BossStartAnimationEnded;
        Boss.OnBossDeath += InternalOnBossDeath;
    }

    public override void InternalOnBossDeath()
    {
        GameManager.Instance.bossDefeatedCulture = roomInfo.culture;
    }

    /// <summary>
    /// Hero death here sends the player back to town and drops this handler.
    /// </summary>
    private void OnWillDeath()
    {
        HeroMerchant.OnDie -= OnWillDeath;
        CameraManager.Instance.followForwardPlayer = false;
        CameraManager.Instance.RewindPixelatedEffect(0.5f);
        GameManager.Instance.LoadTownSceneFromDungeon(false);
    }

    /// <summary>
    /// Restores the night filter to 1 and removes the static death handler.
    /// </summary>
    void OnDestroy()
    {
        HeroMerchant.OnDie -= OnWillDeath;
		CameraManager.Instance.nightFilter.nightEffect_v2.Amount = 1f;
        CameraManager.Instance.followForwardPlayer = false;
    }
}
