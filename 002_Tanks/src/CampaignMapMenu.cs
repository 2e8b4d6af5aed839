/*
 * Builds and runs the campaign world map screen. Show creates the menu from a prefab, parses the
 * map config, and hands SetData to Init. SetData spawns the map under World2D, sets each zone's
 * locked and finished state, click handlers and info badge, places the radar mission markers, and
 * shows or hides the side and bottom buttons from the user's progress. Zone and radar clicks go
 * through OnZoneClick and OnRadarMissionSelect, which keep a single sub-menu in currentMenu and
 * redraw one highlight contour. Update refreshes the event, tournament and death match timers
 * every half second, and Close tears down the sub-menu and the map.
 */
using Tanks;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vectrosity;

public class CampaignMapMenu : UIMenu
{
    public const int RADAR_SCAN_ADS_ATTEMPTS = 3;
    public const int RADAR_SCAN_FREE_ATTEMPTS = 1;
    /// <summary>
    /// Subtracted from the computed panel sizes, so 4 rows with a cellHeight of 100 give a
    /// background of 400 - 20 = 380.
    /// </summary>
    public const int PANEL_PADDING = 20;
    /// <summary>
    /// Seconds between refreshes of the event, tournament and death match labels in Update.
    /// </summary>
    private const float fxUpdateFrequency = 0.5f;
    // Buttons
    public UIButtonExt buttonTanks;
    public UIButtonExt buttonCrews;
    public UIButtonExt buttonItems;
    public UIButtonExt buttonClan;
    public UIButtonExt buttonResearch;
    // RIGHT
    public UIGrid grid;
    public UILabel arenaCountLabel;
    public UISprite arenaCountContainer;
    public UILabel radarMissionsCountLabel;
    public UIWidget radarMissionsCountContainer;
    public UISprite radarButtonImage;
    // RT
    public UIGrid rightPanelTable;
    public UISprite rightPanelBg;
    public UIButtonExt todoButton;
    // LEFT
    public UIGrid leftPanelTable;
    public UISprite leftPanelBg;
    public UIButtonExt battleArenaButton;
    public GameObject radarButtonLeft;
    public GameObject deathMatchButton;
    public UILabel deathMatchTimeLabel;
    // BOTTOM
    public UIButton baseButton;
    public UIButton buttonShop;
    public UIWidget bottomPanel;
    public UIGrid bottomPanelGrid;
    public UIButtonExt tournamentButton;
    public UISprite tournamentButtonFrame;
    public UILabel tournamentLabel;
    public UISprite tournamentIcon;
    public UIWidget  tournamentTimeContainer;
    public UIWidget  eventButtonContainer;
    public UILabel eventLabel;

    /// <summary>
    /// The one open sub-menu, either a campaign or a radar CampaignMenu. It is closed before
    /// another opens and when this menu closes.
    /// </summary>
    private UIMenu currentMenu;
    private CampaignMap campaignMap;
    /// <summary>
    /// The outline drawn by HighlightSelectedZone. Its vector object is destroyed before the next
    /// one is drawn, so at most one outline exists.
    /// </summary>
    private VectorLine lastSelectedZoneContour;

    private World2D world2D;

    /// <summary>
    /// Callbacks stored by Show and passed to ProcessAction by the matching button handlers.
    /// </summary>
    private Action onBtnClickShowBase;
    private Action onClose;
    private Action onShopClick;
    private Action onArenaClick;
    private Action onTodoClick;
    private Action onEventClick;
    private Action onTopClick;
    private Action onResearchClick;
    private Action onDeathMatchClick;
    private int nextZoneRadarMission;

    /// <summary>
    /// One info badge per zone id above 1, filled in SetData. If a zone id appeared twice in
    /// Query.instance.zones, Add would throw.
    /// </summary>
    private readonly SortedDictionary<int, CampaignMapZoneInfoMenu> zonesInfo = new SortedDictionary<int, CampaignMapZoneInfoMenu>();
    /// <summary>
    /// Radar markers in spawn order. Each marker's click captures its position in this list, and
    /// OnRadarMissionSelect reads the entry at that index.
    /// </summary>
    private readonly List<NextRadarMissionData> zonesRadarInfo = new List<NextRadarMissionData>();

    private MapConfig mapConfig;
    /// <summary>
    /// Collects deltaTime until it reaches fxUpdateFrequency.
    /// </summary>
    private float fxUpdateTime = 0.0f;

