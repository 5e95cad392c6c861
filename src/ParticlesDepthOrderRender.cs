/*
 * Sets the sorting order of the ParticleSystemRenderer on this GameObject so that objects lower on
 * screen draw in front. With no overSprite, Update recomputes the order every frame from the world
 * y position, or uses forcedOrderValue instead. With an overSprite, Update leaves the order alone,
 * and OnFatherDepthChanged places the particles just above whatever order that sprite reports.
 * Start must run first, because it fetches the renderer that every write uses. Each new order is
 * passed on through OnDepthChanged.
 */
using UnityEngine;

public class ParticlesDepthOrderRender : MonoBehaviour {

    public static int baseOrderValue = 15000;    
    [HideInInspector]
    public int sortingOrder;


    public int offset;

    ParticleSystemRenderer particles;

    public SpriteDepthOrderRender overSprite;
    public int overOffset;

    public bool forceOrderValue;
    public int forcedOrderValue = 5000;

    public int SortingOrder { get { return particles.sortingOrder; } }

    event System.Action<int> OnDepthChanged;

    // Use this for initialization
    public void Start () 
    {
        particles = gameObject.GetComponent<ParticleSystemRenderer>();
        if (overSprite != null)
            SetOver(overSprite);
	}

    [ContextMenu("SetOver")]
    public void SetOver(SpriteDepthOrderRender other)
    {
        // Unsubscribe from the previous sprite first, so it no longer drives this renderer's order
        // after the switch.
        if (overSprite != null)
            overSprite.OnDepthChanged -= OnFatherDepthChanged;

        overSprite = other;

        if (overSprite != null)
            overSprite.OnDepthChanged += OnFatherDepthChanged;
    }

    void OnFatherDepthChanged(int obj)
    {
        // Skips events that arrive before Start has fetched the renderer.
        if (particles != null)
        {
            // Example: if the sprite reports 100 and overOffset is 0, the particles get 101, one
            // step above the sprite.
            particles.sortingOrder = obj + 1 + overOffset;
            if (OnDepthChanged != null)
                OnDepthChanged(particles.sortingOrder);
        }
    }

	public void Update ()
    {
        // The (object) cast checks the plain reference and skips Unity's overloaded null test, so
        // a destroyed sprite that is still referenced still stops this per-frame update.
        if ((object)overSprite == null)
        {
            if (!forceOrderValue)
            {
                // Example: baseOrderValue 15000, y 2.35 and offset 0 give (int)23.5 = 23, so the
                // order is 14977. A higher y gives a lower order, and the cast truncates toward
                // zero.
                sortingOrder = baseOrderValue + (int)((gameObject.transform.position.y + offset) * 10) * -1; 
                particles.sortingOrder = sortingOrder;
            }
            else
                particles.sortingOrder = forcedOrderValue;

            if (OnDepthChanged != null)
                OnDepthChanged(particles.sortingOrder);
        }
	}

    public void OnDrawGizmosSelected()
    {
        // The cube marks the height that the order is computed from, which is the position raised
        // by offset.
        Gizmos.DrawCube(gameObject.transform.position + Vector3.up * offset, Vector3.one);
    }
}
