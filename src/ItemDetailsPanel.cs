/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class ItemDetailsPanel : MonoBehaviour {
    void Start() {

    }

    void Update() {

    }
}