    /// <summary>
    /// Entry point. It stores every callback on the new instance, builds mapConfig from the JSON
    /// text, and captures the three show flags in the Init callback so SetData can later open the
    /// matching view.
    /// </summary>
    public static CampaignMapMenu Show(string mapData, Action onBtnClickShowBase = null,
        Action onDeathMatchClick = null,
        Action onShopClick = null, Action onClose = null, Action onArenaClick = null, Action onTodoClick = null
        , Action onEventClick = null
        , Action onTopClick = null
        , Action onResearchClick = null
        , bool showCampaign = false
        , bool showEvent = false
        , bool showRadar = false)
    {
        GameObject go = Create<UIRoot, CampaignMapMenu>("GUI/popups/campaign/CampaignMapMenu", Vector4.zero);
        CampaignMapMenu instance = go.GetComponent<CampaignMapMenu>();
        instance.onBtnClickShowBase = onBtnClickShowBase;
        instance.onClose = onClose;
        instance.onShopClick = onShopClick;
        instance.onArenaClick = onArenaClick;
        instance.onTodoClick = onTodoClick;
        instance.onEventClick = onEventClick;
        instance.onTopClick = onTopClick;
        instance.onResearchClick = onResearchClick;
        instance.onDeathMatchClick = onDeathMatchClick;
        instance.mapConfig = JsonHelper.JsonTo<MapConfig>(mapData);
        // The parsed config's GraphData is replaced with the campaign graph held by Query.
        instance.mapConfig.GraphData = Query.instance.campaignGraph;
        instance.Init(() =>
            instance.SetData(showCampaign, showEvent, showRadar)
        );

        return instance;
    }

    protected override void AfterCreate()
    {
    }

