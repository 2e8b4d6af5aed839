/*
 * Shows the confirmation popup for an active VIP subscription: Show builds it from a prefab and
 * passes SetData to Init as a deferred callback. SetData fills one renderer per entry of
 * VipPopup.subscriptionBonusList with the percentage read from config, then shows the duration.
 */
using Tanks;
using UnityEngine;

public class ActiveSubscriptionPopup : UIMenu
{
	public UIGrid bonusesGrid;
	public UILabel durationLabel;
	public GameObject vipBonusRenderer;

	public static ActiveSubscriptionPopup Show(int[] config, VIPdata type)
	{
		GameObject popupObject = Create<UIRoot, ActiveSubscriptionPopup>("GUI/popups/vip/ActiveSubscriptionPopup", Vector4.zero);
		ActiveSubscriptionPopup comp = popupObject.GetComponent<ActiveSubscriptionPopup>();

		comp.Init(() => comp.SetData(config, type));

		return comp;
	}

	private void SetData(int[] config, VIPdata type)
	{
		UIUtility.ClearUIGridOrTable(bonusesGrid.transform);

		GameObject rendererObject;
		foreach (var bonus in VipPopup.subscriptionBonusList)
		{
			rendererObject = NGUITools.AddChild(bonusesGrid.gameObject, vipBonusRenderer);
			VipBonusRenderer render = rendererObject.GetComponent<VipBonusRenderer>();
			render.valueLabel.color = new Color32(255, 255, 255, 255);
			render.SetData(Localization.Get("vipBonus" + bonus.Value1), "+" + config[(int)bonus.Value2] + "%");
			NGUIToolsExt.BringForwardInParent(bonusesGrid.gameObject, rendererObject);
		}

		// Only the 1-day and 7-day types are checked, so any other type, including GoldFor30Day,
		// falls through to 30 days.
		int days = type == VIPdata.GoldFor1Day ? 1 : (type == VIPdata.GoldFor7Day ? 7 : 30);
		durationLabel.text = string.Format(Localization.Get("activeSubscriptionPopup.duration"), days);
		bonusesGrid.Reposition();
	}
}
