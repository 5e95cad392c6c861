/*
 * Plays the tree shake sound through MasterAudio when PlayTreeShakeSound is called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundTreeShake : MonoBehaviour
{

	public void PlayTreeShakeSound()
    {
        MasterAudio.PlaySound("town_tree_shake");
    }
  
}
