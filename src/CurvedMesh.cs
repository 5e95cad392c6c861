/*
 * Builds a flat ribbon mesh along a chain of cubic Bézier segments and keeps a PolygonCollider2D
 * outline matching it. Even control points are anchors, and odd ones are offsets from the
 * preceding anchor. The first anchor's outgoing handle is anchor plus offset; each later anchor
 * uses anchor plus offset as its incoming handle and anchor minus offset as its outgoing one, so
 * joins stay smooth. Update rebuilds through DrawBezier only when a control point moved or,
 * without curves, rescaled. DrawBezier samples the curve, gives each sample a half-width, and
 * emits quads between neighbouring samples.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurvedMesh : MonoBehaviour {

	/// <summary>
	/// Needs an even count of at least four. There are (Length − 2) / 2 segments, so six points
	/// give two segments over anchors 0, 2 and 4.
	/// </summary>
	public Transform[] controlPoints;
	private Vector3[] vertices;
	private Vector2[] uv;
	private int[] triangles;
	private Vector3[] controlPointsLastPosition;
	private float[] controlPointsLastSize;
	private Material material;
	private Mesh mesh;

	public float size = 5;

	public int     definition   = 5;
	public bool sectionUVs = true;

	    [Range(0f,1f)]
		public float shapeFactor;
		public AnimationCurve shape;
		public AnimationCurve alterNateShape;
		public bool useCurves;
		public bool usesHole;
		public Transform HoleTransform;
		public float holeRadius;
		public List<float> curveSomething;
		public PolygonCollider2D polygonCollider;
		List<Vector2> colliderPoints = new List<Vector2>();


			List<Vector3> bezierEstimationPoints = new List<Vector3>();
			
	/// <summary>
	/// The mesh must be fetched before DrawBezier runs. The change-tracking arrays are zero after
	/// this first build, so the first Update normally rebuilds; that is also when the collider,
	/// fetched last here, first gets its points.
	/// </summary>
	void Start(){
		mesh = GetComponent<MeshFilter> ().mesh;
		DrawBezier ();
		controlPointsLastPosition = new Vector3[controlPoints.Length];
		controlPointsLastSize = new float[controlPoints.Length];
		material = GetComponent<MeshRenderer> ().material;
		SetLayer ();
		polygonCollider = GetComponent<PolygonCollider2D>();
	}
	public string sortingLayerName = "UpperDefault";
		public void SetLayer(){
			Renderer r = GetComponent<Renderer>();
				 r.sortingLayerName= sortingLayerName;
			}

	void Update(){
		bool updateMeshMode = false;
		for (int i = 0; i < controlPoints.Length; i++) {
			if (controlPointsLastPosition [i] != controlPoints [i].position) {
				updateMeshMode = true;
			}
			controlPointsLastPosition [i] = controlPoints[i].position;
			// Scale is compared only without curves, because only then do widths come from the
			// anchors' x scale.
			if(!useCurves){
				if (controlPointsLastSize [i] != controlPoints [i].localScale.x) {
					updateMeshMode = true;
				}
			}
				controlPointsLastSize [i] = controlPoints[i].localScale.x;
		}
			// Sent every frame, whether or not anything moved; .material is a per-renderer
			// instance, so other renderers are unaffected.
			if(usesHole && HoleTransform != null){
				material.SetFloat("_HoleRadius", holeRadius);
				material.SetVector("_Hole", HoleTransform.position);
			}
		if(updateMeshMode){
			DrawBezier();
			polygonCollider.points = colliderPoints.ToArray();
		}
	}

	private Mesh DrawBezier(){
	
			bezierEstimationPoints = new List<Vector3>();
			// This local list shadows the public curveSomething field, which this method leaves
			// unchanged.
			List<float> curveSomething = new List<float>();
		// Samples per segment are definition divided by half the point count, floored: definition
		// 20 with six points gives 6 per segment, 12 in all. Sampling stops short of t2 = 1, so
		// the final anchor is never a sample.
		int curveDefinition = (int)Mathf.Floor(definition/(controlPoints.Length/2f));
	
		float flatDistance = 0.2f;
		Vector3 handle = controlPoints[1].localPosition + controlPoints[0].localPosition;
		int segment = 0;
		for(int j = 0; j < controlPoints.Length-2; j+=2){
				if(useCurves){
			for (int i = 0; i < curveDefinition; i++) {
					// t runs over the whole chain for the shape curves: with 6 samples per
					// segment, sample 3 of segment 1 gives 9 / 12 = 0.75.
					float t = (i + segment * curveDefinition) / (float) (curveDefinition * ((controlPoints.Length - 2) / 2f));
					float t2 = (float) i/ (float) curveDefinition;

				Vector3 point = CalculateBezierPoint(t2, controlPoints[j].localPosition
													, handle
													, controlPoints[j+3].localPosition + controlPoints[j+2].localPosition, controlPoints[j+2].localPosition);
				
					bezierEstimationPoints.Add(point);
					curveSomething.Add((1f - shapeFactor) * shape.Evaluate(t) + shapeFactor * alterNateShape.Evaluate(t));
				}
				} else {
					for(int i = 0; i < curveDefinition; i++){
						float t2 = (float) i/ (float) curveDefinition;

						Vector3 point = CalculateBezierPoint(t2, controlPoints[j].localPosition
											, handle
											, controlPoints[j+3].localPosition + controlPoints[j+2].localPosition, controlPoints[j+2].localPosition);
						
						bezierEstimationPoints.Add(point);
							// Width is interpolated between the segment's anchor scales. The first
							// 20% of the first segment ramps up from zero, and the last 20% of the
							// final segment ramps down. With scales 1 and 2 and 10 samples, sample
							// 1 gets 1.2 × 0.5 = 0.6 and sample 2 the plain 1.2. With four points,
							// only the start taper applies.
							if(j == 0 || j == controlPoints.Length-4){
								if(j == 0){
								if(i < curveDefinition*flatDistance){
									// Flat Section
										curveSomething.Add((controlPoints[j].localScale.x*(1-flatDistance) + controlPoints[j+2].localScale.x*(flatDistance))* t2/flatDistance ); 
								} else{
										curveSomething.Add((controlPoints[j].localScale.x*(1-t2) + controlPoints[j+2].localScale.x*(t2))); 
								}
							} else {
								if(i > curveDefinition*(1-flatDistance)){
									// Flat Section
									curveSomething.Add((controlPoints[j].localScale.x*(flatDistance) + controlPoints[j+2].localScale.x*(1 - flatDistance))* (1-t2)/flatDistance ); 
								} else{
										curveSomething.Add(( controlPoints[j].localScale.x*(1-t2) + controlPoints[j+2].localScale.x*(t2))); 
								}
							}
							} else {
								curveSomething.Add((controlPoints[j].localScale.x*(1-t2) + controlPoints[j+2].localScale.x*(t2))); 
							}
					}

				}

			// Mirrors the offset for the next segment's first handle, keeping the tangent
			// continuous across the shared anchor.
			handle = -controlPoints[j + 3].localPosition + controlPoints[j + 2].localPosition;
			segment++;
		}
	

		List<Vector3> v = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
			List<Vector3> n = new List<Vector3>();
		List<int> e = new List<int>();
		colliderPoints.Clear();
		Vector2 lastRight = Vector2.zero;

		for(int j = 0; j < bezierEstimationPoints.Count; j+=1)
		{
			Vector2 point1 = (Vector2)bezierEstimationPoints[j];
			Vector2 point0 = (Vector2)bezierEstimationPoints[(j+bezierEstimationPoints.Count-1)%bezierEstimationPoints.Count];
			Vector2 point2 = (Vector2)bezierEstimationPoints[(j+1) % bezierEstimationPoints.Count];
			Vector3 lastTl = j == 0 ? Vector3.zero : (Vector3)(point0 - lastRight* curveSomething[j-1]);
			Vector3 lastTr = j == 0 ? Vector3.zero : (Vector3)(point0 + lastRight* curveSomething[j-1]);



			Vector2 forward =  Vector2.one;
			// Direction comes from the two neighbours, or at the ends from the sample two steps
			// inward. Its perpendicular gives the side vector.
			if(j != 0 && j != (bezierEstimationPoints.Count -1)){
				forward = point0-point2;
			} else {
				if(j == 0){
					forward = (point1-(Vector2)bezierEstimationPoints[(j+2)%bezierEstimationPoints.Count]);
				}else {
					forward = ((Vector2)(bezierEstimationPoints[(j-2)%bezierEstimationPoints.Count])-point1);
				}
			}
			Vector2 tangent = new Vector2(-forward.y, forward.x );
			
			// Without curves, the unit side vector is scaled by size, so the full width is 2 ×
			// size × the interpolated scale. With curves, the curve value alone is the half-width.
			Vector2 right = tangent.normalized * (useCurves ? 1f : size);
			lastRight = right;
			
			Vector3 tl = (Vector3)(point1 - right * curveSomething[j]);
			Vector3 tr = (Vector3)(point1 + right * curveSomething[j]);

			// Right edges are appended and left edges prepended, so the collider path runs back
			// down the left side and up the right as one closed outline.
			colliderPoints.Add(tr);
			colliderPoints.Insert(0, tl);

			// A quad joins each sample to the previous one, so n samples give n − 1 quads.
			if(j > 0)
				AddQuad(lastTl, lastTr, tl, tr, v, n, uv, e);
		}
		
		
		
		mesh.vertices = v.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = e.ToArray();
		mesh.MarkDynamic();
		mesh.RecalculateBounds();

		return mesh;
	}

	/// <summary>
	/// Rounds the four corners to whole units, rasterizes both edges and orients each from its
	/// first corner. It then alternately steps along each line, adding a triangle back to the
	/// current point on the other line.
	/// </summary>
	void CreateSectionDiscrete(Vector3 point_1a, Vector3 point_1b, Vector3 point_2a, Vector3 point_2b, List<Vector3> v, List<Vector3> n, List<Vector2>uv, List<int> e){
		point_1a = new Vector2(Mathf.Round(point_1a.x) , Mathf.Round(point_1a.y));
		point_1b = new Vector2(Mathf.Round(point_1b.x) , Mathf.Round(point_1b.y));
		point_2a = new Vector2(Mathf.Round(point_2a.x) , Mathf.Round(point_2a.y));
		point_2b = new Vector2(Mathf.Round(point_2b.x) , Mathf.Round(point_2b.y));



		List<Vector2> pointsA = Bressenham((int)point_1a.x, (int)point_1a.y, (int)point_2a.x,(int)point_2a.y);
		List<Vector2> pointsB = Bressenham((int)point_1b.x, (int)point_1b.y, (int)point_2b.x,(int)point_2b.y);
	
		if(pointsA[0] != (Vector2)point_1a){
			pointsA.Reverse();
		}
		if(pointsB[0] != (Vector2)point_1b){
			pointsB.Reverse();
		}

		int r1 = pointsA.Count >= pointsB.Count ? (pointsA.Count / pointsB.Count) +1 : 1;
		int r2 = pointsB.Count >= pointsA.Count ? (pointsB.Count / pointsA.Count) +1 : 1;


		// The longer line steps first; on a tie, line B does.
		bool dir = r1 > r2;
		int inda = 0;
		int indb = 0;
		while(inda < pointsA.Count-1 | indb < pointsB.Count-1){


			if(dir){
				if(inda < pointsA.Count -1)
					AddTri(pointsA[inda++], pointsA[inda], pointsB[indb], v, n, uv, e);
			} else {
				if(indb < pointsB.Count -1)
					AddTri(pointsB[indb++], pointsB[indb], pointsA[inda], v, n, uv, e);
			}

				dir = !dir;
		}
	}



	void AddQuad(Vector3 tl, Vector3 bl, Vector3 tr, Vector3 br, List<Vector3> v, List<Vector3> n, List<Vector2>uv, List<int> e){
		v.Add(bl);
		v.Add(br);
		v.Add(tr);
		v.Add(tl);

		n.Add(Vector3.back);
		n.Add(Vector3.back);
		n.Add(Vector3.back);
		n.Add(Vector3.back);


		// With sectionUVs, each quad spans u 0 to 1. Otherwise u follows the quad count over the
		// sample count; with 12 samples, for example, the first quad spans 2/12 to 3/12.
		float u1 = sectionUVs ? 0 : ((float)v.Count / 4f + 1) / bezierEstimationPoints.Count; 
		float u2 = sectionUVs ? 1 : ((float)v.Count / 4f + 2) / bezierEstimationPoints.Count; 

		uv.Add( new Vector2(u1, 0));
		uv.Add( new Vector2(u2, 0));
		uv.Add( new Vector2(u2, 1));
		uv.Add( new Vector2(u1, 1));

		int p = v.Count -4;

		e.Add(p+0);
		e.Add(1+p);
		e.Add(2+p);

		e.Add(p+0);
		e.Add(2+p);
		e.Add(3+p);
	}

	void AddTri(Vector3 tl, Vector3 bl, Vector3 tr, List<Vector3> v, List<Vector3> n, List<Vector2>uv, List<int> e){
		v.Add(bl);
		v.Add(tr);
		v.Add(tl);
		
		n.Add(Vector3.back);
		n.Add(Vector3.back);
		n.Add(Vector3.back);

		uv.Add( new Vector2(0, 0));
		float u1 =  sectionUVs ? 1 : (float)v.Count / 3f / definition; 
		uv.Add( new Vector2(u1, 0));
		uv.Add( new Vector2(u1, 1));

		int p = v.Count -3;

		e.Add(p+0);
		e.Add(1+p);
		e.Add(2+p);

	}


  /// <summary>
  /// Steep lines are walked along y, and the endpoints may be swapped, so output can run from
  /// either end. Where x and y both change, a corner point is inserted: (0,0) to (2,1) gives (0,0),
  /// (1,0), (1,1), (2,1).
  /// </summary>
  public List<Vector2> Bressenham (int x0, int y0, int x1, int y1)
  {
      List<Vector2> v = new List<Vector2>();
       bool steep = Mathf.Abs (y1 - y0) > Mathf.Abs (x1 - x0);
       if (steep) {
          int t;
          t = x0; // swap x0 and y0
          x0 = y0;
          y0 = t;
          t = x1; // swap x1 and y1
          x1 = y1;
          y1 = t;
     }
     if (x0 > x1) {
        int t;
        t = x0; // swap x0 and x1
        x0 = x1;
        x1 = t;
        t = y0; // swap y0 and y1
        y0 = y1;
        y1 = t;
     }
    int dx = x1 - x0;
    int dy = Mathf.Abs (y1 - y0);
    int error = dx / 2;
    int ystep = (y0 < y1) ? 1 : -1;
    int y = y0;
    for (int x = x0; x <= x1; x++) {
      Vector2 point = (steep ? new Vector2 (y, x) : new Vector2 (x, y));
    if (v.Count > 0){
		  if(point.x != v[v.Count-1].x){
			  if(point.y != v[v.Count-1].y){
				v.Add(new Vector2(v[v.Count-1].x,  point.y  ));
			  }
		  }
    }

		v.Add(point);
      error -= dy;
      if (error < 0) {
        y += ystep;
        error += dx;
      }
    }
		return v;
  }


    /// <summary>
    /// Cubic Bernstein form: t = 0 returns p0 and t = 1 returns p3.
    /// </summary>
    private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1,
                                           Vector3 p2, Vector3 p3){
	    float u  = 1 - t;
	    float tt = t * t;
	    float uu = u * u;
	    float uuu= uu * u;
	    float ttt= tt * t;
	    
	    Vector3 result = uuu * p0;
	    result += 3 * uu * t * p1;
	    result += 3 * u  * tt * p2;
	    result += ttt * p3;
        return result;
	}
	    

}
