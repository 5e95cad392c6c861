/*
 * Damages any Player-tagged collider touching this arm by the boss's strength, credited to the
 * boss's name.
 */
using UnityEngine;

public class GolemKingSlimeArm : MonoBehaviour
{
    public Enemy GolemKing;

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            HeroMerchant.Instance.DealDamageToPlayer(GolemKing.enemyStats.strength, GolemKing.name);
        }
    }
}
