/*
 * Enemy behaviour for a baby slime that, on death, runs the base death handling and then records
 * the kill in the hero statistics under the culture set in babySlimeCulture; a culture with no
 * case here records nothing.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BabySlimeBehaviour : EnemyBehaviour
{
    public CommonEnemyCulture babySlimeCulture;

    protected override void OnDeath()
    {
        base.OnDeath();

        switch (babySlimeCulture)
        {
            case CommonEnemyCulture.Golem:
                HeroStatistics.Instance.RegisterGolemBabySlimeDeath();
                break;
            case CommonEnemyCulture.Forest:
                HeroStatistics.Instance.RegisterForestBabySlimeDeath();
                break;
            case CommonEnemyCulture.Desert:
                HeroStatistics.Instance.RegisterDesertBabySlimeDeath();
                break;
            case CommonEnemyCulture.Tech:
                HeroStatistics.Instance.RegisterTechBabySlimeDeath();
                break;
        }
    }

}
