/*
 * Popup that offers gold for watching an ad, up to three times. Awake adds a non-selectable,
 * double-sized reward item. SetData shows the gold per ad and the attempts left, and runs again
 * after each rewarded ad.
 */
using System;
using Tanks;
using UnityEngine;

public class CommercialPopup : UIMenu
{
	private const int adsPerDay = 3;

	public UIWidget rewardContainer;

	public UILabel countLabel;

	public GameObject rewardPrefab;

	private ItemRenderer rewardRenderer;

	private void Awake()
	{
		GameObject rewardObject = NGUITools.AddChild(rewardContainer.gameObject, rewardPrefab);
		rewardRenderer = rewardObject.GetComponent<ItemRenderer>();
		rewardRenderer.SetSelectable(false);
		rewardRenderer.transform.localScale = new Vector3(2f, 2f, 2f);
		rewardContainer.gameObject.BringForwardInParent(rewardRenderer.gameObject);
	}

	public static CommercialPopup Show()
	{
		GameObject popupObject = UIMenu.Create<UIRoot, CommercialPopup>("GUI/popups/commercial/CommercialPopup", Vector4.zero);
		CommercialPopup popup = popupObject.GetComponent<CommercialPopup>();
		popup.Init(popup.SetData);
		return popup;
	}

	public void SetData()
	{
		rewardRenderer.SetData(BonusType.Gold, 0, (int)Settings.Get<JSONObject>(Def.GoldPerAd).n);
		// Remaining attempts are 3 minus those used, e.g. one used attempt shows 2 of 3.
		countLabel.text = string.Format(Localization.Get("commercialPopup.attempts"), 3 - EventService.Instance.GetBonusAdsAttempt(Cell.BonusType.FreeGold), 3);
	}

	public void OnButtonClick()
	{
		// Three or more used attempts show an error instead of an ad.
		if (EventService.Instance.GetBonusAdsAttempt(Cell.BonusType.FreeGold) >= 3)
		{
			DialogScreen.ShowInfo(Localization.Get("ERRFREEGOLDAMOUNT"));
		}
		else
		{
			ActionScreen.Show(Localization.Get("WAIT"));
			AdManager.Instance.ShowAd(AdManager.AdRewardType.goldbonus, new Action(delegate
			{
				ActionScreen.Hide();
				ShopPurchaseComplete.ShowResource(BonusType.Gold, (int)Settings.Get<JSONObject>(Def.GoldPerAd).n);
				SetData();
			}), new Action(delegate
			{
				ActionScreen.Hide();
			}));
		}
	}
}
