/*
 * Previews one VIP subscription before purchase: the title with the VIP level, the subscription
 * bonuses, the duration and the price, all read from the given config. Show stores the type and
 * buy callback inside the Init callback, before SetData runs. OnBuyClick then checks the user's
 * gold and hands the type back to the caller.
 */
using System;
using Tanks;
using UnityEngine;

public class VipSubscriptionInfoPopup : UIMenu
{
	public UILabel titleLabel;
	public UIGrid bonusesGrid;
	public UILabel durationLabel;
	public UILabel priceLabel;
	public GameObject vipBonusRenderer;

	private VIPdata type;
	private int price;
	private Action<VIPdata> onBuyClick;

	public static VipSubscriptionInfoPopup Show(int[] config, VIPdata type, Action<VIPdata> onBuyClick)
	{
		GameObject popupObject = Create<UIRoot, VipSubscriptionInfoPopup>("GUI/popups/vip/VipSubscriptionInfoPopup", Vector4.zero);
		VipSubscriptionInfoPopup popup = popupObject.GetComponent<VipSubscriptionInfoPopup>();

		popup.Init(() => 
			{
				popup.type = type;
				popup.onBuyClick = onBuyClick;
				popup.SetData(config, type);
			});

		return popup;
	}

	private void SetData(int[] config, VIPdata type)
	{
		titleLabel.text = string.Format(Localization.Get("subscrptionInfoPopup.title"), Heap.romanTierSymbols[config[(int)VIPdata.LevelVIP]]);
		UIUtility.ClearUIGridOrTable(bonusesGrid.transform);

		GameObject bonusObject;
		foreach (var bonus in VipPopup.subscriptionBonusList)
		{
			bonusObject = NGUITools.AddChild(bonusesGrid.gameObject, vipBonusRenderer);
			VipBonusRenderer render = bonusObject.GetComponent<VipBonusRenderer>();
			render.valueLabel.color = new Color32(255, 255, 255, 255);
			render.SetData(Localization.Get("vipBonus" + bonus.Value1), "+" + config[(int)bonus.Value2] + "%");
			NGUIToolsExt.BringForwardInParent(bonusesGrid.gameObject, bonusObject);
		}

		int days = type == VIPdata.GoldFor1Day ? 1 : (type == VIPdata.GoldFor7Day ? 7 : 30);
		durationLabel.text = string.Format(Localization.Get("activeSubscriptionPopup.duration"), days);
		// The subscription type doubles as the config index of its price, the same lookup VipPopup
		// uses for its price labels.
		price = config[(int)type];
		priceLabel.text = price.ToString();
		bonusesGrid.Reposition();
	}

	public void OnBuyClick()
	{
		// With too little gold, an error is shown and the popup stays open. Otherwise the callback
		// runs and the popup closes, even when no callback was given.
		if (Query.instance.CurrentUser.gold < price)
		{
			DialogScreen.ShowInfo(Localization.Get("ERRGOLD"));
			return;
		}

		if (onBuyClick != null)
			onBuyClick(type);

		Close();
	}
}
