// Stand-in for Unity Standard Assets' UnityStandardAssets.Utility.FollowTarget: keeps its object
// at the target's position plus an offset, each LateUpdate through the overridable Move.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class FollowTarget : MonoBehaviour
    {
        public Transform target;
        public Vector3 offset = new Vector3(0f, 7.5f, 0f);

        void LateUpdate()
        {
            Move();
        }

        public virtual void Move()
        {
            if (target != null)
                transform.position = target.position + offset;
        }
    }
}