    /// <summary>
    /// Builds the map and the whole button layout. It expects Query to already hold zones,
    /// campaigns, the user and any stored radar missions.
    /// </summary>
    private void SetData(bool showCampaign, bool showEvent, bool showRadar)
    {
        // The map is spawned under the scene's World2D object, so that object must exist; its
        // layer is reset before the map is parented.
        world2D = FindObjectOfType(typeof(World2D)) as World2D;
        world2D.ResetLayer();

        UnityEngine.Object mapPrefab = Resources.Load("GUI/popups/campaign/CampaignMap") as GameObject;
        GameObject map = (GameObject)Instantiate(mapPrefab);
        // Parent, layer and unit scale are copied from World2D so the map sits in the same 2D
        // space and rendering layer.
        map.transform.parent = world2D.transform;
        map.layer = world2D.gameObject.layer;
        map.transform.localScale = Vector3.one;
        campaignMap = map.GetComponent<CampaignMap>();
        // The map is sized against the absolute bounds of World2D's viewBounds widget.
        campaignMap.SetData(mapConfig, NGUIMath.CalculateAbsoluteWidgetBounds(world2D.viewBounds.transform));

        // Computed once before the loop so the badge of the zone opened by the easiest pending
        // campaign can be animated.
        List<Campaign> nextCampaigns = GetNextCampaigns();

        // A null zones list is treated as empty.
        foreach (Zone zone in Query.instance.zones?? new List<Zone>(0))
        {
            CampaignMapZoneRenderer mapZoneRenderer;
            int zoneId = zone.zone;
            // Zones that have no renderer on this map are skipped entirely.
            if (!campaignMap.zones.TryGetValue(zoneId, out mapZoneRenderer))
            {
                continue;
            }

            int campaignId = Query.instance.GetCampaignIdByZoneId(zoneId);
            List<Campaign> missions = Query.instance.SingleCampaign(campaignId);

            bool isLocked = CampaignUtils.IsLockedByCampaignProgress(zoneId);
            // Zone 1 ignores the lock check, but every zone needs at least one mission. For
            // example, an unlocked zone whose campaign has no missions counts as unavailable and
            // is drawn locked.
            bool isCampaignAvaible = (zoneId == 1 || !isLocked) && missions.Count > 0;
            // Zone 1 always counts as finished.
            bool isZoneCampaignFinished = zoneId == 1 || CampaignUtils.IsZoneCampaignFinished(campaignId);

            mapZoneRenderer.SetData(zoneId, !isCampaignAvaible, isZoneCampaignFinished);

            //Attach zone info.
            if (zoneId == 1)
            {
                // This zone doesn't work propertly.
                // For the time being, the base and the zone 1 will share the same event.
                CampaignMapZoneInfoMenu menu =
                        CampaignMapZoneInfoMenu.Show(zoneId, 0, true, false, true);
                // The base badge is parented to the zone and moved to its infoSpawnPoint.
                menu.gameObject.transform.parent = mapZoneRenderer.transform;
                menu.gameObject.transform.position = mapZoneRenderer.infoSpawnPoint.transform.position;

                UIButton button = mapZoneRenderer.GetComponent<UIButton>();
                // The click list is replaced rather than appended to, so clicking zone 1 only
                // opens the base.
                button.onClick = new List<EventDelegate>
                {
                    new EventDelegate(OnBtnClickShowBase)
                };
            }
            else if (isCampaignAvaible && !isZoneCampaignFinished)
            {
                // An open, unfinished zone pans the camera to the region over 0.25 s, then opens
                // its campaign sub-menu.
                mapZoneRenderer.GetComponent<UIButton>().onClick.Add(
                    new EventDelegate(() =>
                    {
                        campaignMap.OnBtnClickSelectRegion(mapZoneRenderer, true, 0.25f);
                        OnZoneClick(zoneId, mapZoneRenderer.gameObject);
                    })
                );
            }
            else if (!isCampaignAvaible && !isZoneCampaignFinished)
            {
                // A locked, unfinished zone shows a 3-second toast. A finished zone other than 1
                // gets no handler here.
                mapZoneRenderer.GetComponent<UIButton>().onClick.Add(
                    new EventDelegate(() =>
                    {
                        FastPopup.Show(Localization.Get("campaignMapMenu.needConquerZone"), string.Empty, default(Color?), null, null, 3f);
                    })
                );
            }

            if (zoneId > 1)
            {
                // Every zone above 1 gets a progress badge, whether it is locked or not.
                CampaignMapZoneInfoMenu menu =
                    CampaignMapZoneInfoMenu.Show(zoneId, campaignId, isCampaignAvaible, isZoneCampaignFinished, false);
                menu.gameObject.transform.parent = mapZoneRenderer.transform;
                menu.gameObject.transform.position = mapZoneRenderer.infoSpawnPoint.transform.position;
                zonesInfo.Add(zoneId, menu);

                // Only the zone that the first mission of the chosen next campaign opens gets a
                // looping animation; all other badges are stopped.
                if (nextCampaigns != null && nextCampaigns[0].zoneOpen == zoneId)
                {
                    menu.animation.wrapMode = WrapMode.Loop;
                    menu.animation.Play();
                }
                else
                {
                    menu.animation.Stop();
                }
            }
        }

        //Calculate and spawn radar missions.
        SpawnRadarMissions(Query.instance.userNewMissions != null ? Query.instance.userNewMissions.ToArray() : new NewMission[]{}, false);

        // The sum of the 5 strongest tanks, also recomputed before each radar scan request.
        Heap.sumTopTanksPower = Heap.GetSummPowerMostPowerfulTanks(5);

        bool isFinishedCampaign = CampaignUtils.IsZoneCampaignFinished(2);
        tournamentButton.gameObject.SetActive(isFinishedCampaign);
        battleArenaButton.gameObject.SetActive(BuildingHelper.HasBuildingByType(BuildingType.BattleArena));
        // The arena button glows on a new day since the last daily reward, the same test
        // OnArenaButtonClick uses to decide whether to show the chest.
        battleArenaButton.SetHighlight(Utility.TimeUtility.IsNewDay(Query.instance.CurrentUser.battleDailyRewardTime));

        todoButton.gameObject.SetActive(CampaignUtils.IsZoneCampaignFinished(4));
        todoButton.SetHighlight(HasUnclaimedTodoReward());

        // The badge is hidden at zero missions, and the radar sprite switches between the scan and
        // radar icons.
        int radarMissionsCount = Query.instance.userNewMissions != null ? Query.instance.userNewMissions.Count : 0;
        radarMissionsCountLabel.text = radarMissionsCount.ToString();
        radarMissionsCountContainer.gameObject.SetActive(radarMissionsCount > 0);
        radarButtonImage.spriteName = 0 >= radarMissionsCount ? "scan_icon_01" : "radar_icon_02";
        radarButtonLeft.SetActive(BuildingHelper.HasRadar());

        // Death match needs Tier 3 and research needs Tier 2. The clan button needs a clan
        // membership or level 10.
        deathMatchButton.SetActive(Query.instance.CurrentUser.Tier >= 3);

        bool hasHangar = BuildingHelper.HasBuildingByType(BuildingType.Hangar);
        Dictionary<int, UserItem> items = ItemService.Instance.ListUserUserItems();
        buttonCrews.gameObject.SetActive(BuildingHelper.HasBuildingByType(BuildingType.OfficerSchool));
        // Items show when there is a hangar or when the user owns any item.
        buttonItems.gameObject.SetActive(hasHangar || (items != null && items.Count > 0));

        buttonClan.gameObject.SetActive(Query.instance.CurrentUser.clan_id > 0 ||
                                                 Query.instance.CurrentUser.level >= 10);

        buttonResearch.gameObject.SetActive(Query.instance.CurrentUser.Tier >= 2);

        // The grid is laid out again after the visibility changes above.
        grid.Reposition();

        // For example, a max of 5 with 3 battles played shows 2. At 0 or below, the counter is
        // hidden.
        int maxAttempts = (int)Settings.Get<JSONObject>(Def.BattleMaxAttempts).n;
        int remainingAttempts = maxAttempts - Query.instance.CurrentUser.battlesCount;
        arenaCountLabel.text = remainingAttempts.ToString();
        arenaCountContainer.gameObject.SetActive(remainingAttempts > 0);

        leftPanelTable.Reposition();
        rightPanelTable.Reposition();

        // Backgrounds are sized as child count × cell size minus PANEL_PADDING, after the tables
        // are repositioned.
        leftPanelBg.height = (int)(leftPanelTable.cellHeight * leftPanelTable.GetChildList().Count) - PANEL_PADDING;
        rightPanelBg.height = (int)(rightPanelTable.cellHeight * rightPanelTable.GetChildList().Count) - PANEL_PADDING;

        bottomPanel.width = (int)(bottomPanelGrid.cellWidth * bottomPanelGrid.GetChildList().Count) - PANEL_PADDING;
        baseButton.isEnabled = CampaignUtils.IsZoneCampaignFinished(2);
        buttonShop.gameObject.SetActive(CampaignUtils.IsZoneCampaignFinished(2));

        // At most one auto-action runs, in the order event, next mission, radar. Otherwise the
        // camera moves to the nearest campaign zone without opening its popup.
        if (showEvent)
        {
            StartCoroutine(DelayedOnBtnClickEvent());
        }
        else if (showCampaign)
        {
            StartCoroutine(DelayedOnBtnClickNextMission());
        }
        else if (showRadar)
        {
            StartCoroutine(DelayedOnBtnClickRadar());
        }
        else
        {
            ShowNearestCampaignZone(false);
        }

        // Timers are filled at once instead of waiting for the first Update tick.
        UpdateEvent();
        UpdateTournament();
        UpdatePvP();
    }

