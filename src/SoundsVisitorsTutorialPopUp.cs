/*
 * Plays the same visitor talk cues as the visitors' sound component, at full volume with an
 * optional delay, for the tutorial pop-up.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsVisitorsTutorialPopUp : MonoBehaviour
{
    public void PlayTalkTooCheap(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_too_cheap", 1f, null, delay);
    }

    public void PlayTalkCheap(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_cheap", 1f, null, delay);
    }

    public void PlayTalkExpensive(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_expensive", 1f, null, delay);
    }

    /// <summary>
    /// Plays the expensive group, the same one PlayTalkExpensive uses.
    /// </summary>
    public void PlayTalkTooExpensive(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_expensive", 1f, null, delay);
    }
    
    public void PlayTalkIgnore(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_ignore", 1f, null, delay);
    }

    /// <summary>
    /// The group names are crossed here: PlayWarning plays the tutorial exclamation group, while
    /// PlayWarningTutorial plays the visitor warning group.
    /// </summary>
    public void PlayWarning(float delay = 0)
    {
        MasterAudio.PlaySound("will_exclamation_tutorial", 1f, null, delay);
    }

    public void PlayWarningTutorial(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_warning", 1f, null, delay);
    }
}
