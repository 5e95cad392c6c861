/*
 * A floating enemy that sways each frame across its line to the hero and, within 50 units, starts
 * an attack. SpawnProyectile fires four diagonal projectiles and returns to Idle 2 seconds later.
 * The sway is added to the nav agent's velocity unless a short raycast meets a boundary or
 * obstacle.
 */
using UnityEngine;

public class ClothTangleBehaviour : EnemyBehaviour
{
	[Header("Cloth Tangle")]
	public GameObject projectilePrefab;

	private float index;

	private float originalAmplitudeX = 50f;

	private float originalAmplitudeY = 50f;

	private float amplitudeX = 50f;

	private float amplitudeY = 50f;

	private float omegaX = 2f;

	private float omegaY = 2f;

	private float shootDistanceToPlayer = 50f;

	public override void PlayDeathSound()
	{
	}

	public override void Init()
	{
		base.Init();
		// Random.Range(-1, 2) yields -1, 0 or 1, so the sway keeps its sign two times in three and
		// flips one time in three.
		originalAmplitudeX *= ((Random.Range(-1, 2) >= 0) ? 1 : (-1));
		originalAmplitudeY *= ((Random.Range(-1, 2) >= 0) ? 1 : (-1));
	}

	public override void ChooseAndApplyAction()
	{
		base.ChooseAndApplyAction();
		// The Attacking check stops a new attack until ResetAttack sets the state back to Idle.
		if (targetPlayer && ((Vector2)(heroMerchantTransform.position - base.transform.position)).magnitude < shootDistanceToPlayer && enemyState != EnemyState.Attacking)
		{
			AttackPlayer();
		}
	}

	public override void EnemyRoom_OnRoomEnter()
	{
		// Leaving mid-attack would otherwise keep the state Attacking and block new attacks.
		enemyState = EnemyState.Idle;
		base.EnemyRoom_OnRoomEnter();
	}

	public void LateUpdate()
	{
		if (!targetPlayer)
		{
			return;
		}
		Vector2 vector = heroMerchantTransform.position - base.transform.position;
		// If the hero is farther away horizontally than vertically, the sway runs vertically, and
		// the reverse; either way it crosses the line to the hero.
		if (Mathf.Abs(vector.x) > Mathf.Abs(vector.y))
		{
			amplitudeY = originalAmplitudeY;
			amplitudeX = 0f;
		}
		else
		{
			amplitudeY = 0f;
			amplitudeX = originalAmplitudeX;
		}
		index += Time.deltaTime;
		// With amplitude 50 and omega 2 the push is 50 at index 0 and 0 at about 0.785 s,
		// repeating every π seconds.
		float num = amplitudeX * Mathf.Cos(omegaX * index);
		float num2 = amplitudeY * Mathf.Cos(omegaY * index);
		int layerMask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("EnemyBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle");
		// A 24-unit probe along the push direction; if it hits a level boundary, enemy boundary or
		// risen obstacle, this frame's push is skipped.
		RaycastHit2D raycastHit2D = Physics2D.Raycast(base.transform.position, new Vector2(num, num2), 24f, layerMask);
		if (raycastHit2D.collider == null)
		{
			enemy.navAgent.velocity += new Vector2(num, num2);
		}
	}

	public void SpawnProyectile()
	{
		ShootProjectile(Vector2.one, Vector3.one);
		ShootProjectile(new Vector2(-1f, 1f), new Vector3(-1f, 1f, 1f));
		ShootProjectile(-Vector2.one, new Vector3(-1f, -1f, 1f));
		ShootProjectile(new Vector2(1f, -1f), new Vector3(1f, -1f, 1f));
		// After 2 seconds the tangle goes back to Idle, which lets ChooseAndApplyAction attack
		// again.
		Invoke("ResetAttack", 2f);
	}

	private void ResetAttack()
	{
		// Clears any other queued reset so only one fires.
		CancelInvoke("ResetAttack");
		enemyState = EnemyState.Idle;
	}

	private void ShootProjectile(Vector2 direction, Vector3 scale)
	{
		GameObject gameObject = Object.Instantiate(projectilePrefab, GetProyectileSpawnPosition(), Quaternion.identity);
		gameObject.GetComponent<ClothTangleFireballProyectile>().projectileDirection = direction;
		gameObject.GetComponent<ClothTangleFireballProyectile>().projectileOwner = base.gameObject;
		gameObject.transform.localScale = scale;
		gameObject.transform.localScale = base.transform.localScale;
		gameObject.GetComponent<ClothTangleFireballProyectile>().StartMove();
	}

	protected override void OnDeath()
	{
		HeroStatistics.Instance.RegisterClothTanglesDeath();
		base.OnDeath();
	}
}