    /// <summary>
    /// These three coroutines wait one frame (yield null) before firing the click handler, so it
    /// runs after SetData has returned.
    /// </summary>
    private IEnumerator DelayedOnBtnClickNextMission()
    {
        yield return null;
        OnBtnClickNextMission();
    }

    private IEnumerator DelayedOnBtnClickEvent()
    {
        yield return null;
        OnBtnClickEvent();
    }

    private IEnumerator DelayedOnBtnClickRadar()
    {
        yield return null;
        OnRadarButtonClick();    
    }

    public void OnBtnClickNextMission()
    {
        ShowNearestCampaignZone(true);
    }

    /// <summary>
    /// Moves the camera to the zone opened by the easiest pending campaign over 0.1 s and outlines
    /// it, and opens its sub-menu if showPopup is set. Nothing happens when no campaign is pending.
    /// </summary>
    private void ShowNearestCampaignZone(bool showPopup)
    {
        List<Campaign> nextCampaigns = GetNextCampaigns();
        if (nextCampaigns == null)
        {
            return;
        }

        CampaignMapZoneRenderer nextZone = campaignMap.zones[nextCampaigns[0].zoneOpen];
        campaignMap.OnBtnClickSelectRegion(nextZone, true, 0.1f);
        HighlightSelectedZone(nextZone.gameObject);
        if (showPopup)
        {
            OnZoneClick(nextZone.id, nextZone.gameObject);
        }
    }

    /// <returns>Least powerful available campaign's missions, or null</returns>
    private List<Campaign> GetNextCampaigns()
    {
        // maxSingleCampaignPower holds the lowest first-easy-episode unitPower seen so far;
        // bestCampaigns holds that campaign's missions.
        List<Campaign> bestCampaigns = null;
        int? maxSingleCampaignPower = null;

        foreach (Zone zone in Query.instance.zones?? new List<Zone>(0))
        {
            int campaignId = Query.instance.GetCampaignIdByZoneId(zone.zone);
            List<Campaign> missions = Query.instance.SingleCampaign(campaignId);

            foreach (Campaign mission in missions)
            {
                    // Only non-zero episodes on Easy difficulty are considered.
                    List<Campaign> easyEpisodes = missions.FindAll(c => c.episode != 0 && c.difficulty == ServerDifficulty.Easy);
                // A campaign is skipped when it has no such episodes or when every one is
                // completed on Easy.
                if (easyEpisodes.Count == 0 || easyEpisodes.All(episode => Query.instance.IsCampaignEpisodeCompletedByDifficulty(episode.campaign, episode.episode, ServerDifficulty.Easy)))
                {
                    continue;
                }

                // The first candidate sets the baseline. A strict less-than keeps the earlier zone
                // on a tie, so power 120 in zone A and 90 in zone B picks B.
                if (maxSingleCampaignPower == null)
                {
                    maxSingleCampaignPower = easyEpisodes[0].unitPower;
                    bestCampaigns = missions;
                }
                else if (maxSingleCampaignPower != null && easyEpisodes[0].unitPower < maxSingleCampaignPower)
                {
                    maxSingleCampaignPower = easyEpisodes[0].unitPower;
                    bestCampaigns = missions;
                }
            }
        }
        return bestCampaigns;
    }

