/*
 * Relays its calls to the GizmoBoss it holds (GUI, camera rumble, wake sound, wake end,
 * machine-explosion end) and starts or stops hero vibration at a tuned intensity.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PirateDungeonMachine : MonoBehaviour {

    public GizmoBoss boss;

    public void ShowBossGUI()
    {
        boss.ShowBossGUI();
    }

    public void Rumble()
    {
        boss.RumbleCamera();
    }

    public void PlayBossWakeUpSound()
    {
        boss.GetComponent<SoundsGizmo1>().PlayGizmoWakeup();
    }

    public void OnWakeUpFinished()
    {
        boss.OnEndedBossStartAnimation();
    }

    public void OnMachineExplodeFinished()
    {
        boss.OnEnterMachine();
    }

	public void StartMachineExplosionVibration()
	{
		HeroMerchant.Instance.heroMerchantController.StartVibration(Constants.GetFloat("machineExplosionVibrationIntensity"), Constants.GetFloat("machineExplosionVibrationIntensity"));
	}

	public void StopMachineExplosionVibration()
	{
		HeroMerchant.Instance.heroMerchantController.StopVibration();
	}
}
