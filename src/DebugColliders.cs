/*
 * Draws 2D collider outlines as debug lines while verbose is on. Update rescans the scene for
 * Collider2D components on a timer. OnPostRender then draws each collider with immediate-mode GL
 * lines in world space. Polygon colliders are drawn along their paths, and all other colliders as
 * their bounding boxes, coloured by tag. Unity calls OnPostRender only on scripts attached to a
 * camera, so drawing depends on this component sitting on one.
 */
using UnityEngine;

public class DebugColliders : MonoBehaviour
{
	public static DebugColliders instance;

	public bool verbose = false;
	private float refreshRate = 0.1f;
	public Material mat;

	float time;
	Collider2D[] colliders;
	
	//Called when the script instance is being loaded
	void Awake()
	{
		// The first instance wins; any later copy destroys its whole GameObject, not just this
		// component.
		if (instance == null) //Check if instance already exists
		{
			instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	void Update()
	{
		if (verbose)
		{
			time += Time.deltaTime;
			// Rescans at most every 0.1 s because FindObjectsOfType walks all loaded objects.
			// Colliders created in between show up only after the next scan.
			if (time > refreshRate)
			{
				colliders = FindObjectsOfType<Collider2D>();
				time = 0;
			}
		}
	}

	public void OnPostRender()
	{
		if (verbose)
		{
			if (colliders != null)// In case you call this function before initialized
			{
				if (!mat)
				{
					Debug.LogError("Please Assign a material on the inspector");
					return;
				}
				GL.PushMatrix();
				GL.LoadIdentity();
				// The modelview is reset and then set to the main camera's view matrix, so the
				// vertices below can be given in world coordinates.
				GL.MultMatrix(Camera.main.worldToCameraMatrix);

				mat.SetPass(0);
				for (int i = 0; i < colliders.Length; i++)
				{
					if (colliders[i] is PolygonCollider2D)
					{
						PolygonCollider2D poly = (PolygonCollider2D)colliders[i];
						// GL.LINES consumes vertex pairs, so every vertex after the first is
						// emitted twice and path[0] is appended to close the loop. For example, a
						// three-point path becomes p0,p1,p1,p2,p2,p0, which gives three segments.
						// Paths are offset by position only, without rotation or scale.
						for (int j = 0; j < poly.pathCount; j++)
						{
							GL.Begin(GL.LINES);
							GL.Color(new Color(1f, 1f, 1.0f, 0.5F));
							Vector2[] path = poly.GetPath(j);
							for (int k = 0; k < path.Length; k++)
							{
								GL.Vertex(poly.transform.position + (Vector3)path[k]);
								if (k != 0)
									GL.Vertex((Vector2)poly.transform.position + path[k]);
							}
							GL.Vertex((Vector2)poly.transform.position + path[0]);
							GL.End();
						}
						continue;
					}
					GL.Begin(GL.LINES);
					// Enemies and enemy projectiles are drawn red, player projectiles and weapon
					// tags blue, and a Player on the Intangible layer green. Everything else is
					// translucent white.
					if(colliders[i].gameObject.tag != null)
					{
						switch(colliders[i].gameObject.tag)
						{
							case "SoftEnemy":
								GL.Color(new Color(1f, 0f, 0f, 1f));
								break;
							case "HardEnemy":
								GL.Color(new Color(1f, 0f, 0f, 1f));
								break;
							case "EnemyProjectile":
								GL.Color(new Color(1f, 0.0f, 0.0f, 1f));
								break;
							case "Player":
								if(colliders[i].gameObject.layer == LayerMask.NameToLayer("Intangible"))
								{
									GL.Color(new Color(0f, 1f, 0f, 1f));
								}
								else
								{
									GL.Color(new Color(1f, 1f, 1.0f, 0.5F));
								}
								break;
							case "PlayerProjectile":
								GL.Color(new Color(0f, 0f, 1f, 1f));
								break;
							case "BigSword":
								GL.Color(new Color(0f, 0f, 1f, 1f));
								break; 
							case "Bow":
								GL.Color(new Color(0f, 0f, 1f, 1f));
								break; 
							case "Gloves":
								GL.Color(new Color(0f, 0f, 1f, 1f));
								break; 
							case "SortSword":
								GL.Color(new Color(0f, 0f, 1f, 1f));
								break; 
							case "Spear":
								GL.Color(new Color(0f, 0f, 1f, 1f));
								break;
							default:
								GL.Color(new Color(1f, 1f, 1.0f, 0.5F));
								break;
						}
					}
					else
					{
						GL.Color(new Color(1f, 1f, 1.0f, 0.5F));
					}


					// Four vertex pairs trace the bounds rectangle: min, then (max.x, min.y), then
					// max, then (min.x, max.y), and back to min.
					GL.Vertex(colliders[i].bounds.min);
					GL.Vertex(colliders[i].bounds.min + Vector3.right * colliders[i].bounds.size.x);

					GL.Vertex(colliders[i].bounds.min + Vector3.right * colliders[i].bounds.size.x);
					GL.Vertex(colliders[i].bounds.max);

					GL.Vertex(colliders[i].bounds.max);
					GL.Vertex(colliders[i].bounds.min + Vector3.up * colliders[i].bounds.size.y);

					GL.Vertex(colliders[i].bounds.min + Vector3.up * colliders[i].bounds.size.y);
					GL.Vertex(colliders[i].bounds.min);
					GL.End();
				}
				GL.PopMatrix();

			}
		}

	}
}
