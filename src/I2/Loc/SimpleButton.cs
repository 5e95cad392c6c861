/*
 * When a mouse press on this collider ends, sends OnClick to this GameObject's components.
 */
using UnityEngine;

namespace I2.Loc
{
    public class SimpleButton : MonoBehaviour
    {
        public void OnMouseUp()
        {
            gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
    }
}
