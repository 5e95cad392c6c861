/*
 * Serializable target-and-method pair that, only in play mode, calls the named method on the
 * target's GameObject through SendMessage, passing the sender and tolerating a missing receiver.
 */
using UnityEngine;
using UnityEngine.Events;

namespace I2.Loc
{
    [System.Serializable]
    public class EventCallback
    {
        public MonoBehaviour Target;
        public string MethodName = string.Empty;

        public void Execute(Object Sender = null)
        {
            if (HasCallback() && Application.isPlaying)
                Target.gameObject.SendMessage(MethodName, Sender, SendMessageOptions.DontRequireReceiver);
        }

        public bool HasCallback()
        {
            return Target != null && !string.IsNullOrEmpty(MethodName);
        }
    }

}
