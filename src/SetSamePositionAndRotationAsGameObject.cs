using UnityEngine;

public class SetSamePositionAndRotationAsGameObject : MonoBehaviour
{

    public Transform referenceToFollowPosition;

    // Use this for initialization
    void Start()
    {
    }


    // Update is called once per frame
    void Update()
    {
        // Copies world rotation and position every frame, so referenceToFollowPosition must be
        // assigned.
        transform.rotation = referenceToFollowPosition.rotation;
        transform.position = referenceToFollowPosition.position;

    }
}
