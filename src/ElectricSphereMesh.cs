/*
 * Draws a burst of jagged rays from Begin out to random points at distance radius around it, one
 * child mesh per ray. InitializeMesh creates the child objects once and empties their meshes.
 * UpdateMesh then gives each of the first numberOfRays children a fresh random ray or an empty
 * mesh on every call, so the burst flickers. DrawMesh builds each ray as a random walk from begin
 * to end and wraps it in a strip of sections whose width is scaled by InQuad of the position along
 * the ray. EnableArt and DisableArt only tween the child renderers' colors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ElectricSphereMesh : DynamicMesh
{
    public int numberOfRays;
    [Header("ElectricSphere")]
    public int definition = 30;
    [Space(2)]
    public int maxAperture = 50;
    public int minApperture = 30;
    [Space(2)]
    public float secondaryRaysSize = 0.7f;
    public float secondaryRaysArea = 50;
    public float radius;

    /// <summary>
    /// Half-range of the random turn allowed at each walk step; DrawMesh resets it to maxAperture
    /// at the start of every ray and shrinks it from there.
    /// </summary>
    int aperture = 50;

    Color fadeColor = new Color(0.5f, 0, 0, 0);


    protected override void EnableArt()
    {
        float animationDuration = 0.6f;

        foreach (MeshRenderer rs in secondaryRenders)
        {
            // Each child material bounces toward fadeColor over 0.6 s; DisableArt tweens the same
            // materials back to meshColor.
            rs.material.DOColor(fadeColor, animationDuration).SetEase(Ease.OutBounce);
        }
    }

    protected override void DisableArt()
    {
        float animationDuration = .8f;

        foreach (MeshRenderer rs in secondaryRenders)
        {
            rs.material.DOColor(meshColor, animationDuration);
        }
    }

    protected override void InitializeMesh()
    {
        //Secondary lightnings:
        if (secondaryFilters.Count == 0)
        {
            // Children are created only while the list is empty, so later InitializeMesh calls
            // reuse them and just clear their meshes below.
            for (int i = 0; i < numberOfRays + 1; i++)
            {
                GameObject gObj = new GameObject();
                gObj.name = "secondaryLightning_" + i;
                MeshFilter mf = gObj.AddComponent<MeshFilter>();
                MeshRenderer rs = gObj.AddComponent<MeshRenderer>();
                rs.sortingLayerName = "Effects";

                secondaryFilters.Add(mf);
                secondaryRenders.Add(rs);

                gObj.transform.parent = transform;
                gObj.transform.localPosition = Vector3.zero;
                // Children take the main renderer's material, so rays share the main mesh's look.
                rs.material = mainMeshRenderer.material;
            }
        }

        for (int i = 0; i < secondaryFilters.Count; i++)
        {
            secondaryFilters[i].mesh.Clear();
        }
    }

    protected override void UpdateMesh()
    {
        for (int i = 0; i < numberOfRays; i++)
        {
            // Each ray has a one-in-two chance per update to be redrawn toward a new random point;
            // otherwise its mesh is emptied.
            if (UnityEngine.Random.Range(0, 1f) > 0.5f)
            {
                Vector2 circleBorder = Begin.position;
                circleBorder += GetRandomCircleBorderPoint(radius);

                DrawMesh(secondaryFilters[i].mesh, secondaryRaysSize, Begin.position, circleBorder);
            }
            else
            {
                secondaryFilters[i].mesh.Clear();
            }
        }
    }


    /// <summary>
    /// Returns a vector of length radius whose direction comes from Mathf.Cos and Mathf.Sin of a
    /// random whole number from 0 to 359; the caller adds it to Begin.position.
    /// </summary>
    Vector2 GetRandomCircleBorderPoint(float radius)
    {
        Vector2 random = Vector2.zero;
        float angle = UnityEngine.Random.Range(0, 360);
        random = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;

        return random;
    }

    protected override void DrawMesh(Mesh mesh, float size, Vector3 begin, Vector3 end, bool isMain = false)
    {
        // Every ray starts with the widest turn range.
        aperture = maxAperture;

        //Main line:
        estimatedPoints = new List<Vector3>();
        estimatedPoints.Add(begin);

        float l;
        for (int i = 0; i < definition; i++)
        {
            Vector3 current = estimatedPoints[estimatedPoints.Count - 1];
            Vector3 toGo = (end - current);
            Vector3 forwardVector = toGo.normalized;


            // Keeps the turn range at least minApperture wide; with maxAperture 50 and
            // minApperture 30 the 0.9 decay below gives 50, 45, 40, 36, 32, 28, and from the sixth
            // step on the clamp holds it at 30.
            aperture = (aperture >= 0 ? Mathf.Max(minApperture, aperture) : Mathf.Min(-minApperture, aperture));

            int angleToFwrd = UnityEngine.Random.Range(-aperture, aperture + 1);

            float rotatedX = forwardVector.x * GetCos(angleToFwrd) - forwardVector.y * GetSin(angleToFwrd);
            forwardVector.y = forwardVector.x * GetSin(angleToFwrd) + forwardVector.y * GetCos(angleToFwrd);
            forwardVector.x = rotatedX;


            // Step length is random between zero and twice the remaining distance shared over the
            // steps left, so on average the walk keeps pace; with 10 units left and 30 steps to go
            // the range is 0 to about 0.67.
            l = UnityEngine.Random.Range(0f, (end - current).magnitude / (definition - i) * 2);

            current = current + forwardVector * l;

            // The last point is snapped onto end so the ray reaches its target whatever the random
            // steps did.
            if (i == definition - 1) { current = end; };

            estimatedPoints.Add(current);
            aperture = (int)(aperture * 0.9f);
        }

        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        List<int> indeces = new List<int>();

        float raySize = size;
        Vector2 prevTan = Vector2.zero;

        // estimatedPoints holds definition + 1 points, and every point after the first closes one
        // section, so a ray has definition sections.
        for (int i = 0; i < estimatedPoints.Count; i++)
        {
            Vector2 currentPoint = estimatedPoints[i];
            Vector2 prevPoint = estimatedPoints[(i - 1 + estimatedPoints.Count) % estimatedPoints.Count];
            Vector2 nextPoint = estimatedPoints[(i + 1) % estimatedPoints.Count];

            float percentBegin = (float)i / (float)estimatedPoints.Count;
            raySize = size * InQuad(percentBegin);

            // The left edge uses the width at i / Count and the previous tangent, the same values
            // the previous pass used for its br and tr, so neighboring sections share an edge
            // without gaps.
            Vector3 tl = i <= 0 ? Vector3.zero : (Vector3)(prevPoint - prevTan * raySize);
            Vector3 bl = i <= 0 ? Vector3.zero : (Vector3)(prevPoint + prevTan * raySize);




            Vector2 dir = Vector2.one;


            // Interior points take the direction from the next point to the previous one; the two
            // ends, having one neighbor, look two points inward instead.
            if (i != 0 && i != estimatedPoints.Count - 1)
            {
                dir = prevPoint - nextPoint;
            }
            else if (i == 0)
            {
                dir = currentPoint - (Vector2)estimatedPoints[(i + 2) % estimatedPoints.Count];
            }
            else
            {
                dir = (Vector2)estimatedPoints[(i - 2) % estimatedPoints.Count] - currentPoint;
            }



            percentBegin = (float)(i + 1) / (float)estimatedPoints.Count;
            raySize = size * InQuad(percentBegin);

            Vector2 tangent = Vector2.zero;
            // Turning dir by 90 degrees gives the normal along which the strip is widened to both
            // sides.
            Vector2 pp = new Vector2(-dir.y, dir.x);
            tangent = pp.normalized;

            prevTan = tangent;

            Vector3 br = currentPoint - prevTan * raySize;
            Vector3 tr = currentPoint + prevTan * raySize;


            if (i > 0)
            {
                CreateSectionDiscrete(tl, bl, br, tr, verts, normals, uvs, indeces);
            }

        }

        // Triangles are cleared before new vertices are set, because Unity rejects a vertex array
        // shorter than what the old indices refer to.
        mesh.triangles = null;
        mesh.vertices = verts.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = indeces.ToArray();
        mesh.MarkDynamic();
    }
}
