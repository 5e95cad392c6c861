/*
 * Draws a stepped scrollbar: SetMaxStep splits the bar's height into equal steps and sizes the
 * handle to one step, and SetStep moves the handle and tints the arrows. A repeating timer bounces
 * each arrow that still has room to scroll.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CustomScrollbar : MonoBehaviour
{
	[Space]
	public float animationStep = 0.5f;
	public Image imageHandle;
	public Image imageUpArrow;
	public Image imageDownArrow;
	public int Step => m_Step;
	[Space]
	public Gradient gradientCanScroll;
	
	private int m_MaxStep;
	private int m_Step;
	private float m_StepHeight;

	private RectTransform m_RectTransform;
	private Canvas m_Canvas;

	//---------------------------------------------------------------------- UNITY FUNCTIONS

	private void Awake()
	{
		m_RectTransform = GetComponent<RectTransform>();
		m_Canvas = GetComponent<Canvas>();

		// Pins the handle to the top edge across the full width, so a negative anchored Y moves it
		// down; its height stays 2 until SetMaxStep resizes it.
		var rectTransform = imageHandle.rectTransform;
		rectTransform.anchorMin = new Vector2(0, 1);
		rectTransform.anchorMax = new Vector2(1, 1);
		rectTransform.pivot = new Vector2(0.5f, 1f);
		rectTransform.sizeDelta = new Vector2(0f, 2f);

		InvokeRepeating("CheckArrowMovement", 0.5f, 1f);
	}

	private void CheckArrowMovement()
	{
		if (m_Step > 0)
		{
			// Two 0.2 s yoyo loops plus a 0.3 s delay take 0.7 s, inside the 1 s repeat, so
			// bounces don't overlap.
			imageUpArrow.rectTransform.DOAnchorPosY(2, 0.2f).SetRelative().SetLoops(2, LoopType.Yoyo).SetDelay(0.3f);
		}
		if (m_Step < (m_MaxStep-1))
		{
			imageDownArrow.rectTransform.DOAnchorPosY(-2, 0.2f).SetRelative().SetLoops(2, LoopType.Yoyo).SetDelay(0.3f);
		}
	}

	//---------------------------------------------------------------------- PUBLIC FUNCTIONS

	public void SetStep(int step)
	{
		// Example: with step height 100, step 2 moves the handle to Y = -200. Gradient 0 marks an
		// arrow that can scroll, 1 an arrow at its end.
		m_Step = Mathf.Clamp(step, 0, m_MaxStep - 1);
		imageHandle.rectTransform.DOAnchorPosY(-m_StepHeight*m_Step, animationStep);
		imageUpArrow.color = gradientCanScroll.Evaluate(m_Step != 0 ? 0f : 1f);
		imageDownArrow.color = gradientCanScroll.Evaluate(m_Step != (m_MaxStep-1) ? 0f : 1f);
	}

	public void SetMaxStep(int maxStep)
	{
		m_MaxStep = Mathf.Max(1, maxStep);
		// Example: a 300-high bar with maxStep 3 gives 100 per step; a single step hides the
		// handle.
		m_StepHeight = m_RectTransform.sizeDelta.y / m_MaxStep;

		var sizeDelta = imageHandle.rectTransform.sizeDelta;
		imageHandle.rectTransform.DOSizeDelta(new Vector2(sizeDelta.x, m_StepHeight), animationStep);
		
		imageHandle.enabled = m_MaxStep > 1;
		
		// Re-applies the current step so it is clamped to the new range.
		SetStep(m_Step);
	}

	public void Show()
	{
		m_Canvas.enabled = true;
	}

	public void Hide()
	{
		m_Canvas.enabled = false;
	}
}
