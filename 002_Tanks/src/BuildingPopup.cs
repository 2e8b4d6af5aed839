/*
 * Shows a modal popup for one of the user's buildings. It compares the building's current level
 * config with its next level config and switches the layout between three states: max level, under
 * construction, or ready to build or upgrade. Show stores the building and callbacks, then runs
 * SetData through Init. SetData picks a state, and each state fills the bonus grid and requirement
 * rows. While construction runs, Update refreshes the progress bar and acceleration price. Button
 * handlers check HQ level, money limit, build queue and funds in that order before calling
 * Query.instance.Build, Accelerate or a follow-up popup.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class BuildingPopup : UIMenu
{
	/// <summary>
	/// Seconds between progress refreshes in Update.
	/// </summary>
	private const float fxUpdateFrequency = 0.5f;

	public UILabel levelLabel;

	public UILabel buildingTitle;

	public UITexture buildingImage;

	public UIGrid buildingBonusGrid;

	public GameObject buildingBonusPrefab;

	public UILabel statTitleLabel1;

	public UILabel statTitleLabel2;

	public GameObject hintSpawnPoint;

	public UIWidget upgradeMoneyButtonContainer;

	public UIWidget upgradeGoldButtonContainer;

	public UIWidget upgradeMaxLevelContainer;

	public UIWidget campaignButtonContainer;

	public UILabel upgradePriceLabel;

	public UILabel finishPriceLabel;

	public UILabel campaignLabel;

	public UILabel actionLabel;

	public UILabel buildingProgressTimeLabel;

	public UIProgressBar buildingProgressBar;

	public UIGrid requirementContainer;

	public UILabel reqHQLevelLabel;

	public UILabel reqCampaignLevelLabel;

	public UISprite reqHQicon;

	public UISprite reqCampaignIcon;

	public UILabel statusLabel;

	public UILabel buildTime;

	/// <summary>
	/// Only one hint is kept open; OnInfoClick closes this one before opening another.
	/// </summary>
	private HintMenu currentHint;

	private UserBuilding building;

	/// <summary>
	/// Config of the building's current level.
	/// </summary>
	private Building cb;

	/// <summary>
	/// Config of the next level, or null when the building is at max level; SetData uses null to
	/// choose the max-level layout.
	/// </summary>
	private Building nb;

	/// <summary>
	/// Invoked only after a successful build or acceleration, before the popup closes.
	/// </summary>
	private Action refreshCallback;

	private Action onBeginnerPackClick;

	private Action onGoldClick;

	/// <summary>
	/// Time gathered since the last progress refresh, in seconds.
	/// </summary>
	private float fxUpdateTime;

	public static void Show(UserBuilding building, Action refreshCallback, Action onBeginnerPackClick = null)
	{
		GameObject popupObject = UIMenu.Create<UIRoot, BuildingPopup>("GUI/popups/buildings/BuildingPopup", Vector4.zero, true);
		// The fields are set before Init so that SetData, passed as Init's callback, already sees
		// the building and callbacks.
		BuildingPopup popup = popupObject.GetComponent<BuildingPopup>();
		popup.building = building;
		popup.refreshCallback = refreshCallback;
		popup.onBeginnerPackClick = onBeginnerPackClick;
		popup.Init(popup.SetData);
	}

	private void SetData()
	{
		if (!(building == null))
		{
			cb = building.GetBuilding();
			nb = building.GetBuildingNextLevel();
			buildingImage.mainTexture = DLCManager.GetData<Texture>(cb.type.ToString());
			buildingTitle.text = Localization.Get(building.type.ToString());
			// A level of 0 or less means the building is not built yet, so the level badge is left
			// blank.
			levelLabel.text = ((cb.bLevel <= 0) ? string.Empty : cb.bLevel.ToString());
			// Max level is checked first because the other two layouts read nb and would fail on
			// null.
			if (nb == null)
			{
				ShowMaxLevel();
			}
			else if (building.IsUnderConstruction())
			{
				ShowFinish();
			}
			else
			{
				ShowUpgrade();
			}
		}
	}

	private void ShowMaxLevel()
	{
		// At max level nb is null, so the bonus rows show one value each and the requirement,
		// price and progress widgets are hidden.
		AddBuildingBonuses();
		upgradeMaxLevelContainer.gameObject.SetActive(true);
		upgradeMoneyButtonContainer.gameObject.SetActive(false);
		upgradeGoldButtonContainer.gameObject.SetActive(false);
		statTitleLabel1.gameObject.SetActive(false);
		statTitleLabel2.gameObject.SetActive(true);
		statTitleLabel2.text = string.Format(Localization.Get("buildingPopup.level"), cb.bLevel);
		requirementContainer.gameObject.SetActive(false);
		campaignButtonContainer.gameObject.SetActive(false);
		buildingProgressBar.gameObject.SetActive(false);
		buildingProgressTimeLabel.gameObject.SetActive(false);
	}

	private void ShowUpgrade()
	{
		upgradeMaxLevelContainer.gameObject.SetActive(false);
		requirementContainer.gameObject.SetActive(true);
		buildingProgressBar.gameObject.SetActive(false);
		buildingProgressTimeLabel.gameObject.SetActive(false);
		statTitleLabel1.gameObject.SetActive(true);
		statTitleLabel2.gameObject.SetActive(true);
		statTitleLabel1.text = string.Format(Localization.Get("buildingPopup.level"), cb.bLevel);
		statTitleLabel2.text = string.Format(Localization.Get("buildingPopup.level"), nb.bLevel);
		// Level 0 shows the build caption; any higher level shows the upgrade caption.
		actionLabel.text = Localization.Get((cb.bLevel <= 0) ? "buildingPopup.build" : "buildingPopup.upgrade");
		bool isZoneOpened = Query.instance.CurrentUser.IsZoneOpened(building.zone);
		int campaignIdByZoneId = Query.instance.GetCampaignIdByZoneId(building.zone);
		// When the building's zone is open, the money price button is shown. Otherwise a campaign
		// button shows the campaign id that opens the zone.
		if (isZoneOpened)
		{
			upgradePriceLabel.text = nb.buildingPrice.ToString();
			upgradeMoneyButtonContainer.gameObject.SetActive(true);
			upgradeGoldButtonContainer.gameObject.SetActive(false);
			campaignButtonContainer.gameObject.SetActive(false);
		}
		else
		{
			upgradeMoneyButtonContainer.gameObject.SetActive(false);
			upgradeGoldButtonContainer.gameObject.SetActive(false);
			campaignButtonContainer.gameObject.SetActive(true);
			campaignLabel.text = campaignIdByZoneId.ToString();
		}
		AddBuildingBonuses();
		AddRequirements();
	}

	private void ShowFinish()
	{
		upgradeMaxLevelContainer.gameObject.SetActive(false);
		upgradeMoneyButtonContainer.gameObject.SetActive(false);
		// Only the gold button is shown, because finishing early is paid from gold.
		upgradeGoldButtonContainer.gameObject.SetActive(true);
		requirementContainer.gameObject.SetActive(true);
		campaignButtonContainer.gameObject.SetActive(false);
		buildingProgressBar.gameObject.SetActive(true);
		buildingProgressTimeLabel.gameObject.SetActive(true);
		finishPriceLabel.text = building.GetAccelerationPrice().ToString();
		statTitleLabel1.gameObject.SetActive(true);
		statTitleLabel2.gameObject.SetActive(true);
		statTitleLabel1.text = string.Format(Localization.Get("buildingPopup.level"), cb.bLevel);
		statTitleLabel2.text = string.Format(Localization.Get("buildingPopup.level"), nb.bLevel);
		onGoldClick = OnGoldFinish;
		AddBuildingBonuses();
		AddRequirements();
		// Called once here so the bar and time label are filled right away, without waiting for
		// the first Update tick.
		UpdateBuildProgress();
	}

	private void AddRequirements()
	{
		// The HQ requirement is met when the next level needs an HQ level at most the current one.
		// For example, a requirement of 3 is met with HQ at level 3 or higher.
		bool hqLevelMet = nb.HQLevelReq <= GetHqLevel();
		// The label and icon each use one color when the requirement is unmet and another when it
		// is met.
		reqHQLevelLabel.color = ((!hqLevelMet) ? new Color32(79, 9, 9, byte.MaxValue) : new Color32(136, 162, 55, byte.MaxValue));
		reqHQLevelLabel.text = string.Format(Localization.Get("buildingPopup.hqReq"), nb.HQLevelReq);
		reqHQicon.spriteName = ((!hqLevelMet) ? "req_cross_01" : "chekbox_02");
		reqHQicon.color = ((!hqLevelMet) ? new Color32(79, 9, 9, byte.MaxValue) : new Color32(136, 162, 55, byte.MaxValue));
		reqHQicon.MakePixelPerfect();
		bool isZoneOpened = Query.instance.CurrentUser.IsZoneOpened(building.zone);
		int campaignIdByZoneId = Query.instance.GetCampaignIdByZoneId(building.zone);
		// The campaign requirement row is shown only while the building is unbuilt (level below
		// 1).
		reqCampaignLevelLabel.gameObject.SetActive(building.GetLevel() < 1);
		reqCampaignLevelLabel.color = ((!isZoneOpened) ? new Color32(79, 9, 9, byte.MaxValue) : new Color32(136, 162, 55, byte.MaxValue));
		reqCampaignLevelLabel.text = string.Format(Localization.Get("buildingPopup.campaignReq"), campaignIdByZoneId);
		reqCampaignIcon.spriteName = ((!isZoneOpened) ? "req_cross_01" : "chekbox_02");
		reqCampaignIcon.color = ((!isZoneOpened) ? new Color32(79, 9, 9, byte.MaxValue) : new Color32(136, 162, 55, byte.MaxValue));
		reqCampaignIcon.MakePixelPerfect();
		// During construction the fixed build time is hidden, because the progress bar and time
		// label show the remaining time.
		if (building.IsUnderConstruction())
		{
			buildTime.gameObject.SetActive(false);
			statusLabel.text = Localization.Get("buildingPopup.upgrading");
		}
		else
		{
			buildTime.gameObject.SetActive(true);
			// buildingTime is treated as minutes and scaled to milliseconds for FormatTime. For
			// example, 10 minutes becomes 600000 ms.
			buildTime.text = BuildingHelper.FormatTime(nb.buildingTime * 60000.0);
			statusLabel.text = Localization.Get("buildingPopup.buildTime");
		}
	}

	private void AddBuildingBonuses()
	{
		// The grid is cleared first, so repeated calls rebuild the rows instead of adding more.
		UIUtility.ClearUIGridOrTable(buildingBonusGrid.transform);
		// A production row appears if either level produces anything. At max level the next value
		// is null, so the row shows only the current rate.
		if (cb.productionInSeconds > 0.0 || (nb != null && nb.productionInSeconds > 0.0))
		{
			AddBuildingBonus(building.type + "BuildingBonus", cb.GetProductionRatePerHour(), (nb != null) ? new int?(nb.GetProductionRatePerHour()) : null);
		}
		if (cb.storageSize > 0 || (nb != null && nb.storageSize > 0))
		{
			AddBuildingBonus(building.type + "BuildingCapacityBonus", cb.storageSize, (nb != null) ? new int?(nb.storageSize) : null);
		}
		// The HQ has no figures of its own here. Its rows show the money, details, hangar and crew
		// capacities tied to its current and next level.
		if (building.type == BuildingType.HeadQuarters)
		{
			Building currentMoney = Query.instance.GetBuildingByLevel(cb.bLevel, BuildingType.HQMoney);
			Building currentDetails = Query.instance.GetBuildingByLevel(cb.bLevel, BuildingType.HQDetails);
			Building currentHangar = BuildingHelper.GetTrueConfig(cb.bLevel, BuildingType.HQHangar);
			Building currentCrews = BuildingHelper.GetTrueConfig(cb.bLevel, BuildingType.HQCrews);
			Building nextMoney = null;
			Building nextDetails = null;
			Building nextHangar = null;
			Building nextCrews = null;
			if (nb != null)
			{
				nextMoney = Query.instance.GetBuildingByLevel(nb.bLevel, BuildingType.HQMoney);
				nextDetails = Query.instance.GetBuildingByLevel(nb.bLevel, BuildingType.HQDetails);
				nextHangar = BuildingHelper.GetTrueConfig(nb.bLevel, BuildingType.HQHangar);
				nextCrews = BuildingHelper.GetTrueConfig(nb.bLevel, BuildingType.HQCrews);
			}
			AddBuildingBonus(BuildingType.StorageMoney + "BuildingCapacityBonus", currentMoney.storageSize, (nextMoney != null) ? new int?(nextMoney.storageSize) : null);
			AddBuildingBonus(BuildingType.StorageDetails + "BuildingCapacityBonus", currentDetails.storageSize, (nextDetails != null) ? new int?(nextDetails.storageSize) : null);
			AddBuildingBonus(BuildingType.Hangar + "BuildingCapacityBonus", currentHangar.storageSize, (nextHangar != null) ? new int?(nextHangar.storageSize) : null);
			AddBuildingBonus(BuildingType.OfficerSchool + "BuildingCapacityBonus", currentCrews.storageSize, (nextCrews != null) ? new int?(nextCrews.storageSize) : null);
		}
		if (building.type == BuildingType.EventTower)
		{
			// The reputation multiplier is shown as a truncated percentage. For example, a
			// multiplier of 1.25 is shown as 125.
			AddBuildingBonus(BuildingType.EventTower + "BuildingReputationBonus", (int)(EventService.Instance.GetReputationMultiplier(building.GetLevel()) * 100.0), (nb != null) ? new int?((int)(EventService.Instance.GetReputationMultiplier(building.GetLevel() + 1) * 100.0)) : null);
		}
		if (building.type == BuildingType.Radar)
		{
			// The radar value is shown as level + 1, so a level 2 radar shows 3, with 4 for the
			// next level.
			AddBuildingBonus(BuildingType.Radar + "BuildingCapacityBonus", building.GetLevel() + 1, (nb != null) ? new int?(building.GetLevel() + 2) : null);
		}
		// Rows are laid out only once all of them are added.
		buildingBonusGrid.Reposition();
	}

	private void AddBuildingBonus(string key, int? value, int? value2)
	{
		// Each row is a new prefab instance under the grid, brought forward in it and filled
		// through BuildingPopupBonusRenderer.
		GameObject bonusObject = NGUITools.AddChild(buildingBonusGrid.gameObject, buildingBonusPrefab);
		NGUIToolsExt.BringForwardInParent(buildingBonusGrid.gameObject, bonusObject);
		bonusObject.GetComponent<BuildingPopupBonusRenderer>().SetData(Localization.Get(key), value, value2);
	}

	public void Update()
	{
		// The interval is subtracted instead of reset, so the leftover time carries over. For
		// example, with frames of 0.3 s the total goes 0.3, then 0.6, which refreshes and leaves
		// 0.1.
		if (building != null && building.IsUnderConstruction())
		{
			fxUpdateTime += Time.deltaTime;
			if (fxUpdateTime >= fxUpdateFrequency)
			{
				fxUpdateTime -= fxUpdateFrequency;
				UpdateBuildProgress();
			}
		}
	}

	private void UpdateBuildProgress()
	{
		double secondsLeft = building.SecondsLeftToNextLevel();
		// The fill is the share of the total time already spent, with buildingTime taken in
		// minutes. For example, 10 minutes is 600 s; with 150 s left the bar is at 1 - 150/600 =
		// 0.75.
		float value = 1f - (float)secondsLeft / (float)(building.GetBuildingNextLevel().buildingTime * 60.0);
		buildingProgressTimeLabel.text = BuildingHelper.FormatTime(secondsLeft * 1000.0);
		buildingProgressBar.value = value;
		// The acceleration price is refreshed along with the time.
		finishPriceLabel.text = building.GetAccelerationPrice().ToString();
	}

	private int GetHqLevel()
	{
		// The HQ level is read from the first HeadQuarters found among zone 0 buildings. It is 0
		// if there is none, so any nonzero HQ requirement then fails.
		foreach (UserBuilding userBuilding in Query.instance.GetUserBuildingsByZone(0))
		{
			if (userBuilding.type == BuildingType.HeadQuarters)
			{
				return userBuilding.GetLevel();
			}
		}
		return 0;
	}

	private void OnGoldBuild()
	{
		Query.instance.Build(building, building.type, OnSuccess, true);
	}

	private void OnGoldFinish()
	{
		// If gold is short, the purchase menu opens instead of sending the acceleration.
		if (Query.instance.CurrentUser.gold >= building.GetAccelerationPrice())
		{
			Query.instance.Accelerate(building, OnSuccess);
		}
		else
		{
			PurchaseMenu.Show(true);
		}
	}

	public void OnSuccess(string result)
	{
		// A non-null result is a localization key for an error message: it is shown and the popup
		// closes without refreshing. A null result refreshes the caller first, then closes.
		if (result != null)
		{
			DialogScreen.ShowInfo(Localization.Get(result));
			Close();
		}
		else
		{
			if (refreshCallback != null)
			{
				refreshCallback();
			}
			Close();
		}
	}

	public void OnInfoClick()
	{
		if (currentHint != null)
		{
			currentHint.Close();
		}
		currentHint = HintMenu.Show(hintSpawnPoint, Localization.Get(building.type.ToString()), Localization.Get(building.type + "desc"));
	}

	public void OnUpgradeClick()
	{
		// The checks below run in order, and the first one that fails decides the outcome: HQ
		// level, price above LimitMoney, full build queue, then not enough money.
		List<UserBuilding> constructingBuildings = Query.instance.GetConstructingUserBuildings();
		User currentUser = Query.instance.CurrentUser;
		bool beginnerPackAvailable = !currentUser.HasFlag(Flags.BeginnerPack) && currentUser.GetBeginnerSecondsLeft() > 0;
		bool canAddWorker = Query.instance.GetBuildingQueueLimit() < 3;
		if (building.GetBuildingNextLevel().HQLevelReq > GetHqLevel())
		{
			FastPopup.Show(Localization.Get("ERRHQLEVEL"), string.Empty);
			return;
		}
		if (building.GetBuildingNextLevel().buildingPrice > Query.instance.LimitMoney)
		{
			DialogScreen.Show(Localization.Get("buildingsCommon.priceGreaterThenLimitInfo"));
		}
		else if (constructingBuildings.Count >= Query.instance.GetBuildingQueueLimit())
		{
			if (canAddWorker)
			{
				// While the queue limit is below 3, a full queue offers an extra worker instead of
				// the queue popup.
				BuildingAddWorkerPopup.Show(!beginnerPackAvailable, null, onBeginnerPackClick);
				return;
			}
			// Otherwise the queue popup opens for the constructing building with the lowest
			// acceleration price. On a tie, the earliest one in the list is kept.
			UserBuilding cheapest = constructingBuildings[0];
			foreach (UserBuilding current in constructingBuildings)
			{
				if (current.GetAccelerationPrice() < cheapest.GetAccelerationPrice())
				{
					cheapest = current;
				}
			}
			ConstructionQueuePopup.Show(cheapest, null);
		}
		else if (building.GetBuildingNextLevel().buildingPrice > Query.instance.CurrentUser.GetMoney())
		{
			// The gold offer covers only the shortfall. For example, a price of 500 with 320 money
			// offers 180, and confirming calls OnGoldBuild.
			BuildingActionForGoldPopup.Show(building.GetBuildingNextLevel().buildingPrice - Query.instance.CurrentUser.GetMoney(), "buildingsCommon.build", string.Format(Localization.Get("buildingActionForGold.desc1"), Localization.Get("buildingsCommon.build")), OnGoldBuild, "money_offer_02");
		}
		else
		{
			Query.instance.Build(building, building.type, OnSuccess);
		}
	}

	public void OnCampaignClick()
	{
		MainScreen.instance.ShowCampaignMapAndSwitchToZone(building.zone);
		Close();
	}

	public void OnGoldButtonClick()
	{
		OnGoldFinish();
	}
}
