/*
 * Runs the pause menu. Enable freezes the hero's animators, pauses the game and turns off GUI
 * input, then two frames later opens the panel by growing a mask between top and bottom bars. Once
 * the opening animation ends, it selects the first button, fades in two selector arrows and
 * restores input. Whenever a button is selected, the arrows move under that button and slide
 * inward. Each action is ignored while receiveInput is false, and ResumeGame plays the closing
 * animation before it unpauses and closes the panel. Most tweens use SetUpdate(true) so they keep
 * running independent of Time.timeScale.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin.Languages.I2;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class PausePanel : Panel
{
	[Header("Pause Panel")]
	public CanvasGroup canvasGroup;
	public RectTransform rectTop;
	public RectTransform rectBot;
	public RectTransform rectMask;
	public float animationStepDuration = 0.25f;
	public List<Button> buttons = new List<Button>();

	/// <summary>
	/// Ids attached to the delayed enable and disable calls so DOTween can address them by id.
	/// </summary>
	private string _seqEnableTweenId = "PausePanel-Enable";
	private string _seqDisableTweenId = "PausePanel-Disable";

	private Image _imageSelectorRight, _imageSelectorLeft;
	/// <summary>
	/// Set by each button's select handler, so it stays null until some button has been selected.
	/// </summary>
	private Selectable _lastSelectable;
	public Sprite spriteSelector;

	public override void RegainFocus()
	{
		receiveInput = true;
		
		_lastSelectable.Select();
	}

	public override void LostFocus()
	{
		base.LostFocus();
		
		receiveInput = false;
	}

	void Awake()
	{
		// Both arrows start as children of rectMask and are reparented to whichever button gets
		// selected.
		_imageSelectorRight = rectMask.AddChild("SelectorRight", true, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		_imageSelectorLeft = rectMask.AddChild("SelectorLeft", true, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		
		// Right
		RectTransform rect = _imageSelectorRight.rectTransform;
		rect.pivot = new Vector2(1f, 0.5f);
		rect.anchorMin = new Vector2(1f, 0.5f);
		rect.anchorMax = new Vector2(1f, 0.5f);
		rect.anchoredPosition = Vector2.zero;
		// With pivot x at 1, the negative x scale makes this image extend to the right of its
		// anchor, mirroring the left image, which extends left from the left edge.
		rect.localScale = new Vector3(-1, 1);
		_imageSelectorRight.sprite = spriteSelector;
		_imageSelectorRight.color = Constants.GetColor("greenMoonlighter");
		// Sized from the sprite's bounds rather than its texture.
		rect.sizeDelta = spriteSelector.bounds.size;

		// Left
		rect = _imageSelectorLeft.rectTransform;
		rect.pivot = new Vector2(1f, 0.5f);
		rect.anchorMin = new Vector2(0f, 0.5f);
		rect.anchorMax = new Vector2(0f, 0.5f);
		rect.anchoredPosition = Vector2.zero;
		_imageSelectorLeft.sprite = spriteSelector;
		_imageSelectorLeft.color = Constants.GetColor("greenMoonlighter");
		rect.sizeDelta = spriteSelector.bounds.size;
		
		// Alphas for enable animation
		_imageSelectorRight.DOFade(0f, 0f);
		_imageSelectorLeft.DOFade(0f, 0f);
		
		for (int i = 0; i < buttons.Count; i++)
		{
			var button = buttons[i];
			if(!button)
				continue;

			var selectableEvents = button.GetOrAddComponent<SelectableEvents>();
			// button is declared inside the loop, so each handler captures its own button.
			selectableEvents.OnSelectEvent += delegate
			{
				_imageSelectorRight.rectTransform.SetParent(button.GetRectTransform());
				_imageSelectorLeft.rectTransform.SetParent(button.GetRectTransform());
				
				Vector2 posRight = new Vector2(5f,0f);
				// The arrows start 10 units out on each side (posRight * 2) and slide to 5 units
				// over 0.2 seconds.
				_imageSelectorRight.rectTransform.anchoredPosition = posRight * 2;
				_imageSelectorLeft.rectTransform.anchoredPosition = -posRight * 2;

				_imageSelectorRight.rectTransform.DOAnchorPos(posRight, 0.2f).SetUpdate(true);
				_imageSelectorLeft.rectTransform.DOAnchorPos(-posRight, 0.2f).SetUpdate(true);
				
				_lastSelectable = button;
			};
		}
	}

	public override void Enable()
	{
		base.Enable();
		
		// Disable sets these speeds back to 1.
		foreach (var animator in HeroMerchant.Instance.GetComponentsInChildren<Animator>())
		{
			animator.speed = 0;
		}
		GameManager.Instance.PauseGame(0);
		GUIManager.Instance.input.Enabled = false;

		// Kept invisible until PlayOpenAnimation fades it in.
		canvasGroup.alpha = 0;

		// PlayOpenAnimation reads the size of rectMask's first child, so it runs two frames after
		// Enable rather than at once.
		StartCoroutine(WaitFrames(2, () =>
		{
			var duration = PlayOpenAnimation();

			EventSystem.current.SetSelectedGameObject(null);

			// The true argument makes the delay ignore time scale; the delay equals the open
			// animation's full length.
			DOVirtual.DelayedCall(duration, delegate
			{
				// select first item
				buttons[0].Select();
				
				// enable save and exit button only if not tutorial
				buttons[2].interactable = (!FindObjectOfType<TutorialManager>() || FindObjectOfType<TutorialScene3>()); 
				
				_imageSelectorRight.DOFade(1f, animationStepDuration).SetUpdate(true);
				_imageSelectorLeft.DOFade(1f, animationStepDuration).SetUpdate(true);
				
				receiveInput = true;
				GUIManager.Instance.input.Enabled = true;
			}, true).SetId(_seqEnableTweenId);

			MoonlighterAnalytics.OpenPausePanelLogEvent();
		}));
	}

	System.Collections.IEnumerator WaitFrames(int frames, Action p)
	{
		// Each yield waits one frame; a count of 0 or less invokes the action in the current
		// frame.
		while (frames > 0)
		{
			frames--;
			yield return null;
		}
		p?.Invoke();
	}
	
	/// <summary>
	/// Target height is the first child's height plus 15 of padding on each side, for example 100
	/// becomes 130, putting the top bar at +65 and the bottom bar at -65. The fade takes the first
	/// step and the bars and mask take the second, so the return value with the default step is 0.5
	/// seconds.
	/// </summary>
	private float PlayOpenAnimation()
	{
		float targetSize;
		{
			var sizeDelta = rectMask.GetChild(0).GetRectTransform().sizeDelta;
			var padding = 15f;
			
			targetSize = sizeDelta.y + padding + padding;
		}

		
		canvasGroup.DOFade(1f, animationStepDuration).SetUpdate(true);
		rectTop.DOAnchorPosY(targetSize * (0.5f), animationStepDuration).SetDelay(animationStepDuration).SetUpdate(true);
		rectBot.DOAnchorPosY(-targetSize * (0.5f), animationStepDuration).SetDelay(animationStepDuration).SetUpdate(true);
		rectMask.DOSizeDelta(new Vector2(rectMask.sizeDelta.x, targetSize), animationStepDuration).SetDelay(animationStepDuration).SetUpdate(true);

		return animationStepDuration * 2;
	}
	
	/// <summary>
	/// Bars and mask collapse within half a step, the mask to a height of 0.1. The fade starts
	/// after half a step; ResumeGame waits only the one step returned here.
	/// </summary>
	private float PlayCloseAnimation()
	{
		canvasGroup.DOFade(0f, animationStepDuration).SetDelay(animationStepDuration * 0.5f).SetUpdate(true);
		rectTop.DOAnchorPosY(-0, animationStepDuration * 0.5f).SetUpdate(true);
		rectBot.DOAnchorPosY(0, animationStepDuration * 0.5f).SetUpdate(true);
		rectMask.DOSizeDelta(new Vector2(rectMask.sizeDelta.x, 0.1f), animationStepDuration * 0.5f).SetUpdate(true);

		return animationStepDuration;
	}

	public override void Disable()
	{
		base.Disable();
		
		foreach (var animator in HeroMerchant.Instance.GetComponentsInChildren<Animator>())
		{
			animator.speed = 1;
		}
	}

	public void ExitGame()
	{
		if(!receiveInput)
			return;
		
		string text = Localization.Get("GUI/CONFIRM_EXIT");
		// A line break is added after each period before the text is split and joined back with
		// newlines.
		text = String.Join("\n", text.Replace(".", ".\n").SplitLines(35));
		
		// The callback acts only when result is true.
		InfoPopUp.Show(text, result =>
		{
			if (result)
			{
				GameManager.Instance.ExitGame();
			}
		});
	}

	public void GoToOptions()
	{
		if(!receiveInput)
			return;
		
		GUIManager.Instance.ShowOptionsPopUp();
	}

	public void GoToMenu()
	{
		if(!receiveInput)
			return;
		
		string text = Localization.Get("GUI/CONFIRM_EXIT");
		text = String.Join("\n", text.Replace(".", ".\n").SplitLines(35));
		
		InfoPopUp.Show(text, result =>
		{
			if (result)
			{
				GameManager.Instance.UnpauseGame();
				GameManager.Instance.ReturnToMainMenu();
			}
		});
	}

	public void ResumeGame()
	{
		if(!receiveInput)
			return;
		
		float animationDuration = PlayCloseAnimation();

		_imageSelectorRight.DOFade(0f, animationStepDuration);
		_imageSelectorLeft.DOFade(0f, animationStepDuration);
		
		// After the close animation, hides the panel, unpauses, closes the current panel and
		// clears currentInventory.
		DOVirtual.DelayedCall(animationDuration, delegate
		{
			canvasGroup.alpha = 0;
			GameManager.Instance.UnpauseGame();
			GUIManager.Instance.DisableCurrentPanel();
			GUIManager.Instance.currentInventory = null;
		}, true).SetId(_seqDisableTweenId);
		
		// unselect system
		EventSystem.current.SetSelectedGameObject(null);
		
		// Disable inputs
		receiveInput = false;
	}
	
	public override bool OnStartButtonPressed()
	{
		// Start, B and Y all resume the game only when the base class accepts the press.
		if (base.OnStartButtonPressed())
		{
			ResumeGame();
			return true;
		}
		return false;
	}

	public override bool OnBButtonPressed()
	{
		if (base.OnBButtonPressed()) 
		{
			ResumeGame();
			return true;
		}
		return false;
	}

	public override bool OnYButtonPressed()
	{
		if (base.OnYButtonPressed())
		{
			ResumeGame();
			return true;
		}
		return false;
	}
}
