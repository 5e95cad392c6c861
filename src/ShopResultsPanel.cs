/*
 * Shows the end-of-run shop results as two scrollable tabs while the game is paused, using
 * unscaled-time tweens. A, B and the left stick scroll the current tab. The accept button reads
 * the skip or close term depending on whether the tab is at the bottom, and A or B pressed at the
 * bottom closes the panel. The bumpers slide between the tabs. Disable fades the panel out,
 * destroys the created rows, unpauses the game and resets the per-run shop statistics.
 */
using UnityEngine;
using DG.Tweening;
using I2.Loc;
using UnityEngine.UI;

public class ShopResultsPanel : Panel
{
	[Space]
	public ShopResultsShopTab shopTab = null;
	public ShopResultsPopularityTab popularityTab = null;

	[Space]
	public Localize localizeButtonAccept = null;
	[TermsPopup] public string I2ButtonSkip = "";
	[TermsPopup] public string I2ButtonClose = "";

	[Space]
	public float scrollSpeed = 5f;
	[Space]
	public bool talkingWithHelper = false;

	Tween _canvasTween = null;
	CanvasGroup _canvasGroup = null;

	ShopResultsTab _currentTab = null;

	public override void Init()
	{
		base.Init();

		// Content starts invisible. Enable and Disable fade this CanvasGroup in and out.
		_canvasGroup = Content.GetOrAddComponent<CanvasGroup>();
		_canvasGroup.alpha = 0f;
	}

	public override void Enable()
	{
		base.Enable();

		GameManager.Instance.PauseGame();

		// The order matters here. The popularity tab's Init ends by calling
		// ResetShopThisRunStatistics, so the shop tab must read the statistics first.
		shopTab.Init();
		popularityTab.Init();

		shopTab.Enable();
		popularityTab.Disable();

		_currentTab = shopTab;

		_currentTab.canvasGroup.DOFade(1f, 0.2f).SetUpdate(true);

		HUDManager.Instance.HideAllHUDSExceptMoney();

		// receiveInput is set only when the fade-in completes.
		_canvasTween = _canvasGroup.DOFade(1f, 0.2f).SetUpdate(true).OnComplete(() => receiveInput = true);

		ForceRebuildOnLocalize(localizeButtonAccept.GetRectTransform());
	}

	public override void Disable()
	{
		base.Disable();

		// During a helper conversation, the shop manager is not told that the panel closed.
		if (!talkingWithHelper)
			ShopManager.Instance.OnClosedResultPanel();

		receiveInput = false;
		// GUI input stays off until the fade-out completes. The same callback destroys the rows
		// and re-enables input.
		GUIManager.Instance.input.Enabled = false;

		_canvasTween = _canvasGroup.DOFade(0f, 0.2f).SetUpdate(true).OnComplete(() => { shopTab.DestroyCreatedItems(); popularityTab.DestroyCreatedItems(); GUIManager.Instance.input.Enabled = true; });

		_currentTab.Scroll(1f, scrollSpeed * 10f);
		_currentTab.canvasGroup.DOFade(1f, 0.2f);

		GameManager.Instance.UnpauseGame();

		HUDManager.Instance.ShowAll();

		HeroStatistics.Instance.ResetShopThisRunStatistics();
	}

	public override bool OnAButtonPressed(bool repeated = false)
	{
		// Repeated presses are ignored, so holding A cannot scroll to the bottom and then close
		// the panel on the repeat.
		if (!repeated && base.OnAButtonPressed())
		{
			ScrollOrDisable();
			return true;
		}

		return false;
	}

	public override bool OnBButtonPressed()
	{
		if (base.OnBButtonPressed())
		{
			ScrollOrDisable();
			return true;
		}

		return false;
	}

	public override bool OnLeftStickMove(Vector2 direction)
	{
		if (base.OnLeftStickMove(direction))
		{
			// mult + 1 turns stick down into Scroll(0, …), the same target ScrollOrDisable uses,
			// and stick up into Scroll(2, …).
			float mult = Mathf.Sign(direction.y);

			if (direction.y == 0f)
			{
				_currentTab.StopScroll();
				CheckIfAtBottom();
			}
			else
			{
				// A scroll starts only when none is running, so later stick events do not restart
				// it. OnUpdate keeps the button label in step.
				if (!_currentTab.IsScrolling)
				{
					_currentTab.Scroll(mult + 1f, scrollSpeed).OnUpdate(() =>
					{
						CheckIfAtBottom();
					});
				}
			}

			return true;
		}

		return false;
	}

	public override bool OnRightBumperButtonPressed()
	{
		if (base.OnRightBumperButtonPressed())
		{
			SwitchTab(1);
			return true;
		}

		return false;
	}

