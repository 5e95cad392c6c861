/*
 * Forwards 2D trigger and collision contacts with objects tagged "Player" to UnityEvents assigned
 * in the inspector; it ignores all other tags.
 */
using UnityEngine;
using UnityEngine.Events;

public class AdviseOfCollisionWithPlayer : MonoBehaviour {

    public UnityEvent onTriggerEnter2D;
    public UnityEvent onCollisionEnter2D;
    // Use this for initialization
    void Start () {
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
            onTriggerEnter2D.Invoke();    
        }
    }

    /// <summary>
    /// For collisions the tag is read from the other GameObject, because Collision2D carries no tag
    /// of its own.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            onCollisionEnter2D.Invoke();
        }
    }
}
