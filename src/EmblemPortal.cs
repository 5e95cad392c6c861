using UnityEngine;

/// <summary>
/// The portal the merchant emblem opens between a dungeon room and the town. Used in the dungeon it ends the run
/// through the results screen (back to town by the portal); used in the town it takes the hero back to the room
/// he left. With spawnWill set, the hero steps out of it once it has opened.
/// </summary>
public class EmblemPortal : MonoBehaviour, IActionable
{
    [HideInInspector]
    public bool spawnWill;

    public float openDuration = 1f;

    private ActionTrigger _trigger;

    void Start()
    {
        _trigger = GetComponentInChildren<ActionTrigger>();
        if (_trigger)
        {
            _trigger.onExecuteAction.AddListener(UsePortal);
        }
        if (spawnWill)
        {
            Invoke("StepOut", openDuration);
        }
    }

    void StepOut()
    {
        spawnWill = false;
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.TeleportTo(transform.position);
        controller.EnableHeroMerchantArt(true);
        controller.EnableMoveInput();
        controller.AllowMovement();
    }

    public void UsePortal()
    {
        if (_trigger)
        {
            _trigger.BlockInteraction();
        }

        if (DungeonManager.Instance)
        {
            GUIManager.Instance.GoToResultsPanel(true);
        }
        else
        {
            HeroMerchant.Instance.SwapScene();
        }
    }

    public bool IsInstantActionBlocked()
    {
        return spawnWill;
    }

    public string GetInstantActionText()
    {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_USE");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }
}
