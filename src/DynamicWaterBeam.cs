/*
 * Aims a water beam by moving the End transform of a WaterMesh along an angle measured from its
 * Begin. While rayEnabled is true, Update runs UpdateBeam, which raycasts from Begin twice
 * (against mask and against the WeaponCollider layer), picks a target point with a Shield-tagged
 * weapon hit taking priority, and eases End toward it, scaled by rayPercent. StartBeamAttack snaps
 * End to the hit, enables the mesh and tweens mainSize and rayPercent up; EndBeamAttack stops the
 * ray and tweens mainSize to 0. Update also keeps the end effects at the mesh's
 * interpolateEndPosition and shows or hides them based on the mesh's first size and the beam's
 * length.
 */
using DG.Tweening;
using UnityEngine;


public class DynamicWaterBeam : MonoBehaviour
{
    /// <summary>
    /// Besides aiming the raycasts, this value becomes the end-effect container's Z rotation in
    /// degrees.
    /// </summary>
    private float _angle;

    public ParticleSystem endEffect;

    public WaterMesh mesh;

    public LayerMask mask;

    public Transform endEffectContainer;

    public float startAngle;

    public float rayMaxDistance = 100;
    public bool rayEnabled = true;

    /// <summary>
    /// Blend factor for moving End toward the target each UpdateBeam call. Example: with 0.1, End
    /// at (0,0) and the target at (50,0), End moves to (5,0), then to (9.5,0).
    /// </summary>
    public float endPercent = 0.1f;

    /// <summary>
    /// When true, a hit farther than rayMaxDistance from Begin is pulled back to that distance
    /// along the beam.
    /// </summary>
    public bool clampBeam;

    /// <summary>
    /// Runs from 0 to 1 over rayStartTime after StartBeamAttack and scales the Begin-to-target
    /// offset, so the beam grows outward.
    /// </summary>
    private float rayPercent;

    public float angle
    {
        get { return _angle; }
        // Setting the angle runs UpdateBeam at once, and that only does work while the ray is
        // enabled or the mesh's first size is above zero.
        set
        {
            this._angle = value;
            UpdateBeam();
        }
    }

    private float beamMaxDistance = 2000;
    public float endEffectMinDistance = 10;
    public float rayMinDistance = 16;

    public float minEffectSize = 0.9f;

    public float rayStartTime = 1.0f;


    /// <summary>
    /// Begin-to-target distance from the previous UpdateBeam, used to detect the beam getting
    /// shorter.
    /// </summary>
    private float distanceToEnd;


    /// <summary>
    /// Object hit by the previous raycast; a different object marks a new target.
    /// </summary>
    private GameObject lastCollider;
    private RaycastHit2D hit;

    private LayerMask endEffectMask;
    private LayerMask endEffectWallMask;

    private bool isWall;

    private void Start()
    {
        // Each layer index becomes one bit, and OR-ing them builds the layer masks.
        this.endEffectMask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("EnemyBoundary") |
                             1 << LayerMask.NameToLayer("RisenObstacle");
        this.endEffectWallMask = 1 << LayerMask.NameToLayer("LevelBoundary") |
                                 1 << LayerMask.NameToLayer("EnemyBoundary") |
                                 1 << LayerMask.NameToLayer("RisenObstacle");
        // Assigning through the property runs one UpdateBeam; rayEnabled starts true, so End is
        // aimed right away.
        this.angle = this.startAngle;
        if (this.endEffectContainer)
        {
            this.DisableEndEffect();
        }
    }

    [ContextMenu("DO BEAM")]
    public void StartBeamAttack()
    {
        this.StartBeamAttack(this.startAngle);
    }

