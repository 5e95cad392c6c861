/*
 * Moves the player from town to the dungeon entrance when they enter this trigger. It locks menus
 * and movement and fades out. It then teleports the hero facing back, sets the camera to the
 * dungeon entrance area, and keeps reeturnPoint as the way back. After 1.5 seconds it fades in
 * and, unless the move is cinematic, gives back control.
 */
using UnityEngine;


public class TravelToDungeonZone : MonoBehaviour
{
    private bool isCinematic;
    public GameObject reeturnPoint;

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
        	GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
        	HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        	HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        	GUIManager.Instance.FadeOut(GoToDungeonEntrance, 0.5f);
            PlaylistManager.Instance.FadeOutAllMusic();
        }
    }

    /// <summary>
    /// This overload takes no arguments so it can serve as the fade-out callback.
    /// </summary>
    public void GoToDungeonEntrance()
    {
        GoToDungeonEntrance(false);
    }

	public void GoToDungeonEntrance(bool iscinematic = false)
	{
		isCinematic = iscinematic;
		HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_town_pavement");
        VillageManager.Instance.lastVillageEntrancePoint = reeturnPoint;
        HeroMerchant.Instance.heroMerchantController.TeleportTo(VillageManager.Instance.dungeonEntrancePoint.transform.position);
	    HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);
	    CameraManager.Instance.SetDungeonEntrancesArea();
	    CameraManager.Instance.SetFollowTarget(null);
	    // Invoke finds the method by its name string, so renaming FadeIn breaks this call.
	    Invoke("FadeIn", 1.5f);
	    AmbientSoundManager.PlayDungeonEntranceAmbient(true);
	}

	private void FadeIn()
    {
        GUIManager.Instance.FadeIn(() =>
        {
        	// In cinematic mode, movement, input and menus stay locked after the fade, and other
        	// code must restore them.
        	if(!isCinematic)
        	{
                PlaylistManager.Instance.StopAllMusic(true);
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
            	HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            	GUIManager.Instance.canOpenPanels = true;
                GUIManager.Instance.canOpenPause = true;
            }
        },0.5f);
    }
}
