/*
 * Scripts a trailer shot in the shop. Start forces morning, hides the debug panel and GUI camera,
 * locks the hero at an offset from the shop, stocks the first showcase, spawns one visitor and
 * fades the night filter up over 20 seconds. The first item sold starts a timed walk of the hero
 * toward the bag, after which the hero and bag give way to bagAnimation. The object then destroys
 * itself, and OnDestroy hands control back.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrailerScene1 : MonoBehaviour
{
    public GameObject bagAnimation;
    public GameObject bag;

    public float timeWillFirstPath = 3;
    public float timeWillSecondPath = 1;
    public float timeWillThirdPath = 1;

    public Vector3 willStartPoint;
    /// <summary>
    /// These are offsets from the shop position; FinishedOpinion reads entries 0 and 1, so at least
    /// two are needed.
    /// </summary>
    public List<Vector3> willPathToBag;

    public Sprite vine;

    public GameObject visitor;

    public Animator willReference;

    HeroMerchantController will;

    private void Start()
    {
        float timeForTransition = 20;

        TimeManagerV2.Instance.ChangeToMorning();
        transform.position = ShopManager.Instance.transform.position;

        FindObjectOfType<MoonlighterConsoleDebugPanel>().Disable();
        CameraManager.Instance._GUICamera.gameObject.SetActive(false);

        will = HeroMerchant.Instance.heroMerchantController;
        will.ForbidMovement();
        will.DisableMoveInput();

        will.SetDirection(HeroMerchantController.Direction.Front);

        will.TeleportTo(ShopManager.Instance.transform.position + willStartPoint);

        FindObjectOfType<DoorToStorageCameraSwap>().MoveCameraToShop();

        ShopManager.Instance.OpenShop();

        List<string> itensTown = new List<string>()
                    {
                        "Vine",
                        "Iron Bar",
                        "Teethstone",
                        "Broken Sword",
                        "Foundry Rests",
                    };

        // Each pass places one unit priced at 1 in positions 0, 1 and 2 of the first showcase.
        for (int j = 0; j < 3; j++)
        {
            ItemStack newStack = ItemStack.Create(ItemDatabase.GetItemByName((itensTown.GetRandom())), 1);
            newStack.unitSellingPrice = 1;
            ShopManager.Instance.references.shopShowcases[0].SetItemInPosition(newStack, j);
        }

        VisitorGenerator visitorGenerator = FindObjectOfType<VisitorGenerator>();
        visitorGenerator.DisableSpawn();
        // Spawning is disabled first, so this visitor is the only one.
        visitorGenerator.SpawnVisitor(visitor, false);

        CashPoint.OnItemSold += FinishedOpinion;

        // Drives the night filter Amount from its current value to 1 over 20 seconds; each step
        // goes through SetFade(float), which also stops any tween the filter itself holds.
        DOTween.To(() =>
        {
            return CameraManager.Instance.nightFilter.GetFade();
        }, (float value) =>
        {
            CameraManager.Instance.nightFilter.SetFade(value);
        }, 1, timeForTransition);
    }

    void FinishedOpinion()
    {
        float timeForNextAnimation = 6;

        // Unsubscribing at once means only the first sale starts the sequence.
        CashPoint.OnItemSold -= FinishedOpinion;

        // Nested delays chain the steps: with the defaults the hero walks at 6 s after the sale,
        // turns left at 9 s, is swapped for the bag animation at 10 s, and the object is destroyed
        // at 25 s.
        DOVirtual.DelayedCall(timeForNextAnimation, () =>
        {
            will.SetDirection(HeroMerchantController.Direction.Back);
            will.MoveAutomaticallyToPoint(willPathToBag[0] + ShopManager.Instance.transform.position, timeWillFirstPath);

            DOVirtual.DelayedCall(timeWillFirstPath, () =>
            {
                will.SetDirection(HeroMerchantController.Direction.Left);
                will.MoveAutomaticallyToPoint(willPathToBag[1] + ShopManager.Instance.transform.position, timeWillSecondPath);

                DOVirtual.DelayedCall(timeWillSecondPath, () =>
                {
                    will.gameObject.SetActive(false);
                    bag.gameObject.SetActive(false);

                    bagAnimation.gameObject.SetActive(true);

                    DOVirtual.DelayedCall(15, () => Destroy(gameObject));
                });
            });
        });
    }

    /// <summary>
    /// Gives back hero movement, input, art and the GUI camera that Start took away.
    /// </summary>
    private void OnDestroy()
    {
        will.gameObject.SetActive(true);
        will.AllowMovement();
        will.EnableHeroMerchantArt();
        will.EnableMoveInput();
        CameraManager.Instance._GUICamera.gameObject.SetActive(true);
    }

    void OnDrawGizmos()
    {
        // The lines join the stored offsets as they are, without adding the shop position.
        for (int i = 0; i < willPathToBag.Count - 1; i++)
        {
            Debug.DrawLine(willPathToBag[i], willPathToBag[i + 1]);
        }
    }
}
