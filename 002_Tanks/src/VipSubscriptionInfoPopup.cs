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
		GameObject obj = Create<UIRoot, VipSubscriptionInfoPopup>("GUI/popups/vip/VipSubscriptionInfoPopup", Vector4.zero);
		VipSubscriptionInfoPopup comp = obj.GetComponent<VipSubscriptionInfoPopup>();

		comp.Init(() => 
			{
				comp.type = type;
				comp.onBuyClick = onBuyClick;
				comp.SetData(config, type);
			});

		return comp;
	}

	private void SetData(int[] config, VIPdata type)
	{
		titleLabel.text = string.Format(Localization.Get("subscrptionInfoPopup.title"), Heap.romanTierSymbols[config[0]]);
		UIUtility.ClearUIGridOrTable(bonusesGrid.transform);

		GameObject obj;
		foreach (var bonus in VipPopup.subscriptionBonusList)
		{
			obj = NGUITools.AddChild(bonusesGrid.gameObject, vipBonusRenderer);
			VipBonusRenderer render = obj.GetComponent<VipBonusRenderer>();
			render.valueLabel.color = new Color32(255, 255, 255, 255);
			render.SetData(Localization.Get("vipBonus" + bonus.Value1), "+" + config[(int)bonus.Value2] + "%");
			NGUIToolsExt.BringForwardInParent(bonusesGrid.gameObject, obj);
		}

		int days = type == VIPdata.GoldFor1Day ? 1 : (type == VIPdata.GoldFor7Day ? 7 : 30);
		durationLabel.text = string.Format(Localization.Get("activeSubscriptionPopup.duration"), days);
		price = config[(int)type];
		priceLabel.text = price.ToString();
		bonusesGrid.Reposition();
	}

	public void OnBuyClick()
	{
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