    public void StartBeamAttack(float attackAngle)
    {
        // The result is kept in the field, so Update and isWall share the latest hit. The second
        // ray sees only the WeaponCollider layer.
        this.hit = Physics2D.Raycast(mesh.Begin.position,
            Extensions.GetVectorFromAngle(this.angle), this.beamMaxDistance, this.mask);

        RaycastHit2D hit2 = Physics2D.Raycast(this.mesh.Begin.position,
                    Extensions.GetVectorFromAngle(this.angle), this.beamMaxDistance,
                    1 << LayerMask.NameToLayer("WeaponCollider"));
            
        if (this.hit.collider != null)
        {
            Vector2 pointToUse = this.hit.point;
            if (hit2.collider != null && hit2.collider.tag == "Shield")
            {
                pointToUse = hit2.point;
            }
            
            // Here End jumps straight to the target instead of easing, and interpolateEndPosition
            // is synced so the effects start there too.
            this.mesh.End.position = pointToUse;
            this.mesh.interpolateEndPosition = this.mesh.End.position;
            this.mesh.interpolateEndPosition = this.mesh.End.position;
        }


        // Enable sets isEnabled, so the mesh's own Update starts rebuilding it.
        this.mesh.Enable();

        this.rayPercent = 0.0f;
        this.rayEnabled = true;

        // SetUpdate(false) keeps both tweens on scaled time, so they pause while timeScale is 0.
        DOTween.To(() => this.mesh.mainSize, value => this.mesh.mainSize = value, 1.0f, 0.25f).SetEase(Ease.InExpo).SetUpdate(false);
        DOTween.To(() => this.rayPercent, value => this.rayPercent = value, 1.0f, this.rayStartTime).SetEase(Ease.InCubic).SetUpdate(false);
    }

    [ContextMenu("END BEAM")]
    public void EndBeamAttack()
    {
        // Without rayEnabled, Update stops calling UpdateBeam, though the angle setter still
        // reaches it while the mesh's first size is above zero.
        this.rayEnabled = false;
        DOTween.To(() => this.mesh.mainSize, value => this.mesh.mainSize = value, 0f, 0.25f)
            .SetEase(Ease.InExpo).OnComplete(() => { this.mesh.Enable(); });
    }

    void Update()
    {
        if (this.rayEnabled)
        {
            this.UpdateBeam();
        }

        if (this.endEffect)
        {
            this.endEffect.transform.position = this.mesh.interpolateEndPosition;
        }

        if (this.endEffectContainer)
        {
            this.endEffectContainer.position = this.mesh.interpolateEndPosition;
            this.endEffectContainer.eulerAngles = Vector3.forward * this.angle;
        }

        // Effects show only when the mesh's first size exceeds minEffectSize and Begin and End are
        // more than endEffectMinDistance apart. The container is toggled only when its active
        // state must change, so the scale tweens don't restart every frame.
        if (this.mesh.sizes != null && this.mesh.sizes.Count > 0 &&
            this.mesh.sizes[0] > this.minEffectSize &&
            Vector2.Distance(this.mesh.Begin.position, this.mesh.End.position) > this.endEffectMinDistance)
        {
            if (this.endEffectContainer && !this.endEffectContainer.gameObject.activeInHierarchy)
            {
                this.EnableEndEffect();
            }

            if (this.endEffect)
            {
                this.endEffect.Play();
            }
        }
        else
        {
            if (this.endEffectContainer && this.endEffectContainer.gameObject.activeInHierarchy)
            {
                this.DisableEndEffect();
            }

            if (this.endEffect)
            {
                this.endEffect.Stop();
            }
        }

        // This particle decision uses only the size condition, and because it comes after the
        // block above, its Play or Stop is the last one issued in the frame.
        if (this.mesh.sizes != null && this.mesh.sizes.Count > 0 &&
            this.mesh.sizes[0] > this.minEffectSize)
        {
            if (this.endEffect)
            {
                this.endEffect.Play();
            }
        }
        else
        {
            if (this.endEffect)
            {
                this.endEffect.Stop();
            }
        }
    }

    /// <summary>
    /// Set during the shrink, so calls to DisableEndEffect in the next 1.6 seconds don't stack new
    /// tweens; it clears when the Y tween finishes.
    /// </summary>
    private bool isDisabling;

