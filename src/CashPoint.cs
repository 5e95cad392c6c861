/*
 * Handles the shop counter where a visitor's chosen item stack is put down and then sold.
 * PlaceItem reparents the stack under the sibling "Item_Cash_Point" after a delay and animates it
 * landing. TryToSellItem later finds the stack there, pays the hero, records statistics and price
 * opinions, destroys the stack and tells visitorBuying the purchase is done. Both methods rely on
 * that sibling, and visitorBuying must be set before selling. Expensive sales show a popup taken
 * from a one-element pool that Start fills asynchronously.
 */
using DarkTonic.MasterAudio;
using EvsaLin;
using EvsaLin.Languages.I2;
using DG.Tweening;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Platform = EvsaLin.Platforms.Platform;

public class CashPoint : TargetPoint, IActionable
{
	/// <summary>
	/// Raised once per completed sale, after gold and statistics are updated and before the stack
	/// is destroyed.
	/// </summary>
	public static event Action OnItemSold;

	/// <summary>
	/// The visitor at the counter: TryToSellItem reads its mind and messages it, and a null value
	/// blocks the instant action.
	/// </summary>
	public Visitor visitorBuying;

	public ParticleSystem itemPlaceExplosion;

	RectTransform _popularityDecrementPool;

	/// <summary>
	/// Set as soon as PlaceItem is called, before the delayed move happens.
	/// </summary>
	public ItemStack lastStack;

	[Space]
	[TermsPopup]
	string I2Key_MediumPopularity = "GUI/CASHPOINT_MEDIUM_POPULARITY";
	[TermsPopup]
	string I2Key_LowPopularity = "GUI/CASHPOINT_LOW_POPULARITY";

	/// <summary>
	/// Runs as a coroutine: the pool container is built while the prefab loads, and the pool stays
	/// empty until the load completes.
	/// </summary>
	IEnumerator Start()
	{

		var req = Resources.LoadAsync<GameObject>("Dialogs/PopularityDecrement");
		_popularityDecrementPool = gameObject.AddChild("[PopularityDecrement Pool]", true, typeof(RectTransform)).GetComponent<RectTransform>();
		// Anchors and pivot sit at the top-left corner, since Vector2.up is (0,1).
		_popularityDecrementPool.anchorMin = Vector2.up;
		_popularityDecrementPool.anchorMax = Vector2.up;
		_popularityDecrementPool.pivot = Vector2.up;
		_popularityDecrementPool.localScale = Vector3.one;

		yield return req;

		var popularityDecrementPrefab = req.asset as GameObject;

		// The loop creates a single dialog instance, so every expensive-sale popup reuses the same
		// object.
		for (int i = 0; i < 1; i++)
		{
			GameObject go = _popularityDecrementPool.AddChild(popularityDecrementPrefab, true);
			go.name = string.Format("PopularityDecrement - ({0})", i + 1);
		}
	}

	public void PlaceItem(ItemStack stack)
	{
		lastStack = stack;
		// Half-second delay before the stack appears on the counter.
		DOVirtual.DelayedCall(0.5f, () =>
		{
			stack.transform.SetParent(this.transform.parent.Find("Item_Cash_Point"));
			float landintAnimDuration = 0.3f;
			var spriteRenderer = stack.itemArt.GetComponentInChildren<SpriteRenderer>();
			if (spriteRenderer)
			{
				// Starts fully transparent so the fade-in runs alongside the 0.3 s drop.
				spriteRenderer.color = new Color(1, 1, 1, 0);
				spriteRenderer.DOFade(1f, landintAnimDuration).SetEase(Ease.InExpo);
			}
			stack.transform.Reset();
			// The art starts 16 units up and eases down to 0, so the stack appears to drop onto
			// the counter; the particle burst plays when it lands.
			stack.itemArt.transform.localPosition = Vector3.up * 16;
			stack.itemArt.transform.DOLocalMoveY(0, landintAnimDuration).SetEase(Ease.InExpo).OnComplete(() =>
			{
				if (itemPlaceExplosion)
				{
					itemPlaceExplosion.Play();
				}
			});
			// Draws the stack over the depth renderer found under the cash object's parent.
			stack.depthOrderer.SetOver(ShopManager.Instance.references.shopCash.transform.parent.GetComponentInChildren<SpriteDepthOrderRender>());
		});
	}

