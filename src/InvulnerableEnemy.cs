/// <summary>
/// Zeroes its own health when its room raises the all-enemies-defeated event.
/// </summary>
public class InvulnerableEnemy : Enemy {
    void Start() {
        enemyRoom.OnAllEnemiesDefeated += Die;
    }

    private void Die() {
        enemyRoom.OnAllEnemiesDefeated -= Die;
        enemyStats.CurrentHealth = 0;
    }
}
