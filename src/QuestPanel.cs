/*
 * Shows the quest that a visitor offers or brings back. Enable(visitor) takes the selected quest
 * from the visitor's mind and fills the texts and target image through SetQuestInfo. For a new
 * quest it then opens an accept/decline dialog; for a returning visitor it shows the outcome and
 * settles the quest against shop stock and gold. The parameterless Enable and Disable slide the
 * side panel and buttons in and out and pause or unpause the game. Button handlers first skip the
 * fulfilled sequence when it is playing. OnLocalize fills placeholders in the description from
 * lastQuest.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class QuestPanel : Panel
{
	[Header("Quest Panel")]
	public RectTransform sidePanel;
	public RectTransform buttons;
	
	[Space]
	
	public Text textQuestQuantity;
	public Image imageQuestTarget;
	public Localize textQuestTargetName;
	public Localize textEstimatedDay;
	public Localize textDaysRemaining;
	public Text textReward;
	public Localize textQuestDescription;
	
	[Space]
	
	public Image imageFulfilled;
	
	[Space]
	
	public string I2KeyEstimatedDay;
	public string I2KeyDaysLeft;
	public string I2KeyEstimatedDayReturn;
	public string I2KeyDaysLeftReturn;
	public string I2KeyQuestStatusCompleted;
	public string I2KeyQuestStatusFailed;

	/// <summary>
	/// Created once in Awake; its cancel and accept callbacks send QuestTransactionComplete with
	/// false or true and close the panel.
	/// </summary>
	private InteractiveDialog _interactiveDialog;
	private QuestVisitor _questVisitor;
	private QuestVisitorMind _questVisitorMind;
	private Quest _quest;
	/// <summary>
	/// Parameter managers that fill named placeholders in each localized term.
	/// </summary>
	private LocalizationParamsManager _estimatedDayParams, _daysRemainingParams, _descriptionParams, _targetNameParams;

	/// <summary>
	/// Built paused and not auto-killed, so PlayFulfilledAnimation can restart it for every
	/// fulfilled quest.
	/// </summary>
	private Sequence _sequenceFulfilled;

	void Awake()
	{
		// Registers OnLocalize by method name so it runs when the description term is localized.
		textQuestDescription.LocalizeCallBack.Target = this;
		textQuestDescription.LocalizeCallBack.MethodName = "OnLocalize";
		
		_interactiveDialog = (Instantiate(Resources.Load("Dialogs/InteractiveDialog")) as GameObject).GetComponent<InteractiveDialog>();
		GameObject canvas = GameObject.Find("Canvas - GUI");
		_interactiveDialog.transform.parent = canvas.transform;
		// Setting transform.parent keeps world position, so the scale is reset to one afterwards.
		_interactiveDialog.GetRectTransform().localScale = Vector3.one;
		_interactiveDialog.Init(
			OnQuestCancel,
			OnQuestAccept
		);
		_estimatedDayParams = textEstimatedDay.GetOrAddComponent<LocalizationParamsManager>();
		_daysRemainingParams = textDaysRemaining.GetOrAddComponent<LocalizationParamsManager>();
		_descriptionParams = textQuestDescription.GetOrAddComponent<LocalizationParamsManager>();
		_targetNameParams = textQuestTargetName.GetOrAddComponent<LocalizationParamsManager>();
		
		
		// Prepare fulfilled animation
		_sequenceFulfilled = DOTween.Sequence().Pause()
			.SetAutoKill(false)
			.SetRecyclable(true)
			.SetUpdate(true);
		
		_sequenceFulfilled.Insert(0f, imageFulfilled.DOFade(1f, 0.2f));
		// From() makes the image start at twice its size and rotated 90 degrees, then return to
		// its current values over 2 seconds while fading in over 0.2 seconds.
		_sequenceFulfilled.Insert(0f, imageFulfilled.rectTransform
														.DOSizeDelta(imageFulfilled.rectTransform.sizeDelta * 2, 2f)
														.From()
											);
		_sequenceFulfilled.Insert(0f, imageFulfilled.rectTransform
													.DORotate(new Vector3(0f, 0f, 90f), 2f)
													.From()
											);
	}

	public void Enable(QuestVisitor visitor)
	{
		_questVisitor = visitor;
		_questVisitorMind = _questVisitor.Mind() as QuestVisitorMind;
		_quest = _questVisitorMind.selectedQuest;
		
		imageFulfilled.DOFade(0f, 0f);
		// SetQuestInfo must run first: for a returning visitor it sets ActiveQuest.failed, which
		// the branch below reads.
		SetQuestInfo(_quest, visitor.isMale);

		if (_questVisitorMind.hasReturnedForQuest)
		{
			textEstimatedDay.SetTerm(I2KeyEstimatedDayReturn);
			textDaysRemaining.SetTerm(I2KeyDaysLeftReturn);
			
			// check success animation
			_estimatedDayParams.SetParameterValue(
				"QUEST_STATUS",
				Localization.Get(_questVisitorMind.ActiveQuest.failed ? I2KeyQuestStatusFailed : I2KeyQuestStatusCompleted),
				true
			);
			
			if (_questVisitorMind.ActiveQuest.failed)
			{
				PlayFailedAnimation();
			}
			else
			{
				PlayFulfilledAnimation();	
			}
			
			// Called after the inventory changes made by the animation methods above.
			HeroMerchant.Instance.CompleteQuest(_questVisitorMind.ActiveQuest);
		}
		else
		{
			textEstimatedDay.SetTerm(I2KeyEstimatedDay);
			textDaysRemaining.SetTerm(I2KeyDaysLeft);
			
			_interactiveDialog.transform.position = HeroMerchant.Instance.transform.position;
			_interactiveDialog.ShowDialog();
		}
	}

	public override void Enable()
	{
		base.Enable();
		
		HeroMerchant.Instance.heroMerchantController.ForbidMovement();

		// Slides the side panel by 1.5 times its width and the buttons by their height. Input is
		// enabled only after the same 0.2 seconds, so presses are not taken mid-slide.
		sidePanel.DOAnchorPosX(sidePanel.sizeDelta.x * 1.5f, 0.2f).SetUpdate(true);
		buttons.DOAnchorPosY(buttons.sizeDelta.y, 0.2f).SetUpdate(true);

		DOVirtual.DelayedCall(0.2f, delegate
		{
			receiveInput = true;

		}, true);

		GameManager.Instance.PauseGame(0);
	}

	public override void Disable()
	{
		base.Disable();
		
		HeroMerchant.Instance.heroMerchantController.AllowMovement();
		receiveInput = false;
		
		imageQuestTarget.DOKill();

		sidePanel.DOAnchorPosX(0f, 0.2f).SetUpdate(true);
		buttons.DOAnchorPosY(0f, 0.2f).SetUpdate(true);
		imageFulfilled.DOFade(1f, 0f).SetDelay(0.2f).SetUpdate(true);
		
		// Finishes or hides the dialog so it does not stay open after the panel closes.
		if (_interactiveDialog.IsAnimating())
			_interactiveDialog.CompleteAnimation();
		if (_interactiveDialog.IsWaitingForResponse) 
			_interactiveDialog.HideDialog();
		
		GameManager.Instance.UnpauseGame();
	}
	
	public override bool OnYButtonPressed()
	{
		if (base.OnYButtonPressed())
		{
			// While the fulfilled sequence plays, the first press jumps to its end; a later press
			// cancels.
			if(_sequenceFulfilled.IsPlaying())
				_sequenceFulfilled.Complete();
			else
				OnQuestCancel();
			
			return true;
		}
		return false;
	}

	public override bool OnBButtonPressed()
	{
		if (base.OnBButtonPressed())
		{
			if(_sequenceFulfilled.IsPlaying())
				_sequenceFulfilled.Complete();
			else
				OnQuestCancel();
			
			return true;
		}

		return false;
	}

	public override bool OnAButtonReleased()
	{
		if (base.OnAButtonReleased())
		{
			// For a visitor who has not returned, releasing A does nothing here beyond consuming
			// the press.
			if(_sequenceFulfilled.IsPlaying())
				_sequenceFulfilled.Complete();
			else if (_questVisitorMind.hasReturnedForQuest)
			{
				_questVisitor.SendAgentMessage(new QuestTransactionComplete(true));
				Disable();
			}

			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Removes every unit of the kill-quest target item the shop holds, when that item exists.
	/// </summary>
	private void PlayFailedAnimation()
	{
		// Remove quest objectives
		ItemMaster killQuestItem = ItemDatabase.GetItemByName(_quest.killQuestTarget);
		if(killQuestItem != null)
			ShopManager.Instance.RemoveItems(killQuestItem, ShopManager.Instance.GetItemCount(killQuestItem));
	}

	private void PlayFulfilledAnimation()
	{
		//Update inventory
		ItemMaster target = ItemDatabase.GetItemByName(_quest.target);
		// When the target is not an item, the quest is a kill quest and its kill-target item is
		// removed with the single-argument overload; otherwise exactly quantity units are removed.
		if (target == null)
		{
			target = ItemDatabase.GetItemByName(_quest.killQuestTarget);
			ShopManager.Instance.RemoveItems(target);
		}
		else
		{
			ShopManager.Instance.RemoveItems(target, _quest.quantity);
		}
		
		// The stack is placed under the visitor's parent at a reset transform and drawn over the
		// visitor.
		var itemStack = ItemStack.Create(target, _quest.quantity);
		itemStack.transform.parent = _questVisitor.transform.parent;
		itemStack.transform.Reset();
		itemStack.depthOrderer.SetOver(_questVisitor.GetComponent<VisitorAnimations>().depthOrderer);

		// Play success animation
		_sequenceFulfilled.Goto(0f, true);
		
		// The reward is paid and recorded only on the fulfilled path.
		HeroMerchant.Instance.addGold(_quest.reward);

		HeroStatistics.Instance.RegisterQuestReward(_quest, target, _quest.reward);
	}

	private Quest lastQuest;

	private void OnLocalize()
	{
		// lastQuest is null until SetQuestInfo first runs, so no placeholder is replaced before
		// then.
		if (Localize.MainTranslation != null && lastQuest != null)
		{
			Localize.MainTranslation = 
				Localize.MainTranslation.Replace("{[ITEMS_NUM]}", lastQuest.quantity.ToString("N0"));
			
			var itemMaster = ItemDatabase.GetItemByName(lastQuest.target);
			// A target that resolves to an item fills the item tokens; otherwise the enemy tokens
			// are filled.
			if (itemMaster != null)
			{
				Localize.MainTranslation =
					Localize.MainTranslation.Replace("{[ITEM_NAME]}", itemMaster.displayName);
			}
			else
			{
				Localize.MainTranslation =
					Localize.MainTranslation.Replace("{[ENEMY_NOTES_NUM]}", lastQuest.quantity.ToString("N0"));
				Localize.MainTranslation =
					Localize.MainTranslation.Replace("{[ENEMY_NAME]}",
						Localization.Get("QUESTS/" + lastQuest.killQuestTargetKey));
			}


			var activeQuest = _questVisitorMind.ActiveQuest;
			if (activeQuest != null)
			{
				string days = activeQuest.quest.daysToComplete.ToString("N0");
				Localize.MainTranslation = Localize.MainTranslation.Replace("{[DAYS_REMAINING]}", days);
			}
			else
			{
				int dayToCheck = MoonlighterCalendar.TotalDays + lastQuest.daysToComplete;
				// This difference always equals lastQuest.daysToComplete, for example 3 gives "3".
				string days = (dayToCheck - MoonlighterCalendar.TotalDays).ToString("N0");
				
				Localize.MainTranslation = Localize.MainTranslation.Replace("{[DAYS_REMAINING]}", days);
			}
		}
	}
	
	private void SetQuestInfo(Quest quest, bool isMale)
	{
		lastQuest = quest;
		
		// Set Quest Panel Quantity and description
		textQuestQuantity.text = $"{quest.quantity:#.}x";
		_descriptionParams.SetParameterValue("ITEMS_NUM", quest.quantity.ToString("N0"), true);

		// Set Target Image
		ItemMaster itemMasterQuest = ItemDatabase.GetItemByName(quest.target);
		if (itemMasterQuest != null)
		{
			_descriptionParams.SetParameterValue("ITEM_NAME", itemMasterQuest.displayName, true);
			
			Sprite sprite = ItemDatabase.GetSprite(itemMasterQuest);
			imageQuestTarget.sprite = sprite;
			imageQuestTarget.SetNativeSize();
			
			textQuestTargetName.SetTerm("ITEMS/" + itemMasterQuest.nameKey);
			
			imageQuestTarget.DOFade(1f, 0f);
		}
		else
		{
			// Quest culture maps to ItemMaster.Culture by adding one to its integer value, so 0
			// becomes 1.
			ItemMaster.Culture culture = (ItemMaster.Culture) ((int) quest.culture + 1);
			string entryName = quest.target;
			SpriteAnimationData sanimation = EnemiesPrefabRegister.GetEnemyAnimation(culture, entryName);

			if (sanimation != null)
			{
				imageQuestTarget.sprite = sanimation.sprites[0];
				imageQuestTarget.SetNativeSize();

				// A loop count of -1 repeats the enemy animation endlessly.
				sanimation.PlayOnImage(imageQuestTarget, false).SetLoops(-1, LoopType.Restart);
			}
			
			textQuestTargetName.SetTerm("QUESTS/" + quest.killQuestTargetKey);
			
			_targetNameParams.SetParameterValue(
				"ENEMY_NAME",
				Localization.Get("QUESTS/" + quest.killQuestTargetKey), 
				true
			);
			
			_descriptionParams.SetParameterValue(
				"ENEMY_NOTES_NUM",
				quest.quantity.ToString("N0"),
				true
			);
			
			_descriptionParams.SetParameterValue(
				"ENEMY_NAME",
				Localization.Get("QUESTS/" + quest.killQuestTargetKey),
				true
			);
		}
		
		// GENDER in the description key becomes MALE or FEMALE to match the visitor.
		textQuestDescription.SetTerm("QUESTS/" + quest.description.Replace("GENDER", isMale ? "MALE" : "FEMALE"));
		
		imageQuestTarget.DOFade(1f, 0f);

		// Estimated Day
		textReward.text = quest.reward.ToString("N0");
		
		var activeQuest = _questVisitorMind.ActiveQuest;
		if (activeQuest != null)
		{
			// IsQuestFullfilled counts the shop's items, so it must run before the kill-quest
			// items are removed below.
			activeQuest.failed = !IsQuestFullfilled(activeQuest);
			
			// Remove quest objectives
			ItemMaster killQuestItem = ItemDatabase.GetItemByName(activeQuest.quest.killQuestTarget);
			if (killQuestItem != null)
				ShopManager.Instance.RemoveItems(killQuestItem, ShopManager.Instance.GetItemCount(killQuestItem));
			
			string days = activeQuest.quest.daysToComplete.ToString("N0");
			_descriptionParams.SetParameterValue("DAYS_REMAINING", days, true);
		}
		else
		{
			// A new quest's return day is today plus daysToComplete, one more if the shop's delay
			// stat is positive, then moved on until no other quest returns that day. For example,
			// with TotalDays 10, 3 days and a delay, the day is 14; if 14 is taken, it becomes 15.
			int dayToCheck = MoonlighterCalendar.TotalDays + quest.daysToComplete;
			//check shops delay quest task
			int delay = (int) ShopManager.Instance.shopStats["delay"];
			if (delay > 0) {
				dayToCheck += 1;
			}
			
			// loop around until find available day for return, this prevents two visitors returning on the same day
			if(HeroMerchant.Instance)
				while (!HeroMerchant.Instance.IsDayFreeOfQuests(dayToCheck))
				{
					dayToCheck++;
				}
			
			// With day 15, a 28-day month and today at 10, ESTIMATED_DAY shows 16 and
			// DAYS_REMAINING shows 5.
			string days = (dayToCheck % MoonlighterCalendar.DaysPerMonth(MoonlighterCalendar.Month) + 1).ToString("N0");
			string days2 = (dayToCheck - MoonlighterCalendar.TotalDays).ToString("N0");
			
			_estimatedDayParams.SetParameterValue("ESTIMATED_DAY", days, true);
			_daysRemainingParams.SetParameterValue("DAYS_REMAINING", days2, true);
			_descriptionParams.SetParameterValue("DAYS_REMAINING", days2, true);
		}
	}

	void OnQuestAccept()
	{
		_questVisitor.SendAgentMessage(new QuestTransactionComplete(true));

		// Disable all panels
		GUIManager.Instance.DisableCurrentPanel();
	}

	void OnQuestCancel()
	{
		_questVisitor.SendAgentMessage(new QuestTransactionComplete(false));

		// Disable all panels
		GUIManager.Instance.DisableCurrentPanel();
	}

	/// <summary>
	/// Uses the target item, or else the kill-target item, and is true only when the shop holds at
	/// least quantity of it; for example, 5 held against 5 required passes. If neither name
	/// resolves to an item, it returns false.
	/// </summary>
	public bool IsQuestFullfilled(ActiveQuest activeQuest)
	{
		Quest quest = activeQuest.quest;
		
		ItemMaster itemMasterQuest = ItemDatabase.GetItemByName(quest.target);
		if (itemMasterQuest == null)
			itemMasterQuest = ItemDatabase.GetItemByName(quest.killQuestTarget);

		if (itemMasterQuest != null)
		{
			//Check if completed and pay quest
			int itemCount = ShopManager.Instance.GetItemCount(itemMasterQuest);

			if (itemCount >= quest.quantity)
			{
				return true;
			}

			return false;
		}

		return false;
	}
}
