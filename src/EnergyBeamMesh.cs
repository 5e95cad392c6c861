/*
 * Builds the beam's mesh and collider each frame. A cubic Bezier curve from Begin to End is
 * sampled into definition points, each given a width that tapers at the tip. Neighbouring
 * cross-sections are rasterized with Bressenham into whole-unit steps and filled with triangles.
 * Two meshes come from the same curve: the main one at mainRaySize and secondaryMesh wider by
 * secondaryRaySize. Only the main pass writes the PolygonCollider2D outline. Control and end
 * points ease toward their targets across draws, and a sine wave shifts the edges over time.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class EnergyBeamMesh : MonoBehaviour
{
    public Transform Begin;
    /// <summary>
    /// Moved by the beam controller in world space; read here and converted to this object's local
    /// space.
    /// </summary>
    public Transform End;

    public MeshFilter secondaryMesh;

    [Header("end beam effect")]
    public ParticleSystem endWallEffectParticles;

    public ParticleSystem endEffectParticle;
    public SpriteRenderer endEffectObject;
    /// <summary>
    /// Distance the curve's end and the end effect are pushed past endPoint along the beam.
    /// </summary>
    public float endEffectOffset;
    public Transform endEffectContainer;

    /// <summary>
    /// Number of Bezier samples; more gives a smoother curve and more triangles.
    /// </summary>
    public int definition = 30;

    public float secondaryRaySize = 2;
    private float initialSecondaryRaySize;

    private Vector3 controlPointsDirection;
    private float _mainRaySize;
    /// <summary>
    /// Value before the last set; lets Update draw the frames while the size shrinks to zero.
    /// </summary>
    private float lastMainRaySize;

    [HideInInspector]
    public PolygonCollider2D _collider;

    /// <summary>
    /// Wave phase. It advances 0.1 per DrawBeamMesh, which is 0.2 per frame since each frame draws
    /// twice, so it depends on frame rate.
    /// </summary>
    private float time;

    private List<Vector3> estimatedPoints = new List<Vector3>();
    private List<Vector2> colliderPoints = new List<Vector2>();

    public float mainRaySize
    {
        get
        {
            return _mainRaySize;
        }
        set
        {
            lastMainRaySize = _mainRaySize;
            _mainRaySize = value;
        }
    }
    public float initialMainRaySize = 5;
    /// <summary>
    /// Number of tip samples over which the width eases to zero. It is also the index where the
    /// collider outline starts.
    /// </summary>
    public int circularMargins = 3;

    /// <summary>
    /// Share of the remaining distance each eased point moves per draw. Each applies twice per
    /// frame; 1 snaps.
    /// </summary>
    float beginPercent = 1;
    float control1Percent = 0.7f;
    float control2Percent = 0.5f;
    float endPercent = 0.1f;

    MeshFilter filter;

    Vector3 beginPoint;
    Vector3 endPoint;
    Vector3 controlPoint1;
    Vector3 controlPoint2;

    /// <summary>
    /// Flags make Start/End calls act only on a change of state, so calling them each frame does
    /// not restart the particles.
    /// </summary>
    private bool isParticles;
    private bool isWallParticles;

    public string layer = "UpperDefault";

    [Range(0, 1)]
    public float beginMaskPercent;

    private void Start()
    {
        filter = GetComponent<MeshFilter>();
        _collider = GetComponent<PolygonCollider2D>();
        SetLayer();
        // Stored before both sizes are zeroed, so RestoreSizes can grow them back to their set
        // values.
        initialSecondaryRaySize = secondaryRaySize;

        mainRaySize = 0;
        secondaryRaySize = 0;
        EndParticleEffect();
        // Marks the meshes as dynamic, since their vertices are replaced every frame.
        filter.mesh.MarkDynamic();
        secondaryMesh.mesh.MarkDynamic();
    }

    public void SetLayer()
    {
        Renderer render = GetComponent<Renderer>();
        render.sortingLayerName = layer;
        render.sortingOrder = 1;

        render = secondaryMesh.GetComponent<Renderer>();
        render.sortingLayerName = layer;
        // The secondary mesh sorts below the main one (0 vs 1), so it shows as an outer glow.
        render.sortingOrder = 0;
    }

    private void Update()
    {
        // Draws while visible, and on the frames while shrinking to zero.
        if (mainRaySize != 0 || lastMainRaySize > 0.01f)
        {
            CalculateMesh();
        }
    }

    [ContextMenu("Step")]
    void CalculateMesh()
    {
        // Only this first pass writes the collider. End is converted from world space because it
        // need not be a child.
        DrawBeamMesh(filter.mesh, mainRaySize, Begin.localPosition, transform.InverseTransformPoint(End.position), true);
        // The second pass advances time and the eased points again.
        DrawBeamMesh(secondaryMesh.mesh, mainRaySize + secondaryRaySize, Begin.localPosition, transform.InverseTransformPoint(End.position), false);
    }

    Tweener EndParticles;

    public void StartParticleEffect()
    {
        
        if (!isParticles)
        {
            // Killing the pending fade runs its OnKill, which deactivates the object, so
            // SetActive(true) must come after it.
            EndParticles.Kill();
            if (endEffectObject != null)
            {
                endEffectObject.color = new Color(1, 1, 1, 1);
                endEffectObject.gameObject.SetActive(true);
            }
            if(endEffectParticle != null)
            {
                endEffectParticle.Play();
            }
        }
        isParticles = true;
    }


    public void EndParticleEffect()
    {
        if(isParticles)
        {
            if (endEffectObject != null)
            {
                    // Fades alpha to 0 over 0.3 s, then deactivates the object whether the fade
                    // completes or is killed.
                    EndParticles = endEffectObject.DOColor(new Color(1, 1, 1, 0), 0.3f)
                    .OnComplete(() => {
                        endEffectObject.gameObject.SetActive(false);
                    })
                    .SetUpdate(false)
                    .OnKill(() => {
                        endEffectObject.gameObject.SetActive(false);
                    })
                    .SetUpdate(false);
              
            }
            if (endEffectParticle != null)
            {
                endEffectParticle.Stop();
            }
        }
        isParticles = false;
    }

    public void StartWallParticleEffect()
    {
        if (!isWallParticles)
        {
            if(endWallEffectParticles != null)
            {
                endWallEffectParticles.Play();
            }
        }
        isWallParticles = true;
    }


    public void EndWallParticleEffect()
    {
        if (isWallParticles)
        {
            if (endWallEffectParticles != null)
            {
                endWallEffectParticles.Stop();
            }
        }
        isWallParticles = false;
    }

    public void RestorePosition()
    {
        // Puts End at this object's origin and snaps the smoothed end there too.
        End.position = transform.position;
        ForceEndPosition();
    }

    public void ForceEndPosition()
    {
        // Snaps endPoint, which otherwise eases by endPercent each draw.
        endPoint = transform.InverseTransformPoint(End.position);
    }

    public void RestoreSizes()
    {
        DOTween.To(() => { return mainRaySize; },
        (value) => { mainRaySize = value; }, initialMainRaySize, 1)
        .SetEase(Ease.OutQuad)
        .SetUpdate(false);


        DOTween.To(() => { return secondaryRaySize; },
        (value) => { secondaryRaySize = value; }, initialSecondaryRaySize, 1)
        .SetEase(Ease.OutQuad)
        .SetUpdate(false);
    }

    private float circularEaseOut(float x)
    {
        // Maps 0 to 0 and 1 to 1, rising fast at first; e.g. x = 1/3 gives sqrt(5/9) ≈ 0.745.
        return Mathf.Sqrt(1 - Mathf.Pow(1 - x, 2));
    }

    void DrawBeamMesh(Mesh mesh, float size, Vector3 begin, Vector3 end, bool changeCollider)
    {

        time += 0.1f;

        float distance = Vector2.Distance(begin, end) * 0.5f;
        Vector3 nEnd = transform.InverseTransformPoint(End.position);
        // Points from End toward Begin. For a beam from 0 to 100, distance is 50, so the control
        // targets sit at 25 and 75.
        controlPointsDirection = (Begin.localPosition - nEnd).normalized;

        controlPoint1 = controlPoint1 * (1 - control1Percent) + (Begin.localPosition - controlPointsDirection * distance * 0.5f) * control1Percent;
        controlPoint2 = controlPoint2 * (1 - control2Percent) + (nEnd + controlPointsDirection * distance * 0.5f) * control2Percent;
        beginPoint = beginPoint * (1 - beginPercent) + Begin.localPosition * beginPercent;
        endPoint = endPoint * (1 - endPercent) + nEnd * endPercent;

        // Extends the curve past the eased end by endEffectOffset along the beam.
        Vector3 displacedEndPoint = endPoint + (endPoint - beginPoint).normalized * endEffectOffset;
        // The vertical shift uses displacemment from the previous draw's last section, before this
        // draw recomputes it.
        endEffectContainer.localPosition = displacedEndPoint + endEffectContainer.up * -displacemment * 2;

        estimatedPoints.Clear();
        estimatedSizes.Clear();
        colliderPoints.Clear();

        // Begin is added with width 0, so the mesh starts at a point.
        estimatedPoints.Add(begin);
        estimatedSizes.Add(0);

        // t runs 0 to (definition-1)/definition, e.g. 29/30, so the samples stop short of
        // displacedEndPoint.
        for (int i = 0; i < definition; i++)
        {
            float point = (float)i / definition;

            Vector3 bezierPoint = CalculateBezierPoint(point, beginPoint, controlPoint1, controlPoint2, displacedEndPoint);
            estimatedPoints.Add(bezierPoint);

            if (point < beginMaskPercent)
            {
                estimatedSizes.Add(0);
            }
            else if (definition - i - 1 < circularMargins)
            {
                estimatedSizes.Add(circularEaseOut(((float)(definition - i - 1)) / circularMargins) * size);
            }
            else
            {
                estimatedSizes.Add(size);
            }
        }

        verticesList.Clear();
        uvList.Clear();
        nList.Clear();
        trianglesList.Clear();

        Vector2 direction = Vector2.zero;
        // direction carries the previous point's half-width vector, so each section is joined to
        // the one before it.
        for (int i = 0; i < estimatedPoints.Count; i++)
        {
            Vector2 point = estimatedPoints[i];
            Vector2 pointBefore = estimatedPoints[(i + estimatedPoints.Count - 1) % estimatedPoints.Count];
            Vector2 pointAfter = estimatedPoints[(i + 1) % estimatedPoints.Count];
            displacemment = Mathf.Sin(2 * (Mathf.PI * Vector3.Distance(pointBefore, displacedEndPoint) / 500 + time));
            // At i = 0 the wrapped pointBefore is unused, since no section is built there.
            Vector3 pointBeforeA = i <= 0 ? Vector3.zero : (Vector3)(pointBefore - direction.normalized * estimatedSizes[i - 1]);
            Vector3 pointBeforeB = i <= 0 ? Vector3.zero : (Vector3)(pointBefore + direction.normalized * estimatedSizes[i - 1]);
            // The wave offset is scaled by index over twice the count, so the wobble grows from
            // nothing at Begin to about half the width at the tip.
            pointBeforeA += (Vector3)(direction * displacemment * ((i - 1) / (estimatedPoints.Count * 2.0f)));
            pointBeforeB += (Vector3)(direction * displacemment * ((i - 1) / (estimatedPoints.Count * 2.0f)));

            Vector2 perp = Vector2.one;
            // The tangent is taken from the neighbours inside the curve, and from a two-step
            // difference at either end.
            if (i != 0 && i != estimatedPoints.Count - 1)
            {
                perp = pointBefore - pointAfter;
            }
            else if (i == 0)
            {
                perp = point - (Vector2)estimatedPoints[(i + 2) % estimatedPoints.Count];
            }
            else
            {
                perp = (Vector2)estimatedPoints[(i - 2) % estimatedPoints.Count] - point;
            }


            // Rotates the tangent 90° to get the cross-section axis.
            Vector2 perpendicular = new Vector2(-perp.y, perp.x);
            direction = perpendicular.normalized * estimatedSizes[i];

            displacemment = Mathf.Sin(2 * (Mathf.PI * Vector3.Distance(point, displacedEndPoint) / 500 + time));
            Vector3 actualSectionA = point - direction + direction * displacemment * (i / (estimatedPoints.Count * 2.0f));
            Vector3 actualSectionB = point + direction + direction * displacemment * (i / (estimatedPoints.Count * 2.0f));

            if (i > 0)
            {
                // Fills the strip between the previous and current sections.
                CreateSectionDiscrete(pointBeforeA, pointBeforeB, actualSectionA, actualSectionB, verticesList, nList, uvList, trianglesList);
            }

            // The collider is a quadrilateral spanning the beam without its tapered margins. Its
            // points go A, B, then B', A', so the outline does not cross itself.
            if (i == circularMargins)
            {
                colliderPoints.Add(pointBeforeA);
                colliderPoints.Add(pointBeforeB);
            }
            
            if (i == estimatedPoints.Count - 1 - circularMargins)
            {
                colliderPoints.Add(actualSectionB);
                colliderPoints.Add(actualSectionA);
            }
        }

        if (verticesList.Count > 0)
        {
            // Triangles are cleared before vertices are replaced, so old indices are never checked
            // against a shorter vertex array.
            mesh.triangles = new int[0];
            mesh.uv = new Vector2[0];
            mesh.vertices = verticesList.ToArray();
            mesh.uv = uvList.ToArray();
            mesh.triangles = trianglesList.ToArray();

            if (changeCollider)
                _collider.points = colliderPoints.ToArray();
        }
    }

    List<float> estimatedSizes = new List<float>();
    List<Vector2> sectionA = new List<Vector2>();
    List<Vector2> sectionB = new List<Vector2>();

    void CreateSectionDiscrete(Vector3 point_1a, Vector3 point_1b, Vector3 point_2a, Vector3 point_2b, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        // Rounded to whole units so Bressenham gets integer endpoints.
        point_1a.x = Mathf.Round(point_1a.x);
        point_1a.y = Mathf.Round(point_1a.y);
        point_1b.x = Mathf.Round(point_1b.x);
        point_1b.y = Mathf.Round(point_1b.y);
        point_2a.x = Mathf.Round(point_2a.x);
        point_2a.y = Mathf.Round(point_2a.y);
        point_2b.x = Mathf.Round(point_2b.x);
        point_2b.y = Mathf.Round(point_2b.y);

        Bressenham(ref sectionA, (int)point_1a.x, (int)point_1a.y, (int)point_2a.x, (int)point_2a.y);
        Bressenham(ref sectionB, (int)point_1b.x, (int)point_1b.y, (int)point_2b.x, (int)point_2b.y);

        // Bressenham can return its points from end to start, so each edge is reversed to begin at
        // its first point.
        if (sectionA[0] != (Vector2)point_1a)
        {
            sectionA.Reverse();
        }
        if (sectionB[0] != (Vector2)point_1b)
        {
            sectionB.Reverse();
        }

        // Chooses which edge starts the alternation. Example: 10 points on A and 4 on B gives nA =
        // 3, nB = 1, so it starts on A; equal counts start on B.
        int nA = sectionA.Count >= sectionB.Count ? sectionA.Count / sectionB.Count + 1 : 1;
        int nB = sectionB.Count >= sectionA.Count ? sectionB.Count / sectionA.Count + 1 : 1;

        bool triB = nA > nB;

        int iA = 0;
        int iB = 0;

        // Each pass adds one triangle from one edge while the other edge's point stays fixed. Once
        // an edge runs out, its turns add nothing until the other edge finishes.
        while (iA < sectionA.Count - 1 || iB < sectionB.Count - 1)
        {
            if (triB)
            {
                if (iA < sectionA.Count - 1)
                {
                    // Arguments are evaluated left to right, so this passes the current point and
                    // then the next one.
                    AddTri(sectionA[iA++], sectionA[iA], sectionB[iB], v, n, uv, e);
                }
            }
            else
            {
                if (iB < sectionB.Count - 1)
                {
                    AddTri(sectionB[iB++], sectionB[iB], sectionA[iA], v, n, uv, e);
                }
            }

            triB = !triB;
        }
    }

    /// <summary>
    /// Adds four unshared vertices and two triangles, bl-br-tr and bl-tr-tl.
    /// </summary>
    void AddQuad(Vector3 tl, Vector3 bl, Vector3 tr, Vector3 br, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        v.Add(bl);
        v.Add(br);
        v.Add(tr);
        v.Add(tl);

        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);

        uv.Add(Vector2.zero);
        uv.Add(Vector2.right);
        uv.Add(Vector2.one);
        uv.Add(Vector2.up);

        int offset = v.Count - 4;

        e.Add(offset);
        e.Add(1 + offset);
        e.Add(2 + offset);

        e.Add(offset);
        e.Add(2 + offset);
        e.Add(3 + offset);
    }

    /// <summary>
    /// Each triangle gets its own three vertices, with fixed UVs and a normal facing −Z.
    /// </summary>
    void AddTri(Vector3 tl, Vector3 bl, Vector3 tr, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        v.Add(bl);
        v.Add(tr);
        v.Add(tl);

        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);

        uv.Add(Vector2.zero);
        uv.Add(Vector2.right);
        uv.Add(Vector2.one);

        int offset = v.Count - 3;

        e.Add(offset);
        e.Add(1 + offset);
        e.Add(2 + offset);
    }

    /// <summary>
    /// Cubic Bernstein form: t = 0 returns p0 and t = 1 returns p3.
    /// </summary>
    Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 ret = uuu * p0;
        ret += 3 * uu * t * p1;
        ret += 3 * u * tt * p2;
        ret += ttt * p3;

        return ret;
    }



    /// <summary>
    /// Scratch lists shared by both passes; every draw clears them first.
    /// </summary>
    List<Vector3> verticesList = new List<Vector3>();
    List<Vector2> uvList = new List<Vector2>();
    List<Vector3> nList = new List<Vector3>();
    List<int> trianglesList = new List<int>();

    /// <summary>
    /// Traces an integer line along its longer axis, swapping ends so x rises, so the output may
    /// run backward. When both coordinates change between steps, a corner point is inserted.
    /// Example: (0,0) to (2,1) gives (0,0), (1,0), (1,1), (2,1).
    /// </summary>
    public void Bressenham(ref List<Vector2> points, int x0, int y0, int x1, int y1)
    {
        points.Clear();

        bool steep = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);
        int swap;
        if (steep)
        {
            swap = x0;
            x0 = y0;
            y0 = swap;

            swap = x1;
            x1 = y1;
            y1 = swap;
        }
        if (x0 > x1)
        {
            swap = x0;
            x0 = x1;
            x1 = swap;

            swap = y0;
            y0 = y1;
            y1 = swap;
        }

        int dx = x1 - x0;
        int dy = Mathf.Abs(y1 - y0);
        int error = dx / 2;
        int ystep = (y0 < y1) ? 1 : -1;
        int y = y0;

        for (int x = x0; x <= x1; x++)
        {
            bressenhamNewPoint.x = steep ? y : x;
            bressenhamNewPoint.y = steep ? x : y;

            if(points.Count > 0)
            {
                if (bressenhamNewPoint.x != points[points.Count - 1].x)
                {
                    if (bressenhamNewPoint.y != points[points.Count - 1].y)
                    {
                        bressenhamAdaptPoint.x = points[points.Count - 1].x;
                        bressenhamAdaptPoint.y = bressenhamNewPoint.y;
                        points.Add(bressenhamAdaptPoint);
                    }
                }
            }
            points.Add(bressenhamNewPoint);

            error = error - dy;
            if (error < 0)
            {
                y += ystep;
                error += dx;
            }
        }
    }

    /// <summary>
    /// Kept between draws because the end effect reads it before it is recomputed.
    /// </summary>
    float displacemment;
    Vector2 bressenhamNewPoint;
    Vector2 bressenhamAdaptPoint;
}
