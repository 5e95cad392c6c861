/*
 * Draws a lightning bolt as a main jagged ray from Begin to End plus short-lived branches, each in
 * its own mesh, and shapes a PolygonCollider2D after the main ray. InitializeMesh creates
 * definition + 1 child meshes and the tween slots once. UpdateMesh draws the main ray, copies its
 * points, and from points in a middle band randomly starts branches toward spots near End.
 * DrawMesh walks randomly from begin to end, wraps the path in constant-width quads and, for the
 * main ray, builds the collider outline. EnableArt switches the collider off while fading all
 * renderers; the next UpdateMesh switches it back on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LightningMesh : DynamicMesh
{
    [Header("Lightning")]
    [Space(2)]
    public int definition = 30;
    public int maxAperture = 50;
    public int minApperture = 30;
    [Space(2)]
    public float mainRaySize;
    public float secondaryRaysSize = 0.7f;
    public float secondaryRaysArea = 50;
    /// <summary>
    /// Branches only start from main-ray points whose fraction i / Count lies strictly between this
    /// value and secondariesDeactivatedPercent.
    /// </summary>
    public float secondariesActivatedPercent;//respecte the main
    public float secondariesDeactivatedPercent = 0.8f;//respecte the main
    public PolygonCollider2D polygonCollider;

    protected int aperture = 50;

    Color fadeColor = new Color(0.5f, 0, 0, 0);

    /// <summary>
    /// Slot 0 holds the main renderer's tween and each later slot one child's; EnableArt and
    /// DisableArt index into it, so they rely on InitializeMesh having allocated it.
    /// </summary>
    Tweener[] rayAnimations;

    /// <summary>
    /// Outline of the main ray, reused between calls to avoid reallocating.
    /// </summary>
    List<Vector2> polygon = new List<Vector2>();
    protected override void EnableArt()
    {
        float animationDuration = 0.6f;
        int rayCount = 0;


        // The collider stays off while the art fades in and is turned back on at the end of the
        // next UpdateMesh.
        if (polygonCollider)
            polygonCollider.enabled = false;

        // A tween still held in the slot is paused before being replaced, so two tweens do not
        // drive the same material color at once.
        if(rayAnimations[rayCount] != null)
        {
            rayAnimations[rayCount].Pause();
        }

        // After slot 0, rayCount walks through the children in list order.
        rayAnimations[rayCount++] = mainMeshRenderer.material.DOColor(fadeColor, animationDuration).SetEase(Ease.OutBounce);

        foreach (MeshRenderer rs in secondaryRenders)
        {
            if (rayAnimations[rayCount] != null)
            {
                rayAnimations[rayCount].Pause();
            }
            rayAnimations[rayCount++] = rs.material.DOColor(fadeColor, animationDuration).SetEase(Ease.OutBounce);
        }
    }

    protected override void DisableArt()
    {
        float animationDuration = .2f;
        int rayCount = 0;


        if (rayAnimations[rayCount] != null)
        {
            rayAnimations[rayCount].Pause();
        }

        rayAnimations[rayCount++] = mainMeshRenderer.material.DOColor(meshColor, animationDuration);

        foreach (MeshRenderer rs in secondaryRenders)
        {
            if (rayAnimations[rayCount] != null)
            {
                rayAnimations[rayCount].Pause();
            }
            rayAnimations[rayCount++] = rs.material.DOColor(meshColor, animationDuration);
        }
    }

    protected override void InitializeMesh()
    {

        polygonCollider = GetComponent<PolygonCollider2D>();

        //Secondary lightnings:
        if (secondaryFilters.Count == 0)
        {
            // definition + 2 slots cover the main renderer plus the definition + 1 children made
            // below.
            rayAnimations = new Tweener[definition + 2];
            secondaryFilters = new List<MeshFilter>();
            secondaryRenders = new List<MeshRenderer>();

            // One child per main-ray point: DrawMesh yields definition + 1 points, and UpdateMesh
            // picks a child by point index.
            for (int i = 0; i < definition + 1; i++)
            {
                GameObject gObj = new GameObject();
                gObj.name = "secondaryLightning_" + i;
                MeshFilter mf = gObj.AddComponent<MeshFilter>();
                MeshRenderer rs = gObj.AddComponent<MeshRenderer>();
                secondaryRenders.Add(rs);
                secondaryFilters.Add(mf);


                gObj.transform.parent = transform;
                gObj.transform.localPosition = Vector3.zero;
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
        //Main ray
        DrawMesh(mainMeshFilter.mesh, mainRaySize, Begin.localPosition, End.localPosition, true);

        //Secondaries: 
        List<Vector3> mainRay = new List<Vector3>(estimatedPoints);
        // The main points are copied first because every branch call to DrawMesh replaces
        // estimatedPoints.
        for (int i = 0; i < mainRay.Count; i++)
        {
            float percentBegin = (float)i / (float)mainRay.Count;
            // With definition 30 the main ray has 31 points; with secondariesActivatedPercent 0
            // and secondariesDeactivatedPercent 0.8 only points 1 to 24 qualify. Children outside
            // this band are not touched here and keep what they last held.
            if (percentBegin > secondariesActivatedPercent && percentBegin < secondariesDeactivatedPercent)
            {
                // A qualifying point has a one-in-ten chance per update to get a fresh branch
                // aimed at a random spot within secondaryRaysArea of End; otherwise its branch is
                // emptied.
                if (UnityEngine.Random.Range(0, 1f) > 0.9f)
                {
                    DrawMesh(secondaryFilters[i].mesh, secondaryRaysSize, mainRay[i], End.localPosition + (Vector3)UnityEngine.Random.insideUnitCircle * secondaryRaysArea);
                }
                else
                {
                    secondaryFilters[i].mesh.Clear();
                }
            }
        }

        if (polygonCollider)
            polygonCollider.enabled = true;
    }

    protected override void DrawMesh(Mesh mesh, float size, Vector3 begin, Vector3 end, bool isMain = false)
    {
        polygon.Clear();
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


            // The clamp keeps the range at least minApperture while the 0.9 decay shrinks it, so
            // the bolt wanders widely near begin and then settles to the minimum range.
            aperture = (aperture >= 0 ? Mathf.Max(minApperture, aperture) : Mathf.Min(-minApperture, aperture));

            int angleToFwrd = UnityEngine.Random.Range(-aperture, aperture + 1);

            float rotatedX = forwardVector.x * GetCos(angleToFwrd) - forwardVector.y * GetSin(angleToFwrd);
            forwardVector.y = forwardVector.x * GetSin(angleToFwrd) + forwardVector.y * GetCos(angleToFwrd);
            forwardVector.x = rotatedX;


            // Random step up to twice the remaining distance over the steps left, averaging an
            // even share of the way.
            l = UnityEngine.Random.Range(0f, (end - current).magnitude / (definition - i) * 2);

            current = current + forwardVector * l;

            // The final point is forced onto end.
            if (i == definition - 1) { current = end; };

            estimatedPoints.Add(current);
            aperture = (int)(aperture * 0.9f);
        }

        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        List<int> indeces = new List<int>();

        Vector2 prevTan = Vector2.zero;

        for (int i = 0; i < estimatedPoints.Count; i++)
        {
            Vector2 currentPoint = estimatedPoints[i];
            Vector2 prevPoint = estimatedPoints[(i - 1 + estimatedPoints.Count) % estimatedPoints.Count];
            Vector2 nextPoint = estimatedPoints[(i + 1) % estimatedPoints.Count];



            // tl and bl rebuild the previous point's edge with its tangent, so they equal the br
            // and tr of the pass before; the half-width is size along the whole ray.
            Vector3 tl = i <= 0 ? Vector3.zero : (Vector3)(prevPoint - prevTan * size);
            Vector3 bl = i <= 0 ? Vector3.zero : (Vector3)(prevPoint + prevTan * size);




            Vector2 dir = Vector2.one;


            // Ends have a single neighbor, so they measure direction against the point two steps
            // inward.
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



            Vector2 tangent = Vector2.zero;
            Vector2 pp = new Vector2(-dir.y, dir.x);
            tangent = pp.normalized;

            prevTan = tangent;

            Vector3 br = currentPoint - prevTan * size;
            Vector3 tr = currentPoint + prevTan * size;

            // br is appended and tr prepended, so the finished outline runs back along the tr side
            // and forward along the br side, closing into one polygon.
            polygon.Add(br);
            polygon.Insert(0, tr);

            if (i != 0)
            {
                // In this argument order AddQuad stores the corners as br, tr, bl, tl, which goes
                // round the quad, and its two triangles split it along the br to bl diagonal.
                AddQuad(tl, br, bl, tr, verts, normals, uvs, indeces);
            }

            // Only the main ray shapes the collider; points are reassigned on each pass, and the
            // one after the last point holds the full outline.
            if (polygonCollider)
                if (isMain)
                    polygonCollider.points = polygon.ToArray();
        }

        // Clearing triangles first lets a shorter vertex array be assigned without Unity rejecting
        // stale indices.
        mesh.triangles = null;
        mesh.vertices = verts.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = indeces.ToArray();
        mesh.MarkDynamic();
    }

    /// <summary>
    /// Appends four vertices with facing normals and unit-square UVs, then two triangles fanning
    /// from the first new vertex; index is read after the adds, so it points at the first of the
    /// four.
    /// </summary>
    private void AddQuad(Vector3 tl, Vector3 bl, Vector3 tr, Vector3 br, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        //Positions
        v.Add(bl);
        v.Add(br);
        v.Add(tr);
        v.Add(tl);

        ////Normals (not use)
        n.Add(-Vector3.forward);
        n.Add(-Vector3.forward);
        n.Add(-Vector3.forward);
        n.Add(-Vector3.forward);

        //UV
        uv.Add(new Vector2(0.0f, 0.0f));
        uv.Add(new Vector2(1.0f, 0.0f));
        uv.Add(new Vector2(1.0f, 1.0f));
        uv.Add(new Vector2(0.0f, 1.0f));

        //Triangles
        int index = v.Count - 4;
        e.Add(index + 0);
        e.Add(index + 1);
        e.Add(index + 2);

        e.Add(index + 0);
        e.Add(index + 2);
        e.Add(index + 3);
    }
}
