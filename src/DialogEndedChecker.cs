/*
 * Completes the step on an Action1 press once a 0.1 second grace period has passed; while dialog
 * text is still animating, a press only finishes the animation.
 */
using UnityEngine;
using EvsaLin;

public class DialogEndedChecker : TutorialChecker
{
	CitizenDialog _dialog = null;
    float _lapse = 0.1f;

	public DialogEndedChecker()
	{}

	public void Start()
	{
		_dialog = GetComponent<CitizenDialog>();
    }

	public void Update()
    {
        if(_lapse > 0)
        {
            _lapse -= Time.deltaTime;
            return;
        }

		if(GUIManager.Instance.input.Action1.WasPressed)
		{
			if(_dialog.IsAnimatingText())
			{
				_dialog.CompleteTextAnimation();
			}
			else
			{
				OnCompleted();
			}
		}
	}
}
