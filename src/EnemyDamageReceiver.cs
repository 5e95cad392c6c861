/*
 * Forwards damage hits on this object to the linked enemy's Enemy component.
 */
using UnityEngine;

public class EnemyDamageReceiver : MonoBehaviour {
    public EnemyBehaviour gameObjectToAdvise;
    public void DealDamageToEnemy (float damage) {
        gameObjectToAdvise.enemy.DealDamageToEnemy (damage, this, false);
    }
}
