/*
 * Stocks a chest with an item chosen by dungeon culture and floats a copy of whatever the chest
 * holds above the pedestal. Start does its setup only while the chest's first slot is empty. It
 * picks the item name from the wandererNestRoomItems constant array by culture, puts one real
 * stack into the chest, and builds a display stack without collision, parented to the pedestal.
 * Each time the chest closes, the display is rebuilt from the chest's contents. Once the chest is
 * empty, the display is removed instead and a wanderer is forced to spawn.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;
using EvsaLin;
using EvsaLin.Languages.I2;
using DG.Tweening;

public class WandererNestPedestal : MonoBehaviour {

    private DungeonRoom room;
    public Chest chest;
    private ItemStack stack;
    private ItemStack showStack;
    public Vector3 stackOffset = Vector3.one * 17f;

    private void Start() {
        if(room == null) {
            room = DungeonManager.Instance.currentDungeonRoom;
            
            if(chest.ChestContent[0] == null) {
                string itemName = Constants.GetStringArray("wandererNestRoomItems")[(int)DungeonManager.Instance.culture];
                stack = ItemStack.Create(ItemDatabase.GetItemByName(itemName), 1);

                showStack = ItemStack.Create(ItemDatabase.GetItemByName(itemName), 1);
                showStack.Show();
                showStack.DisableCollision();
                showStack.SetParent(transform, false);

                showStack.transform.position = transform.position + stackOffset;
                // The shadow draws over the pedestal's renderer and the item over its shadow,
                // which layers the display on top.
                SpriteDepthOrderRender shadowRenderer = showStack.itemShadow.GetComponent<SpriteDepthOrderRender>();
                shadowRenderer.over = GetComponentInChildren<SpriteDepthOrderRender>();
                showStack.depthOrderer.over = shadowRenderer;

                chest.TryAddItem(stack);
                chest.OnChestClosed += ChestClosed;
            }
        }
    }

    private void ChestClosed() {
        int count = 0;
        string newContent = string.Empty;
        // newContent ends up as the last non-null slot, so a chest holding two items displays the
        // second.
        foreach(ItemStack itemStack in chest.ChestContent) {
            if(itemStack != null) {
                count++;
                newContent = itemStack.master.name;
            }
        }

        if(count == 0) {
            if(showStack)
                Destroy(showStack.gameObject);
            DungeonManager.Instance.ForceSpawnWanderer();
        } else {
            if(showStack)
                Destroy(showStack.gameObject);
            showStack = ItemStack.Create(ItemDatabase.GetItemByName(newContent), 1);
            showStack.Show();
            showStack.DisableCollision();
            showStack.SetParent(transform, false);

            showStack.transform.position = transform.position + stackOffset;
            SpriteDepthOrderRender shadowRenderer = showStack.itemShadow.GetComponent<SpriteDepthOrderRender>();
            shadowRenderer.over = GetComponentInChildren<SpriteDepthOrderRender>();
            showStack.depthOrderer.over = shadowRenderer;
        }
    }
}