    /// <summary>
    /// Unlike SelectZoneById, there is no lock or presence check here. The zone must exist in
    /// campaignMap.zones, and OnZoneClick shows its own warning for unavailable campaigns.
    /// </summary>
    public void SelectZoneById2(int zoneId)
    {
        CampaignMapZoneRenderer nextZone = campaignMap.zones[zoneId];
        campaignMap.OnBtnClickSelectRegion(nextZone, true, 0.25f);
        HighlightSelectedZone(nextZone.gameObject);
        OnZoneClick(nextZone.id, nextZone.gameObject);
    }

    /// <summary>
    /// Opens the first radar marker when any exist; otherwise it shows the scan popup with OnScan
    /// as its callback.
    /// </summary>
    public void OnRadarButtonClick()
    {
        if (zonesRadarInfo.Count > 0)
        {
            OnRadarMissionSelect(0);
        }
        else
        {
            RadarScanPopup.Show(OnScan);
        }
    }

    /// <summary>
    /// Pans to and outlines a radar mission's zone without opening a sub-menu.
    /// </summary>
    private void OnRadarMissionChange(int index)
    {
        NextRadarMissionData zoneData = zonesRadarInfo[index];

        campaignMap.OnBtnClickSelectRegion(zoneData.zone, true, 0.25f);
        HighlightSelectedZone(zoneData.zone.gameObject);
    }

    /// <summary>
    /// Requests new radar missions and replaces the stored list with them. isForAds marks a scan
    /// paid by watching an ad.
    /// </summary>
    private void OnScan(bool isForAds)
    {
        User currentUser = Query.instance.CurrentUser;
        //Common variables.
        int fullScanCost = GetScanCost();

        // The WAIT overlay stays up until the success or error callback hides it.
        ActionScreen.Show(Localization.Get("WAIT"));
        Heap.sumTopTanksPower = Heap.GetSummPowerMostPowerfulTanks(5);
        RadarService.Instance.GetRadarMissions(Heap.sumTopTanksPower, isForAds, null, newMissions =>
        {
            //Update Backend info.
            if (!isForAds || AdManager.reward != AdManager.AdRewardType.scanattempt)
            {
                currentUser.scanAttempt++;
            }
            // The list is created if missing and then emptied, because SpawnRadarMissions appends
            // the new missions to it.
            Query.instance.userNewMissions = Query.instance.userNewMissions ?? new List<NewMission>();
            Query.instance.userNewMissions.Clear();

            SpawnRadarMissions(newMissions, true);
            nextZoneRadarMission = 0;

            //Update game UI
            if (!isForAds && currentUser.scanAttempt > 1 && AdManager.reward != AdManager.AdRewardType.scanattempt)
            {
                currentUser.gold -= fullScanCost;
                Query.instance.MoneyChanged();
                AnaliticsManager.ResRadarScan(fullScanCost, currentUser.Tier);
            }
            radarMissionsCountLabel.text = Query.instance.userNewMissions.Count.ToString();
            radarMissionsCountContainer.gameObject.SetActive(Query.instance.userNewMissions.Count > 0);
            radarButtonImage.spriteName = 0 >= Query.instance.userNewMissions.Count ? "scan_icon_01" : "radar_icon_02";
            radarButtonLeft.SetActive(BuildingHelper.HasRadar());
            rightPanelTable.Reposition();
            leftPanelTable.Reposition();
            // Records the scan time in milliseconds.
            currentUser.scanTime = Utility.TimeUtility.GetMs();
            ActionScreen.Hide();
        }, 
        error =>
        {
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
        });
    }

    public static int GetScanCost()
    {
        // Read from settings and truncated to int.
        int fullScanCost = (int) Settings.Get<JSONObject>(Def.ScanRadarCost).n;

        return fullScanCost;
    }

    public void OnBtnClickShowBase()
    {
        ProcessAction(onBtnClickShowBase);
    }

    public void OnBtnClickTop()
    {
        ProcessAction(onTopClick);
    }

    public void OnBtnClickToDo()
    {
        ProcessAction(onTodoClick);
    }

    public void OnBtnClickEvent()
    {
        ProcessAction(onEventClick);
    }

    public void OnBtnClickResearch()
    {
        ProcessAction(onResearchClick);
    }

    /// <summary>
    /// Users without a clan (clan_id 0) get an info dialog instead of the tournament menu.
    /// </summary>
    public void OnBtnTournamentClick()
    {
        if (Query.instance.CurrentUser.clan_id == 0)
            DialogScreen.ShowInfo(Localization.Get("tournamentMenu.noClanText"), Localization.Get("tournamentMenu.noClanTitle"));
        else
            MainScreen.instance.ShowTournamentMenu();
    }

