/*
 * Moves the hero back to the village when the player enters this trigger. Input, movement and
 * panels are locked and the screen fades out. GoToVillage then teleports the hero and sets up
 * camera and audio, and FadeIn runs 1.5 seconds later. The isCinematic field carries the mode from
 * GoToVillage to FadeIn.
 */
using UnityEngine;

public class TravelToVillageZone : MonoBehaviour {

    bool isCinematic;

	public void OnTriggerEnter2D(Collider2D other) {
		if (other.tag == "Player") {
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            GUIManager.Instance.FadeOut(GoToVillage, 0.5f);
		}
	}

    /// <summary>
    /// Parameterless overload, so it can be passed as the fade-out callback.
    /// </summary>
    public void GoToVillage() {
        this.GoToVillage(false);
    }

	public void GoToVillage(bool iscinematic = false) {
        isCinematic = iscinematic;

		GUIManager.Instance.GoToDungeonLoadingPanel();
		GUIManager.Instance.DisableCurrentPanel();

		HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_town_pavement");

		// Falls back to the east entrance when no last entrance point is recorded.
		HeroMerchant.Instance.heroMerchantController.TeleportTo(VillageManager.Instance.lastVillageEntrancePoint != null ?  VillageManager.Instance.lastVillageEntrancePoint.transform.position  : VillageManager.Instance.villageEntrancePointEast.transform.position);

		CameraManager.Instance.SetTownArea();
		CameraManager.Instance.SetFollowTarget(null);

		Invoke("FadeIn", 1.5f);

        // Cinematic mode starts no ambient sound or playlist. In FadeIn it also leaves controls
        // and panels locked, so the cinematic must release them.
        if (!iscinematic) {
            if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning) {
                AmbientSoundManager.PlayTownMorningAmbient();
            }
            else {
                AmbientSoundManager.PlayTownNightAmbient();
            }

            PlaylistManager.Instance.StartTownPlaylist();
        }
        else {
            PlaylistManager.Instance.TownResetVolumes();
        }
	}

	void FadeIn() {
        GUIManager.Instance.FadeIn(() => {
            if (!isCinematic) {
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
                GUIManager.Instance.canOpenPanels = true;
                GUIManager.Instance.canOpenPause = true;
            }
        }, 0.5f, true);
    }
}
