/*
 * Builds the shop tab from the run statistics: customer and thief counts, a day-progress slider,
 * up to four stacked sections and a gold total. The sections are items sold, sales-box sales,
 * robbed items and the quest reward; each is placed at a running height and hidden when empty.
 * When the parent panel is talking with the helper, a separate layout shows only the helper's
 * sales in tabs[4] and then resets the run statistics.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class ShopResultsShopTab : ShopResultsTab
{
	[Space]
	public GameObject prefabItemSold;
	public GameObject prefabSalesBoxItemSold;

	[Space]
	public Text textThieves = null;
	public Text textCustomers = null;
	public Text textTotal = null;
	public Slider sliderDayProgress = null;

	public override void Init()
	{
		// The layout is chosen by the parent ShopResultsPanel's talkingWithHelper flag, so this
		// tab needs that panel above it in the hierarchy.
		var parentPanel = GetComponentInParent<ShopResultsPanel>();

		if (!parentPanel.talkingWithHelper)
			InitShopTabs();
		else
			InitHelperTab();

		base.Init();
	}

	void InitHelperTab()
	{
		// Helper results have no customer or thief counts and no day progress, so these show "-"
		// and an empty slider.
		textCustomers.text = "-";
		textThieves.text = "-";

		sliderDayProgress.value = 0f;

		//1---------------------------------------------------------------

		bool activeTab1 = HeroStatistics.Instance.helperItemsSoldThisRun.Count > 0;

		float height = initialHeight;

		int moneyTotal = 0;

		// All shop sections are hidden, and only tabs[4] is placed, at initialHeight.
		tabs[0].SetActive(false);
		tabs[1].SetActive(false);
		tabs[2].SetActive(false);
		tabs[3].SetActive(false);

		tabs[4].SetPosition(height);
		tabs[4].SetActive(activeTab1);
		if (activeTab1)
		{
			// The section's first Text shows the helper's gold, which is also the whole total.
			tabs[4].tabContent.GetComponentInChildren<Text>().text = HeroStatistics.Instance.totalHelperGoldThisRun.ToString("N0");
			moneyTotal += HeroStatistics.Instance.totalHelperGoldThisRun;

			for (int i = 0; i < HeroStatistics.Instance.helperItemsSoldThisRun.Count; i++)
			{
				var item = tabs[4].AddElement(prefabSalesBoxItemSold);
				_createdObjects.Add(item);

				ItemMaster itemSold = HeroStatistics.Instance.helperItemsSoldThisRun[i];

				item.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(itemSold);
			}

			height -= tabs[4].GetHeight();
			Debug.LogFormat("Height: {0}", height);
		}

		height += finalHeight;

		scroll.content.sizeDelta = new Vector2(0f, Mathf.Max(initialContentSize.y, Mathf.Abs(height)));
		scroll.DOVerticalNormalizedPos(1f, 0f).SetUpdate(true);

		textTotal.text = moneyTotal.ToString("N0");

		HeroStatistics.Instance.ResetShopThisRunStatistics();
	}

	void InitShopTabs()
	{
		int customersToday = HeroStatistics.Instance.customersThisRun;
		int thievesToday = HeroStatistics.Instance.thievesThisRun;

		// Counts of zero or less show "-".
		textCustomers.text = (customersToday <= 0) ? "-" : customersToday.ToString("N0");
		textThieves.text = (thievesToday <= 0) ? "-" : thievesToday.ToString("N0");

		sliderDayProgress.value = 0f;
		// The slider animates from 0 to the night filter's fade times 100 over 0.5 s of unscaled
		// time; for example, a fade of 0.4 gives 40.
		sliderDayProgress.DOValue(CameraManager.Instance.nightFilter.GetFade() * 100f, 0.5f).SetUpdate(true);

		bool activeTab1 = HeroStatistics.Instance.itemsSoldThisRun.Count > 0;
		bool activeTab2 = HeroStatistics.Instance.salesBoxItemsSoldThisRun.Count > 0;
		bool activeTab3 = HeroStatistics.Instance.robbedItemsThisRun.Count > 0;
		bool activeTab4 = HeroStatistics.Instance.questRewardsThisRun > 0;

		float height = initialHeight;

		int moneyTotal = 0;

		//1---------------------------------------------------------------

		Debug.LogFormat("Height: {0}", height);
		tabs[0].SetPosition(height);
		tabs[0].SetActive(activeTab1);
		if (activeTab1)
		{
			for (int i = 0; i < HeroStatistics.Instance.itemsSoldThisRun.Count; i++)
			{
				var item = tabs[0].AddElement(prefabItemSold);
				_createdObjects.Add(item);

				ShopResultItemSold itemScript = item.GetComponent<ShopResultItemSold>();
				// The item, quantity and price lists are read at the same index, so they must keep
				// the same length and order.
				itemScript.Init(HeroStatistics.Instance.itemsSoldThisRun[i], HeroStatistics.Instance.itemsSoldQuantityThisRun[i], HeroStatistics.Instance.itemsSoldPriceThisRun[i]);

				// Only sold items add their prices row by row. Sales-box gold is added once as a
				// total, and robbed items add nothing.
				moneyTotal += HeroStatistics.Instance.itemsSoldPriceThisRun[i];
			}

			height -= tabs[0].GetHeight();
			Debug.LogFormat("Height: {0}", height);
		}

		//2---------------------------------------------------------------

		tabs[1].SetPosition(height);
		tabs[1].SetActive(activeTab2);
		if (activeTab2)
		{
			moneyTotal += HeroStatistics.Instance.totalSalesBoxGoldThisRun;
			// The sales-box section shows its gold total in its first Text. Its rows carry only
			// the item sprite.
			tabs[1].tabContent.GetComponentInChildren<Text>().text = HeroStatistics.Instance.totalSalesBoxGoldThisRun.ToString("N0");

			for (int i = 0; i < HeroStatistics.Instance.salesBoxItemsSoldThisRun.Count; i++)
			{
				var item = tabs[1].AddElement(prefabSalesBoxItemSold);
				_createdObjects.Add(item);

				ItemMaster itemSold = HeroStatistics.Instance.salesBoxItemsSoldThisRun[i];

				item.transform.GetChild(0).GetComponent<Image>().overrideSprite = ItemDatabase.GetSprite(itemSold);
			}

			height -= tabs[1].GetHeight();
			Debug.LogFormat("Height: {0}", height);
		}

		//3---------------------------------------------------------------

		tabs[2].SetPosition(height);
		tabs[2].SetActive(activeTab3);
		if (activeTab3)
		{
			for (int i = 0; i < HeroStatistics.Instance.robbedItemsThisRun.Count; i++)
			{
				var item = tabs[2].AddElement(prefabItemSold);
				_createdObjects.Add(item);

				ShopResultItemSold itemScript = item.GetComponent<ShopResultItemSold>();
				// Robbed prices are negated for display and drawn in red, so 150 shows as -150.
				// They are not subtracted from moneyTotal.
				itemScript.Init(HeroStatistics.Instance.robbedItemsThisRun[i], HeroStatistics.Instance.robbedItemsQuantityThisRun[i], -HeroStatistics.Instance.robbedItemsPriceThisRun[i]);

				itemScript.textGold.color = new Color32(207, 80, 44, 255);
			}

			height -= tabs[2].GetHeight();
			Debug.LogFormat("Height: {0}", height);
		}

		//4---------------------------------------------------------------

		tabs[3].SetPosition(height);
		tabs[3].SetActive(activeTab4);
		if (activeTab4)
		{
			// The quest reward is a single row. Passing quantity 0 hides its quantity text, and a
			// generated item shows the quest's localized name.
			var item = tabs[3].AddElement(prefabItemSold);
			_createdObjects.Add(item);

			ShopResultItemSold itemScript = item.GetComponent<ShopResultItemSold>();
			itemScript.Init(HeroStatistics.Instance.questReward, HeroStatistics.Instance.questRewardItem, 0, HeroStatistics.Instance.questRewardsThisRun);

			moneyTotal += HeroStatistics.Instance.questRewardsThisRun;

			height -= tabs[3].GetHeight();
			Debug.LogFormat("Height: {0}", height);
		}

		//5---------------------------------------------------------------

		tabs[4].SetActive(false);

		height += finalHeight;

		// The content height is the stacked height plus finalHeight, and never less than
		// initialContentSize.y.
		scroll.content.sizeDelta = new Vector2(0f, Mathf.Max(initialContentSize.y, Mathf.Abs(height)));

		textTotal.text = moneyTotal.ToString("N0");
	}
}
