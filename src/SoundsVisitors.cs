/*
 * Plays the visitor talk sounds through MasterAudio at full volume. Each method takes an optional
 * delay that is passed straight on to PlaySound.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsVisitors : MonoBehaviour
{
    PlaySoundResult res;

    /// <summary>
    /// The default delay of 0 starts the sound at once.
    /// </summary>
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
    /// Plays the same expensive group as PlayTalkExpensive.
    /// </summary>
    public void PlayTalkTooExpensive(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_expensive", 1f, null, delay);
    }
    
    public void PlayTalkIgnore(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_ignore", 1f, null, delay);
    }

    public void PlayWarning(float delay = 0)
    {
        MasterAudio.PlaySound("visitor_talk_warning", 1f, null, delay);
    }
}
