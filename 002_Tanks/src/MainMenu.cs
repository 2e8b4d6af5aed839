/*
 * Builds the main menu panel. Show loads the prefab, stores the click actions, finds the chat menu
 * and hands SetData to Init. SetData refreshes the buttons, sets the to-do highlight and
 * subscribes to mail and offer changes, which OnDestroy removes. UpdateButtons picks the visible
 * buttons from buildings, items, clan and level, then sizes the backgrounds to the visible rows.
 * Most click handlers forward a stored action through ProcessAction, while Update refreshes the
 * VIP countdown every half second.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;
using Utility;

public class MainMenu : UIMenu
{
	private const int panelPadding = 6;
	private const float fxUpdateFrequency = 0.5f;

	public UIGrid leftPanelTable;
	public UIGrid rightPanelTable;


	public UIGrid grid;


	public UIWidget panelContainer;
	public UIWidget panelContainerBg;


	public UIButtonExt buttonTanks;
	public UIButtonExt buttonCrews;
	public UIButtonExt buttonItems;
	public UIButtonExt buttonClan;
	public UIButtonExt buttonTop;
	public UIButtonExt buttonToDo;
	public UIButtonExt buttonConstruction;
	public UISprite rightBg;
	public UIButton buttonOffer;
	public UIButtonExt mailButton;

	public UIWidget vipTimeContainer;
	public UILabel vipTimeLabel;
	public UILabel vipLevelLabel;
	public UISprite leftBg;

	public UIWidget constructionQueueContainer;
	public GameObject constructionQueuePrefab;
	ConstructionQueuePanel constructionQueue;

	private Action<int> onMapClick;
	private Action onHangarClick;
	private Action onItemsClick;
	private Action onClanClick;
	private Action onOfficerSchoolClick;
	private Action onBeginnerPackClick;
	private Action onShopClick;
	private Action onTodoClick;
	private Action<int> onTopClick;
	private Action onMailClick;
	private Action onResearchClick;
	private int lastBuildingQueueLength;
	private ChatMenu chat;
	private float fxUpdateTime;

	public void Start()
	{
		// The construction queue panel is created under its container and anchored to it with zero
		// offsets on every side.
		var attachObject = NGUITools.AddChild(constructionQueueContainer.gameObject, constructionQueuePrefab);
		constructionQueue = attachObject.GetComponent<ConstructionQueuePanel>();
		attachObject.GetComponent<UIWidget>().SetAnchor(constructionQueueContainer.gameObject, 0, 0, 0, 0);
	}

	protected override void AfterCreate ()
	{
	}

	public static MainMenu Show(Action<int> onMapClick, Action onHangarClick, Action onClanClick, Action onOfficerSchoolClick, Action onItemsClick, Action onBeginnerPackClick, Action onShopClick, Action onTodoClick, Action<int> onTopClick, Action onMailClick, Action onResearchClick)
	{
		var attachObject = Create<UIRoot, MainMenu> ("GUI/popups/mainMenu/MainMenu", Vector4.zero, false);
		MainMenu menu = attachObject.GetComponent<MainMenu>();

		menu.onMapClick = onMapClick;
		menu.onHangarClick = onHangarClick;
		menu.onClanClick = onClanClick;
		menu.onOfficerSchoolClick = onOfficerSchoolClick;
		menu.onItemsClick = onItemsClick;
		menu.onBeginnerPackClick = onBeginnerPackClick;
		menu.onShopClick = onShopClick;
		menu.onTodoClick = onTodoClick;
		menu.onTopClick = onTopClick;
		menu.onMailClick = onMailClick;
		menu.onResearchClick = onResearchClick;
		menu.chat = FindObjectOfType(typeof(ChatMenu)) as ChatMenu;

		menu.Init(menu.SetData);

		return menu;
	}

	private void OnDestroy()
	{
		Query.onMailChanged-= OnMailChange;
		Query.onActionsChanged-= OnActionsChange;
	}

	public void UpdateData()
	{
		UpdateButtons();
	}

	private void SetData()
	{
		UpdateButtons();
		buttonToDo.SetHighlight(HasUnclaimedTodoReward());

		int datin = (int)Settings.Get <JSONObject>(Def.BattleMaxAttempts).n;
		int count = datin - Query.instance.CurrentUser.battlesCount;

		// These handlers are removed in OnDestroy, so the menu follows mail and offer changes for
		// as long as it exists.
		Query.onMailChanged += OnMailChange;
		Query.onActionsChanged += OnActionsChange;
	}

	void UpdateButtons()
	{
		bool showHangar = BuildingHelper.HasBuildingByType(BuildingType.Hangar);
		Dictionary<int, UserItem> items = ItemService.Instance.ListUserUserItems();

		buttonCrews.gameObject.SetActive (BuildingHelper.HasBuildingByType (BuildingType.OfficerSchool));
		// Items show once a hangar exists or the player already owns at least one item.
		buttonItems.gameObject.SetActive(showHangar || (items != null && items.Count > 0));
		// Clan shows for players in a clan or at level 10 or higher.
		buttonClan.gameObject.SetActive (Query.instance.CurrentUser.clan_id > 0 || Query.instance.CurrentUser.level >= 10);

		panelContainerBg.gameObject.SetActive(grid.GetChildList().Count > 0);
		// Width is cell width times the number of grid children, minus 6: three children at cell
		// width 100 give 294.
		panelContainer.width = (int)(grid.cellWidth * grid.GetChildList().Count) - 6;

		buttonOffer.gameObject.SetActive(OfferManager.GetActiveOffers().Count > 0);

		int tier = Query.instance.CurrentUser.GetUserVIP();
		// The VIP tier indexes the numeral table directly, so it has to fall within that table.
		vipLevelLabel.text = Heap.romanTierSymbols[tier];

		OnMailChange();

		UpdateVipTime();

		// Heights count only active rows: 4 active rows at cellHeight 50 give 4 * 50 + 12 - 28 =
		// 184.
		int count = 0;
		foreach (var item in leftPanelTable.GetChildList()) 
		{
			count += item.gameObject.activeSelf ? 1 : 0;
		}
		leftBg.height = (int)(count * leftPanelTable.cellHeight + panelPadding * 2 - 28);

		count = 0;
		foreach (var t in rightPanelTable.GetChildList()) 
		{
			count += t.gameObject.activeSelf ? 1 : 0;
		}
		rightBg.height = (int)(count * rightPanelTable.cellHeight + panelPadding * 2 - 28);
		// Repositioning comes after all the SetActive calls so the layouts pick up the visibility
		// changes.
		grid.Reposition();
		leftPanelTable.Reposition();
		rightPanelTable.Reposition();
	}

	void OnMailChange()
	{
		mailButton.SetHighlight( MailService.Instance.HasUnreadMail());
	}

	/// <summary>
	/// Offer changes only affect the offer button, so only the left panel's height and layout are
	/// recomputed here.
	/// </summary>
	void OnActionsChange()
	{
		buttonOffer.gameObject.SetActive(OfferManager.GetActiveOffers().Count > 0);

		int count = 0;
		foreach (var item in leftPanelTable.GetChildList()) 
		{
			count += item.gameObject.activeSelf ? 1 : 0;
		}
		leftBg.height = (int)(count * leftPanelTable.cellHeight + panelPadding * 2 - 28);
		leftPanelTable.Reposition();
	}

	public void OnBtnClickHangar()
	{
		ProcessAction(onHangarClick);
	}

	public void OnBtnClickAcademy()
	{
		ProcessAction(onOfficerSchoolClick);
	}

	public void OnBtnClickBegginerPack()
	{
		// If the offers ran out since the last refresh, the button is hidden instead of opening an
		// empty offer.
		if (OfferManager.GetActiveOffers().Count == 0)
		{
			buttonOffer.gameObject.SetActive(OfferManager.GetActiveOffers().Count > 0);
			leftPanelTable.Reposition();
			return;
		}
		ProcessAction(onBeginnerPackClick);
	}

	public void OnBtnClickQueue()
	{
		constructionQueue.Expand();		
	}

	public void OnBtnClickItems()
	{
		ProcessAction(onItemsClick);
	}

	public void OnBtnClickClan()
	{
		ProcessAction(onClanClick);
	}

	public void OnBtnClickMap()
	{
		ProcessAction ( () => { onMapClick(-1); } );
	}

	public void OnBtnShopClick()
	{
		ProcessAction(onShopClick);
	}

	public void OnBtnClickTop()
	{
		ProcessAction(onTopClick, 1);
	}

	public void OnTodoListClick()
	{
		// The highlight is cleared on opening, and SetData sets it again from
		// HasUnclaimedTodoReward.
		buttonToDo.SetHighlight(false);
		ProcessAction(onTodoClick);
	}

	public void OnMailClick()
	{
		ProcessAction(onMailClick);
	}

	public void OnResearchClick()
	{
		ProcessAction(onResearchClick);
	}

	public void OnCommercialClick()
	{
		CommercialPopup.Show ();
	}

	public void OnFriendsClick()
	{
		// Without a linked social network, a dialog leads to the profile; if one is linked but not
		// logged in, the Init callback calls LogIn and then opens the friends popup.
		if ((int)SocialManager.socialType == (int)SocialManager.SocialType.None)
		{
			DialogScreen.Show(Localization.Get("socialNotLinkedText"),
				Localization.Get("socialNotLinkedTitle"),
				() =>
				{
					MainScreen.instance.ShowProfile();	
				});
		}
		else
		{
			if (SocialManager.inited && SocialManager.Instance.IsLoggedIn())
			{
				FriendsPopup.Show();
			}
			else
			{
				SocialManager.Instance.Init(SocialManager.socialType, () => {
					SocialManager.Instance.LogIn();
					FriendsPopup.Show();
				});
			}
		}
	}


	public void OnVipBtnClick()
	{
		VipPopup.Show ();
	}

	public void Update()
	{
		List<UserBuilding> buildings = Query.instance.GetConstructingUserBuildings();

		fxUpdateTime += Time.deltaTime;
		if (fxUpdateTime >= fxUpdateFrequency)
		{
			// Subtracting rather than resetting keeps the leftover time, so the countdown ticks
			// every half second even when frames overshoot.
			fxUpdateTime -= fxUpdateFrequency;
			UpdateVipTime();
		}
	}

	/// <summary>
	/// Walks the rewards in order while each threshold is within the user's points and returns true
	/// at the first unclaimed one. With thresholds 10, 20 and 30 and 25 points, only indices 0 and
	/// 1 are checked. The loop stops at the first threshold above the user's points, so it relies
	/// on thresholds rising.
	/// </summary>
	private bool HasUnclaimedTodoReward()
	{
		TodoSettings instance = TodoService.Instance.GetTodoSettings();

		int userPoints = TodoService.Instance.CalculateUserTodoObjectivePoints();

		for (int i = 0; (i < instance.rewards.Count && instance.rewards[i].points <= userPoints); ++i)
		{
			if (!TodoService.Instance.IsTodoRewardClaimed(i))
			{
				return true;
			}
		}

		return false;
	}

	private void UpdateVipTime()
	{
		if (VIPService.Instance.HasActiveSubscription())
		{
			vipTimeContainer.gameObject.SetActive(true);
			// Local now is converted to server time before it is subtracted from the subscription
			// end, and the difference divided by 1000 gives the seconds for the label.
			double timeLeft = (Query.instance.CurrentUser.VIPsubscription - Query.LocalTimeToServer(Query.GetTimeNow())) / 1000.0;
			vipTimeLabel.text = TimeUtility.FormatTimeShort(timeLeft);
		}
		else
		{
			vipTimeContainer.gameObject.SetActive(false);
		}
	}
}