    private void DisableEndEffect()
    {
        if (!this.isDisabling)
        {
            this.isDisabling = true;
            
            // The axes shrink with different easings over the same time, and only the Y tween's
            // completion hides the container and clears the flag.
            this.endEffectContainer.DOScaleY(0, 1.6f).SetEase(Ease.OutExpo).OnComplete(() =>
            {
                this.isDisabling = false;
                this.endEffectContainer.gameObject.SetActive(false);
            });
            
            this.endEffectContainer.DOScaleX(0, 1.6f).SetEase(Ease.OutSine);
        }
    }

    private void EnableEndEffect()
    {
        this.endEffectContainer.gameObject.SetActive(true);
        // A zero-length tween restores full scale after an earlier shrink.
        this.endEffectContainer.DOScale(1, 0.0f);
    }

    private void UpdateBeam()
    {
        // Keeps tracking the target while the mesh is still visible, not only while the ray is
        // enabled.
        if (this.rayEnabled || (this.mesh && this.mesh.sizes.Count > 0 && this.mesh.sizes[0] > 0.0f))
        {
            this.hit = Physics2D.Raycast(this.mesh.Begin.position,
                Extensions.GetVectorFromAngle(this.angle), this.beamMaxDistance, this.mask);
            RaycastHit2D hit2 = Physics2D.Raycast(this.mesh.Begin.position,
                                   Extensions.GetVectorFromAngle(this.angle), this.beamMaxDistance,
                                   1 << LayerMask.NameToLayer("WeaponCollider"));

            if (this.hit.collider != null)
            {
                Vector2 pointToUse = this.hit.point;


                // Example: with rayMaxDistance 100 and a wall 150 away, the target becomes the
                // point 100 units out along the angle. A shield hit, chosen next, replaces even a
                // clamped point.
                if (this.clampBeam)
                {
                    Vector2 point = (pointToUse - (Vector2) this.mesh.Begin.position);

                    if (point.magnitude > this.rayMaxDistance)
                    {
                        pointToUse = this.mesh.Begin.position + Extensions.GetVectorFromAngle(this.angle) * this.rayMaxDistance;
                    }
                }
                
                if (hit2.collider != null && hit2.collider.tag == "Shield")
                {
                    pointToUse = hit2.point;
                }
                
                bool variableRayDistance = false;

                // variableRayDistance is true only on the frame the hit object changes.
                if (this.lastCollider == null || this.lastCollider != this.hit.collider.gameObject)
                {
                    this.lastCollider = this.hit.collider.gameObject;
                    variableRayDistance = true;
                }

                float beginDist = Vector3.Distance(pointToUse, (Vector2) this.mesh.Begin.position);
                float endDist = Vector3.Distance(pointToUse, (Vector2) this.mesh.End.position);

                // If the hit object changed and the target is now nearer than last frame, End
                // jumps to Begin plus the offset times rayPercent instead of easing, so the beam
                // doesn't pass through the new obstacle.
                if (this.distanceToEnd > beginDist && variableRayDistance != false)
                {
                    this.mesh.End.position = (pointToUse - (Vector2) this.mesh.Begin.position) * this.rayPercent +
                                             (Vector2) this.mesh.Begin.position;
                }
                else
                {
                    this.mesh.End.position = (Vector2) this.mesh.End.position * (1.0f - this.endPercent) +
                                             this.endPercent * ((pointToUse - (Vector2) this.mesh.Begin.position) *
                                                                this.rayPercent +
                                                                (Vector2) this.mesh.Begin.position);
                }

                // isWall is true when the hit layer is in the wall mask, the mesh still has size,
                // and End lies within 17 units of the target.
                this.isWall = (this.endEffectWallMask.value &
                               (1 << this.hit.collider.gameObject.layer)) > 0 && this.mesh.mainSize > 0.0f &&
                              endDist < 17f;
                distanceToEnd = beginDist;
            }
        }
    }
}
