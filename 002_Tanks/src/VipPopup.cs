/*
 * Shows VIP levels as tabs, each with its permanent and subscription bonuses, the 1, 7 and 30-day
 * subscription prices, and the user's progress toward the next level. SetData opens the tab for
 * the user's current level. Each tab click goes through SwitchTab into UpdateData, which rebuilds
 * everything for the selected level. Buying starts in TrySubscribe, which opens
 * VipSubscriptionInfoPopup; confirming there calls Subscribe, which calls VIPService and ends in
 * OnComplete, OnError or OnFail.
 */
using System;
using Tanks;
using UnityEngine;

public class VipPopup : UIMenu
{
	/// <summary>
	/// Each entry pairs a localization suffix, looked up as "vipBonus" plus the name, with a
	/// VIPdata value that is cast to an index into a level's config array.
	/// </summary>
	public static DataHolder<string, VIPdata>[] permanentBonusList = new[] {
		new DataHolder<string, VIPdata>("FuelCapacity", VIPdata.FuelBonus),
		new DataHolder<string, VIPdata>("ShopRefresh", VIPdata.MarketRefreshBonus),
		new DataHolder<string, VIPdata>("EventFuelRestore", VIPdata.EventFuelBonus)
	};

	/// <summary>
	/// Four entries share the SubscriptionBonus index, so they show the same percentage; only
	/// Components reads a separate value. ActiveSubscriptionPopup and VipSubscriptionInfoPopup read
	/// this list too.
	/// </summary>
	public static DataHolder<string, VIPdata>[] subscriptionBonusList = new[] {
		new DataHolder<string, VIPdata>("Experience", VIPdata.SubscriptionBonus),
		new DataHolder<string, VIPdata>("CrewExperience", VIPdata.SubscriptionBonus),
		new DataHolder<string, VIPdata>("Money", VIPdata.SubscriptionBonus),
		new DataHolder<string, VIPdata>("Parts", VIPdata.SubscriptionBonus),
		new DataHolder<string, VIPdata>("Components", VIPdata.SubscriptionDropBonus)
	};

	public UILabel day1PriceLabel;
	public UILabel day7PriceLabel;
	public UILabel day30PriceLabel;

	public UIProgressBar vipProgressBar;
	public UILabel currentVipLevelLabel;
	public UILabel nextVipLevelLabel;
	public UILabel purchasedGoldLabel;

	public UILabel permanentBonusesLabel;
	public UILabel subscriptionBonusesLabel;

	public UIButton day1Button;
	public UIButton day7Button;
	public UIButton day30Button;

	public UIGrid permanentBonusesGrid;
	public UIGrid subscriptionBonusesGrid;
	public UIScrollView scrollView;

	public UIButtonExt[] tabs;
	public GameObject bonusPrefab;

	private int selectedLevel = 1;
	private int currentLevel = 1;

	public static VipPopup Show()
	{
		GameObject popupObject = Create<UIRoot, VipPopup>("GUI/popups/vip/VipPopup", Vector4.zero);
		VipPopup popup = popupObject.GetComponent<VipPopup>();

		popup.Init(() => popup.SetData());
		return popup;
	}

	public void SetData()
	{
		currentLevel = Query.instance.CurrentUser.GetUserVIP();
		SwitchTab(currentLevel);
		// Levels start at 1 while the tabs array starts at 0, so level 2 turns on tabs[1].
		tabs[currentLevel - 1].GetComponent<UIToggle>().value = true;
	}

	public void UpdateData()
	{
		UpdateTabs();

		var user = Query.instance.CurrentUser;
		var selectedConfig = Query.instance.GetVipConfigByLevel(selectedLevel);
		var nextConfig = Query.instance.GetVipConfigByLevel(currentLevel + 1);
		// The purchase buttons work only on the tab of the user's own level; the other tabs are
		// for viewing.
		day1Button.isEnabled = currentLevel == selectedLevel;
		day7Button.isEnabled = currentLevel == selectedLevel;
		day30Button.isEnabled = currentLevel == selectedLevel;
		day1PriceLabel.text = selectedConfig[(int)VIPdata.GoldFor1Day].ToString();
		day7PriceLabel.text = selectedConfig[(int)VIPdata.GoldFor7Day].ToString();
		day30PriceLabel.text = selectedConfig[(int)VIPdata.GoldFor30Day].ToString();
		permanentBonusesLabel.text = string.Format(Localization.Get("vipPopup.permanentBonuses"), Heap.romanTierSymbols[selectedLevel]);
		subscriptionBonusesLabel.text = string.Format(Localization.Get("vipPopup.subscriptionBonuses"), Heap.romanTierSymbols[selectedLevel]);

		UpdateBonuses(selectedConfig);
		// Progress always uses the current level's configs, whichever tab is selected.
		UpdateProgress(user.VIPgold, Query.instance.GetVipConfigByLevel(currentLevel), nextConfig);
	}

