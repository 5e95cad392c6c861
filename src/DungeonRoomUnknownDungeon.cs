/*
 * Replaces the south door, if one exists, with a new instance of firstDungeonDoor on Start. On
 * entry, if the hero has an ability equipped and a DungeonLastLevelDoor is among the children, the
 * hero is teleported 64 units above that door, faced Back and made to use the ability.
 */
using UnityEngine;

public class DungeonRoomUnknownDungeon : DungeonRoom {
    [Header("DungeonRoomUnknownDungeon")]
    public GameObject firstDungeonDoor;

    private void Start()
    {
        if (GetSouthDoor () != null) {
            ReplaceSpecialDoor (GameObject.Instantiate (firstDungeonDoor), GetSouthDoor ());
        }
    }

    public override void EnterRoom () {
        base.EnterRoom ();

        DungeonLastLevelDoor door = GetComponentInChildren<DungeonLastLevelDoor> ();

        HeroMerchant me = HeroMerchant.Instance;

        float tpOffset = 64f;

        if (me.heroMerchantController.currentEquipedAbility != null && door != null) {
            me.heroMerchantController.TeleportTo (door.transform.position + Vector3.up * tpOffset);
            me.heroMerchantController.inputDirection= HeroMerchantController.Direction.Back;
            me.heroMerchantController.UseAbility ();
        }


    }

	public void OnAreaEnter(Rect area) {
		
	}
}