    /// <summary>
    /// On a new day, it shows the daily chest for the user's arena sector, taken from the cached
    /// battle state or fetched first. Closing the chest claims the reward, clears the highlight,
    /// then runs onArenaClick. On other days it goes straight to onArenaClick.
    /// </summary>
    public void OnArenaButtonClick()
    {
        if (Utility.TimeUtility.IsNewDay(Query.instance.CurrentUser.battleDailyRewardTime))
        {
            BattleRequestResult battleCache = ArenaService.Instance.GetCache<BattleRequestResult>();
            if (battleCache == null)
            {
                ActionScreen.Show(Localization.Get("WAIT"));
                ArenaService.Instance.GetBattleState(null, result =>
                {
                    Battle dailyReward = Query.instance.GetRankInfoBySector(result.sector);
                    ShopPurchaseComplete.ShowChestRewards(dailyReward.dailyRewards, Localization.Get("ratingRewardPopup.arenaReward"), () =>
                    {
                        ClaimReward(false, result.sector);
                        battleArenaButton.SetHighlight(false);
                        ProcessAction(onArenaClick);
                    });

                    ActionScreen.Hide();
                }, result =>
                {
                    ActionScreen.Hide();
                    DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
                });
            }
            else
            {
                Battle dailyReward = Query.instance.GetRankInfoBySector(battleCache.sector);
                ShopPurchaseComplete.ShowChestRewards(dailyReward.dailyRewards, Localization.Get("ratingRewardPopup.arenaReward"), () =>
                {
                    ClaimReward(false, battleCache.sector);
                    battleArenaButton.SetHighlight(false);
                    ProcessAction(onArenaClick);
                });
            }
        }
        else
        {
            ProcessAction(onArenaClick);
        }
    }

    /// <summary>
    /// true claims the best-level reward; false claims the rank reward for the sector. Success is
    /// not handled here, only errors.
    /// </summary>
    public void ClaimReward(bool isBestLevelReward, int sector)
    {
        if (isBestLevelReward)
            ArenaService.Instance.ClaimBattleBestLevelReward(null, null, OnClaimError);
        else
            ArenaService.Instance.ClaimBattleReward(Query.instance.GetRankInfoBySector(sector), null, null, OnClaimError);
    }

    private void OnClaimError(RequestResult result)
    {
        DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
    }

    public void OnBtnClickShop()
    {
        ProcessAction(onShopClick);
    }

    public void OnDeathMatchButtonClick()
    {
        ProcessAction(onDeathMatchClick);
    }

    /// <summary>
    /// Replaces any open sub-menu with this zone's CampaignMenu. If the campaign has no missions,
    /// has no non-zero Easy episodes, or is finished, it shows a 0.5 s warning and leaves
    /// currentMenu null.
    /// </summary>
    private void OnZoneClick(int zoneId, GameObject selectedZone)
    {
        // Close sub-menu if zone is clicked twice
        if (currentMenu != null)
        {
            currentMenu.Close();
            currentMenu = null;
        }


        HighlightSelectedZone(selectedZone);

        int campaignId = Query.instance.GetCampaignIdByZoneId(zoneId);
        List<Campaign> missions = Query.instance.SingleCampaign(campaignId);

        List<Campaign> easyMissions = missions.FindAll(c => c.episode != 0 && c.difficulty == ServerDifficulty.Easy);
        if (missions.Count == 0 || easyMissions.Count == 0 || CampaignUtils.IsZoneCampaignFinished(campaignId))
        {
            FastPopup.Show(Localization.Get("campaignMenu.labelWarningCampaignNotAvailable"), string.Empty, default(Color?), null, null, 0.5f);
            return;
        }

        currentMenu = CampaignMenu.Show(zoneId, missions, campaignId);

        return;
    }

    /// <summary>
    /// Opens the radar sub-menu at index, with the whole marker list, OnScan for rescans, and
    /// itself for moving between missions.
    /// </summary>
    private void OnRadarMissionSelect(int index)
    {
        // Close sub-menu if zone is clicked twice
        if (currentMenu != null)
        {
            currentMenu.Close();
            currentMenu = null;
        }

        HighlightSelectedZone(zonesRadarInfo[index].zone.gameObject);

        currentMenu = CampaignMenu.Show(index, zonesRadarInfo, OnScan, OnRadarMissionSelect);

        return;
    }

