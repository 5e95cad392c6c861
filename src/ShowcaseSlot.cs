/*
 * Holds one display position's stack, anchor, price labels and pick state. SetItem parents a stack
 * under itemPosition, turns off its walk pickup and collision, plays a drop-in and shows the total
 * price. RetrieveItem hands the stack back only while canPick is true. SetPrice and RetrieveItem
 * share _digits, the index of the active price label child, so it can be hidden before another is
 * shown.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ShowcaseSlot
{
	public ItemStack itemStack;
	public Transform itemPosition;

	public TargetPoint point;

	public Transform priceLabelsParent;
	public RectTransform priceLabelsRectParent;
	public Text textPrice;

	public bool isCool;
	
	public SpriteDepthOrderRender spriteDepthOrder;

	/// <summary>
	/// ShowcaseInventoryPanel clears this while the price is being edited.
	/// </summary>
	public bool canPick = true;
	
	public event Action OnItemRetrieved;

	private int _digits;
	
	public void SetItem(ItemStack item) {
		this.itemStack = item;
		if(this.itemStack != null) {
			this.itemStack.pickOnWalk.CanPick = false;
			this.itemStack.Show();
			this.itemStack.DisableCollision();
			this.itemStack.transform.SetParent(this.itemPosition);
			this.itemStack.transform.Reset();
			// A random 0.1-0.3 s delay staggers items. The art fades in from alpha 0 and bounces
			// down from 16 units above, on scaled time.
			float delay =UnityEngine.Random.Range(0.1f, 0.3f);
			float duration = 0.3f;
			SpriteRenderer spriteItemArt = this.itemStack.itemArt.GetComponentInChildren<SpriteRenderer>();
			if(spriteItemArt){
				spriteItemArt.color = new Color(1f,1f,1f,0f);
				spriteItemArt.DOFade(1f,duration).SetDelay(delay).SetEase(Ease.OutExpo).SetUpdate(false);
			}
			
			this.itemStack.itemArt.transform.localPosition = Vector3.up*16f;
			this.itemStack.itemArt.transform.DOLocalMoveY(0f,duration).SetDelay(delay).SetEase(Ease.OutBounce).SetUpdate(false);
			SpriteDepthOrderRender spriteDepth = this.itemStack.itemShadow.GetComponent<SpriteDepthOrderRender> ();
			if(this.spriteDepthOrder) {
				spriteDepth.SetOver(this.spriteDepthOrder);
				this.itemStack.depthOrderer.SetOver(spriteDepth);
			}
			// Total price, e.g. unit price 25 × quantity 4 = 100.
			this.SetPrice(this.itemStack.unitSellingPrice*this.itemStack.Quantity);
		}
		else {
			this.SetPrice(0);
		}
	}

	public ItemStack RetrieveItem() {
		ItemStack item = null;
		if(canPick) {
			item = this.itemStack;
			this.itemStack = null;
		
			if(this.OnItemRetrieved != null) {
				this.OnItemRetrieved();
			}
		
			this.priceLabelsRectParent.GetChild(_digits).gameObject.SetActive(false);
			this.textPrice.text = string.Empty;
		}
		return item;
	}
	
	public void SetPrice(int price) {
		GameObject priceLabel = this.priceLabelsRectParent.GetChild(this._digits).gameObject;
		priceLabel.SetActive(false);
		if(price <= 0) {
			this.textPrice.text = string.Empty;
		}
		else {
			this._digits = 0;
			// _digits is the digit count minus one, capped at 4. A price of 100 gives 2, so child
			// 2 is shown. A positive price needs itemStack for depth ordering.
			if(price >= 10) this._digits++;
			if(price >= 100) this._digits++;
			if(price >= 1000) this._digits++;
			if(price >= 10000) this._digits++;
			priceLabel = this.priceLabelsRectParent.GetChild(this._digits).gameObject;
			SpriteDepthOrderRender spriteDepth = priceLabel.GetOrAddComponent<SpriteDepthOrderRender>();
			spriteDepth.SetOver(this.itemStack.depthOrderer);
			
			this.textPrice.text = price.ToString();
			priceLabel.SetActive(true);
		}
	}
}
