/*
 * Draws an animated lightning bolt as a procedural mesh between two Transforms, plus random
 * branching bolts on child meshes. Update counts frames down, and on each refresh CalculateMesh
 * regenerates the main ray through DrawLightningMesh. That method builds a jittered polyline,
 * widens it into a quad strip and, for the main ray only, writes the outline into the
 * PolygonCollider2D. The main ray's points, left in estimatedPoints, seed the secondary rays, with
 * one child mesh per point index. Toggling isEnabled fades the materials in or out with DOTween,
 * after which a gradient can cycle the colour every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LightningBeamMesh : MonoBehaviour
{
	[Header("Control points")]
	/// <summary>
	/// Main and end points of the ray
	/// </summary>
	public Transform Begin, End;

	[Header("Ray color variables")]

	/// <summary>
	/// Change the color of rays
	/// </summary>
	public bool isGradient;
	public float gradientTime;
	public Gradient rayColorGradient;
	public Color rayColor;
	private bool changeRayColor;
	private float currentRayColorTime;


	private bool _isEnabled;
	/// <summary>
	/// The setter calls OnChangedEnable only on an actual change, so setting the same value twice
	/// does not restart the fade tweens.
	/// </summary>
	public bool isEnabled
	{
		get { return _isEnabled; }
		set { if (value != _isEnabled)
				{ _isEnabled = value; OnChangedEnable(); } }
	}

	/// <summary>
	/// Distance by which the main ray is extended past End along the Begin-to-End direction.
	/// </summary>
	[HideInInspector] public float endEffectOffset;

	private MeshRenderer mainMeshRenderer;
	public ParticleSystem particle;

	private float currentTimeLapse;
	private Vector3[] vertices;
	private Vector2[] uv;
	private int[] triangles;
	public PolygonCollider2D polygonCollider;

	private Vector3[] controlPointsLastPosition;
	private float[] controlPointsLastSize;
	private Mesh mainMesh;
	private Vector2 endPosition;
	private Vector2 bressenhamNewPoint;
	private Vector2 bressenhamAdaptPoint;


	[Header("Ray variables")]
	// Default rays
	/// <summary>
	/// The complexity of the ray
	/// </summary>
	public int definition = 30;
	/// <summary>
	/// The size of the main ray
	/// </summary>
	public float mainRaySize = 1;
	/// <summary>
	/// The size of the secondary rays
	/// </summary>
	public float secondaryRaysSize = 0.7f;
	/// <summary>
	/// The distance that the secondary ray is generated in relation to the main ray
	/// </summary>
	public float secondaryRaysDistance = 25;
	/// <summary>
	/// The lapse that the ray is recalculated
	/// </summary>
	public float refreshLapse = 20;
	/// <summary>
	/// The percent of the mesh that normally tha collider is generated
	/// </summary>
	public float colliderPercent = 1;

	// Secondary Rays    
	[Header("Secondary rays")]
	/// <summary>
	/// The meshFilter of the secondary rays
	/// </summary>
	public List<MeshFilter> secondaryLightnings = new List<MeshFilter>();
	List<MeshRenderer> secondaryLightningsRender = new List<MeshRenderer>();

	private float secondaryRaysVariance = 10;
	public int maxAperture = 50;
	public int minApperture = 30;
	/// <summary>
	/// Bound, in degrees, on the random turn at each step. It starts at maxAperture and shrinks per
	/// step, but never below minApperture.
	/// </summary>
	private int aperture = 50;

	private List<Vector3> estimatedPoints = new List<Vector3>();
	/// <summary>
	/// Alpha is zero, so fading to this colour makes the rays invisible.
	/// </summary>
	Color fadeColor = new Color(0.5f, 0, 0, 0);

	/// <summary>
	/// Outline buffer reused by every DrawLightningMesh call. Only the main ray copies it into the
	/// collider.
	/// </summary>
	private List<Vector2> polygon = new List<Vector2>();


	#region Start/Destroy
	private void Start()
	{

		polygonCollider = GetComponent<PolygonCollider2D>();
		// The secondary renderer list must be filled before DisableAllSecondaries and
		// OnChangedEnable iterate it. Supplied filters get their renderers looked up, otherwise
		// child objects are created.
		if (secondaryLightnings.Count == 0)
			InitializeSecondaryLightnings();
		else
			foreach (var secondaryLightning in secondaryLightnings)
				secondaryLightningsRender.Add(secondaryLightning.GetComponent<MeshRenderer>());

		DisableAllSecondaries();
		SetLayer();
		mainMesh = GetComponent<MeshFilter>().mesh;
		mainMeshRenderer = GetComponent<MeshRenderer>();
	}
	/// <summary>
	/// This uses mainMeshRenderer, which Start assigns, so it needs Start to have run first.
	/// </summary>
	void OnChangedEnable()
	{
		if (isEnabled==false)
		{
			changeRayColor = false;
			float RayFadeTime = 0.6f;
			if (polygonCollider)
				polygonCollider.enabled = false;
			if (particle)
				particle.Stop();

			// Meshes are cleared only after the main fade completes, so the bolt stays visible
			// while it fades out.
			mainMeshRenderer.material.DOColor(fadeColor, RayFadeTime).SetEase(Ease.OutBounce).OnComplete(() => ClearAllMeshes());
			foreach (var secondaryLightning in secondaryLightningsRender)
			{

				secondaryLightning.material.DOColor(fadeColor, RayFadeTime).SetEase(Ease.OutBounce);
			}
		}
		else
		{
			float turnOnTime = 0.8f;
			if (polygonCollider)
				polygonCollider.enabled = true;
			if (particle)
				particle.Play();

			

            mainMeshRenderer.material.DOColor(rayColor, turnOnTime);
            foreach (var secondaryLightning in secondaryLightningsRender)
            {
				// Gradient cycling resumes only when a secondary tween finishes, so the gradient
				// does not fight the fade-in.
				secondaryLightning.material.DOColor(rayColor, turnOnTime).OnComplete(() => changeRayColor = true);
            }
        }
	}


    private void ClearAllMeshes()
    {
		mainMesh.Clear();
        foreach (var secondaryLightning in secondaryLightnings)
        {
			if (secondaryLightning.mesh != null)
			{
				secondaryLightning.mesh.Clear();
			}
		}
	}

    private void InitializeSecondaryLightnings()
	{
		secondaryLightningsRender = new List<MeshRenderer>();
		// Creates definition + 1 children, one per point produced by DrawLightningMesh, because
		// CalculateMesh indexes secondaryLightnings by point index.
		for (int i = 0; i < definition + 1; i++)
		{
			GameObject go = new GameObject();
			go.name = "secondaryLightning_" + i;
			MeshFilter mesh = go.AddComponent<MeshFilter>();
			MeshRenderer render = go.AddComponent<MeshRenderer>();
			secondaryLightningsRender.Add(render);
			render.sortingLayerName = "Effects";
			secondaryLightnings.Add(mesh);
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			render.material = GetComponent<MeshRenderer>().material;
		}
	}

	public void SetLayer()
	{
		Renderer renderer = GetComponent<Renderer>();
		renderer.sortingLayerName = "Effects";
	}
	#endregion

	private void Update()
	{
		if (isEnabled == true)
		{
            if (Time.timeScale > 0 && isEnabled == true)
            {
				
				// The countdown is in frames, not seconds. With refreshLapse 20, the mesh is
				// rebuilt every 21 frames: it is set to 20, decremented to 19, and rebuilds once
				// it reaches -1.
				if (currentTimeLapse < 0)
				{
					CalculateMesh();
					currentTimeLapse = refreshLapse;
				}
				currentTimeLapse--;
                if (changeRayColor)
                {
					if (isGradient)
					{
						// The timer runs from gradientTime down below zero, so the gradient is
						// sampled from 1 toward 0 and then wraps back to 1.
						if (currentRayColorTime < 0)
						{
							currentRayColorTime = gradientTime;
						}

						rayColor = rayColorGradient.Evaluate(currentRayColorTime / gradientTime);

						mainMeshRenderer.material.color = rayColor;

						foreach (var secondaryLightning in secondaryLightningsRender)
						{

							secondaryLightning.material.color = rayColor;
						}

						currentRayColorTime -= Time.deltaTime;
					}
					
				}
				
            }
		}
	}




	[ContextMenu("Step")]
	private void CalculateMesh()
	{
		// Main ray
		endPosition = End.localPosition + (End.localPosition - Begin.localPosition).normalized * endEffectOffset;
		DrawLightningMesh(mainMesh, mainRaySize, Begin.localPosition, endPosition, definition, false, true);
		UpdateParticles();

		// Secondary Rays
		List<Vector3> _points = new List<Vector3>(estimatedPoints);
		for (int i = 0; i < _points.Count; i++)
		{
			// Endpoints never branch; each interior point has roughly a 10% chance of spawning a
			// secondary ray per refresh.
			if (i != 0 && i != _points.Count - 1 && UnityEngine.Random.Range(0f, 1f) > 0.9f)
			{
				Vector2 deltaV = (_points[i] - (i > 0 ? _points[i - 1] : Vector3.zero)).normalized;
				Vector2 secondaryRayEndPoint = _points[i];
				// The branch end goes secondaryRaysDistance forward or backward along the incoming
				// segment, then is jittered inside a circle of radius secondaryRaysVariance.
				secondaryRayEndPoint += (UnityEngine.Random.Range(0f, 1f) > 0.5f ? -1 : 1) * deltaV * secondaryRaysDistance + (UnityEngine.Random.insideUnitCircle * secondaryRaysVariance);
				DrawLightningMesh(secondaryLightnings[i].mesh, secondaryRaysSize, _points[i], secondaryRayEndPoint, 4, true);

			}
			else
			{
				// Clearing non-branching slots removes branches left over from the previous
				// refresh.
				secondaryLightnings[i].mesh.Clear();
			}
		}
	}

	public void Disable()
	{
		mainMesh.Clear();
		DisableAllSecondaries();
	}

	public void DisableAllSecondaries()
	{
		for (int i = 0; i < secondaryLightnings.Count; i++)
		{
			secondaryLightnings[i].mesh.Clear();
		}

	}

	private void UpdateParticles()
	{

	}

	private Mesh DrawLightningMesh(Mesh mesh, float size, Vector3 begin, Vector3 end, float definition, bool isDecrease = false, bool isMain = false)
	{
		polygon.Clear();
		aperture = maxAperture;
		// A new list is assigned rather than cleared, so the copy taken in CalculateMesh stays
		// intact.
		estimatedPoints = new List<Vector3>();
		estimatedPoints.Add(begin);

		float multi;
		for (int i = 0; i < definition; i++)
		{
			Vector3 currentPoint = estimatedPoints[estimatedPoints.Count - 1];
			Vector3 deltaEnd = (end - currentPoint);
			Vector3 direction = deltaEnd.normalized;

			// Keeps the magnitude of aperture at least minApperture whichever its sign.
			aperture = aperture >= 0 ? Mathf.Max(minApperture, aperture) : Mathf.Min(-minApperture, aperture);
			// Random.Range over ints excludes its maximum, hence the +1, which allows turns from
			// -aperture to +aperture inclusive.
			int angle = UnityEngine.Random.Range(-aperture, aperture + 1);
			float rotatedX = direction.x * GetCos(angle) - direction.y * GetSin(angle);
			direction.y = direction.x * GetSin(angle) + direction.y * GetCos(angle);
			direction.x = rotatedX;

			float minimumDistancePerPoint = 0;
			// The step length is random between 0 and twice the remaining distance divided by the
			// steps left. For example, 10 units left with 5 steps left allows up to 4.
			multi = UnityEngine.Random.Range(minimumDistancePerPoint, ((end - currentPoint).magnitude / ((float)definition - (float)i) * 2f));
			currentPoint += direction * multi;

			// The last step snaps exactly to end whatever the random walk produced.
			if (i == definition - 1)
				currentPoint = end;

			estimatedPoints.Add(currentPoint);
			// The aperture decays by 10% per step: 50, 45, 40, 36, 32, 28. From there the clamp
			// holds it at 30.
			aperture = (int)((float)aperture * 0.9f);
		}


		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<Vector3> normals = new List<Vector3>();
		List<int> triangles = new List<int>();

		float size_interpolated = size;
		Vector2 lastNormal = Vector2.zero;
		float t;

		for (int i = 0; i < estimatedPoints.Count; i++)
		{
			Vector2 point = (Vector2)estimatedPoints[i];
			// Neighbour indices wrap modulo the count; the first and last points get separate
			// direction rules below.
			Vector2 lastPoint = (Vector2)estimatedPoints[(i + estimatedPoints.Count - 1) % estimatedPoints.Count];
			Vector2 nextPoint = (Vector2)estimatedPoints[(i + 1) % estimatedPoints.Count];

			t = ((float)i - 1f) / (float)estimatedPoints.Count;
			// This width belongs to the previous point, because t uses i - 1. It sizes the quad's
			// trailing edge.
			size_interpolated = (isDecrease && i > 1) ? size * OutQuad(1f - t) : size;
			Vector3 bl = i > 0 ? (Vector3)(lastPoint - lastNormal * size_interpolated) : Vector3.zero;
			Vector3 br = i > 0 ? (Vector3)(lastPoint + lastNormal * size_interpolated) : Vector3.zero;

			Vector2 direction = Vector2.one;
			// Interior points use the vector between their two neighbours. The ends look two
			// points ahead or back instead.
			if (i != 0 && i != estimatedPoints.Count - 1)
			{
				direction = lastPoint - nextPoint;
			}
			else if (i == 0)
			{
				direction = point - (Vector2)estimatedPoints[(i + 2) % estimatedPoints.Count];
			}
			else
			{
				direction = (Vector2)estimatedPoints[(i - 2) % estimatedPoints.Count] - point;
			}


			t = ((float)i) / (float)estimatedPoints.Count;
			// Tapering applies only to secondary rays past their second point. The width becomes
			// size × (1 − t³). For example, t = 0.8 gives about 0.49 of size.
			size_interpolated = (isDecrease && i > 1) ? size * OutQuad(1f - t) : size;
			Vector2 normal;
			// Perpendicular to the local direction; the strip's edges lie size_interpolated to
			// each side of the point.
			normal = new Vector2(-direction.y, direction.x).normalized;
			lastNormal = normal;

			Vector3 tl = point - normal * size_interpolated;
			Vector3 tr = point + normal * size_interpolated;

			// The left edge is appended and the right edge prepended, so the list walks one side
			// forward and the other back as a closed outline. colliderPercent scales its width
			// about the centre line.
			polygon.Add(((Vector2)tl - point) * colliderPercent + point);
			polygon.Insert(0, ((Vector2)tr - point) * colliderPercent + point);
			if (i > 0)
			{
				// Inside AddQuad the arguments map to vertices in the order current left, current
				// right, previous right, previous left, forming two triangles.
				AddQuad(bl, tl, br, tr, vertices, normals, uv, triangles);
			}
		}

		// Indices are emptied before the vertices are replaced, so existing triangles never
		// reference vertices beyond a shorter new array.
		mesh.triangles = new int[0];
		mesh.vertices = vertices.ToArray();
		mesh.MarkDynamic();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles.ToArray();



		if (polygonCollider)
		{
			if (isMain)
				polygonCollider.points = polygon.ToArray();
		}

		return mesh;
	}

	private void CreateSectionDiscrete(Vector3 point_1a, Vector3 point_1b, Vector3 point_2a, Vector3 point_2b, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
	{
		point_1a.x = Mathf.Round(point_1a.x); point_1a.y = Mathf.Round(point_1a.y);
		point_1b.x = Mathf.Round(point_1b.x); point_1b.y = Mathf.Round(point_1b.y);
		point_2a.x = Mathf.Round(point_2a.x); point_2a.y = Mathf.Round(point_2a.y);
		point_2b.x = Mathf.Round(point_2b.x); point_2b.y = Mathf.Round(point_2b.y);

		Bressenham(ref sectionA, (int)point_1a.x, (int)point_1a.y, (int)point_2a.x, (int)point_2a.y);
		Bressenham(ref sectionB, (int)point_1b.x, (int)point_1b.y, (int)point_2b.x, (int)point_2b.y);

		if (sectionA[0] != (Vector2)point_1a)
			sectionA.Reverse();
		if (sectionB[0] != (Vector2)point_1b)
			sectionB.Reverse();

		int countA = sectionA.Count >= sectionB.Count ? (sectionA.Count / sectionB.Count) + 1 : 1;
		int countB = sectionB.Count >= sectionA.Count ? (sectionB.Count / sectionA.Count) + 1 : 1;
		bool control = countA > countB;
		int currentA = 0, currentB = 0;
		while (currentA < sectionA.Count - 1 || currentB < sectionB.Count - 1)
		{
			if (control)
			{
				if (currentA < sectionA.Count - 1)
				{
					AddTri(sectionA[currentA++], sectionA[currentA], sectionB[currentB], v, n, uv, e);
				}
			}
			else
			{
				if (currentB < sectionB.Count - 1)
				{
					AddTri(sectionB[currentB++], sectionB[currentB], sectionA[currentA], v, n, uv, e);
				}
			}
			control = !control;
		}
	}
	private void AddQuad(Vector3 tl, Vector3 bl, Vector3 tr, Vector3 br, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
	{
		v.Add(bl);
		v.Add(br);
		v.Add(tr);
		v.Add(tl);

		n.Add(Vector3.back);
		n.Add(Vector3.back);
		n.Add(Vector3.back);
		n.Add(Vector3.back);

		uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0));
		uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(0, 1));

		int i = v.Count - 4;

		e.Add(i);
		e.Add(1 + i);
		e.Add(2 + i);
		e.Add(i);
		e.Add(2 + i);
		e.Add(3 + i);
	}

	private void AddTri(Vector3 tl, Vector3 bl, Vector3 tr, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
	{
		v.Add(bl);
		v.Add(tr);
		v.Add(tl);

		n.Add(Vector3.back);
		n.Add(Vector3.back);
		n.Add(Vector3.back);


		uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0));
		uv.Add(new Vector2(1, 1));


		int i = v.Count - 3;

		e.Add(i);
		e.Add(1 + i);
		e.Add(2 + i);
	}

	#region Auxiliar methods
	private float GetSin(int angle)
	{
		return Mathf.Sin(angle * Mathf.Deg2Rad);
	}
	private float GetCos(int angle)
	{
		return Mathf.Cos(angle * Mathf.Deg2Rad);
	}

	private float OutQuad(float t)
	{
		return 1f - Mathf.Pow(1f - t, 3);
	}

	#endregion




	#region Bressenham
	List<Vector2> sectionA = new List<Vector2>();
	List<Vector2> sectionB = new List<Vector2>();
	/// <summary>
	/// Rasterises a line with Bresenham's algorithm, swapping axes for steep lines and endpoints
	/// for leftward ones. The output may therefore start at either endpoint.
	/// </summary>
	public void Bressenham(ref List<Vector2> points, int x0, int y0, int x1, int y1)
	{
		points.Clear();
		bool steep = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);
		int temp;
		if (steep)
		{
			temp = x0;
			x0 = y0;
			y0 = temp;
			temp = x1;
			x1 = y1;
			y1 = temp;
		}

		if (x0 > x1)
		{
			temp = x0;
			x0 = x1;
			x1 = temp;
			temp = y0;
			y0 = y1;
			y1 = temp;
		}

		int deltaX = x1 - x0;
		int deltaY = Mathf.Abs(y1 - y0);
		int error = deltaX / 2;
		int yStep = y0 < y1 ? 1 : -1;

		int yMod = y0;
		for (int x = x0; x <= x1; x++)
		{
			bressenhamNewPoint.x = (steep ? yMod : x);
			bressenhamNewPoint.y = (steep ? x : yMod);

			// Wherever x and y both change, a corner point is inserted so the path has no diagonal
			// steps. For example, (0,0) to (2,1) yields (0,0), (1,0), (1,1), (2,1).
			if (points.Count > 0)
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

			error -= deltaY;
			// The error starts at deltaX / 2 and loses deltaY per column. Each time it goes
			// negative, y steps once and deltaX is added back.
			if (error < 0)
			{
				yMod += yStep;
				error += deltaX;
			}
		}
	}

	#endregion



}
