/*
 * Loads the next level when the hero falls into a special hole, but listens only while the player
 * is in the room that was current at Start. It subscribes on Start and on room enter, and
 * unsubscribes on exit, on destroy and on the first fall.
 */
using UnityEngine;

public class NextLevelPortal : MonoBehaviour {

    DungeonRoom room;
    
    public void Start() {
        room = DungeonManager.Instance.currentDungeonRoom;
        room.OnRoomEnter += Subscribe;
        room.OnRoomExit += UnSubscribe;
        // Subscribes right away rather than waiting for the next OnRoomEnter.
        Subscribe();
    }
    void Subscribe() {
        HeroMerchantController.OnSpecialHoleFall += OnSpecialHoleFall;
    }
    void UnSubscribe() {
        HeroMerchantController.OnSpecialHoleFall -= OnSpecialHoleFall;
    }
    void OnDestroy() {
        UnSubscribe();
        if (room != null) {
            room.OnRoomEnter -= Subscribe;
            room.OnRoomExit -= UnSubscribe;
        }
    }

    void OnSpecialHoleFall() {
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
        // Unsubscribing before the load stops a second fall event from starting another load.
        UnSubscribe();
        HeroMerchant.Instance.LoadNextLevelDungeonScene(DungeonManager.Instance.culture);
    }
}
