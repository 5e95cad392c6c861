/*
 * Plays the spinning mushroom's prepare, spin and clash sounds, and keeps handles to the latest
 * prepare and spin instances so they can be silenced. A new spin stops the previous spin first to
 * avoid overlap. The kept sounds fade out over half a second and then stop through a DOTween
 * delayed call. This happens when the component is disabled or destroyed, or when the enemy's
 * OnDeath event fires.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class SoundsSpinningMushroom : MonoBehaviour
{
    private PlaySoundResult spinResult;
    private PlaySoundResult spinStartResult;
    private Enemy enemy;

    /// <summary>
    /// Needs an Enemy component on the same object with enemyStats set, or the subscription below
    /// fails.
    /// </summary>
    void Start()
    {
        enemy = GetComponent<Enemy>();
        enemy.enemyStats.OnDeath += StopSpinSoundOnDeath;
    }

    void OnDestroy()
    {
        StopSpinSound();
    }

    void OnDisable()
    {
        StopSpinSound();
    }

    public void PlayPrepareAttackSound()
    {
        spinStartResult = MasterAudio.PlaySound("forest_dungeon_spinningmushroom_prepare");
    }

    public void PlaySpinSound()
    {
        if (spinResult != null)
        {
            spinResult.ActingVariation.Stop(false, false); //stops previous sound to avoid overlap
        }

        spinResult = MasterAudio.PlaySound("forest_dungeon_spinningmushroom_spin");
    }

    public void PlayClashSound()
    {
        MasterAudio.PlaySound("forest_dungeon_spinningmushroom_clash");
    }

    void StopSpinSoundOnDeath()
    {
        // Unsubscribes first, so the handler is no longer called if OnDeath is raised again.
        enemy.enemyStats.OnDeath -= StopSpinSoundOnDeath;
        StopSpinSound();
    }

    public void StopSpinSound()
    {
        if (spinResult != null)
        {
            spinResult.ActingVariation.FadeOutNow(0.5f);

            // The callback reads spinResult when it fires half a second later, so it stops
            // whichever instance the field holds at that moment.
            DOVirtual.DelayedCall(0.5f, () =>
            {
                spinResult.ActingVariation.Stop(false, false);
            });
        }

        if (spinStartResult != null)
        {
            spinStartResult.ActingVariation.FadeOutNow(0.5f);

            DOVirtual.DelayedCall(0.5f, () =>
            {
                spinStartResult.ActingVariation.Stop(false, false);
            });
        }
    }
}