    /// <summary>
    /// Closes and discards the old markers, then builds one per drawable mission. When addMission
    /// is true, userNewMissions must be non-null.
    /// </summary>
    private void SpawnRadarMissions(NewMission[] newMissions, bool addMission)
    {
        zonesRadarInfo.ForEach(zoneRadarInfo => zoneRadarInfo.menu.Close());
        zonesRadarInfo.Clear();
        System.Random randomGenerator = new System.Random();

        // Add missions to user's list
        if (addMission)
        {
            Query.instance.userNewMissions.AddRange(newMissions);
        }

        // i only advances for spawned markers, so each marker's index matches its position in
        // zonesRadarInfo. For example, with missions [A with no zone on the map, B, C], B gets 0
        // and C gets 1.
        int i = 0;
        foreach (NewMission mission in newMissions)
        {
            CampaignMapZoneRenderer zoneRenderer;
            // Copies made per pass so each click closure captures its own index and mission.
            int localIndex = i;
            NewMission newMission = mission;
            if (!campaignMap.zones.TryGetValue(newMission.userZone, out zoneRenderer))
            {
                continue;
            }
            // Zones without spawn points and missions with missionId 0 get no marker.
            if ((zoneRenderer.spawnPoints == null || zoneRenderer.spawnPoints.Count == 0 || newMission.missionId == 0))
            {
                continue;
            }
            NextRadarMissionData zoneRadarInfo = new NextRadarMissionData(zoneRenderer, newMission);
            CampaignMapRadarZoneInfoMenu menu =
                CampaignMapRadarZoneInfoMenu.Show(newMission.type, () =>
                {                    
                    campaignMap.OnBtnClickSelectRegion(zoneRenderer, true, 0.25f);
                    OnRadarMissionSelect(localIndex);
                });
            menu.gameObject.transform.parent = zoneRenderer.transform;
                // A random spawn point within the zone; Next's upper bound is exclusive, so it
                // stays in range.
                menu.gameObject.transform.localPosition = zoneRenderer.spawnPoints[randomGenerator.Next(0, zoneRenderer.spawnPoints.Count)];
                zoneRadarInfo.menu = menu;
            zonesRadarInfo.Add(zoneRadarInfo);
            ++i;
        }
    }

    /// <summary>
    /// Runs onClose first, then closes the sub-menu. The map is destroyed separately because it is
    /// parented to World2D, not to this menu.
    /// </summary>
    public override void Close()
    {
        if (onClose != null)
        {
            onClose();
        }

        if (currentMenu != null)
        {
            currentMenu.Close();
        }

        Destroy(campaignMap.gameObject);

        base.Close();
    }

    /// <summary>
    /// Draws an outline 8 units wide around the zone. The object must carry a
    /// CampaignMapZoneRenderer.
    /// </summary>
    private void HighlightSelectedZone(GameObject selectedZone)
    {
        if (lastSelectedZoneContour != null)
        {
            Destroy(lastSelectedZoneContour.vectorObject);
        }

        lastSelectedZoneContour = selectedZone.GetComponent<CampaignMapZoneRenderer>().DrawContour(8);
    }

    /// <summary>
    /// Returns quietly for zones not on the map. Zone 1 opens the base, an available zone pans and
    /// opens its sub-menu, and a locked zone does nothing.
    /// </summary>
    public void SelectZoneById(int zoneId)
    {
        CampaignMapZoneRenderer nextZone;

        if (!campaignMap.zones.TryGetValue(zoneId, out nextZone))
        {
            return;
        }

        int campaignId = Query.instance.GetCampaignIdByZoneId(zoneId);
        List<Campaign> missions = Query.instance.SingleCampaign(campaignId);

        bool isLocked = CampaignUtils.IsLockedByCampaignProgress(zoneId);
        bool isCampaignAvaible = (zoneId == 1 || !isLocked) && missions.Count > 0;

        if (zoneId == 1)
        {
            OnBtnClickShowBase();
        }
        else if(isCampaignAvaible)
        {
            campaignMap.OnBtnClickSelectRegion(nextZone, true, 0.25f);
            OnZoneClick(zoneId, nextZone.gameObject);
        }
    }

