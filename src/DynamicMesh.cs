/*
 * Builds meshes stretched between two transforms, Begin and End, for subclasses to draw into.
 * Awake caches the MeshRenderer and MeshFilter, which the RequireComponent attributes put on the
 * object. Start runs the overridable InitializeMesh and then sets the sorting layer. Update calls
 * UpdateMesh each frame only while isEnabled is true and the game isn't paused. Drawing lives in
 * the empty virtual hooks, and the class adds geometry helpers: a rasterised strip builder
 * (CreateSectionDiscrete with Bressenham and AddTri), integer-degree trig, a squaring ease and a
 * cubic Bezier evaluator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class DynamicMesh : MonoBehaviour
{
    [Header("Dynamic mesh")]

    public Transform Begin;
    public Transform End;

    public Color meshColor;

    /// <summary>
    /// Kept hidden from the Inspector and written from outside; the water beam copies End's
    /// position into it and places its end effects there.
    /// </summary>
    [HideInInspector] public Vector3 interpolateEndPosition;

    private bool _isEnabled;

    public bool isEnabled
    {
        get { return _isEnabled; }
        // Only a real change goes on, so assigning the current value again never calls
        // OnChangedEnable and the art hooks run once per transition.
        set
        {
            if (value != _isEnabled)
            {
                _isEnabled = value;

                OnChangedEnable();
            }
        }
    }

    [ContextMenu("Enable")]
    public void Enable() { isEnabled = true; }

    [ContextMenu("Disable")]
    public void Disable() { isEnabled = false; }

    /// <summary>
    /// Runs after _isEnabled already holds the new value, so isEnabled here reads the new state:
    /// true leads to DisableArt, false to EnableArt.
    /// </summary>
    private void OnChangedEnable()
    {
        if (isEnabled)
        {
            DisableArt();
        }
        else
        {
            EnableArt();
        }
    }

    protected virtual void EnableArt()
    {
    }

    protected virtual void DisableArt()
    {
    }


    protected MeshRenderer mainMeshRenderer;
    protected MeshFilter mainMeshFilter;

    protected List<MeshRenderer> secondaryRenders = new List<MeshRenderer>();
    protected List<MeshFilter> secondaryFilters = new List<MeshFilter>();
    protected List<Vector3> estimatedPoints = new List<Vector3>();

    protected Vector3[] controlPointsLastPosition;
    protected float[] controlPointsLastSize;
    /// <summary>
    /// The water beam tweens this between 0 and 1 with DOTween.
    /// </summary>
    public float mainSize;

    private float _lapse;

    private void Awake()
    {
        mainMeshRenderer = GetComponent<MeshRenderer>();
        mainMeshFilter = GetComponent<MeshFilter>();
    }

    private void Start()
    {
        InitializeMesh();
        this.mainMeshRenderer.sortingLayerName = "UpperDefault";
    }

    protected virtual void InitializeMesh()
    {

    }

    private void Update()
    {
        // With Time.timeScale at 0 the mesh is not rebuilt, so it freezes while the game is
        // paused.
        if (isEnabled && Time.timeScale > 0)
        {
            UpdateMesh();
        }
    }

    protected virtual void UpdateMesh()
    {

    }

    protected virtual void DrawMesh(Mesh mesh, float size, Vector3 begin, Vector3 end, bool isMain = false)
    {

    }

    /// <summary>
    /// Snaps all four points to whole numbers and drops z, rasterises the side 1a to 2a and the
    /// side 1b to 2b, then zips the two pixel paths together into triangles appended to the
    /// caller's lists.
    /// </summary>
    protected void CreateSectionDiscrete(Vector3 point_1a, Vector3 point_1b, Vector3 point_2a, Vector3 point_2b, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        point_1a = new Vector2(Mathf.Round(point_1a.x), Mathf.Round(point_1a.y));
        point_1b = new Vector2(Mathf.Round(point_1b.x), Mathf.Round(point_1b.y));
        point_2a = new Vector2(Mathf.Round(point_2a.x), Mathf.Round(point_2a.y));
        point_2b = new Vector2(Mathf.Round(point_2b.x), Mathf.Round(point_2b.y));

        List<Vector2> s1 = Bressenham((int)point_1a.x, (int)point_1a.y, (int)point_2a.x, (int)point_2a.y);
        List<Vector2> s2 = Bressenham((int)point_1b.x, (int)point_1b.y, (int)point_2b.x, (int)point_2b.y);

        // Bressenham may return its points from the far end, because it swaps endpoints to walk x
        // upward; reversing makes both paths start at their "1" point so the two sides advance
        // together. s1[0] always exists, since the rasteriser emits at least one point.
        if (s1[0] != (Vector2)point_1a) s1.Reverse();
        if (s2[0] != (Vector2)point_1b) s2.Reverse();

        // The ratios only choose which side places the first triangle. Example: 10 points against
        // 4 gives ratio1 = 10/4+1 = 3 and ratio2 = 1, so s1 starts; equal counts give equal
        // ratios, so s2 starts.
        int ratio1 = s1.Count >= s2.Count && s2.Count > 0 ? s1.Count / s2.Count + 1 : 1;
        int ratio2 = s2.Count >= s1.Count && s1.Count > 0 ? s2.Count / s1.Count + 1 : 1;

        bool flag = ratio1 > ratio2;

        int i = 0, j = 0;

        // Turns alternate between the sides; a side already at its last point just skips its turn,
        // and the loop ends when both indices reach their last points.
        while (i < s1.Count - 1 || j < s2.Count - 1)
        {
            if (flag)
            {
                if (i < s1.Count - 1)
                {
                    // C# evaluates arguments left to right, so this passes s1[i] and then s1[i+1]
                    // after the increment, plus the other side's current point.
                    AddTri(s1[i++], s1[i], s2[j], v, n, uv, e);
                }
            }
            else
            {
                if (j < s2.Count - 1)
                {
                    AddTri(s2[j++], s2[j], s1[i], v, n, uv, e);
                }
            }
            flag = !flag;
        }
    }

    /// <summary>
    /// Appends three unshared vertices in the order bl, tr, tl, which sets the winding, with
    /// normals facing -Z, fixed UV corners and indices for the new vertices.
    /// </summary>
    public void AddTri(Vector3 tl, Vector3 bl, Vector3 tr, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        v.Add(bl);
        v.Add(tr);
        v.Add(tl);

        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);

        uv.Add(new Vector2(0, 0));
        uv.Add(new Vector2(1, 0));
        uv.Add(new Vector2(1, 1));

        int i = v.Count - 3;

        e.Add(i);
        e.Add(1 + i);
        e.Add(2 + i);
    }

    /// <summary>
    /// Integer line rasterisation. Steep lines swap axes so x always drives the walk, and endpoints
    /// swap so x increases.
    /// </summary>
    private List<Vector2> Bressenham(int x0, int y0, int x1, int y1)
    {
        List<Vector2> points = new List<Vector2>();

        bool steep = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);

        int mtemp;

        if (steep)
        {
            mtemp = x0;
            x0 = y0;
            y0 = mtemp;

            mtemp = x1;
            x1 = y1;
            y1 = mtemp;
        }
        if (x0 > x1)
        {
            mtemp = x0;
            x0 = x1;
            x1 = mtemp;

            mtemp = y0;
            y0 = y1;
            y1 = mtemp;
        }

        int deltax = x1 - x0;
        int deltay = Mathf.Abs(y1 - y0);
        // Error starts at half of deltax and loses deltay each step; when it goes negative, y
        // steps and deltax is added back. Example: (0,0) to (4,2) yields
        // (0,0),(1,0),(1,1),(2,1),(3,1),(3,2),(4,2).
        int error = deltax / 2;

        int ystep = y0 >= y1 ? -1 : 1;
        int y = y0;


        for (int x = x0; x <= x1; x++)
        {
            Vector2 newPlot = !steep ? new Vector2(x, y) : new Vector2(y, x);

            // When a step changes both x and y, a corner point (previous x, new y) is inserted so
            // consecutive points never touch only diagonally.
            if (points.Count > 0 && newPlot.x != points[points.Count - 1].x && newPlot.y != points[points.Count - 1].y)
            {
                points.Add(new Vector2(points[points.Count - 1].x, newPlot.y));
            }
            points.Add(newPlot);

            error = error - deltay;
            if (error < 0)
            {
                y = y + ystep;
                error = error + deltax;
            }
        }

        return points;
    }

    protected float InQuad(float t)
    {
        return Mathf.Pow(t, 2);
    }

    protected float GetSin(int angle)
    {
        // Converts the integer angle from degrees to radians before taking the sine; GetCos does
        // the same.
        return Mathf.Sin((float)angle * 0.0174532924f);
    }

    protected float GetCos(int angle)
    {
        return Mathf.Cos((float)angle * 0.0174532924f);
    }

    /// <summary>
    /// Cubic Bezier in Bernstein form: t = 0 returns p0, t = 1 returns p3, and p1 and p2 only pull
    /// the curve between them.
    /// </summary>
    protected Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0;

        p += 3 * uu * t * p1;
        p += 3 * u * tt * p2;
        p += ttt * p3;

        return p;
    }
}
