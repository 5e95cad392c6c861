using UnityEngine;

public class EnemyAttackCollisionDetection : MonoBehaviour
{
    public bool dealDamageToBreakables = false;
    public GameObject gameObjectToAdvise;

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (gameObjectToAdvise)
        {
            // SlimeTrap objects report hits through their paired slime instead of their own
            // behaviour.
            if (!gameObjectToAdvise.name.Contains("SlimeTrap")) //atualiza apenas se nao for o scissors do slime trap
                gameObjectToAdvise.GetComponent<EnemyBehaviour>().AttackHit(other.gameObject);
            else
                gameObjectToAdvise.GetComponent<SlimeTrapScissorsBehaviour>().pairedSlimeTrapSlime.AttackHit(other.gameObject);

            //Sempre Verifica se é possivel a chamada do metodo de dano no Breakables
            if (dealDamageToBreakables)
            {
                // Breakables are tagged as enemies, so the tag check runs first and the type check
                // then filters to BreakableObject. The damage uses the advising enemy's strength.
                if(other.tag == "HardEnemy" || other.tag == "SoftEnemy")
                {
                    Enemy enemyBreakable = other.GetComponent<Enemy>();
                    if (enemyBreakable && enemyBreakable is BreakableObject)
                        enemyBreakable.DealDamageToEnemy(gameObjectToAdvise.GetComponent<EnemyBehaviour>().enemy.enemyStats.strength);
                }
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (gameObjectToAdvise)
        {
            if (!gameObjectToAdvise.name.Contains("SlimeTrap")) //atualiza apenas se nao for o scissors do slime trap
                gameObjectToAdvise.GetComponent<EnemyBehaviour>().AttackHit(collision.gameObject);
            else
                gameObjectToAdvise.GetComponent<SlimeTrapScissorsBehaviour>().pairedSlimeTrapSlime.AttackHit(collision.gameObject);
        }
    }
}
