/*
 * Draws a wavy stream from Begin to End as a single mesh and keeps a PolygonCollider2D on its
 * thicker parts. UpdateOffset holds per-point side offsets and widths: it fills them once, then on
 * each later run drops the first entry and appends a new random one, so the wave scrolls along the
 * stream; UpdateMesh runs it at most once per 0.01 s of real time. DrawMesh samples a curve
 * through two smoothed control points toward a lagging end position, then widens each point by its
 * size, curveSize and offset. Drawing continues after isEnabled turns off until the last width is
 * 0.1 or less.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class WaterMesh : DynamicMesh
{
    [Header("Water")]
    [Space(2)]
    public int definition = 30;
    public float sizeVariance = 0.5f;
    public float positionVariance = 15f;
    /// <summary>
    /// Distance at which the stream uses all definition points; shorter streams sample
    /// proportionally fewer.
    /// </summary>
    public float distanceFullDefinition = 100;
    public PolygonCollider2D polygonCollider;
    public AnimationCurve curveSize;

    /// <summary>
    /// offsets and sizes hold definition + 1 entries, one per possible curve point, indexed by
    /// point number in DrawMesh.
    /// </summary>
    List<float> offsets;
    public List<float> sizes { get; private set; }

    /// <summary>
    /// currentCounter is the realtime of the last UpdateOffset run; counter is the minimum gap
    /// between runs, in seconds.
    /// </summary>
    float currentCounter = 0;
    Vector3 controlPoint1 = new Vector3();
    Vector3 controlPoint2 = new Vector3();
    Vector3 controlPointsDirection = new Vector3();

    [Space(2)]
    Color fadeColor = new Color(0.5f, 0, 0, 0);

    List<Vector2> polygon = new List<Vector2>();

    public bool pixelateMesh = true;
    public bool changeColor = true;

    float counter = 0.01f;

    //percetages for smooth transition
    float beginPercent = 1f;
    float control1Percent = 0.2f;
    float control2Percent = 0.2f;
    float endPercent = 0.1f;

    protected override void EnableArt()
    {
        polygonCollider = GetComponent<PolygonCollider2D>();

        float animationDuration = 0.6f;
        // Resets the lagging end to End's current world position so the stream starts where End
        // is.
        interpolateEndPosition = End.position;


        if (mainMeshRenderer && changeColor)
            mainMeshRenderer.material.DOColor(fadeColor, animationDuration).SetEase(Ease.OutBounce);
    }

    protected override void DisableArt()
    {
        float animationDuration = .2f;

        if (changeColor)
            mainMeshRenderer.material.DOColor(meshColor, animationDuration);
    }

    protected override void InitializeMesh()
    {

        offsets = new List<float>();
        sizes = new List<float>();
    }

    protected override void UpdateMesh()
    {
        if (Time.realtimeSinceStartup - currentCounter > counter)
        {
            UpdateOffset();

            currentCounter = Time.realtimeSinceStartup;
        }

        // Keeps drawing after disable while the newest width is still above 0.1.
        if (isEnabled || sizes[sizes.Count - 1] > 0.1f)
            DrawMesh(mainMeshFilter.mesh, mainSize, Begin.localPosition, End.localPosition);
    }

    private void UpdateOffset()
    {
        float anim = 0.6f;

        if (offsets.Count <= 0)
        {
            for (int i = 0; i <= definition; i++)
            {
                // Each offset keeps 60% of the previous one plus 40% of a fresh random value in
                // ±mainSize * positionVariance, so neighbors stay close; with a previous offset 5
                // and a draw of -10 the new one is 3 - 4 = -1.
                offsets.Add((i <= 0 ? 0 : offsets[offsets.Count - 1] * anim)
                               + (1 - anim) * UnityEngine.Random.Range(-mainSize * positionVariance, mainSize * positionVariance));

                sizes.Add(mainSize + UnityEngine.Random.Range(-mainSize * sizeVariance, mainSize * sizeVariance));
            }
        }
        else
        {
            // Removing the first entry and appending one keeps the count at definition + 1 while
            // every value shifts one point toward the start.
            offsets.RemoveAt(0);
            offsets.Add(offsets[offsets.Count - 1] * anim + (1 - anim) * UnityEngine.Random.Range(-mainSize * positionVariance, mainSize * positionVariance));

            sizes.RemoveAt(0);
            sizes.Add(mainSize + UnityEngine.Random.Range(-mainSize * sizeVariance, mainSize * sizeVariance));
        }
    }

    protected override void DrawMesh(Mesh mesh, float size, Vector3 begin, Vector3 end, bool isMain = false)
    {
        polygon.Clear();
        float distance = (Vector3.Distance(begin, end));

        // With definition 30, distanceFullDefinition 100 and a distance of 50 the curve gets 15
        // sampled points plus begin; at 100 or more it gets 30, and at zero only begin.
        float newDefinition = definition * Mathf.Clamp01(distance / distanceFullDefinition);

        float radius = 0.05f;
        float increment = 100;
        float halfDistance = distance * 0.5f;

        // radius is the share of the gap the lagging end closes per draw: 0.05 at distances of 100
        // or more, rising to 1 at zero; at 50 it is 0.05 + 0.5 * 0.95 = 0.525.
        float extraFollow = (1f - Mathf.Min(1f, distance / increment)) * (1f - radius);
        radius += extraFollow;

        interpolateEndPosition = interpolateEndPosition * (1f - radius) + End.position * radius;



        controlPointsDirection = (Begin.localPosition - End.localPosition).normalized;
        // Each control point moves 20% of the way per draw toward a spot a quarter of the
        // Begin–End distance inward from its own end, which smooths sudden moves.
        controlPoint1 = controlPoint1 * (1 - control1Percent) + (Begin.localPosition - (controlPointsDirection * halfDistance * 0.5f)) * control1Percent;
        controlPoint2 = controlPoint2 * (1 - control2Percent) + (end + (controlPointsDirection * halfDistance * 0.5f)) * control2Percent;

        //Main line:
        estimatedPoints = new List<Vector3>();

        // The loop runs while i is below the fractional newDefinition, so 14.5 gives 15 samples;
        // as newDefinition never exceeds definition, the point count never exceeds definition + 1,
        // the length of sizes and offsets.
        for (int i = 0; i < newDefinition; i++)
        {
            float k = i / newDefinition;


            // interpolateEndPosition is kept in world space, so it is converted into this
            // transform's space before sampling.
            Vector3 cb = CalculateBezierPoint(k, transform.InverseTransformPoint(interpolateEndPosition), controlPoint2, controlPoint1, begin);

            estimatedPoints.Add(cb);
        }

        estimatedPoints.Add(begin);


        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        List<int> indeces = new List<int>();

        Vector2 prevTan = Vector2.zero;

        float d = estimatedPoints.Count;

        for (int i = 0; i < d; i++)
        {
            Vector2 currentPoint = estimatedPoints[i];
            Vector2 prevPoint = estimatedPoints[(i - 1 + estimatedPoints.Count) % estimatedPoints.Count];
            Vector2 nextPoint = estimatedPoints[(i + 1) % estimatedPoints.Count];

            // tl and bl rebuild the previous point's edge from its size, curve value and offset,
            // so they equal the br and tr of the pass before and sections join without gaps.
            float curveEvaluate = i <= 0 ? 1 : curveSize.Evaluate((i - 1) / d);
            float s = i <= 0 ? 1 : curveEvaluate * sizes[i - 1];
            Vector3 tl = i <= 0 ? Vector3.zero : (Vector3)(prevPoint - prevTan * s + prevTan * offsets[i - 1]);
            Vector3 bl = i <= 0 ? Vector3.zero : (Vector3)(prevPoint + prevTan * s + prevTan * offsets[i - 1]);




            Vector2 dir = Vector2.one;


            if (i != 0 && i != estimatedPoints.Count - 1)
            {
                dir = (prevPoint - nextPoint);
            }
            else if (i == 0)
            {
                dir = currentPoint - (Vector2)estimatedPoints[(i + 2) % estimatedPoints.Count];
            }
            else
            {
                // A negative index is wrapped so that a two-point stream still reads a valid
                // entry.
                int other = i - 2;
                if (other < 0) other += estimatedPoints.Count;
                dir = (Vector2)estimatedPoints[other % estimatedPoints.Count] - currentPoint;
            }



            s = sizes[i] * curveSize.Evaluate(i / d);



            Vector2 tangent = Vector2.zero;
            Vector2 pp = new Vector2(-dir.y, dir.x);
            // tangent already carries s, so the half-width works out to s * s and the shift to
            // offsets[i] * s; with s 0.5 and offset 2 the edges sit 0.25 either side of a centre
            // moved by 1.
            tangent = pp.normalized * s;

            prevTan = tangent;

            Vector3 br = (Vector3)(currentPoint - prevTan * s + prevTan * offsets[i]);
            Vector3 tr = (Vector3)(currentPoint + prevTan * s + prevTan * offsets[i]);

            // Only points with s above 0.8 enter the collider outline, so thin parts of the stream
            // do not collide.
            if (s > 0.8f)
            {
                polygon.Add(br);
                polygon.Insert(0, tr);
            }

            if (i > 0)
            {
                // pixelateMesh selects CreateSectionDiscrete; otherwise the same four corners
                // become two triangles.
                if (pixelateMesh)
                {
                    CreateSectionDiscrete(tl, bl, br, tr, verts, normals, uvs, indeces);
                }
                else
                {
                    AddTri(tl, tr, bl, verts, normals, uvs, indeces);
                    AddTri(tr, br, tl, verts, normals, uvs, indeces);
                }
            }
        }

        mesh.triangles = null;
        mesh.vertices = verts.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = indeces.ToArray();
        mesh.MarkDynamic();

        // The collider is looked up again if missing, and its points are replaced on every draw.
        if (polygonCollider == null)
            polygonCollider = GetComponent<PolygonCollider2D>();

        polygonCollider.points = polygon.ToArray();
    }

    /// <summary>
    /// Context-menu helpers that set isEnabled directly from the inspector.
    /// </summary>
    [ContextMenu("Enable")]
    public void EnableTest()
    {
        isEnabled = true;
    }

    [ContextMenu("Disable")]
    public void DisableTest()
    {
        isEnabled = false;
    }
}
