/*
 * A dungeon door that leads to the next level and can never be connected. Init picks the animator
 * by dungeon level and starts the particle effect. On entry, when the room is cleared or unlocked
 * out of combat, it locks the UI, pauses music, closes the door, walks the hero out and sets
 * onPlayerEnter. OnDoorClosed checks the same rule again and loads the next level only if that
 * flag is set. The looping opened-door sound is stopped on close, on disable and on destroy.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class NextLevelDoor : DungeonDoor {

    public ItemMaster.Culture culture;
    public Animator doorAnimator;
    DungeonRoom _room;

    public ParticleSystem effect;

    public RuntimeAnimatorController level1Animator;
    public RuntimeAnimatorController level2Animator;
    private bool onPlayerEnter;
    private PlaySoundResult doorOpenned;

    public override bool CanBeConnected { get { return false; } }

    public void Init(int level, DungeonRoom room) {
        // The controller is chosen by DungeonManager's level, where 0 uses level1Animator and any
        // other value uses level2Animator. The level argument only sets the Floor parameter.
        if (DungeonManager.Instance.level == 0) {
            doorAnimator.runtimeAnimatorController = level1Animator;
        }
        else {
            doorAnimator.runtimeAnimatorController = level2Animator;
        }
        _room = room;
        doorAnimator.SetInteger("Floor", level);
        if (effect == null) {
            effect = GetComponentInChildren<ParticleSystem>();
        }
        if (effect != null) {
            effect.Play();
        }
        onPlayerEnter = false;
    }

    public override void OnPlayerEnter(GameObject player) {
        if (_room.AreAllEnemiesDefeated() 
            || (!HeroMerchant.Instance.IsInCombat && !_room.isLocked)) {
            GUIManager.Instance.DisableCurrentPanel();
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            PlaylistManager.Instance.PauseAllPlaylists();
            doorAnimator.SetTrigger("CloseSpecial");
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            // The target lies 16 units past the door, along the direction from the room's centre
            // through the door, so the hero walks out away from the room.
            Vector3 newPosition = transform.position + (transform.position - _room.transform.position).normalized * 16;
            HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(newPosition, 0.5f, true);
            Invoke("DisableHeroMerchantArt", 0.05f); //it is a bit faster, so the animation doesnt go backwards :)

            // Runs only for an accepted entry, together with the UI lock and the music pause.
            DungeonManager.Instance.RemoveWandererFromDungeon();


            onPlayerEnter = true;
        }
    }

    void DisableHeroMerchantArt() {
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
    }

    public void OnDoorClosed() {
        Debug.Log("OnDoorClosed");
        SoundManager.Instance.PlayNormalDoorClosing(DungeonManager.Instance.culture);
        if (_room.AreAllEnemiesDefeated() 
            || (!HeroMerchant.Instance.IsInCombat && !_room.isLocked)) {
            // Only a closing that follows an accepted entry loads the next level. Other closings
            // just play the closing sound.
            if (onPlayerEnter) {
                GUIManager.Instance.DisableCurrentPanel();
                GUIManager.Instance.canOpenPanels = false;
                GUIManager.Instance.canOpenPause = false;
                HeroMerchant.Instance.heroMerchantController.ForbidMovement();
                HeroMerchant.Instance.LoadNextLevelDungeonScene(culture);
            }
        }
    }

    public override void CloseDoor() {
        // Stops the opened-door loop before closing so it does not keep playing behind a closed
        // door.
        if (doorOpenned != null) {
            doorOpenned.ActingVariation.Stop(false,false);
        }
        base.CloseDoor();
        if (effect != null) {
            effect.Stop();
        }
    }

    public void PlayPortalDoorOpenedSound() {
        // Stops any earlier loop so that opening again does not stack looping sounds.
        if (doorOpenned != null) {
            doorOpenned.ActingVariation.Stop(false, false);
        }
        // The result is stored so that later close, disable or destroy calls can stop this loop.
        doorOpenned = MasterAudio.PlaySound3DAtTransform("dungeon_entrance_slime_door_opened_loop", transform, 1f, null, 0f, null);
    }

    private void OnDestroy() {
        if (doorOpenned != null) {
            doorOpenned.ActingVariation.Stop(false, false);
        }
    }

    private void OnDisable() {
        if (doorOpenned != null) {
            doorOpenned.ActingVariation.Stop(false, false);
        }
    }

    public override void OpenDoor() {
        base.OpenDoor();
        if (effect != null) {
            effect.Play();
        }
        PlayPortalDoorOpenedSound();
    }
}
