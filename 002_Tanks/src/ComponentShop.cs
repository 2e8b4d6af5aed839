/*
 * Shows a market popup whose offers come as one flat list, paged six at a time by three tabs that
 * start at entries 0, 6 and 12. Show stores the offers and the market-level thresholds, and Init
 * then calls SetData, which counts how many slots the player's best Market building unlocks and
 * opens the requested tab. SetItems picks a prefab per offer and either fills it or locks it with
 * a required level. Update polls every half second, and UpdateTime reloads the market
 * automatically when a six-hour server-time boundary passes. Manual refreshes and automatic ones
 * both end in OnRefreshSuccess, which redraws the current page.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class ComponentShop : UIMenu
{
    const float REFRESH_INTERVAL = 0.5f;
    const int COMPONENTS_PER_PAGE = 6;
    /// <summary>
    /// Offers roll over on fixed boundaries of this length: 6 × 3600 × 1000 = 21,600,000, in the
    /// same units as the server time UpdateTime takes modulo it.
    /// </summary>
    public const float OFFER_REFRESH_INTERVAL = 6 * 3600 * 1000; //6 hours in ms

    public UIGrid itemGrid;
    public UIToggle tab1;
    public UIToggle tab2;
    public UIToggle tab3;
    public GameObject itemPrefab;
    public GameObject crewPrefab;
    public GameObject powerUpPrefab;

    private static bool hasUpdated = false;
    /// <summary>
    /// Static, so it is shared by every open shop. It holds the remaining time seen on the last
    /// tick, and double.MaxValue marks a fresh load that must not be compared yet.
    /// </summary>
    public static double timeToUpdate = 0;
    private List<UserMarket> items;
    private int[] marketLevels;
    private Action onClose;
    private int maxNumComponents;
    private int startingIndex;
    float totalTime;

    public static ComponentShop Show(List<UserMarket> items, int[] marketLevels, Action onClose = null, int openedTab = 0)
    {
        GameObject go = Create<UIRoot, ComponentShop>("GUI/popups/shop/component shop/ComponentShop", Vector4.zero);
        ComponentShop menu = go.GetComponent<ComponentShop>();
        menu.items = items;
        menu.marketLevels = marketLevels;
        menu.onClose = onClose;
        menu.Init(() => menu.SetData(openedTab));
        return menu;
    }

    public void SetData(int openedTab = 0)
    {
        timeToUpdate = double.MaxValue;
        int curMarketLevel = 0;
        List<UserBuilding> buildings = Query.instance.GetUserBuildingsByZone(0);
        foreach(UserBuilding building in buildings)
        {
            if(building.type == BuildingType.Market)
            {
                curMarketLevel = Math.Max(curMarketLevel, building.GetLevel());
            }
        }
        // Three slots are always open, and each threshold the best zone-0 Market meets adds one.
        // Example: thresholds [2, 4, 6] and a level-4 market give 5.
        maxNumComponents = 3;
        foreach(int marketLevel in marketLevels)
        {
            if(curMarketLevel >= marketLevel)
            {
                maxNumComponents++;
            }
        }

        // timeToUpdate is MaxValue here, so this call only records the remaining time and never
        // starts a reload.
        UpdateTime();
        switch(openedTab)
        {
            case 0:
                // Setting the toggle only moves the tab highlight, so the matching handler is
                // called directly to fill the grid.
                tab1.value = true;
                OnVehiclesTabClick();
                break;
            case 1:
                tab2.value = true;
                OnSuppliesTabClick();
                break;
            case 2:
                tab3.value = true;
                OnCrewTabClick();
                break;
        }
    }

    private void SetItems(int index = 0)
    {
        startingIndex = index;
        UIUtility.ClearUIGridOrTable(itemGrid.transform);
        GameObject newItem = null;
        ComponentShopBase render = null;
        for(int i = 0; i < COMPONENTS_PER_PAGE; i++)
        {
            // Reads six entries from index onward, so items must hold at least index + 6 offers;
            // the third tab needs 18.
            UserMarket item = items[i + index];
            var itemType = item.type;
            if (itemType == MarketType.Item) 
            { 
                ItemParameters itemParams;
                ItemService.Instance.GetItemParametersByItemId(item.itemId, out itemParams);
                // An Item whose config refers to another item (param nonzero) is drawn with the
                // power-up prefab when that referenced item is a PowerUp.
                if (itemParams.itemConfig.param != 0)
                {
                    ItemService.Instance.GetItemParametersByItemId(itemParams.itemConfig.param, out itemParams);
                    if (itemParams.type == UserItem.Type.PowerUp)
                    {
                        itemType = MarketType.PowerUp;
                    }

                }
            }

            switch (itemType)
            {
                case MarketType.Item:
                    newItem = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
                    break;
                case MarketType.PowerUp:
                    newItem = NGUITools.AddChild(itemGrid.gameObject, powerUpPrefab);
                    break;
                case MarketType.Crew:
                    newItem = NGUITools.AddChild(itemGrid.gameObject, crewPrefab);
                    break;
            }
            render = newItem.GetComponent<ComponentShopBase>();
            // Locking goes by slot position within the page, so the same trailing slots are locked
            // on every tab. With three thresholds and five open slots, slot 5 is locked and shows
            // marketLevels[2].
            if(i >= maxNumComponents)
            {
                render.SetLocked(marketLevels[i - marketLevels.Length]);
            }
            else
            {
                render.SetData(item);
            }
        }
        itemGrid.Reposition();
    }

    public void Update()
    {
        totalTime += Time.deltaTime;
        if(totalTime >= REFRESH_INTERVAL)
        {
            // Subtracting instead of zeroing keeps the leftover time, so the checks stay on a
            // 0.5-second cadence.
            totalTime -= REFRESH_INTERVAL;
            UpdateTime();
        }
    }

    private void UpdateTime()
    {
        double curTime = Query.LocalTimeToServer(Query.GetTimeNow());
        // Time left to the next boundary. If the remainder is 21,599,800 this gives 200; just past
        // the boundary the remainder is small and the result jumps back near 21,600,000.
        double timeTillUpdate = OFFER_REFRESH_INTERVAL - curTime % OFFER_REFRESH_INTERVAL;

        // A larger remaining time than on the last tick means a boundary was crossed, which
        // triggers a reload behind the wait screen.
        if(items != null && timeToUpdate < timeTillUpdate)
        {
            ActionScreen.Show(Localization.Get("WAIT"));
            MarketService.Instance.GetMarket(0, null, OnRefreshSuccess, error =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
            });
        }
        // Stored before the request returns, so the next tick compares against the new value and
        // does not fire a second request.
        timeToUpdate = timeTillUpdate;
    }

    public void OnBtnClickClose()
    {
        ProcessAction(onClose);
        Close();
    }

    public void OnRefreshClick()
    {
        int curAttempts = Query.instance.CurrentUser.marketBuyAttempts;
        int marketAttempts = Query.instance.CurrentUser.GetVIPData()[(int)VIPConfig.MarketAttempts];
        // Manual refreshes are capped by the VIP table's MarketAttempts entry, and the popup asks
        // for confirmation before the request.
        if (curAttempts < marketAttempts)
        {
            ComponentShopRefreshPopup.Show(curAttempts, marketAttempts, () =>
            {
                MarketService.Instance.GetMarket(startingIndex + 1, null, result =>
                {
                    // The client deducts the configured refresh price from gold itself, and
                    // OnRefreshSuccess then calls MoneyChanged.
                    Query.instance.CurrentUser.gold -= (int)Settings.Get<JSONObject>(Def.RefreshMarketPrice).n;
                    OnRefreshSuccess(result);
                }, OnRefreshError);
            });
        }
        else
        {
            DialogScreen.ShowInfo(Localization.Get("COMPONENT_SHOP_REFRESH_LIMIT_REACHED"));
        }
    }

    private void OnRefreshSuccess(MarketService.Result result)
    {
        // Reset so the next UpdateTime only records the remaining time instead of comparing it.
        timeToUpdate = double.MaxValue;
        Query.instance.MoneyChanged();
        marketLevels = result.reqMarket;
        Query.instance.CurrentUser.marketBuyAttempts = result.marketAttempts;
        items = result.items;

        ActionScreen.Hide();
        SetItems(startingIndex);
    }

    private void OnRefreshError(RequestResult error)
    {
        ActionScreen.Hide();
        DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
    }

    public void OnVehiclesTabClick()
    {
        SetItems(0);
    }

    public void OnSuppliesTabClick()
    {
        SetItems(COMPONENTS_PER_PAGE);
    }

    public void OnCrewTabClick()
    {
        SetItems(COMPONENTS_PER_PAGE * 2);
    }

    public static void ClearComponentPrefs()
    {
        PlayerPrefs.DeleteKey("COMPONENT_SHOP_REFRESH_NUM");
        PlayerPrefs.DeleteKey("COMPONENT_SHOP_REFRESH_TIME");
        PlayerPrefs.Save();
    }
}
