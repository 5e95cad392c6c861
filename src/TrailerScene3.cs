/*
 * Scripts a trailer shot at the dungeon entrances. Start forces morning, hides the debug panel,
 * GUI camera and any Signs object, and locks the hero. It unlocks each door whose culture is not
 * Unknown and hides four lock objects by name, then runs a timed camera and animator sequence.
 * ContinueFromEnd brings the camera back and destroys the object 20 seconds later, and OnDestroy
 * restores the hero at camPos1.
 */
using DG.Tweening;
using UnityEngine;

public class TrailerScene3 : MonoBehaviour
{
    public Animator animator;
    public Transform camPos1;
    public Transform camPos2;

    HeroMerchantController will;

    private void Start()
    {
        float timeAfterParents = 2;
        float timeBeforeParents = 4;

        TimeManagerV2.Instance.ChangeToMorning();

        FindObjectOfType<MoonlighterConsoleDebugPanel>().Disable();
        CameraManager.Instance._GUICamera.gameObject.SetActive(false);

        GameObject signs = GameObject.Find("Signs");
        if (signs)
        {
            signs.SetActive(false);
        }

        will = HeroMerchant.Instance.heroMerchantController;
        will.ForbidMovement();
        will.DisableMoveInput();

        var portals = FindObjectsOfType<WorldDungeonDoor>();
        foreach (WorldDungeonDoor portal in portals)
        {
            if (portal.dungeonType != ItemMaster.Culture.Unknown)
                portal.UnlockDoor();
        }

        GameObject.Find("GolemLock").SetActive(false);
        GameObject.Find("ForestLock").SetActive(false);
        GameObject.Find("DesertLock").SetActive(false);
        GameObject.Find("TechLock").SetActive(false);

        CameraManager.Instance.SetDungeonEntrancesArea();
        CameraManager.Instance.MoveTo(camPos1.position, 0.1f, false);
        // Timeline: "pre" fires at 1 s, the camera starts a 4 s move to camPos2 at 5 s, and "end"
        // fires at 7 s.
        DOVirtual.DelayedCall(1, delegate
        {
            animator.SetTrigger("pre");

            DOVirtual.DelayedCall(timeBeforeParents, delegate
            {
                CameraManager.Instance.MoveTo(camPos2.position, 4, false);
                DOVirtual.DelayedCall(timeAfterParents, delegate
                {
                    animator.SetTrigger("end");
                });

            });
        });
    }

    public void ContinueFromEnd()
    {
        float delayToGoToPos1 = 20;
        // The camera returns to camPos1 over 2 seconds; the destruction that follows also puts the
        // hero there through OnDestroy.
        CameraManager.Instance.MoveTo(camPos1.position, 2f, false);
        DOVirtual.DelayedCall(delayToGoToPos1, () =>
        {
            Destroy(gameObject);
        });
    }

    private void OnDestroy()
    {
        will.gameObject.SetActive(true);
        will.AllowMovement();
        will.EnableHeroMerchantArt();
        will.EnableMoveInput();
        will.TeleportTo(camPos1.position);
        CameraManager.Instance._GUICamera.gameObject.SetActive(true);
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Enable();
    }
}
