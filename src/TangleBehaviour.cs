/*
 * Enemy that weaves while it closes in. In LateUpdate, when it is targeting and more than 1.5
 * tiles from the hero's collider centre, it adds a cosine push to the nav agent's velocity across
 * the main axis toward the hero. The push is skipped when a 30-unit ray in its direction hits a
 * boundary or obstacle. Init randomly flips each amplitude's sign, and deaths are counted only for
 * Golem and Forest cultures.
 */
using UnityEngine;

public class TangleBehaviour : EnemyBehaviour {

	/////////////////////////////////////////////////////////////////////
	/*VARIABLES*/
	/////////////////////////////////////////////////////////////////////

	private float index;
	private float originalAmplitudeX = 50;
	private float originalAmplitudeY = 50;
	private float amplitudeX = 50;
	private float amplitudeY = 50;
	private float omegaX = 2;
	private float omegaY = 2;
	public CommonEnemyCulture tangleCulture;
	/////////////////////////////////////////////////////////////////////
	/*METHODS*/
	/////////////////////////////////////////////////////////////////////

	public override void PlayDeathSound() {}

    public override void Init() {
		base.Init();
		// The integer overload gives -1, 0 or 1, so each sign is kept two times in three.
		originalAmplitudeX *= Random.Range(-1, 2) >= 0 ? 1 : -1;
		originalAmplitudeY *= Random.Range(-1, 2) >= 0 ? 1 : -1;
	}

	public void LateUpdate() {
		if (targetPlayer) {
            // Distance is measured from the hero's collider centre, not his pivot.
            Vector3 colliderCenterPosition = (Vector2)heroMerchantTransform.position + HeroMerchant.Instance.heroMerchantController.GetColliderOffsset();
            float dist = colliderCenterPosition.DiamondDistance(transform.position);
			// No weaving within 1.5 tiles of the hero.
			if (dist > Constants.GetFloat("tileSize")*1.5f) {
				Vector2 dir = heroMerchantTransform.position - transform.position;
				// Weaves across the dominant direction: mostly horizontal travel gets a vertical
				// push, and mostly vertical travel gets a horizontal one.
				if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y)) {
					amplitudeY = originalAmplitudeY;
					amplitudeX = 0;
				} else {
					amplitudeY = 0;
					amplitudeX = originalAmplitudeX;
				}
				// The phase advances only while weaving, so it resumes where it stopped.
				index += Time.deltaTime;
				// With amplitude 50 and omega 2, the push is 50 at index 0, about 0 at 0.785 s and
				// -50 at 1.57 s.
				float move_x = amplitudeX * Mathf.Cos(omegaX * index);
				float move_y = amplitudeY * Mathf.Cos(omegaY * index);
				LayerMask mask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle"));
				// A 30-unit ray along the push checks for level or enemy boundaries and risen
				// obstacles.
				RaycastHit2D hit = Physics2D.Raycast(transform.position, new Vector2(move_x, move_y), 30, mask);
				if (hit.collider == null)
					enemy.navAgent.velocity += new Vector2(move_x, move_y) * (hit.collider != null ? Vector2.Distance(hit.point, transform.position) / 30.0f : 1);
			}
		}
	}

    protected override void OnDeath() {
        base.OnDeath();
        // Desert, Tech and other cultures register nothing.
        switch (tangleCulture) {
            case CommonEnemyCulture.Golem:
                HeroStatistics.Instance.RegisterGolemTangleDeath();
                break;
            case CommonEnemyCulture.Forest:
                HeroStatistics.Instance.RegisterForestTangleDeath();
                break;
            case CommonEnemyCulture.Desert:
                break;
            case CommonEnemyCulture.Tech:
                break;
            default:
                break;
        }
    }
}
