/*
 * Builds the hire tab grid. It lists hired units first, then clan mercenaries that pass the owner
 * and tier filters. Clicks on cards go to OnTankClick. A hired unit goes straight to the caller's
 * handler, and any other unit goes through the money and flag checks and then the hire popup and
 * server request. After a successful hire, a bought reset or a card's expiry, SetData runs again
 * and rebuilds everything. Update refreshes the recruitment label and countdown every 0.5 s.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Tanks;

public class MercenariesTabContent : MonoBehaviour
{
	/// <summary>
	/// Seconds between label refreshes; Update accumulates deltaTime against it.
	/// </summary>
	private const float fxUpdateFrequency = 0.5f;
	public UIButton skipWaitingButton;
	public UILabel  infoLabelName;
	public UILabel  infoLabelValue;
	public UIGrid	tankGrid;
	public UIScrollView scrollView;
	public GameObject tankPrefab;
	
	private float fxUpdateTime;
	private Action<HangarUnit> onTankClick;

	public void SetData(Action<HangarUnit> onTankClick)
	{
		this.onTankClick = onTankClick;
		
		// Clearing first lets SetData serve as the full rebuild path whenever it is called again.
		UIUtility.ClearUIGridOrTable(tankGrid.transform);
	
		List<HangarUnit> mercenaries = Query.instance.ClanUnits;
		List<HangarUnit> hired = Query.instance.HiredUnits;

		if (hired != null)
		{
			foreach (HangarUnit tank in hired)
			{
				GameObject tankObj = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
				SelectionHireTankRenderer tankRenderer = tankObj.GetComponent<SelectionHireTankRenderer>();
				// Each card gets a refresh callback that rebuilds the whole list with the same
				// handler.
				tankRenderer.SetData(tank, OnTankClick, () =>
				{
					SetData(onTankClick);
				});
			}
		}
		
		if (mercenaries != null)
		{
			int currentUserTier = Query.instance.CurrentUser.Tier;

			foreach (HangarUnit mercenary in mercenaries)
			{
				// The user's own units are skipped. Below tier 8, higher-tier units are hidden
				// too: a tier 5 user hides a tier 6 unit, but a tier 8 user sees every tier.
				if (mercenary.user == Query.instance.CurrentUser.id
					|| (currentUserTier < 8 && mercenary.unit.tier > currentUserTier))
				{
					continue;
				}

				GameObject tankObj = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
				SelectionHireTankRenderer tankRenderer = tankObj.GetComponent<SelectionHireTankRenderer>();
				tankRenderer.SetData(mercenary, OnTankClick, () =>
				{
					SetData(onTankClick);
				});
			}
		}
		
		tankGrid.Reposition();
		scrollView.ResetPosition();
		
		UpdateHireTime();
	}
	
	public void OnSkipWaitClick()
	{
		// The gold check uses the same setting that the confirmation text shows, truncated to int.
		if (Query.instance.CurrentUser.gold < (int)Settings.Get<JSONObject>(Def.UnitHirePriceG).n)
		{
			DialogScreen.ShowInfo(Localization.Get("ERRGOLD"));
		}
		else
		{
			DialogScreen.Show(string.Format(Localization.Get("selectionUnits.confirmResetTime"), (int) Settings.Get<JSONObject>(Def.UnitHirePriceG).n), string.Empty, delegate()
			{
				SharingService.Instance.HireAgain(null, delegate (RequestResult result)
				{
					// After success the list is rebuilt so the flag state and the cards come from
					// fresh data.
					SetData(onTankClick);

				}, delegate (RequestResult result)
				{
					DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
				});
			});
		}
	}

	private void OnTankClick(HangarUnit tank)
	{
		if (tank.IsHired())
		{
			onTankClick(tank);
		}
		else
		{
			// The flag check comes before the price check, so a flagged user sees ERRTANKHIRED
			// even when short of money.
			if (Query.instance.CurrentUser.HasFlag(Flags.HireUnit))
			{
				DialogScreen.ShowInfo(Localization.Get("ERRTANKHIRED"));
			}
			else if (SharingService.GetHirePriceM(tank) > Query.instance.CurrentUser.GetMoney())
			{
				DialogScreen.ShowInfo(Localization.Get("ERRMONEY"));
			}
			else
			{
				HirePopup.Show(tank, () =>
				{
					// The wait screen covers the request, and both the success and error paths
					// hide it.
					ActionScreen.Show(Localization.Get("WAIT"));
					SharingService.Instance.HireUnit(tank, null, (RequestResult result) =>
					{
                        SetData(onTankClick);
						ActionScreen.Hide();
						FastPopup.Show(Localization.Get("SUCCESS"), string.Empty, delay: 0.5f);
					}, (RequestResult result) =>
					{
						ActionScreen.Hide();
						DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
					});
				});
			}
		}
	}

	public void UpdateTank(HangarUnit tank)
	{
	}

	public void Update()
	{
		fxUpdateTime += Time.deltaTime;
		
		if (fxUpdateTime >= fxUpdateFrequency)
		{
			// Subtracting keeps the overshoot: a 0.6 s frame leaves 0.1 s toward the next tick.
			fxUpdateTime -= fxUpdateFrequency;
			UpdateHireTime();
		}
	}
	
	private void UpdateHireTime()
	{
		bool available = !Query.instance.CurrentUser.HasFlag(Flags.HireUnit);
		
		skipWaitingButton.gameObject.SetActive(!available);
		
		infoLabelName.text = Localization.Get(!available ? "selectionUnits.nextRecruitment" : "selectionUnits.availableToRecruit");
		
		double millisecondsInDay = (double) Utility.TimeUtility.MillisecondsInDay;
		
		// This is the time until the next server day boundary. With day length D and server time
		// 3·D + 1000, 1000 ms have passed, so D − 1000 ms remain.
		double timeLeft = millisecondsInDay - Query.LocalTimeToServer(Query.GetTimeNow()) % millisecondsInDay;
		
		// While recruiting is open, the label shows hires left out of 5, so 2 hired shows 3/5.
		infoLabelValue.text = !available ? global::Utility.TimeUtility.FormatTimeShort((int)(timeLeft/1000)) : string.Concat(5 - Query.instance.CurrentUser.hiredTanks,"/", 5);
	}
}