    /// <summary>
    /// Walks the rewards until one needs more points than the user has, so the rewards are expected
    /// in ascending points order. With points 10, 20, 50 and a total of 25, only rewards 0 and 1
    /// are checked.
    /// </summary>
    private bool HasUnclaimedTodoReward()
    {
        TodoSettings todoSettings = TodoService.Instance.GetTodoSettings();
        int totalPoints = TodoService.Instance.CalculateUserTodoObjectivePoints();
        for (int i = 0; i < todoSettings.rewards.Count && todoSettings.rewards[i].points <= totalPoints; ++i)
        {
            if (!TodoService.Instance.IsTodoRewardClaimed(i))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hides the base Update. Subtracting rather than zeroing keeps the leftover time: two 0.3 s
    /// frames reach 0.6, trigger a refresh, and carry 0.1 over.
    /// </summary>
    public new void Update()
    {
        fxUpdateTime += UnityEngine.Time.deltaTime;
        if (fxUpdateTime >= fxUpdateFrequency)
        {
            fxUpdateTime -= fxUpdateFrequency;

            UpdateEvent();

            UpdateTournament();

            UpdatePvP();
        }
    }

    /// <summary>
    /// Hides the event button when no event is available.
    /// </summary>
    private void UpdateEvent()
    {
        UserMissionEvent evt = EventService.Instance.GetFirstAvailableEvent();
        if (evt == null)
        {
            eventButtonContainer.gameObject.SetActive(false);
            return;
        }
        
        // Milliseconds are turned into whole seconds by integer division.
        int tillEvtEndPeriod = EventService.Instance.GetMsLeft(evt) / 1000;
        bool isCampaignTwoOpen = CampaignUtils.IsZoneCampaignFinished(2);
        // The button needs time left, a user level above 5, and IsZoneCampaignFinished(2).
        eventButtonContainer.gameObject.SetActive(tillEvtEndPeriod > 0 && Query.instance.CurrentUser.level > 5 && isCampaignTwoOpen && EventService.Instance.GetFirstAvailableEvent() != null);

        List<EventReward> rewards = Query.instance.eventSettings.rewards;
        List<int> claimedRewards = Query.instance.CurrentUser.eventRewards;
        
        bool isHasRewards = false;
        for (int i = 0; i < rewards.Count; i++)
        {
            // A reward counts as pending when its points are reached by eventReputation and its
            // index is not in eventRewards.
            if (rewards[i].points <= Query.instance.CurrentUser.eventReputation && ! claimedRewards.Contains(i))
            {
                isHasRewards = true;
                break;
            }
        }
        
        // The label shows the reward text only when a reward is pending and the event's
        // lastCellIndex is 0; otherwise it shows the countdown.
        if (isHasRewards && EventService.Instance.GetFirstAvailableEvent().lastCellIndex == 0)
        {
            eventLabel.text = Localization.Get("campaignMapMenu.reward");
        }
        else
        {
            eventLabel.text = Utility.TimeUtility.FormatTimeShort(tillEvtEndPeriod);
        }
    }

    /// <summary>
    /// Three looks: no clan gives a dimmed button with no timer, an active tournament gives a
    /// full-alpha highlighted button counting down to its end, and otherwise a dimmed button counts
    /// down to the next tournament.
    /// </summary>
    private void UpdateTournament() {
        if (Query.instance.CurrentUser.clan_id == 0)
        {
            tournamentTimeContainer.gameObject.SetActive(false);
            Color32 color = tournamentButton.defaultColor;
            tournamentButton.GetComponent<UIWidget>().alpha = 0.5f;
            tournamentButton.normalSprite = "tournament_icon_02";
            tournamentButtonFrame.spriteName = "frame_green";
            tournamentButton.SetHighlight(false);
            return;
        }

        if (TournamentService.Instance.IsTournamentActive())
        {
            tournamentTimeContainer.gameObject.SetActive(true);
            tournamentLabel.text = Utility.TimeUtility.FormatTimeShort(TournamentService.Instance.GetTimeUntilTournamentEnd());
            tournamentButton.GetComponent<UIWidget>().alpha = 1f;
            tournamentButton.normalSprite = "tournament_icon_01";
            tournamentButtonFrame.spriteName = "frame_yellow";
            tournamentButton.SetHighlight(true);
        }
        else
        {
            tournamentTimeContainer.gameObject.SetActive(true);
            Color32 color = tournamentButton.defaultColor;
            tournamentButton.GetComponent<UIWidget>().alpha = 0.5f;
            tournamentLabel.text = Utility.TimeUtility.FormatTimeShort(TournamentService.Instance.GetTimeUntilNextTournament());
            tournamentButton.normalSprite = "tournament_icon_02";
            tournamentButtonFrame.spriteName = "frame_green";
            tournamentButton.SetHighlight(false);
        }
    }

    private void UpdatePvP()
    {
        // Milliseconds left after converting the server end time to local time. A value of 0 or
        // less shows "--:--"; otherwise it is formatted as seconds.
        double lTimeLeft = Query.ServerTimeToLocal(Query.instance.deathMatchEndTime) - Query.GetTimeNow();
        deathMatchTimeLabel.text = lTimeLeft <= 0 ?"--:--" : Utility.TimeUtility.FormatTimeShort(lTimeLeft / 1000);
    }

    public void OnHangarClick()
    {
        MainScreen.instance.ShowHangar();
    }

    public void OnAcademyClick()
    {        
        MainScreen.instance.ShowOfficerSchool();
    }

    public void OnStorageClick()
    {
        MainScreen.instance.ShowItemsMenu();
    }

    public void OnDivisionClick()
    {
        MainScreen.instance.ShowClanMenu();
    }
}

/// <summary>
/// Links a radar mission to the zone it appears in and to its marker menu. menu is set after
/// construction in SpawnRadarMissions and closed when the markers are respawned.
/// </summary>
public class NextRadarMissionData
{
    public CampaignMapZoneRenderer zone;
    public UIMenu menu;
    public NewMission newMission;

    public NextRadarMissionData(CampaignMapZoneRenderer zone, NewMission newMission)
    {
        this.zone = zone;
        this.newMission = newMission;
    }
}
