/*
 * Draws an electric arc from Begin to End in local space, bowed upward by arcHeight, using
 * settings LightningMesh provides. Each UpdateMesh call builds a new random path of definition + 1
 * points into estimatedPoints and turns it into a strip of quads on the main mesh. For points
 * inside the secondary range it then either draws a branch from that point toward a random spot
 * near End or clears that branch's mesh. Fresh random values every frame make the arc flicker.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;


public class ElectricArcMesh : LightningMesh
{
    [Header("ElectricArcMesh")]

    public float arcHeight = 10;

    protected override void UpdateMesh()
    {
        this.DrawArcMesh(mainMeshFilter.mesh, mainRaySize, Begin.localPosition, End.localPosition);

        // Loops over a copy, so later changes to estimatedPoints during DrawMesh calls don't
        // affect this loop.
        List<Vector3> points = new List<Vector3>(this.estimatedPoints);

        for (int i = 0; i < points.Count; i++)
        {
            // Example: with 11 points, index 5 gives 5/11 ≈ 0.45. Only points strictly between the
            // activated and deactivated percents get branches, and secondaryFilters needs an entry
            // for every such index.
            float currentPercent = (float)i / (float)points.Count;

            if (currentPercent > secondariesActivatedPercent && currentPercent < secondariesDeactivatedPercent)
            {
                // Roughly a 10% chance each frame per point; otherwise that point's branch mesh is
                // emptied.
                if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.9f)
                {
                    this.DrawMesh(secondaryFilters[i].mesh, secondaryRaysSize, points[i],
                        End.localPosition + (Vector3)UnityEngine.Random.insideUnitCircle * secondaryRaysArea);
                }
                else
                {
                    this.secondaryFilters[i].mesh.Clear();
                }
            }
        }
    }


    protected void DrawArcMesh(Mesh mesh, float size, Vector3 begin, Vector3 end)
    {
        // Each draw begins with the widest aperture; it shrinks by 10% per step but never drops
        // below minApperture in magnitude, so early segments wander more.
        this.aperture = maxAperture;

        this.estimatedPoints = new List<Vector3>();

        this.estimatedPoints.Add(begin);

        int i;

        for (i = 0; i < this.definition; i++)
        {
            Vector3 lastKnowPosition = this.estimatedPoints[this.estimatedPoints.Count - 1];

            Vector3 diff = end - lastKnowPosition;

            Vector3 direction = diff.normalized;


            this.aperture = this.aperture >= 0 ? Mathf.Max(this.minApperture, this.aperture) : Mathf.Min(-this.minApperture, this.aperture);

            // The int overload of Random.Range excludes its maximum, hence the +1 to allow
            // +aperture.
            int angle = UnityEngine.Random.Range(-this.aperture, this.aperture + 1);

            // Rotates the direction by angle degrees in the XY plane; z is unchanged.
            float rotatedX = direction.x * this.GetCos(angle) - direction.y * GetSin(angle);
            direction.y = direction.x * this.GetSin(angle) + direction.y * GetCos(angle);
            direction.x = rotatedX;

            float maxDistance = (end - lastKnowPosition).magnitude;
            // Step length is random up to twice the remaining distance divided by the steps left.
            // Example: 100 units left with 5 steps gives up to 40.
            float ryamdDistance =
                UnityEngine.Random.Range(0.0f, maxDistance / (definition - i) * 2.0f);

            lastKnowPosition = lastKnowPosition + direction * ryamdDistance;

            // The last step lands exactly on end; its bow below is 0, so the arc finishes at End.
            if (i == this.definition - 1)
            {
                lastKnowPosition = end;
            }

            float percent = ((float) (i + 1)) / ((float) definition);

            {
                // Example with definition 4: i = 0 gives 0.25, which becomes 0.5; i = 1 gives 1; i
                // = 3 gives 0.
                percent = (percent - 0.5f) * 2f;
                // Makes a triangle of 0 at the start, 1 at the middle and 0 at the end,
                // giving the upward bow.
                percent = 1 - Mathf.Abs(percent);
            }

            // The lifted point is where the next step starts, so the lift carries forward until
            // the last point snaps to end.
            lastKnowPosition = lastKnowPosition + Vector3.up * percent * arcHeight;

            this.estimatedPoints.Add(lastKnowPosition);


            this.aperture = (int) (this.aperture * 0.9f);
        }

        List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> e = new List<int>();

        Vector2 lastNormal = Vector2.zero;

        // Each point gets a unit perpendicular, offset by ±size to form its two edge vertices;
        // from the second point on, the previous pair and the current pair form a quad.
        for (int j = 0; j < this.estimatedPoints.Count; j++)
        {
            Vector2 currentPosition = this.estimatedPoints[j];
            Vector2 beforePosition = this.estimatedPoints[(j + this.estimatedPoints.Count - 1) % this.estimatedPoints.Count];
            Vector2 afterPosition = this.estimatedPoints[(j + 1) % this.estimatedPoints.Count];

            Vector3 normalBefore = j <= 0 ? Vector3.zero : (Vector3)(beforePosition - lastNormal * size);
            Vector3 normal2Before = j <= 0 ? Vector3.zero : (Vector3)(beforePosition + lastNormal * size);

            Vector2 sectionDirection = Vector2.one;

            if (j != 0 && j != this.estimatedPoints.Count - 1)
            {
                 sectionDirection = beforePosition - afterPosition;

            }
            else if(j == 0)
            {
                // The endpoints have only one neighbour, so the direction uses the point two steps
                // away; reading two back at the last point requires at least three points.
                sectionDirection = currentPosition - (Vector2) this.estimatedPoints[(j + 2) % this.estimatedPoints.Count];
            }
            else
            {
                sectionDirection = (Vector2) this.estimatedPoints[(j - 2) % this.estimatedPoints.Count] - currentPosition;
            }

            // The perpendicular is of unit length; multiplied by size below, it makes the
            // half-width size.
            lastNormal = new Vector2(-sectionDirection.y, sectionDirection.x).normalized;

            Vector3 normal = (Vector3) (currentPosition - lastNormal * size);
            Vector3 normal2 = (Vector3) (currentPosition + lastNormal * size);

            if (j > 0)
            {
                this.AddQuad(normalBefore, normal, normal2Before, normal2, v, n, uv, e);
            }
        }

        // Triangles are cleared before vertices are replaced, so old indices never refer past a
        // shorter vertex array.
        mesh.triangles = null;
        mesh.vertices = v.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = e.ToArray();
        mesh.MarkDynamic();
    }

    /// <summary>
    /// Appends four unshared vertices and two triangles, (bl, br, tr) and (bl, tr, tl), with
    /// normals facing -Z and UVs covering the unit square.
    /// </summary>
    private void AddQuad(Vector3 tl, Vector3 bl, Vector3 tr, Vector3 br, List<Vector3> v, List<Vector3> n,
        List<Vector2> uv, List<int> e)
    {
        v.Add(bl);
        v.Add(br);
        v.Add(tr);
        v.Add(tl);

        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);

        uv.Add(new Vector2(0, 0));
        uv.Add(new Vector2(1, 0));
        uv.Add(new Vector2(1, 1));
        uv.Add(new Vector2(0, 1));

        int i = v.Count - 4;

        e.Add(i);
        e.Add(1 + i);
        e.Add(2 + i);

        e.Add(i);
        e.Add(2 + i);
        e.Add(3 + i);
    }
}
