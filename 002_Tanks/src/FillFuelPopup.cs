/*
 * Drives a fuel refill popup in two modes built from one prefab: Show sets it up for normal
 * headquarters fuel through SetData, and ShowEvent sets it up for event tower fuel through
 * SetEventData. Each setup method sets the icons, amount labels and price. It then rewires the
 * onClick lists of the free, gold and VIP buttons to the handlers for its mode, so the same
 * buttons call different methods in each mode. Every handler starts an ad, a gold purchase or a
 * server request and then closes the popup.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Контроллер окошка для пополнения боевых действий
/// </summary>
public class FillFuelPopup : UIMenu
{
	/// <summary>
	/// The free label shows the amount an ad restores. The gold and VIP labels show the amount
	/// still needed to reach the fuel limit.
	/// </summary>
	public UILabel labelFuelAddByFreeRestore;
	public UILabel labelFuelAddByVipRestore;
	public UILabel labelFuelAddByRestore;
	public UILabel labelPrice;
	public UILabel descLabel;
	public UILabel vipLabel;
	public UISprite normalFuelIcon;
	public UISprite eventFuelIcon;
	public UIButton btnRestoreFree;
	public UIButton btnRestoreGold;
	public UIButton btnRestoreVip;
	public UIGrid grid;
	private const float fxUpdateFrequency = 1.0f;
	
	public static FillFuelPopup Show()
	{
		GameObject winObj = Create<UIRoot, FillFuelPopup>(
			"GUI/popups/fuel/FillFuelPopup",
			Vector4.zero);
		FillFuelPopup win = winObj.GetComponent<FillFuelPopup>();
		win.Init(win.SetData);
		return win;
	}
	
	public static FillFuelPopup ShowEvent()
	{
		GameObject winObj = Create<UIRoot, FillFuelPopup>(
			"GUI/popups/fuel/FillFuelPopup",
			Vector4.zero);
		FillFuelPopup win = winObj.GetComponent<FillFuelPopup>();
		win.Init(win.SetEventData);
		return win;
	}
	
	private static int GetFuelPrice()
	{
		return Settings.GetFuelPrice();
	}
	
	/// <summary>
	/// Reads the event fuel price from settings as a JSON number and truncates it to int, so 25.9
	/// becomes 25.
	/// </summary>
	private static int GetEventFuelPrice()
	{
		return (int)Settings.Get<JSONObject>(Def.EventFuelPrice).n;
	}
	
	public void OnBtnClickClose()
	{
		UnityEngine.Debug.Log("OnBtnClickClose!");
		Close();
	}

	public void OnBtnClickRestoreNormalFuelForAds()
	{
		UnityEngine.Debug.Log("OnBtnClickRestoreFree!");
		AdManager.Instance.ShowAd(AdManager.AdRewardType.fuel);
		Close();
	}

	public void OnBtnClickRestoreEventFuelForAds()
	{
		UnityEngine.Debug.Log("OnBtnClickRestoreFree!");
		AdManager.Instance.ShowAd(AdManager.AdRewardType.eventfuel);
		Close();
	}

	/// <summary>
	/// If the user's gold is below the price, it shows a dialog whose action opens the gold screen,
	/// and nothing is bought. Otherwise it sends the purchase with no callback. The popup closes in
	/// both branches.
	/// </summary>
	public void OnBtnClickRestoreNormalFuel()
	{
		UnityEngine.Debug.Log("OnBtnClickRestore!");
		int price = GetFuelPrice();
		if (Query.instance.CurrentUser.gold < price)
		{
			DialogScreen.Show(string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), Query.instance.PreparePriceDataStringParameters(price, 0)),
				Localization.Get("ACTION"),
				() =>
				{
					MainScreen.instance.ShowGold();
				},
				null, Localization.Get("YES"), Localization.Get("NO"));
		}
		else
		{
			Query.instance.BuyFuel(null);
		}
		Close();
	}

	/// <summary>
	/// Uses the same gold check as the normal purchase, but the purchase goes through EventService
	/// behind a WAIT screen. Both the success and error callbacks hide that screen, and on error
	/// the localized ErrorKey is shown.
	/// </summary>
	public void OnBtnClickRestoreEventFuel()
	{
		UnityEngine.Debug.Log("OnBtnClickRestore!");
		int price = GetEventFuelPrice();
		if (Query.instance.CurrentUser.gold < price)
		{
			DialogScreen.Show(string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), Query.instance.PreparePriceDataStringParameters(price, 0)),
				Localization.Get("ACTION"),
				() =>
				{
					MainScreen.instance.ShowGold();
				},
				null, Localization.Get("YES"), Localization.Get("NO"));
		}
		else
		{
			ActionScreen.Show(Localization.Get("WAIT"), "", string.Empty);
			EventService.Instance.BuyFuel(true, false, 
				null,
	            new Action<RequestResult>(result =>
				{
					ActionScreen.Hide();
				}),
			    new Action<RequestResult>(errorResult =>
				{
					ActionScreen.Hide();
					DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey), null, null, null);
				}),
				null);
		}
		Close();
	}

	/// <summary>
	/// Sends the same event fuel request with the first flag false and no gold check. SetEventData
	/// shows this button only while a VIP attempt remains.
	/// </summary>
	public void OnBtnClickRestoreEventFuelForVIP()
	{
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		EventService.Instance.BuyFuel(false, false,
			null,
			new Action<RequestResult>(result =>
		    {
			    ActionScreen.Hide();
		    }),
			new Action<RequestResult>(errorResult =>
		    {
			    ActionScreen.Hide();
			    DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey), null, null, null);
		    }),
			null);
		Close();
	}
	
	private void SetData()
	{
		normalFuelIcon.gameObject.SetActive(true);
		eventFuelIcon.gameObject.SetActive(false);
		int currentFuel = Query.instance.GetFuel(Tanks.BuildingType.HeadQuarters);
		int numberFueltoFull = Query.instance.GetLimitFuel() - currentFuel;
		
		// The ad reward is 0.34 of the limit rounded up, so a limit of 40 gives Ceiling(13.6) =
		// 14. The paid options refill the whole gap to the limit.
		double fuelForAds = Math.Ceiling(Query.instance.GetLimitFuel()*0.34);
		
		labelFuelAddByFreeRestore.text = string.Format(Localization.Get("buyFuelPopup.labelRestore"), fuelForAds);
		labelFuelAddByRestore.text = string.Format(Localization.Get("buyFuelPopup.labelRestore"), numberFueltoFull);
		labelFuelAddByVipRestore.text = string.Format(Localization.Get("buyFuelPopup.labelRestore"), numberFueltoFull);

		labelPrice.text = string.Format("{0}", GetFuelPrice());
		
		// Handlers are bound by method name, so renaming a handler unbinds its button. Each
		// assignment replaces the whole onClick list, which drops the other mode's handler.
		btnRestoreFree.onClick = new List<EventDelegate>{ new EventDelegate(this, "OnBtnClickRestoreNormalFuelForAds") };
		btnRestoreGold.onClick = new List<EventDelegate>{ new EventDelegate(this, "OnBtnClickRestoreNormalFuel") };
		
		descLabel.text = Localization.Get("buyFuelPopup.labelDescription");

		btnRestoreVip.gameObject.SetActive(false);
		btnRestoreGold.gameObject.SetActive(true);

		// The free button appears only once the ad system is initialized. In normal mode the VIP
		// button is always hidden.
		if (AdManager.AdInited)
		{
			btnRestoreFree.gameObject.SetActive(true);
		}
		else
		{
			btnRestoreFree.gameObject.SetActive(false);
		}
		
		grid.Reposition();
	}
	
	private void SetEventData()
	{
		vipLabel.text = Localization.Get("vipPopup.tier" + Query.instance.CurrentUser.GetUserVIP());

		normalFuelIcon.gameObject.SetActive(false);
		eventFuelIcon.gameObject.SetActive(true);

		// Both flags compare the bonus-ads attempts used with entry 9 of the VIP data, and the
		// free limit is two higher. With entry 9 = 1: at 0 used only the VIP button shows; at 1
		// used, gold shows plus free if ads are ready; at 3 used, only gold shows.
		bool hasVIPAttempt = EventService.Instance.GetBonusAdsAttempt(Cell.BonusType.None) < Query.instance.CurrentUser.GetVIPData()[9];
		bool hasFreeAttempt = EventService.Instance.GetBonusAdsAttempt(Cell.BonusType.None) < Query.instance.CurrentUser.GetVIPData()[9] + 2;

        int currentFuel = Query.instance.GetFuel(Tanks.BuildingType.EventTower);
        int numberFueltoFull = Query.instance.LimitEventFuel - currentFuel;

		// The event ad label shows half the event fuel limit, computed as a float, so a limit of
		// 40 shows 20.
		labelFuelAddByFreeRestore.text = string.Format(Localization.Get("buyFuelPopup.labelRestore"), Query.instance.LimitEventFuel * 0.5f);
		labelFuelAddByRestore.text = string.Format(Localization.Get("buyFuelPopup.labelRestore"), numberFueltoFull);
		labelFuelAddByVipRestore.text = string.Format(Localization.Get("buyFuelPopup.labelRestore"), numberFueltoFull);
		labelPrice.text = string.Format("{0}", GetEventFuelPrice());
		
		btnRestoreFree.onClick = new List<EventDelegate>{ new EventDelegate(this, "OnBtnClickRestoreEventFuelForAds") };
		btnRestoreGold.onClick = new List<EventDelegate>{ new EventDelegate(this, "OnBtnClickRestoreEventFuel") };
		btnRestoreVip.onClick = new List<EventDelegate>{ new EventDelegate(this, "OnBtnClickRestoreEventFuelForVIP") };
		
		descLabel.text = Localization.Get("buyEventFuelPopup.labelDescription");
		
		btnRestoreVip.gameObject.SetActive(hasVIPAttempt);
		btnRestoreGold.gameObject.SetActive(!hasVIPAttempt);

		if (AdManager.AdInited && !hasVIPAttempt)
		{
			btnRestoreFree.gameObject.SetActive(true);
		}
		else
		{
			btnRestoreFree.gameObject.SetActive(false);
		}

        // This runs after the ads check so that an exhausted free limit hides the free button even
        // when ads are ready.
        if (!hasFreeAttempt)
        {
            btnRestoreFree.gameObject.SetActive(false);
        }
		
		grid.Reposition();
	}
}
