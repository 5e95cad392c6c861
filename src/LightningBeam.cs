/*
 * Aims a lightning beam. While rayEnabled, each Update raycasts from mesh.Begin along angle
 * against mask. It puts mesh.End directly at the hit point with no easing, clamped to
 * rayMaxDistance when clampBeam is set. mesh.endEffectOffset becomes endWallOffset only when the
 * hit object's layer is in wallMask. StartBeamAttack sets the angle and enables the ray and mesh.
 * EndBeamAttack disables both and calls mesh.Disable. Collider contacts reach enemy.AttackHit only
 * while enabled.
 */
using DG.Tweening;
using UnityEngine;

public class LightningBeam : MonoBehaviour
{
    private float _angle;
    public LightningBeamMesh mesh;
    public LayerMask mask;
    public LayerMask wallMask;
    public EnemyBehaviour enemy;
    public float rayMaxDistance = 100;
    public float endWallOffset = 16;
    public float startAngle;
    public bool clampBeam;

    public float angle
    {
        get
        {
            return _angle;
        }
        set
        {
            // The setter redraws at once, but only while rayEnabled.
            _angle = value;
            UpdateBeam();
        }
    }

    private float beamMaxDistance = 2000;
    private GameObject lastCollider;
    private RaycastHit2D hit;
    public bool rayEnabled = true;

    private void Start()
    {
        angle = startAngle;
    }

    public float rayStartTime = 1;
    [ContextMenu("DO BEAM")]
    public void StartBeamAttack()
    {
        StartBeamAttack(startAngle);
    }

    public void StartBeamAttack(float attackAngle)
    {
        // The angle is set before enabling, so a ray that was off gets its first placement on the
        // next Update.
        angle = attackAngle;
        rayEnabled = true;
        mesh.isEnabled = true;
    }

    [ContextMenu("END BEAM")]
    public void EndBeamAttack()
    {
        rayEnabled = false;
        mesh.isEnabled = false;
        // The mesh flag is cleared before Disable is called.
        mesh.Disable();
    }

    private void Update()
    {
        if (rayEnabled)
        {
            UpdateBeam();
        }
    }

    private void UpdateBeam()
    {
        if (rayEnabled)
        {
            // With no hit, End stays where it was.
            hit = Physics2D.Raycast(mesh.Begin.position, Extensions.GetVectorFromAngle(angle), beamMaxDistance, mask);

            if (hit.collider != null)
            {
                Vector2 targetPoint = hit.point;
                if(clampBeam)
                {

                    Vector2 dir = targetPoint - (Vector2)mesh.Begin.position;
                    // Example: rayMaxDistance 100 and a hit 300 away puts End 100 units along the
                    // angle.
                    if (dir.magnitude > rayMaxDistance)
                    {
                       targetPoint = (Vector2)(mesh.Begin.position + Extensions.GetVectorFromAngle(angle) * rayMaxDistance);
                    }
                }

                if(lastCollider == null || lastCollider != hit.collider.gameObject)
                {
                    lastCollider = hit.collider.gameObject;
                }

                mesh.End.position = targetPoint;

                bool isInsideWall = false;
                // A layer's bit in the mask, e.g. layer 8 is bit 256; any match counts as a wall.
                isInsideWall = (wallMask.value & 1 << hit.collider.gameObject.layer) > 0;
                if (!isInsideWall)
                {
                    mesh.endEffectOffset = 0;
                }
                else
                {
                    mesh.endEffectOffset = endWallOffset;
                }
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        // Hits are ignored when enemy is unset.
        if (rayEnabled && enemy != null)
        {
            enemy.AttackHit(collision.gameObject);
        }
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (rayEnabled && enemy != null)
        {
            enemy.AttackHit(collision.gameObject);
        }
    }
}
