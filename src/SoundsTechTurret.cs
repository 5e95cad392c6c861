/*
 * Plays the tech turret's start and end sounds without tracking them. The attack sound keeps a
 * handle, and the previous attack instance is stopped before each new one. StopTechTurretAttack,
 * which also runs on disable and destroy, fades the attack sound out over half a second and then
 * stops it. The component subscribes to GameManager.OnGamePaused while it is enabled.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class SoundsTechTurret : MonoBehaviour
{
    private PlaySoundResult attackResult;

    public void OnEnable()
    {
        GameManager.OnGamePaused += GameManager_OnGamePaused;
    }
    private void GameManager_OnGamePaused(bool isGamePaused)
    {
    }
    void OnDestroy()
    {
        StopTechTurretAttack();
    }

    void OnDisable()
    {
        StopTechTurretAttack();
        // Removes the subscription made in OnEnable, so enabling the component again does not
        // stack duplicate handlers.
        GameManager.OnGamePaused -= GameManager_OnGamePaused;
    }

    public void PlayTechTurretStart()
    {
        MasterAudio.PlaySound("tesla_dungeon_techturret_start");
    }

    public void PlayTechTurretAttack()
    {
        if (attackResult != null)
        {
            attackResult.ActingVariation.Stop(false, false); //stops previous sound in case of overlapping sounds with current sound
        }

        attackResult = MasterAudio.PlaySound("tesla_dungeon_deathgenerator_attack");
    }

    public void PlayTechTurretEnd()
    {
        MasterAudio.PlaySound("tesla_dungeon_techturret_end");
    }

    public void StopTechTurretAttack()
    {
        if (attackResult != null)
        {
            attackResult.ActingVariation.FadeOutNow(0.5f);

            DOVirtual.DelayedCall(0.5f, () =>
            {
                // Reads attackResult when the callback runs, so it stops the instance held at that
                // moment.
                attackResult.ActingVariation.Stop(false, false);
            });
        }
    }
}
