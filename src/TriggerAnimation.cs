/*
 * Toggles the animator's opened bool when the hero's Action1 is pressed while a Player-tagged
 * collider is inside this 2D trigger. Entering and leaving the trigger set and clear
 * playerOnCourtainTrigger.
 */
using UnityEngine;

public class TriggerAnimation : MonoBehaviour
{
	public Animator animator;

	[HideInInspector]
	public bool playerOnCourtainTrigger;

	public void Start()
	{
		playerOnCourtainTrigger = false;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.tag == "Player")
		{
			playerOnCourtainTrigger = true;
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		if (other.tag == "Player")
		{
			playerOnCourtainTrigger = false;
		}
	}

	private void Update()
	{
		if (playerOnCourtainTrigger && HeroMerchant.Instance.heroMerchantController.inputDevice.Action1.WasPressed)
		{
			// Reads the current bool so that each press flips it.
			if (animator.GetBool("opened"))
			{
				CloseCurtain();
			}
			else
			{
				OpenCurtain();
			}
		}
	}

	public void OpenCurtain()
	{
		animator.SetBool("opened", true);
	}

	public void CloseCurtain()
	{
		animator.SetBool("opened", false);
	}
}
