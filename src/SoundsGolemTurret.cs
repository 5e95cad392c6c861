/*
 * Plays the golem turret shot and keeps only the latest playing instance in result, so each new
 * shot cuts off the previous one. StopGolemTurretShot, which also runs on disable and destroy,
 * fades that instance out over half a second and then stops it with a DOTween delayed call.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class SoundsGolemTurret : MonoBehaviour
{
    private PlaySoundResult result;


    public void PlayGolemTurretShot()
    {
        if (result != null)
        {
            result.ActingVariation.Stop(false, false); //stops previous sound in case of overlapping sounds from animation
        }

        result = MasterAudio.PlaySound("golem_dungeon_golem_turret_attack");
    }

    void OnDestroy()
    {
        StopGolemTurretShot();
    }

    void OnDisable()
    {
        StopGolemTurretShot();
    }

    public void StopGolemTurretShot()
    {
        if (result != null)
        {
            result.ActingVariation.FadeOutNow(0.5f);

            DOVirtual.DelayedCall(0.5f, () =>
            {
                // Checks result again because this callback runs half a second after the fade
                // starts.
                if (result != null)
                    result.ActingVariation.Stop(false, false);

            });
        }
    }
}
