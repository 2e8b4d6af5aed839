/*
 * Drives the main menu scene: it decides which screen a returning player lands on, switches
 * between full-screen menus and popups, and starts single-player, radar, event and arena battles.
 * `currentMenu` holds the one open full-screen menu. Most `Show*` methods close it and any popups,
 * hide or show `mainBase` and `topMenu`, register an undo action for the back button, and store
 * the new menu. Network-backed screens show a wait screen, use a service cache when one exists,
 * and otherwise fetch before opening. Battle setup writes the chosen squad and mission into static
 * `Heap` fields before loading a level, and `NextBattle` uses those fields to pick the screen to
 * return to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

public class MainScreen : MonoBehaviour
{
    /// <summary>
    /// Set in `Awake` and cleared in `OnDestroy`, so other code can reach the live scene object
    /// while it exists.
    /// </summary>
    public static MainScreen instance;
    public TopMenu topMenu;
    public ChatMenu chatPanel;
    public MainBase mainBase;

    /// <summary>
    /// The single full-screen menu now open, or null. `CloseMenu` closes it and nulls it, and each
    /// menu-switching method replaces it.
    /// </summary>
    private UIMenu currentMenu;

    /// <summary>
    /// Used as minutes in `_ShowCampaignMap`, so the global map state is fetched at most once a
    /// minute.
    /// </summary>
    private const Int32 MapStateNextRequestDelay = 1;
    /// <summary>
    /// Filled by `CheckForBuildingsCompleted` when it is asked for a new list. A call without that
    /// flag works on the list left by the previous call.
    /// </summary>
    private List<UserBuilding> buildings;

    public static Action onCompleteLevelUp;

    /// <summary>
    /// Earliest time the next map-state request may go out. It starts at construction time, so the
    /// first `_ShowCampaignMap` call, which comes later, passes the `DateTime.Now &gt;` test and
    /// fetches.
    /// </summary>
    private DateTime mapStateLastRequest = DateTime.Now;

    /// <summary>
    /// Maps an item-use handler type to a callback that takes that handler's result data and a
    /// continuation. `ProcessItemAfterUserHandlers` dispatches through it; `Awake` registers the
    /// only entry.
    /// </summary>
    private readonly Dictionary<Type, Action<object, Action>> itemAfterUserHandlers = new Dictionary<Type, Action<object, Action>>();

    /// <summary>
    /// One-shot action run after the campaign map menu is built. `NextBattle` sets it before
    /// showing the map, `_ShowCampaignMap` clears it before invoking it, and a failed map request
    /// drops it.
    /// </summary>
    private Action afterCampaignMapShown;

    void Awake()
    {
        // Links results from the order-item handler to `OnUseOrder`. This must be in place before
        // `AutoPlayNextCampaignOrSwhoCampaignMap` can use an item.
        itemAfterUserHandlers.Add(typeof (OrderItemOnUseItemHandler), OnUseOrder);
        instance = this;
        ApplicationManager.SetAllowSleep(true);
        // Pauses and resumes game time on device sleep. The matching unsubscribe is in
        // `OnDestroy`, so a destroyed screen is not called back.
        ApplicationManager.instance.OnDeviceAwake += OnDeviceAwake;

		Application.backgroundLoadingPriority = ThreadPriority.Low;
		// The base stays hidden until `ShowMain` reaches the main menu branch and turns it on.
		mainBase.gameObject.SetActive(false);
	}

	void Start ()
	{
	    // Without a loaded user, the stored player keys are wiped and the preload scene is loaded
	    // again. Nothing below runs in that case.
	    if (Query.instance.CurrentUser == null)
	    {
	        PlayerPrefs.DeleteKey("PlayerLogin");
            PlayerPrefs.DeleteKey("PlayerFBID");
            PlayerPrefs.DeleteKey("PlayerTWID");
            PlayerPrefs.DeleteKey("PlayerName");
            PlayerPrefs.DeleteKey("PlayerLevel");
            PlayerPrefs.DeleteKey("PlayerTier");
            PlayerPrefs.DeleteKey("PlayerTag");
            Application.LoadLevel("GamePreload");
            return;
        }

		ChatManager.Instance.AutoConnect();
		SoundManager.MusicVolume = 1f;
		QualitySettings.SetQualityLevel(1);

		Heap.menu = _Menu.MainMenu;
		topMenu.Show(false, false, false, false);

		// A failure to start menu music is swallowed, so the rest of the startup still runs.
		try
		{
			SoundManager.PlayList(Music.Menu);
		}
		catch (Exception)
		{
		}

		// A battle reconnect takes priority over the menus. The top bar is hidden and `ShowMain`
		// is skipped entirely.
		if (Heap.ENABLE_RECONNECT && NetworkMenu.instance.ReconnectToBattleIfNeeded())
		{
			topMenu.gameObject.SetActive(false);
			return;
		}

	    topMenu.Show(false, false, false, false);

	    Heap.menu = _Menu.MainMenu;
	    ShowMain();
	    ProxyScene.PostLoad();
	}

    private void OnDestroy()
    {
        ApplicationManager.instance.OnDeviceAwake -= OnDeviceAwake;
        instance = null;
    }

    /// <summary>
    /// Главное меню
    /// </summary>
    public void ShowMain()
    {
        topMenu.gameObject.SetActive(true);
        Heap.menu = _Menu.MainMenu;

        // Returning to the root clears the back-button history and the current menu, so the undo
        // actions registered by the other screens do not pile up.
        UIUndoService.ClearUndoActions();
        CloseMenu(ref currentMenu);
        PopupManager.CloseAll();

        // Показать результаты последнего боя
        if (Heap.showBattleResult)
        {
            // `ShowMain` is passed as the callback. When a level-up popup is shown, this method
            // runs again after that popup, and the battle result is shown on that second pass.
            if (Query.instance.LevelChanged(ShowMain))
            {
                // Произошел ап лвл, отобразится при возвращении из попапа
                return;
            }

            ShowBattleResult();
            return;
        }

        // While zone 1's campaign is unfinished, the player does not see the main menu. The next
        // campaign mission is played automatically, or the map is shown.
        if (!CampaignUtils.IsZoneCampaignFinished(1))
        {
            var basicId = Heap.currentCampaignId;
            var items = new List<int> { 42, 43, 44, 45 };

            AutoPlayNextCampaignOrSwhoCampaignMap(basicId, items);
            return;
        }

        PaymentManager.Init();
        if (Heap.currentBattleType == BattleType.SingleTutorial)
        {
            Heap.currentBattleType = BattleType.None;
            ShowCampaignMap();
            return;
        }


        Heap.currentBattleType = BattleType.None;
        Heap.GameMode = _GameMode.none;

        Heap.menu = _Menu.MainMenu;

        topMenu.Show(false, false, false, false);

        // Each of the two stored flags produces its own info dialog and is deleted once shown, so
        // each message appears once.
        if (PlayerPrefs.HasKey("FBName1"))
        {
            DialogScreen.ShowInfo(Localization.Get("ERRNAME"), "FACEBOOK", "Ok", null);
            PlayerPrefs.DeleteKey("FBName1");
        }
        if (PlayerPrefs.HasKey("FBName2"))
        {
            DialogScreen.ShowInfo(Localization.Get("ERRNAME"), "FACEBOOK", "Ok", null);
            PlayerPrefs.DeleteKey("FBName2");
        }

        // The flag is removed before the dialog opens, so the message appears once. Tutorial
        // launching stays paused until the dialog's callback resumes it.
        if (Query.instance.CurrentUser.HasFlag(Flags.MessageShow))
        {
            TutorialLauncher.Instance().PauseTutorialLaunch();
            Query.instance.CurrentUser.RemoveFlag(Flags.MessageShow);

            var messageText = Localization.Get("PREDAILYMESSAGE");
            Action onDoesntNeedAction = () =>
            {
                TutorialLauncher.Instance().UnpauseTutorialLaunch();
            };

            DialogScreen.Show(messageText, null, onDoesntNeedAction);

        }

        // Until zone 2 is finished, offers run without their offer period and the player goes
        // straight to the campaign map instead of the main menu.
        if (!CampaignUtils.IsZoneCampaignFinished(2))
        {
            OfferManager.withoutOfferPeriod = true;
            _ShowCampaignMap();
            return;
        }

        OfferManager.withoutOfferPeriod = false;

        // The offer is shown from a coroutine only when offers are allowed and no tutorial is
        // running.
        if (OfferManager.CanShow() && TutorialService.Instance.CurrentTutorialStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            StartCoroutine(DelayedOfferManagerShow());
        }

        // The main menu's buttons are wired to this class's screen methods. The research button
        // passes null so research opens without a tank and its back action returns to main.
        currentMenu = currentMenu
                        ?? MainMenu.Show(
                              ShowCampaignMap
                            , ShowHangar
                            , ShowClanMenu
                            , ShowOfficerSchool
                            , ShowItemsMenu
                            , ShowBeginnerPack
                            , ShowShop
                            , ShowToDoList
                            , ShowTopList
                            , ShowMailbox
                            , () => ShowResearch(null));

        // Refreshes the constructed-building list before the base is shown.
        CheckForBuildingsCompleted(true);
        mainBase.gameObject.SetActive(true);
        SocialManager.Instance.TrackLaunch();
        StartCoroutine(SetBaseData());
    }

    /// <summary>
    /// Defers `UpdateData` by one frame after `mainBase` has been activated in `ShowMain`.
    /// </summary>
    private IEnumerator SetBaseData()
    {
        yield return null;
        mainBase.UpdateData(ShowBeginnerPack, ShowRatingMenu);
    }

    private IEnumerator DelayedOfferManagerShow()
    {
        // The flag is set as soon as the coroutine starts, and set again when the offer popup is
        // closed.
        OfferManager.shownAtLogin = true;
        bool wait = false;
        while (wait)
        {
            wait = false;

            wait = !(AndroidInAppPurchaseManager.Client.IsConnected && AndroidInAppPurchaseManager.Client.IsInventoryLoaded);

            if (!wait)
            {
                Debug.Log("Inventory loaded!");
            }

            yield return new WaitForSeconds(5f);
        }

        OfferManager.Show(delegate
        {
            PopupManager.ClosePopup(typeof(OfferManager));
            OfferManager.shownAtLogin = true;
        });
        // Reports the offer as shown automatically; `ShowBeginnerPack` reports the same event with
        // `self: true`.
        AnaliticsManager.SpecialOffer(self: false);
    }

    /// <summary>
    /// Экран академии
    /// </summary>
	public void ShowOfficerSchool()
    {
        // A second call while the academy popup is already open does nothing.
        if (PopupManager.HasPopup(typeof(AcademyPopup)))
        {
            return;
        }

        // Without an officer school building, a short popup with the building's image appears
        // instead of the academy.
        if (BuildingHelper.HasOfficerSchool())
        {
            PopupManager.CloseAll();
            AcademyPopup.Show();
        }
        else
        {
            FastPopup.Show(Localization.Get("ERR_NO_OFFICER_SCHOOL"), string.Empty, null, null, "OfficerSchool_building_01");
        }
    }

    /// <summary>
    /// Задания на день
    /// </summary>
    public void ShowToDoList()
    {
        if (PopupManager.HasPopup(typeof(TodoPopup)))
        {
            return;
        }
        PopupManager.CloseAll();
        Heap.menu = _Menu.Todo;
        TodoPopup.Show();
    }

    /// <summary>
    /// Топ-листы
    /// </summary>
    public void ShowTopList(int page = 1)
    {
        if (PopupManager.HasPopup(typeof(TopPopup)))
        {
            return;
        }

        PopupManager.CloseAll();
        Heap.menu = _Menu.Top;

        // The cached result is read from `FightService`, but a missing cache is fetched through
        // `ArenaService`. `page` reaches `TopPopup` on both paths.
        var top = FightService.Instance.GetCache<TopRequestResult>();
        if (top == null)
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            ArenaService.Instance.GetBattleTops(null, requestResult =>
            {
                ActionScreen.Hide();
                TopPopup.Show(requestResult.clans, requestResult.battles,
                              requestResult.tournaments, requestResult.deathmatches,
                              requestResult.clan, requestResult.battle, page);
            },
            error =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
            });
        }
        else
        {
            TopPopup.Show(top.clans, top.battles, top.tournaments, top.deathmatches, top.clan, top.battle, page);
        }


    }

    /// <summary>
    /// Страница профиля
    /// </summary>
	public void ShowProfile()
    {
        if (PopupManager.HasPopup(typeof(ProfilePopup)))
        {
            return;
        }
        PopupManager.CloseAll();
        Heap.menu = _Menu.Profile;
        ProfilePopup.Show();
    }


    /// <summary>
    /// Переключение в меню 'Ангар'
    /// </summary>
    public void ShowHangar()
    {
        // The back action of the hangar returns to the main screen.
        _ShowHangar(ShowMain);
    }

    /// <summary>
    /// Opening the hangar hides the base and shows the top bar with its first two options enabled.
    /// `ShowResearch` is passed so the hangar can open research for a chosen tank.
    /// </summary>
    private void _ShowHangar(Action backUndoAction)
    {
        if (currentMenu is HangarMenu)
        {
            return;
        }

        topMenu.gameObject.SetActive(true);
        mainBase.gameObject.SetActive(false);
        UIUndoService.RegisterUndoAction(backUndoAction);
        CloseMenu(ref currentMenu);
        PopupManager.CloseAll();

        Heap.menu = _Menu.Hangar;

        topMenu.Show(true, true, false, false);
        currentMenu = HangarMenu.Show(ShowResearch);
    }

    /// <summary>
    /// The mail is always fetched before the popup opens; no cache is checked here.
    /// </summary>
    private void ShowMailbox()
    {
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
        MailService.Instance.GetMail(null, 
            requestResult =>
            {
                ActionScreen.Hide();
                MailPopup.Show();
            },
            errorResult =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
            });
    }

    /// <summary>
    /// Relies on `ShowHangar` leaving a `HangarMenu` in `currentMenu`. If the hangar is already
    /// open, the existing menu receives the selection.
    /// </summary>
    public void ShowHangarAndSwitchToCrew(HangarUnit tank)
    {
        ShowHangar();
        (currentMenu as HangarMenu).SelectTankCrew(tank);
    }

    public void ShowHangarAndSwitchToTank(HangarUnit tank)
    {
        ShowHangar();
        (currentMenu as HangarMenu).SelectTank(tank);
    }

    /// <summary>
    /// Закрыть текущее меню и открыть в роли текущего меню меню исследований
    /// </summary>
	public void ShowResearch(HangarUnit hangarUnit)
    {
        if (currentMenu is ResearchMenu)
        {
            return;
        }

        topMenu.gameObject.SetActive(true);
        mainBase.gameObject.SetActive(false);
        if (hangarUnit != null)
        {
            UIUndoService.RegisterUndoAction(() => ShowHangarAndSwitchToTank(hangarUnit));
        }
        else
        {
            UIUndoService.RegisterUndoAction(ShowMain);
        }
        CloseMenu(ref currentMenu);
        PopupManager.CloseAll();

        Heap.menu = _Menu.Hangar;
        topMenu.Show(true, true, false, false);
        currentMenu = ResearchMenu.Show(hangarUnit != null ? hangarUnit.unit.id : 0);
    }



    /// <summary>
    /// Переключение в меню 'Карта'
    /// </summary>
	public void ShowCampaignMapFromUI()
    {
        ShowCampaignMap();
    }

    /// <summary>
    /// A `zoneId` of -1 means no zone is selected after the map opens; any value of 0 or more is
    /// selected.
    /// </summary>
    public void ShowCampaignMap(int zoneId = -1)
    {
        _ShowCampaignMap(ShowMain, zoneId: zoneId);
    }

    public void ShowCampaignMapWithCampaign()
    {
        _ShowCampaignMap(ShowMain, showCampaign: true);
    }

    public void ShowCampaignMapWithEvent()
    {
        _ShowCampaignMap(ShowMain, showEvent: true);
    }

    public void ShowCampaignMapWithRadar()
    {
        _ShowCampaignMap(ShowMain, showRadar: true);
    }

    /// <summary>
    /// Only one of the three flags is set by each public entry point. `backUndoAction` is
    /// registered only when the menu is actually built inside `actionDo`.
    /// </summary>
    private void _ShowCampaignMap(Action backUndoAction = null, bool showCampaign = false,
                                  bool showEvent = false, int zoneId = -1, bool showRadar = false)
    {
        if (currentMenu is CampaignMapMenu)
        {
            return;
        }

        // The map layout text is loaded from DLC data before the request, and the same `TextAsset`
        // is used whether the state is fetched or reused.
        var mapData = DLCManager.GetData<TextAsset>("globalMap01");
        mainBase.gameObject.SetActive(false);

        // Builds the map menu. It runs immediately when the state is still fresh, or from the
        // request callback after a fetch.
        Action actionDo = delegate
        {
            UIUndoService.RegisterUndoAction(backUndoAction);

            CloseAllMenu();

            topMenu.Show(true, false, false, false);

            Heap.menu = _Menu.CampaignMenu;
            currentMenu = CampaignMapMenu.Show(
                mapData.text, ShowMain, ShowDeathMatchMenuFromUI, ShowShop, null,
                () => {
                    // The rating entry wraps the map reopen in `_ShowRatingMenu`, passing the same
                    // back action the map itself was opened with.
                    _ShowRatingMenu(() => _ShowCampaignMap(backUndoAction));
                },

                ShowToDoList,
                ShowEventStartMenu,
                () => ShowTopList(),
                () => ShowResearch(null),
                showCampaign, showEvent, showRadar);

            topMenu.gameObject.SetActive(true);
            if (zoneId >= 0)
            {
                (currentMenu as CampaignMapMenu).SelectZoneById2(zoneId);
            }

            // The action is copied and the field cleared before the call. That way, an action that
            // opens the map again does not find itself still pending.
            var afterShown = afterCampaignMapShown;
            afterCampaignMapShown = null;
            if (afterShown != null)
            {
                afterShown();
            }
        };

        // Example: a successful fetch at time T sets the next allowed request to T plus 1 minute.
        // Until then, repeated calls skip the network and build the menu from the mission list
        // already stored.
        if (DateTime.Now > mapStateLastRequest)
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);

			// The power of the five strongest tanks is sent with the map-state request and kept in
			// `Heap`.
			Heap.sumTopTanksPower = Heap.GetSummPowerMostPowerfulTanks(5);

            RadarService.Instance.GetGlobalMapState(
				Heap.sumTopTanksPower,
                null,
                requestResult =>
                {
					// The server's missions replace the stored list before the menu is built, so
					// the map shows the new data.
					Query.instance.userNewMissions = new List<NewMission>(requestResult.missionsData);
                    Query.instance.CurrentUser.scanAttempt = requestResult.scanAttempts;

                    ActionScreen.Hide();

                    actionDo();

                    // The timer is advanced only after success, so a failed request is retried on
                    // the next call.
                    mapStateLastRequest = DateTime.Now.AddMinutes(MapStateNextRequestDelay);
                },
                err =>
                {
                    afterCampaignMapShown = null;
                    ActionScreen.Hide();
                    DialogScreen.ShowInfo(Localization.Get(err.ErrorKey));
                });
        }
        else
        {
            actionDo();
        }

        // This runs right after the request is sent, not after it completes.
        CheckForBuildingsCompleted(true);
    }

    public void ShowCampaignMapAndSwitchToZone(int zoneId)
    {
        ShowCampaignMap(zoneId);
    }

    public void ShowClanMenu()
    {
        if (currentMenu is ClanProfileMenu)
        {
            return;
        }

        // A `clan_id` of 0 means the user has no clan. The create menu opens, and the new clan's
        // profile opens from its callback.
        if (Query.instance.CurrentUser.clan_id == 0)
        {
            ClanCreateMenu.Show(clan =>
            {
                Query.instance.clan = clan;
                UIUndoService.RegisterUndoAction(ShowMain);
                topMenu.Show(true, false, false, false);
                CloseMenu(ref currentMenu);
                PopupManager.CloseAll();
                mainBase.gameObject.SetActive(false);
                currentMenu = ClanProfileMenu.Show(Query.instance.clan, ShowMain);
            });
        }
        else
        {
			ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            // For a member, the own profile is re-fetched first so the stored clan, `clan_id` and
            // position are current before the clan profile opens.
            UserService.Instance.GetPlayerProfileById(Query.instance.CurrentUser.id, null,
                userProfile =>
                {
                    Query.instance.clan = userProfile.clan;
                    Query.instance.CurrentUser.clan_id = userProfile.clan.id;
                    Query.instance.CurrentUser.clan_position = userProfile.clan_position;

         			UIUndoService.RegisterUndoAction(ShowMain);
		            topMenu.Show(true, false, false, false);
		            CloseMenu(ref currentMenu);
		            PopupManager.CloseAll();
					ActionScreen.Hide();
		            mainBase.gameObject.SetActive(false);
					Heap.menu = _Menu.Division;
		            currentMenu = ClanProfileMenu.Show(Query.instance.clan, ShowMain);
                },
				error =>
				{
					ActionScreen.Hide();
					DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
				});
        }
    }

    public void ShowItemsMenu()
    {
        var popupType = typeof(ItemsMenu);
        if (PopupManager.HasPopup(popupType))
        {
            return;
        }

        PopupManager.CloseAll();
        topMenu.gameObject.SetActive(true);
        Action doAction = () => { ItemsMenu.Show(() => PopupManager.ClosePopup(popupType)); };

        // The inventory is fetched only when `Heap` marks it for refresh. Otherwise the items menu
        // opens at once.
        if (Heap.refreshItemInventory)
        {
            ActionScreen.Show(Localization.Get("LOAD"), string.Empty, string.Empty);
            ItemService.Instance
                .GetUserItems(
                    Query.instance.CurrentUser, null,
                    (items) =>
                        {
                            ActionScreen.Hide();
                            doAction();
                        }, (result) =>
                        {
                            ActionScreen.Hide();
                            DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
                        });
        }
        else
        {
            doAction();
        }
    }

    public void ShowEventMapMenu()
    {
        if (currentMenu is EventMapMenu)
        {
            return;
        }

        // The back action from the event map returns to the campaign map, not to main.
        UIUndoService.RegisterUndoAction(ShowCampaignMapFromUI);
        topMenu.Show(true, false, false, false);
        CloseMenu(ref currentMenu);
        PopupManager.CloseAll();
        mainBase.gameObject.SetActive(false);

        Heap.menu = _Menu.EventMissions;
        currentMenu = EventMapMenu.Show(topMenu);
    }

    public void ShowEventStartMenu()
    {
        var popupType = typeof(EventStartPopup);
        if (PopupManager.HasPopup(popupType))
        {
            return;
        }

        // This popup opens over whatever is showing, without closing the current menu or other
        // popups.
        EventStartPopup.Show(topMenu);
    }

    public void ShowBeginnerPack()
    {
        var popupType = typeof (OfferManager);
        if (PopupManager.HasPopup(popupType))
        {
            return;
        }

        topMenu.gameObject.SetActive(true);
        // The popup closes itself through `PopupManager` using the same type that was checked for
        // duplicates above.
        var currentMenu = OfferManager.Show(() => PopupManager.ClosePopup(popupType));
        AnaliticsManager.SpecialOffer(self: true);
    }

    public void ShowNavigationMenu()
    {
        var popupType = typeof (NavigationMenu);
        if (PopupManager.HasPopup(popupType))
        {
            return;
        }

        PopupManager.CloseAll();
        topMenu.gameObject.SetActive(true);
        // The navigation menu receives direct links to the main screens plus a close action for
        // itself.
        var currentMenu = NavigationMenu.Show(ShowMain, ShowHangar, ShowOfficerSchool, ShowClanMenu,
                                  ShowCampaignMapFromUI, ShowRatingMenu, () => ShowResearch(null), ShowCampaignMapWithCampaign, ShowShop, ShowItemsMenu, () => PopupManager.ClosePopup(popupType));
    }

    /// <summary>
    /// Показать магазин закалок
    /// </summary>
    public void ShowTankShop()
    {
        _ShowComponentShop((int)ShopItemType.Module);
    }

    /// <summary>
    /// Показать магазин знаний
    /// </summary>
    public void ShowCrewShop()
    {
        _ShowComponentShop((int)ShopItemType.Crew);
    }

    /// <summary>
    /// Показать магазин ресурсов
    /// </summary>
    public void ShowPowerUpShop()
    {
        _ShowComponentShop((int)ShopItemType.Consumable);
    }

    public void ShowBattleResult()
    {
        // The base is hidden even when the result menu is already showing.
        mainBase.gameObject.SetActive(false);
        if (currentMenu is BattleResultMenu)
        {
            return;
        }

        topMenu.gameObject.SetActive(true);
        CloseMenu(ref currentMenu);
        PopupManager.CloseAll();
        Heap.menu = _Menu.BattleResult;

        // Back from the result goes to main while zone 1's campaign is unfinished, and to the
        // campaign map afterwards. `NextBattle` is the menu's continue action.
        if (!CampaignUtils.IsZoneCampaignFinished(1))
        {
            UIUndoService.RegisterUndoAction(ShowMain);
        }
        else
        {
            UIUndoService.RegisterUndoAction(ShowCampaignMapFromUI);
        }

        topMenu.Show(true, false, false, false);
        currentMenu = BattleResultMenu.Show(NextBattle);
    }

    /// <summary>
    /// Opens the same module page as `ShowTankShop`.
    /// </summary>
    public void ShowShop()
    {
        _ShowComponentShop((int)ShopItemType.Module);
    }

    private void _ShowComponentShop(int page = 0)
    {
        Type popup = typeof(ComponentShop);

        if (PopupManager.HasPopup(popup))
        {
            return;
        }
        topMenu.gameObject.SetActive(true);

        var result = MarketService.Instance.GetCache<MarketService.Result>();

        // The market is fetched when there is no cache, or when `timeToUpdate` plus 21,600,000 (6
        // × 60 × 60 × 1000) is earlier than the current server-adjusted time.
        if (result == null || ComponentShop.timeToUpdate + 6.0 * 60 * 60 * 1000 < Query.LocalTimeToServer(Query.GetTimeNow()))
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            MarketService.Instance.GetMarket(
                0, null,
                delegate (MarketService.Result _result)
                {
                    ActionScreen.Hide();
                    ComponentShop.Show(_result.items, _result.reqMarket, delegate
                    {
                        PopupManager.ClosePopup(popup);
                    }, page);
                },
                 delegate (RequestResult errorResult)
                 {
                     ActionScreen.Hide();
                     DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
                 });
        }
        else
        {
            ComponentShop.Show(result.items, result.reqMarket, delegate
            {
                PopupManager.ClosePopup(popup);
            }, page);
        }
    }

    /// <summary>
    /// Переключение в экран 'Трофей'
    /// </summary>
    public void ShowRatingMenu()
    {
        _ShowRatingMenu(ShowCampaignMapFromUI);
    }

    /// <summary>
    /// All popups are closed first. The arena state cache is used when present; otherwise it is
    /// fetched behind a wait screen.
    /// </summary>
    private void _ShowRatingMenu(Action backUndoAction)
    {
        PopupManager.CloseAll();

        var result = ArenaService.Instance.GetCache<BattleRequestResult>();
        if (result == null)
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            ArenaService.Instance.GetBattleState(null, fetchedResult =>
            {
                ActionScreen.Hide();
                ArenaPopup.Show(fetchedResult);
            },
            errorResult =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
            });
        }
        else
        {
            ArenaPopup.Show(result);
        }
    }

    public void ShowTournamentMenu()
    {
        _ShowTournamentMenu(ShowCampaignMapFromUI);
    }

    private void _ShowTournamentMenu(Action backUndoAction)
    {
        var popupType = typeof (TournamentPopup);
        if (PopupManager.HasPopup(popupType))
        {
            return;
        }

        // The tournament cache is used when present; otherwise it is fetched behind a wait screen
        // and the popup opens on success.
        var cache = TournamentService.Instance.GetCache<Tournament>();
        if (cache == null)
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            TournamentService.Instance.GetTournament(null,
                requestResult =>
                {
                    ActionScreen.Hide();
                    TournamentPopup.Show(requestResult);
                },
                errorResult =>
                {
                    ActionScreen.Hide();
                    DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
                });
        }
        else
        {
            TournamentPopup.Show(cache);
        }
    }

    public void ShowDeathMatchMenuFromUI()
    {
        ShowDeathMatchMenu();
    }

    public void ShowDeathMatchMenu(bool askForType = false)
    {
        var popupType = typeof (DeathMatchPopup);
        if (PopupManager.HasPopup(popupType))
        {
            return;
        }

        // The type follows the user's tier. Tier 8 gives `DMLow` and tier 9 gives `DMHigh`.
        DeathMatchPopup.type = Query.instance.CurrentUser.Tier < 9 ? FightService.DMType.DMLow : FightService.DMType.DMHigh;

        var deathmatch = FightService.Instance.GetCache<DeathMatchEvent>();
        if (deathmatch == null)
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            FightService.Instance.GetDeathMatchState(null,
                requestResult =>
                {
                    ActionScreen.Hide();
                    DeathMatchPopup.Show(requestResult, DeathMatchPopup.type);
                },
                errorResult =>
                {
                    ActionScreen.Hide();
                    DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
                });
        }
        else
        {
            // The type choice dialog is offered only when a cached event exists. The fetch path
            // always uses the tier-based type.
            if (askForType)
            {
                DialogScreen.Show(
                    "DM1?",
                    "DMType",
                    () => DeathMatchPopup.Show(deathmatch, FightService.DMType.DMLow),
                    () => DeathMatchPopup.Show(deathmatch, FightService.DMType.DMHigh),
                    "DM1",
                    "DM2"
                    );
            }
            else
            {
                DeathMatchPopup.Show(deathmatch, DeathMatchPopup.type);
            }
        }
    }

    /// <summary>
    /// Показать меню покупки кристаллов
    /// </summary>
	public void ShowGold()
    {
        // The same purchase menu opens for crystals with `true` and for the other resource with
        // `false`.
        PurchaseMenu.Show(true);
        AnaliticsManager.BankLaunchPlacement();
    }

    /// <summary>
    /// Показать меню покупки илиума
    /// </summary>
	public void ShowResource()
    {
        PurchaseMenu.Show(false);
        AnaliticsManager.BankLaunchPlacement();
    }


    private void Update()
    {
        // Escape is ignored while the wait screen is up, so an in-flight request cannot be backed
        // out of.
        if (Input.GetKeyUp(KeyCode.Escape) && !ActionScreen.isShown())
        {
            if (!Heap.popUpDialogShown)
            {
                if (Heap.isInBattle == false)
                {
                    // Выход из приложения
                    var backButton = GameObject.FindWithTag("BackButton");
                    if (backButton == null)
                    {
                        DialogScreen.Show(Localization.Get("EXITGAME"), Localization.Get("ACTION"), Application.Quit);
                    }
                    else
                    {
                        // Вызов действия OnClick() как при нажатии на кнопку
                        if (backButton.GetComponent<UIButton>().enabled)
                        {
                            backButton.SendMessage("OnClick");
                        }
                    }
                }
            }
            //выход из Мультиплеера
            if (Heap.menu == _Menu.MultiPlayer)
            {
                PhotonNetwork.Disconnect();
                Heap.GameMode = _GameMode.none;
            }
        }
    }

    public void CloseAllMenu()
    {
        CloseMenu(ref currentMenu);

        PopupManager.CloseAll();
    }

    /// <summary>
    /// Taking the field by reference lets the method both close the menu and null the caller's
    /// field. A null menu is a no-op.
    /// </summary>
    private void CloseMenu(ref UIMenu uiMenu)
    {
        if (uiMenu == null)
        {
            return;
        }

        uiMenu.Close();
        uiMenu = null;
    }


    /// <summary>
    /// Setting this replaces the tracked menu without closing the previous one.
    /// </summary>
    public UIMenu CurrentMenu
    {
        set
        {
            currentMenu = value;
        }
        get
        {
            return currentMenu;
        }
    }

    #region SelectionUnits
    public void ShowSelectionUnits(SelectionContext context, Action<Int32[]> successCallback = null, Action cancelCallback = null)
    {
        _ShowSelectionUnits(context, successCallback, cancelCallback);
    }


    /// <summary>
    /// When the selection screen is already open, only its success callback and context are
    /// updated; `cancelCallback` is not registered in that case.
    /// </summary>
    private void _ShowSelectionUnits(SelectionContext context, Action<Int32[]> successCallback = null, Action cancelCallback = null)
    {
        if (currentMenu is SelectionUnits)
        {
            (currentMenu as SelectionUnits).SetData(successCallback, context);
        }
        else
        {
            // A new selection screen opens only for a loaded user. Its back action is
            // `cancelCallback`, or the campaign map when none is given.
            if (Query.instance.UserLoaded)
            {
                CloseAllMenu();
                mainBase.gameObject.SetActive(false);
                topMenu.gameObject.SetActive(true);
                UIUndoService.RegisterUndoAction(cancelCallback ?? ShowCampaignMapFromUI);
                topMenu.Show(true, false, false, false);
                currentMenu = SelectionUnits.Show(successCallback, context);
            }
            else
            {
                DialogScreen.ShowInfo("Connection problem");
            }
        }
    }
    #endregion

    public void SelectionSingleComplete(Int32[] selectedTanks)
    {
        // The selection is saved per battle type on the device before the single-mode level loads.
        Heap.selectedUnits = selectedTanks;
        Heap.SaveTankSelectionToDevice(selectedTanks, Heap.currentBattleType);
        Heap.LoadLevelSingleMode();
    }

    /// <summary>
    /// Picks the screen after a battle from `Heap.GameMode` and `Heap.currentBattleType`, as set
    /// when that battle was started.
    /// </summary>
    public void NextBattle()
    {
        if (Heap.GameMode == _GameMode.Single)
        {
            switch (Heap.currentBattleType)
            {
                case BattleType.SingleTutorial:
                    // Сингл тутор
                    ShowCampaignMapWithRadar();
                    break;
                case BattleType.RadarMissions:
                    ShowCampaignMapWithRadar();
                    break;
                case BattleType.EventMission:
                    ShowEventMapMenu();
                    break;
                case BattleType.SingleCampaign:
                    // Кампания

                    {
                        // The campaign case repeats `ShowMain`'s auto-play with the same item id
                        // list.
                        var basicId = Heap.currentCampaignId;
                        var items = new List<int> { 42, 43, 44, 45 };

                        AutoPlayNextCampaignOrSwhoCampaignMap(basicId, items);
                        
                        // This sees `currentMenu` as it is right after
                        // `AutoPlayNextCampaignOrSwhoCampaignMap` returns. The zone is selected
                        // only if the map is already open by then and the current campaign has a
                        // nonzero `zoneOpen`.
                        if (currentMenu is CampaignMapMenu)
                        {
                            foreach (var campaign in Query.instance.Campaigns)
                            {
                                if (campaign.campaign == Heap.currentCampaignId)
                                {
                                    if (campaign.zoneOpen != 0)
                                    {
                                        (currentMenu as CampaignMapMenu).SelectZoneById(campaign.zoneOpen);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case BattleType.AsynchronousPvP:
                    // Арена
                    afterCampaignMapShown = ShowRatingMenu;
                    ShowCampaignMap();
                    break;
                case BattleType.DeathMatch:
                    // ДМ
                    afterCampaignMapShown = () => ShowDeathMatchMenu();
                    ShowCampaignMap();
                    break;
                default:
                    ShowMain();
                    break;
            }
        }

        else if (Heap.GameMode == _GameMode.Multi)
        {
            // In multi mode, the follow-up popup is opened right after `ShowCampaignMap` returns,
            // rather than through `afterCampaignMapShown`.
            switch (Heap.currentBattleType)
            {
                case BattleType.Tournament:
                    ShowCampaignMap();
                    break;
                case BattleType.DeathMatch:
                    ShowCampaignMap();
                    ShowDeathMatchMenu();
                    break;
                case BattleType.AsynchronousPvP:
                    ShowCampaignMap();
                    ShowRatingMenu();
                    break;
                default:
                    ShowMain();
                    break;
            }
        }
    }

    /// <summary>
    /// May first use one of the given items, chosen by the item ids in list order, and then either
    /// starts the next unfinished Easy episode of the campaign or shows the map.
    /// </summary>
    private void AutoPlayNextCampaignOrSwhoCampaignMap(int campaignId, List<int> items)
    {
        Action actionDo = () =>
           {
               // The next mission is the first one in the campaign's list with a nonzero episode,
               // Easy difficulty, and that episode not yet completed on Easy. When there is none,
               // the map opens.
               var misions = Query.instance.SingleCampaign(campaignId);

               var nextMission = misions.FirstOrDefault(mission => mission.episode != 0 && mission.difficulty == ServerDifficulty.Easy
                    && !Query.instance.IsCampaignEpisodeCompletedByDifficulty(mission.campaign, mission.episode, ServerDifficulty.Easy));

               if (nextMission == null)
               {
                   ShowCampaignMap();
                   return;
               }

               Query.instance.FillFreePowerUpSlots();

               // The squad is a five-slot array filled with the strongest hangar units, up to the
               // mission's `maxUnits`. Example: with `maxUnits` 3 and two tanks owned, slots 0 and
               // 1 get their ids and slots 2 to 4 stay 0.
               Heap.selectedUnits = new Int32[5];

               var userUnits = Query.instance
                               .GetHangar()
                               .OrderByDescending(o => o.power)
                               .ToList();
               for (var i = 0; i < nextMission.maxUnits; i++)
               {
                   if (i >= userUnits.Count)
                   {
                       break;
                   }
                   Heap.selectedUnits[i] = userUnits[i].id;
               }

               // Battle state in `Heap` is written only after the mission's DLC is loaded, and the
               // level loads only after `PreBattleStart` and the fuel spend both succeed.
               DLCManager.instance.LoadForMap(nextMission.episodeName, ActionScreen.ShowDownload(), () =>
               {
                   ActionScreen.Hide();
                   Heap.GameMode = _GameMode.Single;
                   Heap.menu = _Menu.CampaignMenu;
                   Heap.currentBattleType = BattleType.SingleCampaign;
                   Heap.currentCampaign = nextMission;

                   FightService.Instance.PreBattleStart(Heap.selectedUnits, null, _ =>
                       {
                           Heap.currentCampaignId = nextMission.campaign;
                           Heap.currentCampaingEpisodeId = nextMission.episode;
                           Heap.currentCampaignEpisodeDifficlty = ServerDifficulty.Easy;

                           RadarService.Instance.SpendFuel(
                               nextMission.fuelCost, null,
                               r =>
                               {
                                   Heap.LoadLevelCampaign(nextMission.episodeName);
                                   TodoService.Instance.ProcessTodoStepAndSend(TodoService.TodoStepType.PlayCampaignMission);
                               },
                               error =>
                               {
                                   DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
                               }, null);
                       },
                       errorResult =>
                       {
                           ShowCampaignMap();
                       }
                       );
               });
           };

        UserItem item = null;
        // An item is looked for only when zone 2 mission 1 is unfinished, or mission 2 is done but
        // mission 3 is not, or zone 2 mission 6 is done but zone 3 mission 1 is not. The first id
        // in the list that the user owns is used.
        if (!CampaignUtils.IsZoneCampaignMissionFinished(zone: 2, number: 1)
            || (CampaignUtils.IsZoneCampaignMissionFinished(zone: 2, number: 2) && !CampaignUtils.IsZoneCampaignMissionFinished(zone: 2, number: 3))
            || (CampaignUtils.IsZoneCampaignMissionFinished(zone: 2, number: 6) && !CampaignUtils.IsZoneCampaignMissionFinished(zone: 3, number: 1)))
        {
            foreach (var itemId in items)
            {
                item = ItemService.Instance.GetUserItemByItemId(itemId);
                if (item != null)
                {
                    break;
                }
            }
        }

        // Once zone 1's campaign is finished, the continuation just opens the map instead of
        // auto-playing.
        actionDo = !CampaignUtils.IsZoneCampaignFinished(1) ? actionDo : () => ShowCampaignMap();
        if (item == null)
        {
            actionDo();
        }
        else
        {
            ActionScreen.Show(Localization.Get("LOAD"), string.Empty, string.Empty);
            // `actionDo` runs on success and on failure. When the use returns handler results, it
            // runs through `ProcessItemAfterUserHandlers` instead of directly.
            ItemService.Instance.UseItem(
                Query.instance.CurrentUser,
                item,
                null,
                (requestResult, handlersResult) =>
                {
                    ActionScreen.Hide();
                    if (handlersResult != null && handlersResult.Count > 0)
                    {
                        ProcessItemAfterUserHandlers(handlersResult, actionDo);
                    }
                    else
                    {
                        actionDo();
                    }
                },
                errorResult =>
                {
                    Debug.Log(errorResult.ErrorKey);
                    ActionScreen.Hide();
                    actionDo();
                });
        }
    }

    public void PlayCampaign(Campaign campaign, string missionId)
    {
        // The battle state is set before the selection screen opens. Canceling selection returns
        // to the campaign map.
        Heap.GameMode = _GameMode.Single;
        Heap.menu = _Menu.CampaignMenu;
        Heap.currentBattleType = BattleType.SingleCampaign;
        Heap.currentCampaign = campaign;
        ShowSelectionUnits(
            new CampaignContext(),
            selectedTanks =>
            {
                // The squad is saved and the campaign ids are written only after the server
                // accepts the pre-battle start. The level loads after fuel is spent.
                FightService.Instance.PreBattleStart(selectedTanks, null, a =>
                {
                    Heap.selectedUnits = selectedTanks;
                    Heap.SaveTankSelectionToDevice(selectedTanks, Heap.currentBattleType);
                    Heap.currentCampaignId = campaign.campaign;
                    Heap.currentCampaingEpisodeId = campaign.episode;
                    Heap.currentCampaignEpisodeDifficlty = ServerDifficulty.Easy;

                    RadarService.Instance.SpendFuel(
                        Heap.currentCampaign.fuelCost, null,
                        r =>
                        {
                            Heap.LoadLevelCampaign(missionId);
                            TodoService.Instance.ProcessTodoStepAndSend(TodoService.TodoStepType.PlayCampaignMission);
                        },
                        error =>
                        {
                            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
                        }, null);
                }
                );
            },
            () => ShowCampaignMap());
    }

    public void PlayRadarMission(int zoneId, NewMission newMission)
    {
        Heap.GameMode = _GameMode.Single;
        Heap.menu = _Menu.DailyMission;
        Heap.currentNewMission = newMission;
        Heap.currentBattleType = BattleType.RadarMissions;

        ShowSelectionUnits(
            new RadarMissionContext(),
			selectedTanks =>
			{
				FightService.Instance.PreBattleStart(selectedTanks, null, a =>
				{
					// The total power is reset and then recomputed from the five strongest tanks.
					// The enemy list is emptied, or created when missing, before this battle.
					Heap.sumTopTanksPower = 0;
					Heap.deltaPower = 0;
					Heap.sumTopTanksPower = Heap.GetSummPowerMostPowerfulTanks(5);
					Heap.currentMapName = Heap.currentNewMission.map;
					Heap.selectedUnits = selectedTanks;
					Heap.SaveTankSelectionToDevice(selectedTanks, Heap.currentBattleType);
					Heap.currentDailyMissionID = zoneId;
					if (Heap.enemyUnits == null)
					{
						Heap.enemyUnits = new List<HangarUnit>();
					}
					else
					{
						Heap.enemyUnits.Clear();
					}

					RadarService.Instance.SpendFuel(
						newMission.cost, null,
						r =>
						{
							// For missions below difficulty 3, a VIP level above 1 with an active
							// subscription completes the mission as a win on the server without
							// loading a level. The battle result screen then opens.
							if (newMission.difficulty < 3 && Query.instance.CurrentUser.GetUserVIP() > 1 && VIPService.Instance.HasActiveSubscription())
                            {
                                var integer = -1;
								Heap.gameEndStatus = GameEndStatus.Win;
								RTMModel.gameEndStatus = GameEndStatus.Win;
								Heap.ReloadResultsInSingle();
								RadarService.Instance.CompleteMission(
									Heap.currentNewMission.id,
									Heap.currentNewMission.missionId,
									Heap.currentDailyMissionID,
									RTMModel.gameEndStatus == GameEndStatus.Win,
									Heap.currentDailyMissionID,
									integer,
									Heap.selectedSquadTotalPower,
									() => ShowBattleResult(),
									(newMis) => { Debug.Log(newMis.ErrorKey); },
									(err) => { Debug.Log(err.ErrorKey); });
							}
							else
							{
								Heap.LoadLevelCampaign(Heap.currentMapName);
								TodoService.Instance.ProcessTodoStepAndSend(TodoService.TodoStepType.PlayRadarMissions);
							}
						},
						error =>
						{
							DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
						}, null);
				}
				);
			},
            () => ShowCampaignMap()
            );
    }

    /// <summary>
    /// Opens the selection screen directly instead of through `ShowSelectionUnits`, with back
    /// returning to the event map. The event cell and bot tier are stored for the battle.
    /// </summary>
    public void PlayEventMission(UserMissionEvent userMissionEvent, NewMission newMission, int eventCellIndex, int eventBotTier)
    {
        CloseAllMenu();
        mainBase.gameObject.SetActive(false);
        topMenu.gameObject.SetActive(true);
        UIUndoService.RegisterUndoAction(ShowEventMapMenu);
        topMenu.Show(true, false, false, false);

        Heap.GameMode = _GameMode.Single;
        Heap.menu = _Menu.EventMissions;
        Heap.currentNewMission = newMission;
        Heap.currentBattleType = BattleType.EventMission;

        currentMenu = SelectionUnits.Show(
            selectedTanks =>
            {
                FightService.Instance.PreBattleStart(selectedTanks, null, a =>
                    {
                        Heap.sumTopTanksPower = 0;
                        Heap.deltaPower = 0;
                        // Event battles use the selected squad's power where radar missions use
                        // the top five tanks.
                        Heap.sumTopTanksPower = Heap.selectedSquadTotalPower;
                        Heap.currentMapName = Heap.currentNewMission.map;
                        Heap.userMissionEvent = userMissionEvent;
                        Heap.eventCellIndex = eventCellIndex;
                        Heap.eventBotTier = eventBotTier;
                        Heap.selectedUnits = selectedTanks;
                        Heap.SaveTankSelectionToDevice(selectedTanks, Heap.currentBattleType);

                        if (Heap.enemyUnits == null)
                        {
                            Heap.enemyUnits = new List<HangarUnit>();
                        }
                        else
                        {
                            Heap.enemyUnits.Clear();
                        }

						// Fuel is spent only for a positive cost. A free event mission loads its
						// map straight away.
						if (newMission.cost > 0)
						{
							{
								RadarService.Instance.SpendFuel(
									newMission.cost, null,
									requestResult =>
									{
										Heap.LoadLevelCampaign(Heap.currentMapName);
									},
									error => DialogScreen.ShowInfo(Localization.Get(error.ErrorKey)),
									null);
							}
						}
						else
						{
							Heap.LoadLevelCampaign(Heap.currentMapName);
						}
                    }
                    );
            }, new EventContext());
    }

    public void PlayAsynchronousPvP(Int32[] selectedSquad, UserBattleInfo opponentUserBattle, NewMission newMission)
    {
        // The battle is registered with the server first. The opponent squad is turned into enemy
        // hangar units only in the success callback, each with default shells, an existing or
        // generated crew, and the opponent's bonus flags.
        FightService.Instance.StartBattle(selectedSquad, opponentUserBattle.userProfile.id,
            newMission.cost, null,
            requestResult =>
            {
                Heap.GameMode = _GameMode.Single;
                Heap.currentNewMission = newMission;
                Heap.opponentUserBattle = new UserBattle(opponentUserBattle);
                Heap.LoadLevelCampaign(Heap.currentMapName);

                Heap.enemyUnits = new List<HangarUnit>();

                foreach (var userUnit in opponentUserBattle.squadUnits)
                {
                    var hangarUnit = Query.instance.UnitConvert(userUnit);
                    hangarUnit.shell_type = Query.instance.GetCorrectShellForDefaultUnit(hangarUnit.unit, false);
                    hangarUnit.extra_shell_type = Query.instance.GetCorrectShellForDefaultUnit(hangarUnit.unit, true);
                    hangarUnit.crew = FightService.Instance.GetOrGenerateOpponentRandomCrew(userUnit.crew, Heap.opponentUserBattle);
                    var currentTime = Query.LocalTimeToServer(Query.GetTimeNow());
                    // Используем просто boolean-флаги бонусов

                    hangarUnit.hasDamageBoost = opponentUserBattle.hasAttackBonus;
                    hangarUnit.hasShield = opponentUserBattle.hasDefenceBonus;

                    Heap.enemyUnits.Add(hangarUnit);
                }
            }, err =>
            {
                // On failure, the error is shown and the rating menu opens again.
                DialogScreen.ShowInfo(Localization.Get(err.ErrorKey));
                ShowRatingMenu();
            });
        // The arena start is logged when the request is sent, whatever its outcome.
        AnaliticsManager.ArenaBattleStart(playerLvl: Query.instance.CurrentUser.level, power: Heap.selectedSquadTotalPower);
    }

    private void OnDeviceAwake(Boolean awakeState)
    {
        if (awakeState)
        {
            // A time scale of 0 stops scaled time while the device sleeps; 1 restores it on wake.
            Time.timeScale = 1;
            Debug.Log("Awake");
        }
        else
        {
            Time.timeScale = 0;
            Debug.Log("Sleep");
        }
    }

    #region BuildingHelper
    private void CheckForBuildingsCompleted(Boolean getNewList = false)
    {
        if (getNewList)
        {
            // Buildings that are already known, have level 0 or lower, or are of type Ground are
            // dropped. The set of known buildings is then reset.
            buildings = Query.instance.GetUserBuildingsConstructed();
        }
        buildings.RemoveAll(building => BuildingHelper.knownBuiltBuildings.Contains(building.id) || building.GetLevel() <= 0 || building.type == BuildingType.Ground);
        var completedCount = buildings.Count;
        BuildingHelper.ResetKnownBuildings();
    }
    #endregion

    /// <summary>
    /// Each handler result whose type has a registered callback gets its data and `actionDo`.
    /// Results of other types are skipped.
    /// </summary>
    private void ProcessItemAfterUserHandlers(Dictionary<Type, object> handlersResult, Action actionDo)
    {
        foreach (var handlerResult in handlersResult)
        {
            Action<object, Action> resultAction;
            if (!itemAfterUserHandlers.TryGetValue(handlerResult.Key, out resultAction))
            {
                continue;
            }

            var data = handlerResult.Value;
            resultAction(data, actionDo);
        }
    }

    private void OnUseOrder(object data, Action actionDo)
    {
        // The data is read as a bonus array. The crew is added to the tank only when both the
        // first tank bonus and the first crew bonus are present and carry a unit and a crew.
        Bonus[] bonuses = (Bonus[]) data;
        var tankBonus = bonuses.FirstOrDefault(item => item.type == BonusType.Tank);
        var crewBonus = bonuses.FirstOrDefault(item => item.type == BonusType.Crew);

        if (tankBonus != null && crewBonus != null && tankBonus.userUnit != null && crewBonus.userCrew != null)
        {
            Query.instance.AddCrew(Query.instance.GetHangarUnitByID(tankBonus.userUnit.id), crewBonus.userCrew);
        }

        // Null is passed for a missing bonus. `actionDo` is handed on to the order items screen
        // rather than called here.
        ShopPurchaseComplete.ShowOrderItems(tankBonus == null ? null : tankBonus.userUnit,
            crewBonus == null
                ? null
                : crewBonus.userCrew,"", actionDo);
    }
}
