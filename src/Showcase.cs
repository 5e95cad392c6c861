/*
 * Keeps the world-side list of display positions for one showcase and acts as its IActionable. In
 * shop mode, Open passes the showcase to the GUI manager's showcase panel, whose grid reads type
 * and itemPositions. Start sets every price label bobbing, SetItemInPosition places or hides
 * stacks, and OnDestroy destroys any stacks still on display.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Showcase : MonoBehaviour, IActionable
{
	/// <summary>
	/// ShowcaseInventoryPanel.InitShowcaseGrid reads each value as a slot count, so Slot2x2
	/// activates 4 GUI slots.
	/// </summary>
	public enum Type {
		Slot1x1 = 1,
		Slot2x1 = 2,
		Slot1x3 = 3,
		Slot2x2 = 4,
	}

	public Type type = Type.Slot1x1;
	
	public bool isFancy;

	public List<ShowcaseSlot> itemPositions;
	
	public bool blocked;
	
	private SoundsShowcase _soundsShowcase;

	void  Awake (){
		this._soundsShowcase = this.gameObject.GetOrAddComponent<SoundsShowcase> ();
    }

    // Use this for initialization
    void Start () {
	    foreach (ShowcaseSlot slot in this.itemPositions) {
		    // Endless yoyo: each label rises 2 units over 1 second, then returns.
		    slot.priceLabelsRectParent.DOLocalMoveY(slot.priceLabelsRectParent.localPosition.y+2f,1).SetLoops(-1,LoopType.Yoyo);
	    }
    }
	
	public void OnDestroy() {
		foreach (ShowcaseSlot slot in this.itemPositions) {
			if(slot.itemStack != null){
				MonoBehaviour.Destroy(slot.itemStack.gameObject);
			}
		}
	}
	
	public void Open() {
		if(HeroMerchant.Instance.currentMode == HeroMerchant.HeroMerchantMode.ShopMode) {
			GUIManager.Instance.GoToShowcasePanel(this);
		}
	}
	public void SetItemInPosition(ItemStack stack, int index) {
		// A null stack hides the previous one. A non-null stack goes through ShowcaseSlot.SetItem,
		// which reparents it, animates it and prices it.
		if(stack == null) {
			if(itemPositions[index].itemStack != null)
				this.itemPositions[index].itemStack.Hide();
		}
		itemPositions[index].itemStack = stack;
		if(stack != null) {
			itemPositions[index].SetItem(stack);
				if(this._soundsShowcase) {
					this._soundsShowcase.PlayPlaceItem();
				}

			Renderer itemSortingLayer = stack.itemQuantityLabel.GetComponentInChildren<Renderer>();
			if(itemSortingLayer) {
				itemSortingLayer.sortingLayerName = "UpperDefault";
			}
		}
		else {
			itemPositions[index].itemStack = null;
		}
	}

	/// <summary>
	/// Long-press is always blocked, so only the instant action is offered.
	/// </summary>
	public bool IsInstantActionBlocked() {
		return blocked;
	}

	public string GetInstantActionText() {
		return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_PLACE");
	}

	public string GetLongPressedActionText() {
		return string.Empty;
	}

	public bool IsLongPressedActionBlocked() {
		return true;
	}
}
