/*
 * Gives tutorial scenes one-call sound triggers. Each call plays a fixed named sound through
 * MasterAudio, except the dungeon-door call, which goes through SoundManager with the Golem
 * culture.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Events;

public class HeroMerchantTutorialSounds : MonoBehaviour
{

	public void PlayGolemStepSounds()
	{
		MasterAudio.PlaySound("will_step_golem_dungeon");
	}

	public void PlayFallingSounds()
	{
		MasterAudio.PlaySound("will_falling");
	}

	public void PlayPavementStepSounds()
	{
		MasterAudio.PlaySound("will_step_town_pavement");
    }

    public void PlayWoodStepSounds()
    {
        MasterAudio.PlaySound("will_step_town_wood");
    }

	public void PlaySlimeStepSounds()
	{
	    MasterAudio.PlaySound("will_step_town_slime");
	}

	public void PlayCloseDungeonDoorSounds()
	{
		SoundManager.Instance.PlayNormalDoorClosing(ItemMaster.Culture.Golem);
	}

	public void PlayScene5Sounds()
	{
		MasterAudio.PlaySound("will_tutorial_spit");
	}


}