	private void UpdateBonuses(int[] selectedConfig)
	{
		UIUtility.ClearUIGridOrTable(permanentBonusesGrid.transform);
		UIUtility.ClearUIGridOrTable(subscriptionBonusesGrid.transform);

		GameObject bonusObject;
		foreach (var bonus in permanentBonusList)
		{
			bonusObject = NGUITools.AddChild(permanentBonusesGrid.gameObject, bonusPrefab);
			VipBonusRenderer bonusRenderer = bonusObject.GetComponent<VipBonusRenderer>();
			bonusRenderer.SetData(Localization.Get("vipBonus" + bonus.Value1), selectedConfig[(int)bonus.Value2].ToString());
		}

		foreach (var bonus in subscriptionBonusList)
		{
			bonusObject = NGUITools.AddChild(subscriptionBonusesGrid.gameObject, bonusPrefab);
			VipBonusRenderer bonusRenderer = bonusObject.GetComponent<VipBonusRenderer>();
			bonusRenderer.SetData(Localization.Get("vipBonus" + bonus.Value1), "+" + selectedConfig[(int)bonus.Value2] + "%");
		}

		permanentBonusesGrid.Reposition();
		subscriptionBonusesGrid.Reposition();

		scrollView.ResetPosition();
	}

	private void UpdateProgress(Double currentGold, int[] currentConfig, int[] nextConfig)
	{
		int max;
		// When there is a next level, the bar runs toward its GoldStart: 150 gold against 300
		// shows 150/300 and 0.5. Otherwise the current level's GoldStart is the target and the
		// max-level text appears.
		if (nextConfig != null)
		{
			max = nextConfig[(int)VIPdata.GoldStart];
			purchasedGoldLabel.text = currentGold + "/" + max;
			nextVipLevelLabel.text = string.Format(Localization.Get("vipPopup.tier"), Heap.romanTierSymbols[currentLevel + 1]);
			vipProgressBar.value = (float)currentGold / max;
		}
		else
		{
			max = currentConfig[(int)VIPdata.GoldStart];
			purchasedGoldLabel.text = currentGold + "/" + currentConfig[(int)VIPdata.GoldStart];
			nextVipLevelLabel.text = Localization.Get("vipPopup.maxLevel");
		}
		vipProgressBar.value = (float)currentGold / max;
		currentVipLevelLabel.text = string.Format(Localization.Get("vipPopup.tier"), Heap.romanTierSymbols[currentLevel]);
	}

	private void UpdateTabs()
	{
		int tab = 1;
		foreach (var tabButton in tabs)
		{
			// Tabs are counted from 1, and each tab above the current level is highlighted; at
			// level 2, tabs 3 onward are highlighted.
			tabButton.SetHighlight(tab > currentLevel);
			tab++;
		}
	}

	private void SwitchTab(int tab)
	{
		selectedLevel = tab;
		UpdateData();
	}

	private void TrySubscribe(VIPdata type)
	{
		// The info popup gets the user's VIP config and Subscribe as its buy callback, so nothing
		// is bought until the user confirms there.
		VipSubscriptionInfoPopup.Show(Query.instance.CurrentUser.GetVIPData(), type, Subscribe);
	}

	private void Subscribe(VIPdata type)
	{
		// The wait screen stays up until one of the three callbacks hides it. On success, VIP data
		// read after the purchase fills the confirmation popup.
		ActionScreen.Show(Localization.Get("WAIT"));
		VIPService.Instance.BuySubscription(type, null, result => OnComplete(type), OnError, OnFail);
	}

	private void OnComplete(VIPdata type)
	{
		ActionScreen.Hide();
		ActiveSubscriptionPopup.Show(Query.instance.CurrentUser.GetVIPData(), type);
	}

	private void OnError(RequestResult result)
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
	}

	private void OnFail(string result)
	{
		// A failure only hides the wait screen and shows no message.
		ActionScreen.Hide();
	}

	#region Event handlers
	public void OnTab1Click()
	{
		SwitchTab(1);
	}

	public void OnTab2Click()
	{
		SwitchTab(2);
	}

	public void OnTab3Click()
	{
		SwitchTab(3);
	}

	public void OnTab4Click()
	{
		SwitchTab(4);
	}

	public void OnTab5Click()
	{
		SwitchTab(5);
	}

	public void OnSubscribe1DayClick()
	{
		TrySubscribe(VIPdata.GoldFor1Day);
	}

	public void OnSubscribe7DaysClick()
	{
		TrySubscribe(VIPdata.GoldFor7Day);
	}

	public void OnSubscribe30DaysClick()
	{
		TrySubscribe(VIPdata.GoldFor30Day);
	}

	public void OnUpgradeClick()
	{
		MainScreen.instance.ShowGold();
	}

	public void OnInfoClick()
	{
		HintMenu.Show(this.gameObject, null, Localization.Get("vipDesc"), null, null, 540, 1f);
	}
	#endregion
}
