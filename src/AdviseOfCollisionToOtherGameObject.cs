using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Holds a target object; the trigger-enter handler does nothing with the collision.
/// </summary>
public class AdviseOfCollisionToOtherGameObject : MonoBehaviour
{
    public GameObject gameObjectToAdvise;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
    }
}