	public void TryToSellItem()
	{
		Transform itemCashPoint = transform.parent.Find("Item_Cash_Point");

		if (itemCashPoint.childCount > 0) //There is a stack at the cash point. Sell it
		{
			// Only the first ItemStack under the point is sold per call.
			var stack = itemCashPoint.GetComponentInChildren<ItemStack>();
			if (stack)
			{
				// Payment is total price × (generousCustomers stat + cash-machine percentage for
				// the current level), truncated to int; e.g. 10 × 3 units = 30, with a stat of 0.5
				// and a level bonus of 1.0 this gives (int)(30 × 1.5) = 45 gold.
				float num = stack.unitSellingPrice * (float)stack.Quantity;
				int cashMachineLevel = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetCashMachineLevel();
				float num2 = ShopManager.Instance.shopStats["generousCustomers"];
				// The level is used directly as an index, so the array needs an entry for every
				// reachable level.
				int num3 = (int)(num * (num2 + Constants.GetFloatArray("cashMachinePercentPerLevel")[cashMachineLevel]));
				HeroMerchant.Instance.addGold(num3);
				// Statistics record the same truncated amount that was paid.
				HeroStatistics.Instance.RegisterItemSell(stack.master, stack.Quantity, num3);
				HeroStatistics.Instance.RegisterCustomerBuy();
				MasterAudio.PlaySound("shop_item_sold", 1f, null, 0f, null, false, false);

				//register price opinion
				var mind = visitorBuying.Mind() as VisitorMind;
				if (mind.overprice == 0) //only register valorations from customers who that didn't feel forced to buy
				{
					ItemPriceManager.Instance.RegisterItemPricePerOpinion(stack, mind.LastItemValoration);
				}

				// Only these three valorations touch stats; Expensive also notifies the shop and
				// shows the popularity popup.
				switch (mind.LastItemValoration)
				{
					case ItemPriceValoration.TooCheap:
						Platform.Achievements.AddToStatValue("ITEMS_CHEAP_SELL_NUM", 1f);
						break;
					case ItemPriceValoration.Cheap:
						Platform.Achievements.AddToStatValue("ITEMS_PERFECT_SELL_NUM", 1f);
						break;
					case ItemPriceValoration.Expensive:
						ShopManager.Instance.OnExpensiveItemSold(stack.master);
						PlayItemSoldExpensiveFeedback(stack.master);
						Platform.Achievements.AddToStatValue("ITEMS_OVERPRICED_SELL_NUM", 1f);
						break;
					default:
						break;
				}

				if (OnItemSold != null)
					OnItemSold();

				// Unity destroys the object at the end of the frame, so the stack still exists for
				// the remaining calls here.
				UnityEngine.Object.Destroy(stack.gameObject); //sell

				// The visitor is told after the stack is removed. UpdateQueue is invoked by method
				// name 0.3 s later, so renaming it would stop the call silently.
				visitorBuying.SendAgentMessage<BuyTransactionCompleteMessage>();
				ShopManager.Instance.PlayCashRegisterAnimation();
				ShopManager.Instance.Invoke("UpdateQueue", 0.3f); //give some time for the effects
			}
		}
	}

	private void PlayItemSoldExpensiveFeedback(ItemMaster master)
	{
		// Takes the single pooled dialog; moving it to last sibling makes it render above its
		// siblings.
		RectTransform dialog = _popularityDecrementPool.GetChild(0) as RectTransform;
		dialog.SetAsLastSibling();
		dialog.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(master);
		// Low popularity picks the low text; any other popularity shows the medium text.
		string popularityKey = ItemPriceManager.Instance.GetPopularity(master) == ItemPriceInfo.Popularity.Low ? I2Key_LowPopularity : I2Key_MediumPopularity;

		var Text = dialog.GetComponentInChildren<Text>();
		Text.text = Localization.Get(popularityKey);

		/* I need to recalculate the dialog rect to adapt it to the text textwidth. 
		* The problem I faced is that the rect transform (modified by the contentSizeFitter)
		* is updated on LateUpdate - or at least the text width is not up to date instanly, 
		* so I'm forcing the calc. Maybe is something related to the Canvas' Update modes*/
		LayoutRebuilder.ForceRebuildLayoutImmediate(Text.rectTransform);
		// Width = text x offset + preferred text width + 10 of padding; e.g. an offset of 20 and a
		// text width of 100 gives 130, with the height kept.
		dialog.sizeDelta = new Vector2(Text.rectTransform.anchoredPosition.x + Text.preferredWidth + 10f, dialog.sizeDelta.y);

		// animate dialog
		var canvasGroup = dialog.GetComponent<CanvasGroup>();
		var dialogRect = dialog.GetComponent<RectTransform>();
		// Alpha is reset first so the reused dialog is visible again after its previous fade.
		canvasGroup.alpha = 1;
		Vector3 p = this.transform.position;
		// Appears 32 units above the cash point, rises 24 more over 0.5 s, stays visible for 1 s
		// and then fades out over 0.5 s.
		dialogRect.transform.position = new Vector3(p.x, p.y + 32);
		dialogRect.transform.DOMoveY(24, 0.5f).SetRelative();
		canvasGroup.DOFade(0, 0.5f).SetDelay(1.0f);
	}

	public bool IsInstantActionBlocked()
	{
		return !visitorBuying;
	}

	public string GetInstantActionText()
	{
		return Localization.Get("GUI/ACTION_TRIGGER_SELL");
	}

	public string GetLongPressedActionText()
	{
		return string.Empty;
	}

	/// <summary>
	/// The long-press action is never available here.
	/// </summary>
	public bool IsLongPressedActionBlocked()
	{
		return true;
	}
}
