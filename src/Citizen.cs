using UnityEngine;

/// <summary>
/// A townsperson the hero can talk to through its ActionTrigger. canTalk is shared by every
/// citizen; closing a citizen dialog sets it again.
/// </summary>
public class Citizen : MonoBehaviour
{
    public static bool canTalk = true;

    private ActionTrigger _actionTrigger;

    public ActionTrigger ActionTrigger
    {
        get
        {
            if (!_actionTrigger)
            {
                _actionTrigger = GetComponentInChildren<ActionTrigger>(true);
            }
            return _actionTrigger;
        }
    }
}
