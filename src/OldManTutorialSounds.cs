/*
 * Plays the town pavement step sound on request unless isOn is cleared.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Events;

public class OldManTutorialSounds : MonoBehaviour {

	public bool isOn = true;

	public void PlayStepSounds()
	{
		if(isOn)
			MasterAudio.PlaySound("will_step_town_pavement");
	}

}