	public override bool OnLeftBumperButtonPressed()
	{
		if (base.OnLeftBumperButtonPressed())
		{
			SwitchTab(-1);
			return true;
		}

		return false;
	}

	void CheckIfAtBottom()
	{
		CheckIfAtBottom(_currentTab);
	}

	void CheckIfAtBottom(ShopResultsTab tab)
	{
		string text = I2ButtonSkip;

		// Once the term is swapped, the layout is rebuilt immediately so the button fits the new
		// text.
		if (tab.IsAtBottom())
			text = I2ButtonClose;

		localizeButtonAccept.SetTerm(text);
		ForceRebuildOnLocalize(localizeButtonAccept.GetRectTransform());
	}

	void ScrollOrDisable()
	{
		// When the tab is not at the bottom, the press scrolls at ten times scrollSpeed and
		// refreshes the label when done. A press at the bottom stops scrolling and closes the
		// panel.
		if (!_currentTab.IsAtBottom())
		{
			localizeButtonAccept.SetTerm(I2ButtonSkip);
			_currentTab.Scroll(0f, scrollSpeed * 10f).OnComplete(() => CheckIfAtBottom());
		}
		else
		{
			_currentTab.StopScroll();
			GUIManager.Instance.DisableCurrentPanel();
		}
	}

	void SwitchTab(int dir)
	{
		// With only two tabs, dir only sets the slide direction. For dir 1, the current tab slides
		// in from x -15 and the next tab from x +15.
		ShopResultsTab nextTab = popularityTab;

		if (_currentTab == popularityTab)
			nextTab = shopTab;

		nextTab.scroll.content.anchoredPosition = new Vector2(0f, 0f);
		nextTab.Enable();

		CheckIfAtBottom(nextTab);

		var currentTabRect = _currentTab.GetRectTransform();
		var nextTabRect = nextTab.GetRectTransform();
		nextTabRect.SetAsLastSibling();

		// Input stays blocked until the inner call, 0.5 s after the switch starts (0.1 + 0.4),
		// where _currentTab becomes nextTab.
		blockInput = true;

		_currentTab.scroll.content.DOKill();
		DOVirtual.DelayedCall(0.1f, delegate
		{
			currentTabRect.DOAnchorPosX(15f * -Mathf.Sign(dir), 0.4f).From().SetUpdate(true);
			nextTabRect.DOAnchorPosX(15f * Mathf.Sign(dir), 0.4f).From().SetUpdate(true);

			// The outgoing tab is scrolled back to the top once it is hidden, and again if the
			// outer delayed call is killed.
			_currentTab.canvasGroup.DOFade(0f, 0.15f).SetEase(Ease.OutCubic).SetDelay(0.1f).OnComplete(() => { _currentTab.scroll.normalizedPosition = Vector2.up; }).SetUpdate(true);
			nextTab.canvasGroup.DOFade(1f, 0.15f).SetEase(Ease.OutCubic).SetUpdate(true);
			DOVirtual.DelayedCall(0.4f, () =>
			{
				blockInput = false;
				_currentTab.Disable();
				_currentTab = nextTab;
			}, true);
		}, true).OnKill(() => { _currentTab.scroll.normalizedPosition = Vector2.up; });
	}

	public void ForceRebuildOnLocalize(RectTransform rectTrans)
	{
		LayoutRebuilder.ForceRebuildLayoutImmediate(rectTrans);
	}

	/// <summary>
	/// Editor test: fills the run statistics with every item sold at max stack and randomises the
	/// night filter. It then opens this panel; if the panel is already open, it is closed first and
	/// reopened after 0.2 s.
	/// </summary>
	[ContextMenu("TEST")]
	public void Test()
	{
		var h = HeroStatistics.Instance;

		h.ResetShopThisRunStatistics();

		var items = ItemDatabase.GetItems();
		items.ForEach(x => h.RegisterItemSell(x, x.maxStack, x.goldValue * x.maxStack));

		CameraManager.Instance.nightFilter.SetFade(Random.value);

		if (!GUIManager.Instance.currentInventory)
		{
			GUIManager.Instance.GoToShopResultsPanel(false);
		}
		else if (GUIManager.Instance.currentInventory != this)
		{
			GUIManager.Instance.DisableCurrentPanel();
			GUIManager.Instance.GoToShopResultsPanel(false);
		}
		else
		{
			GUIManager.Instance.DisableCurrentPanel();
			DOVirtual.DelayedCall(0.2f, () => GUIManager.Instance.GoToShopResultsPanel(false), true);
		}

		h.ResetShopThisRunStatistics();
	}
}
