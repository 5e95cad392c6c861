/*
 * Builds the popularity tab from four per-run lists of items whose popularity changed. It keeps
 * only the items whose current popularity still matches each list's target. Three sections are
 * stacked from top to bottom: items that became popular, items that reached neutral from either
 * side, and items that fell to low. Each section sits at a running height and is hidden when
 * empty. The method then sizes the scroll content and resets the run statistics, so anything else
 * that reads them must run first.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;
using UnityEngine.UI;

public class ShopResultsPopularityTab : ShopResultsTab
{
	[Space]
	public GameObject prefabPopularityChanged = null;
	public Sprite spriteDownArrow = null;

	public Color colorAscend;
	public Color colorDescend;

	[Space]
	public Text textAscended = null;
	public Text textDescended = null;

	public override void Init()
	{
		InitPopularityTabs();
		base.Init();
	}

	void InitPopularityTabs()
	{
		float height = initialHeight;

		var items1 = HeroStatistics.Instance.popularityAscendedToNeutral;
		var items2 = HeroStatistics.Instance.popularityAscendedToPopular;

		var items3 = HeroStatistics.Instance.popularityDescendedToNeutral;
		var items4 = HeroStatistics.Instance.popularityDescendedToLow;

		// These calls edit the HeroStatistics lists in place. An item in the ascended-to-neutral
		// list whose popularity is no longer Neutral is dropped for good.
		CheckEndPopularity(items1, ItemPriceInfo.Popularity.Neutral);
		CheckEndPopularity(items2, ItemPriceInfo.Popularity.Popular);

		CheckEndPopularity(items3, ItemPriceInfo.Popularity.Neutral);
		CheckEndPopularity(items4, ItemPriceInfo.Popularity.Low);

		// The indices and flags cross over: tabs[0] (popular) uses activeTab3, tabs[1] (neutral)
		// uses activeTab2, and tabs[2] (low) uses activeTab1.
		bool activeTab1 = items4.Count > 0;
		bool activeTab2 = (items1.Count + items3.Count) > 0;
		bool activeTab3 = items2.Count > 0;

		int totalDescended = items3.Count + items4.Count;
		int totalAscended = items1.Count + items2.Count;

		// Counts of zero show "-" instead of 0.
		textDescended.text = (totalDescended <= 0) ? "-" : totalDescended.ToString("N0");
		textAscended.text = (totalAscended <= 0) ? "-" : totalAscended.ToString("N0"); ;

		Debug.LogFormat("Height: {0}", height);
		tabs[0].SetPosition(height);
		tabs[0].SetActive(activeTab3);
		if (activeTab3)
		{
			for (int i = 0; i < items2.Count; i++)
			{
				var item = tabs[0].AddElement(prefabPopularityChanged);
				_createdObjects.Add(item);

				ItemMaster itemSold = items2[i];

				item.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(itemSold);

				var img2 = item.transform.GetChild(1).GetComponent<Image>();
				img2.overrideSprite = spriteDownArrow;
				// Ascending rows reuse the down-arrow sprite, turned 180° and tinted colorAscend.
				// Descending rows keep it unturned and tinted colorDescend.
				img2.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 180f);
				img2.color = colorAscend;
			}

			// Each visible section lowers height by its own height, so the next section starts
			// right below it. For example, a start of -20 with sections 100 and 60 tall gives
			// -120, then -180.
			height -= tabs[0].GetHeight();
			Debug.LogFormat("Height: {0}", height);
		}

		tabs[1].SetPosition(height);
		tabs[1].SetActive(activeTab2);
		if (activeTab2)
		{
			for (int i = 0; i < items1.Count; i++)
			{
				var item = tabs[1].AddElement(prefabPopularityChanged);
				_createdObjects.Add(item);

				ItemMaster itemSold = items1[i];

				item.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(itemSold);

				var img2 = item.transform.GetChild(1).GetComponent<Image>();
				img2.overrideSprite = spriteDownArrow;
				img2.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 180f);
				img2.color = colorAscend;
			}

			for (int i = 0; i < items3.Count; i++)
			{
				var item = tabs[1].AddElement(prefabPopularityChanged);
				_createdObjects.Add(item);

				var itemSold = items3[i];

				item.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(itemSold);

				var img2 = item.transform.GetChild(1).GetComponent<Image>();
				img2.overrideSprite = spriteDownArrow;
				img2.color = colorDescend;
			}

			height -= tabs[1].GetHeight();
			Debug.LogFormat("Height: {0}", height);
		}

		tabs[2].SetPosition(height);
		tabs[2].SetActive(activeTab1);
		if (activeTab1)
		{
			for (int i = 0; i < items4.Count; i++)
			{
				var item = tabs[2].AddElement(prefabPopularityChanged);
				_createdObjects.Add(item);

				var itemSold = items4[i];

				item.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(itemSold);

				var img2 = item.transform.GetChild(1).GetComponent<Image>();
				img2.overrideSprite = spriteDownArrow;
				img2.color = colorDescend;
			}

			height -= tabs[2].GetHeight();
			Debug.LogFormat("Height: {0}", height);
		}

		// The content height is the absolute stacked height, but never less than
		// initialContentSize.y. For example, -180 plus a finalHeight of -20 gives 200.
		height += finalHeight;

		scroll.GetRectTransform().sizeDelta = new Vector2(initialContentSize.x, initialContentSize.y);
		scroll.content.sizeDelta = new Vector2(0f, Mathf.Max(initialContentSize.y, Mathf.Abs(height)));
		// A zero-duration unscaled tween snaps the view to the top.
		scroll.DOVerticalNormalizedPos(1f, 0f).SetUpdate(true);

		HeroStatistics.Instance.ResetShopThisRunStatistics();
	}

	void CheckEndPopularity(System.Collections.Generic.List<ItemMaster> list, ItemPriceInfo.Popularity popularity)
	{
		// Removes every item whose current popularity differs from the target, editing the
		// caller's list in place.
		list.RemoveAll(x => ItemPriceManager.Instance.GetPopularity(x) != popularity);
	}
}
