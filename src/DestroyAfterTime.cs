/*
 * Destroys its GameObject after killTime seconds, with zero meaning never, or at once through
 * DestroyGameObject.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour {
    public float killTime;

    void Start() {
        if (killTime != 0) Destroy(gameObject, killTime);
    }

    public void DestroyGameObject() {
        Destroy(gameObject);
    }
}
