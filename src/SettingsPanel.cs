/*
 * Each toggleVisible call flips the Animator's "isShown" bool, so transitions keyed to that bool
 * play.
 */
using UnityEngine;

public class SettingsPanel : MonoBehaviour
{
    public Animator myAnimator;

    public void toggleVisible()
    {
        if (myAnimator.GetBool("isShown"))
        {
            myAnimator.SetBool("isShown", false);
        } else
        {
            myAnimator.SetBool("isShown", true);
        }

    }
}
