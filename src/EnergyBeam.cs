/*
 * Drives a 2D beam attack. Each frame while rayEnabled, it raycasts from mesh.Begin along angle,
 * eases mesh.End toward the hit point scaled by rayPercent, and switches the mesh's end and wall
 * particle effects by the hit layer and distance. StartBeamAttack restores the mesh sizes and
 * tweens rayPercent from 0 to 1, then enables the mesh collider. EndBeamAttack shrinks both ray
 * sizes to zero, then stops the particles and disables the collider. Collider contacts go to
 * enemy.AttackHit only while the ray is enabled.
 */
using DG.Tweening;
using UnityEngine;

public class EnergyBeam : MonoBehaviour
{
    /// <summary>
    /// Backing field for angle; its setter calls UpdateBeam, so the beam moves the moment the angle
    /// is set instead of on the next Update.
    /// </summary>
    private float _angle;
    public EnergyBeamMesh mesh;
    public LayerMask mask;
    public EnemyBehaviour enemy;
    /// <summary>
    /// Used only when clampBeam is set: a hit farther than this is replaced by the point this far
    /// along the angle.
    /// </summary>
    public float rayMaxDistance = 100;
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
            _angle = value;
            UpdateBeam();
        }
    }

    /// <summary>
    /// Fraction of the way from Begin to the target where End is aimed, from 0 to 1; tweened by
    /// StartBeamAttack.
    /// </summary>
    private float rayPercent;
    public float effectRayPercent = 1;
    /// <summary>
    /// Minimum Begin-to-target distance for the end particle effect to start.
    /// </summary>
    public float specialCaseRocksTooClose = 10;

    /// <summary>
    /// Easing factor: each UpdateBeam moves End 10% of the remaining way, e.g. from 0 toward 100 it
    /// goes to 10, then 19.
    /// </summary>
    private float endPercent = 0.1f;
    private float beamMaxDistance = 2000;
    /// <summary>
    /// Begin-to-target distance from the previous hit, compared against the new one to catch a
    /// sudden shortening.
    /// </summary>
    private float distanceToEnd;
    private GameObject lastCollider;
    private RaycastHit2D hit;
    public bool rayEnabled = true;

    private LayerMask endEffectMask;
    private LayerMask endEffectWallMask;
    /// <summary>
    /// Cached copy of mesh.endEffectOffset; 0 means not yet taken.
    /// </summary>
    private float endEffectOffset;

    private void Start()
    {
        // Bit per layer index. RisenObstacle counts for the end effect but not for the wall
        // effect.
        endEffectMask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle"));
        endEffectWallMask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
        // Goes through the property so UpdateBeam runs. The masks must already be built, because
        // UpdateBeam tests them.
        angle = startAngle;
        mesh.endEffectContainer.eulerAngles = new Vector3(0, 0, angle);
    }

    public float rayStartTime = 1;
    [ContextMenu("DO BEAM")]
    public void StartBeamAttack()
    {
        StartBeamAttack(startAngle);
    }

    public void StartBeamAttack(float attackAngle)
    {
        // RestoreSizes grows the ray widths over 1 second. RestorePosition snaps End back to the
        // mesh origin, and rayPercent 0 keeps End at Begin, so the beam extends from nothing.
        mesh.RestoreSizes();
        mesh.RestorePosition();
        rayPercent = 0;
        rayEnabled = true;
        DOTween.To(() => { return rayPercent; },
                               (value) => { rayPercent = value; }, 1, rayStartTime)
                               .SetEase(Ease.InCubic)
                               .OnComplete(StartBeamEffect)
                               .SetUpdate(false)
                               .SetUpdate(false);
    }

    private void StartBeamEffect()
    {
        // The collider is switched on only once rayPercent reaches 1.
        mesh._collider.enabled = true;
    }

    [ContextMenu("END BEAM")]
    public void EndBeamAttack()
    {
        rayEnabled = false;
        DOTween.To(() => { return mesh.mainRaySize; },
           (value) => { mesh.mainRaySize = value; }, 0, 0.25f)
           .SetEase(Ease.InExpo);

        // Both tweens last 0.25 s, so the OnComplete on this one runs when both rays reach zero.
        DOTween.To(() => { return mesh.secondaryRaySize; },
           (value) => { mesh.secondaryRaySize = value; }, 0, 0.25f)
           .SetEase(Ease.InExpo)
           .OnComplete(DisableBeamEffect)
           .SetUpdate(false);
    }

    private void DisableBeamEffect()
    {
        mesh.EndParticleEffect();
        mesh._collider.enabled = false;
    }

    private void Update()
    {
        if (rayEnabled)
        {
            UpdateBeam();
        }
        else
        {
            // Runs every frame while disabled. The flags inside the mesh make repeat calls do
            // nothing.
            mesh.EndWallParticleEffect();
            mesh.EndParticleEffect();
        }
    }

    private void UpdateBeam()
    {
        if (rayEnabled)
        {
            // With no hit, End and the effects keep their last state.
            hit = Physics2D.Raycast(mesh.Begin.position, Extensions.GetVectorFromAngle(angle), beamMaxDistance, mask);

            if (hit.collider != null)
            {
                Vector2 targetPoint = hit.point;
                if(clampBeam)
                {
                    Vector2 dir = targetPoint - (Vector2)mesh.Begin.position;
                    // Example: rayMaxDistance 100 and a hit 250 away puts the target 100 units
                    // along the angle.
                    if (dir.magnitude > rayMaxDistance)
                    {
                       targetPoint = (Vector2)(mesh.Begin.position + Extensions.GetVectorFromAngle(angle) * rayMaxDistance);
                    }
                }

                bool refreshDistance = false;
                // refreshDistance is true only on the call where the hit object changes.
                if(lastCollider == null || lastCollider != hit.collider.gameObject)
                {
                    lastCollider = hit.collider.gameObject;
                    refreshDistance = true;
                }

                float dist = Vector3.Distance(targetPoint, (Vector2)mesh.Begin.position);
                // How far End still lags behind the target.
                float distEnd = Vector3.Distance(targetPoint, (Vector2)mesh.End.position);
                // When a new object is closer than the last beam length, End and the mesh's
                // smoothed end snap there, so the beam does not pass through the new obstacle
                // while easing.
                if(distanceToEnd > dist && refreshDistance == true)
                {
                    mesh.End.position = (targetPoint - (Vector2)mesh.Begin.position) * rayPercent + (Vector2)mesh.Begin.position;
                    mesh.ForceEndPosition();
                }
                else
                {
                    mesh.End.position = (Vector2)mesh.End.position * (1 - endPercent) + endPercent * ((targetPoint - (Vector2)mesh.Begin.position) * rayPercent + (Vector2)mesh.Begin.position);
                }

                bool isEndBeam = false;
                bool isForceBeam = false;
                // && binds tighter than ||, so clampBeam alone passes. Otherwise the hit must be
                // on an end-effect layer with End within 17 units of the target.
                if (clampBeam || (endEffectMask.value & 1 << hit.collider.gameObject.layer) > 0 && distEnd < 17)
                {
                    if(mesh.mainRaySize > 0.7f && dist > specialCaseRocksTooClose)
                    {
                        isForceBeam = true;
                        mesh.StartParticleEffect();
                    }
                    else
                        mesh.EndParticleEffect();
                }
                else
                    mesh.EndParticleEffect();

                // The wall effect needs a boundary layer, a visible ray and an End that has
                // settled within 17 units.
                if ((endEffectWallMask.value & 1 << hit.collider.gameObject.layer) > 0 && mesh.mainRaySize > 0 && distEnd < 17)
                {
                    isEndBeam = true;
                    mesh.StartWallParticleEffect();
                }
                else
                {
                    mesh.EndWallParticleEffect();
                }

                if (endEffectOffset == 0)
                {
                    endEffectOffset = mesh.endEffectOffset;
                }

                // A forced end without a wall puts the effect at the end point. A wall restores
                // the cached offset. Otherwise the offset is left unchanged.
                if(!isEndBeam && isForceBeam == true)
                {
                    mesh.endEffectOffset = 0;
                }
                else if(isEndBeam)
                {
                    mesh.endEffectOffset = endEffectOffset;
                }

                distanceToEnd = dist;
            }
        }



    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (rayEnabled && enemy != null)
        {
            // enemy may be unset, so hits are then ignored.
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
