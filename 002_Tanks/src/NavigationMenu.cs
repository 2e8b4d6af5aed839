/*
 * Opens a full navigation popup whose buttons each run one of the actions passed to Show. Show
 * loads the prefab, stores the actions and hands SetData to Init. SetData enables the buttons from
 * progress: buildings owned, items owned, player level, or whether zone 2's campaign is finished.
 * Each destination click logs its name and forwards its action through ProcessAction, and close
 * also closes the menu afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NavigationMenu : UIMenu 
{
	public UIButton btnBase;
	public UIButton btnHangar;
	public UIButton btnAcademy;
	public UIButton btnClan;
	public UIButton btnMap;
	public UIButton btnArena;
	public UIButton btnResearch;
	public UIButton btnCampaign;
	public UIButton btnShop;
	public UIButton btnItems;

	private Action showBase;
	private Action showHangar;
	private Action showAcademy;
	private Action showClan;
	private Action showMap;
	private Action showArena;
	private Action showResearch;
	private Action showCampaign;
	private Action showShop;
	private Action showItems;
	private Action onClose;

	public static UIMenu Show(Action showBase, Action showHangar, Action showAcademy, Action showClan, Action showMap, Action showArena, Action showResearch, Action showCampaign, Action showShop, Action showItems, Action onClose = null)
	{
		var parent = Create<UIRoot, NavigationMenu>("GUI/popups/navigationMenu/NavigationMenu", Vector4.zero, true);

		NavigationMenu menu = parent.GetComponent<NavigationMenu>();
		menu.showBase = showBase;
		menu.showHangar = showHangar;
		menu.showAcademy = showAcademy;
		menu.showClan = showClan;
		menu.showMap = showMap;
		menu.showArena = showArena;
		menu.showResearch = showResearch;
		menu.showCampaign = showCampaign;
		menu.showShop = showShop;
		menu.showItems = showItems;
		menu.onClose = onClose;
		menu.Init(menu.SetData);
		return menu;
	}

	private void SetData()
	{
		bool showHangar = BuildingHelper.HasBuildingByType(Tanks.BuildingType.Hangar);
		Dictionary<int, UserItem> items = ItemService.Instance.ListUserUserItems();

		// Base and shop share the same campaign check; the map and campaign buttons are not set
		// here, so they keep their prefab state.
		btnBase.isEnabled = CampaignUtils.IsZoneCampaignFinished(2);
		btnHangar.isEnabled = showHangar;
		btnAcademy.isEnabled = BuildingHelper.HasBuildingByType (Tanks.BuildingType.OfficerSchool);
		// Unlike the main menu's clan button, clan membership alone does not enable this one; only
		// level 10 or higher does.
		btnClan.isEnabled = Query.instance.CurrentUser.level >= 10;
		btnArena.isEnabled = BuildingHelper.HasBuildingByType (Tanks.BuildingType.BattleArena);
		// Research is enabled once any building has been built manually.
		btnResearch.isEnabled = BuildingHelper.HasAnyManuallyBuiltBuilding();
		btnShop.isEnabled = CampaignUtils.IsZoneCampaignFinished(2);
		btnItems.isEnabled = items != null && items.Count > 0;
	}
	
	public void OnBtnClickShowBase()
	{
		Debug.Log("OnBtnClickShowBase!");
		ProcessAction(showBase);
	}

	public void OnBtnClickShowHangar()
	{
		Debug.Log("OnBtnClickShowHangar!");
		ProcessAction(showHangar);
	}

	public void OnBtnClickShowAcademy()
	{
		Debug.Log("OnBtnClickShowAcademy!");
		ProcessAction(showAcademy);
	}

	public void OnBtnClickShowClan()
	{
		Debug.Log("OnBtnClickShowClan!");
		ProcessAction(showClan);
	}

	public void OnBtnClickShowMap()
	{
		Debug.Log("OnBtnClickShowMap!");
		ProcessAction(showMap);
	}

	public void OnBtnClickShowArena()
	{
		Debug.Log("OnBtnClickShowArena!");
		ProcessAction(showArena);
	}

	public void OnBtnClickShowPvp()
	{
		Debug.Log("OnBtnClickShowPvp!");
		// This handler runs the research action.
		ProcessAction(showResearch);
	}

	public void OnBtnClickShowCampaign()
	{
		Debug.Log("OnBtnClickShowCampaign!");
		ProcessAction(showCampaign);
	}

	public void OnBtnClickShowShop()
	{
		Debug.Log("OnBtnClickShowShop!");
		ProcessAction(showShop);
	}

	public void OnBtnClickShowItems()
	{
		Debug.Log("OnBtnClickShowItems!");
		ProcessAction(showItems);
	}

	public void OnBtnClickClose()
	{
		// The close action runs before the menu closes itself.
		ProcessAction(onClose);
		Close();
	}
}
