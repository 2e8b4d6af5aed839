/*
 * Runs the special-offer popup: a centered, scrollable grid with one OfferBase card per active
 * UserAction. Show builds the popup, stores it in the static instance and passes SetData to Init.
 * SetData lists actions whose time window contains the current server time, sorted by ascending
 * priority, and skips types that have no configMap entry. Each OfferConfig's buyCallback decides
 * the purchase path: a real-money store purchase, a purchase paid in gold, or opening another
 * shop. After a successful purchase, ApplyItems writes tanks, crews, items and VIP time into Query
 * state and shows a completion screen. The static handlers close the popup through instance, so
 * they rely on Show having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tanks;
using static Tanks.Actions;

public class OfferManager : UIMenu
{
    public const string SoWindowTag = "SpecialOfferWindow";
    #region serialized fields

    public UIGrid grid;
    public UIButton leftArrow;
    public UIButton rightArrow;
    public UICenterOnChildExt centeredGrid;
    public GameObject offerPrefab;

    #endregion

    #region fields

    private Action onClose;

    #endregion


    #region methods

    private void Awake()
    {
        // OnDestroy removes this subscription, so it lasts only as long as the popup.
        centeredGrid.onIndexUpdate += OnChange;
    }

    public static OfferManager Show(Action onClose = null)
    {
        GameObject go = Create<UIRoot, OfferManager>("GUI/popups/purchase/OfferManager");
        instance = go.GetComponent<OfferManager>();
        instance.onClose = onClose;
        instance.Init(instance.SetData);
        return instance;
    }

    public static bool shownAtLogin = false;
    /// <summary>
    /// Starts true, so CanShow returns false until this is cleared.
    /// </summary>
    public static bool withoutOfferPeriod = true;

    public static bool CanShow()
    {
        // Short-circuit order matters: GetActiveOffers runs only when a current user exists.
        bool result = Query.instance.CurrentUser != null && GetActiveOffers().Count > 0 && !shownAtLogin && !withoutOfferPeriod && PaymentManager.IsInited;
        return result;
    }

    public static List<UserAction> GetActiveOffers()
    {

        // Action start and end times are server times, so the local clock is converted before
        // comparing. Start is inclusive, end exclusive, and type None is excluded. A null action
        // list yields an empty list.
        double curTime = Query.LocalTimeToServer(Query.GetTimeNow());
        List<UserAction> offers = new List<UserAction>();
        if (Query.instance.userActions == null)
        {
            return offers;
        }

        foreach (UserAction action in Query.instance.userActions)
        {
            if (action.startTime <= curTime && action.endTime > curTime && action.offerType != OfferType.None)
                offers.Add(action);
        }
        offers.Sort(OfferComparer);
        return offers;
    }

    public void SetData()
    {
        UIUtility.ClearUIGridOrTable(grid.transform);

        List<UserAction> activeOffers = GetActiveOffers();
        int cur = 0;
        foreach (var action in activeOffers)
        {
            // Actions whose type has no configMap entry get no card and are not counted toward the
            // arrows.
            if (!configMap.ContainsKey(action.offerType))
                continue;

            OfferConfig package = null;
            GameObject offerGo = NGUITools.AddChild(grid.gameObject, offerPrefab);
            OfferBase offerRenderer = offerGo.GetComponent<OfferBase>();

            package = configMap[action.offerType];
            
            offerRenderer.SetData(package, action,OnCloseClick);

            cur++;
        }

        // Arrows appear only when more than one card was built.
        rightArrow.gameObject.SetActive(cur > 1);
        leftArrow.gameObject.SetActive(cur > 1);

        grid.GetComponent<UICenterOnChildExt>().Recenter();
    }

    public void OnCloseClick()
    {
        if (onClose != null)
        {
            onClose();
        }
    }

    private static int OfferComparer(UserAction offer1, UserAction offer2)
    {
        // Returns -1, 0 or 1 so lower priority values sort first: priorities 1 and 3 give -1.
        return offer1.priority <= offer2.priority ? (offer1.priority == offer2.priority ? 0 : -1) : 1;
    }

    private static void BuyOfferPack(UserAction ua)
    {
        string name = ua.name;
        // The first callback shows the wait screen and the second handles success. On success, an
        // action with a positive counter is removed from the user's actions before the items are
        // applied and the popup closes.
        PaymentManager.BuyItem(name, () =>
            {
                ActionScreen.Show(Localization.Get("WAIT"));

            }, result =>
            {
                ActionScreen.Hide();
                if (ua.counter > 0)
                {
                    Query.instance.userActions.Remove(ua);
                    Query.instance.ActionsChanged();
                }
                ApplyItems(ua, result);
                instance.Close();
            }, OnError);
        // Runs as soon as BuyItem returns, not only after the purchase completes.
        RegisterOfferinAnalytics(ua.name);
    }

    private static void RegisterOfferinAnalytics(string offername)
    {
        // Defaults to USD with cost 0 when the inventory or product details are unavailable. The
        // cost is scaled by 100 and truncated: 2.5 becomes 250.
        string curency = "USD";
        string costStr = string.Empty;
        if (AndroidInAppPurchaseManager.Client.IsInventoryLoaded)
        {
            var product = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(offername);
            if (product != null)
            {
                costStr = product.Price.ToString();
                curency = product.PriceCurrencyCode;
            }
        }
        float cost = 0.0f;
        float.TryParse(costStr, out cost);

        int costInCopek = (int)(cost * 100);
        AnaliticsManager.BuySpesialOffer(costInCopek, offername, curency);
    }

    private static void BuyTankWithCrew(UserAction ua)
    {
        // Both checks run before any payment: the crew limit, then a free slot. With 5 slots and 5
        // units the slot error is shown.
        if(!Query.instance.CanBuyCrew())
        {
            DialogScreen.ShowInfo(Localization.Get("ERRCREWLIMIT"));
            return;
        }

        if(Query.instance.CurrentUser.slots <= Query.instance.Units.Count)
        {
            DialogScreen.ShowInfo(Localization.Get("ERRSLOTEXIST"));
            return;
        }

        string name = ua.name;
        PaymentManager.BuyItem(name, () =>
            {
                ActionScreen.Show(Localization.Get("WAIT"));

            }, result =>
            {
                ActionScreen.Hide();
                if (ua.counter > 0)
                {
                    Query.instance.userActions.Remove(ua);
                    Query.instance.ActionsChanged();
                }
                ApplyItems(ua, result);
                instance.Close();
            }, OnError);
        RegisterOfferinAnalytics(ua.name);
    }

    private static void BuyGold(UserAction ua)
    {
        PurchaseMenu.Show(true);
        instance.Close();
    }

    private static void BuyForGold(UserAction ua)
    {
        // Same rounded-up discount as the card shows, so the gold charged matches the displayed
        // price.
        var discount = (100.0f - ua.discount) / 100.0f;
        var totalPrice = Mathf.Ceil(ua.price * discount);

        User user = Query.instance.CurrentUser;
        if (user.gold < totalPrice)
        {
            PurchaseMenu.Show(true);
            return;
        }

        // Counts the crews the pack would add: with a limit of 10, 8 crews and 2 more in the pack,
        // 10 <= 10 blocks the purchase.
        var postCrew = ua.itemTypes.FindAll(type => type == ItemType.Crew).Count;
        if (Query.instance.LimitCrew() <= Query.instance.userCrews.Count + postCrew)
        {
            DialogScreen.ShowInfo(Localization.Get("ERRCREWLIMIT"));
            return;
        }

        var tanks = ua.itemTypes.FindAll(type => type == ItemType.Tank).Count;
        if (Query.instance.Units.Count >= user.slots)
        {
            DialogScreen.ShowInfo(Localization.Get("ERRSLOTEXIST"));
            return;
        }
        // The wait screen is shown before the request; the success path and OnError both hide it.
        ActionScreen.Show(Localization.Get("WAIT"));

        PaymentManager.PurchaseForGold(ua.name, null, result =>
            {
                ActionScreen.Hide();
                // Gold is deducted locally with the same totalPrice, then MoneyChanged is raised.
                Query.instance.CurrentUser.gold -= totalPrice;
                Query.instance.MoneyChanged();
                ApplyItems(ua, result);

                // Here only one-time actions (counter 1) are removed after purchase.
                if (ua.counter == 1)
                {
                    Query.instance.userActions.Remove(ua);
                    Query.instance.ActionsChanged();
                }
                instance.Close();
            }, OnError);
    }

    private static void ApplyItems(UserAction ua, PaymentManager.PurchaseResult result)
    {
        // A tank bought together with crew gets the first returned crew member assigned to it. A
        // tank alone is just added. Crews alone are all added and shown together.
        if (result.tank != null && result.crew != null && result.crew.Count > 0)
        {
            HangarUnit tank = Query.instance.UnitConvert(result.tank);
            OnTankPurchased(tank);
            OnCrewPurchased(result.crew.FirstOrDefault());
            Query.instance.AssignCrewInTank(tank, result.crew.FirstOrDefault());
            ShopPurchaseComplete.ShowTankAndCrew(tank, result.crew.FirstOrDefault(), Localization.Get("purchaseComplete.labelTitle"));
        }
        else if (result.tank != null)
        {
            HangarUnit tank = Query.instance.UnitConvert(result.tank);
            OnTankPurchased(tank);
            ShopPurchaseComplete.ShowTank(tank, Localization.Get("purchaseComplete.labelTitle"));
        }
        else if (result.crew != null && result.crew.Count > 0)
        {
            foreach (UserCrew crew in result.crew)
            {
                OnCrewPurchased(crew);
            }
            ShopPurchaseComplete.ShowCrews(result.crew, Localization.Get("purchaseComplete.labelTitle"));
        }

        if (result.ids != null && result.ids.Count > 0)
        {
            // result.ids is read index-aligned with ua.itemTypes, itemIds and amounts. Item
            // entries are added under the returned id, and VIP entries extend the subscription by
            // their amount.
            for (int i = 0; i < result.ids.Count; i++)
            {
                if (ua.itemTypes[i] == ItemType.Item)
                {
                    OnItemPurchase(result.ids[i], ua.itemIds[i], ua.amounts[i]);
                }

                if (ua.itemTypes[i] == ItemType.VIPSubscription)
                {
                    OnVipPurchase(ua.amounts[i]);
                }
            }
            ShopPurchaseComplete.ShowItems(ua.itemIds, ua.amounts, Localization.Get("purchaseComplete.labelTitle"));
        }

        // The beginner pack also grants two user flags. Beginner, veteran and elite packs all mark
        // the item inventory for refresh.
        if (ua.name == PaymentManager.BEGINNER)
        {
            Heap.refreshItemInventory = true;
            Query.instance.CurrentUser.AddFlag(Flags.ThirdBuildingQueue);
            Query.instance.CurrentUser.AddFlag(Flags.BeginnerPack);
            AnaliticsManager.ResBuyBeginnerPack();
        }
        else if (ua.name == PaymentManager.VETERAN || ua.name == PaymentManager.ELITE)
        {
            Heap.refreshItemInventory = true;
        }
        RegisterOfferinAnalytics(ua.name);
    }

    private static void OnVipPurchase(int duration)
    {
        // Duration is in days, converted to milliseconds: 7 days adds 604,800,000. An active
        // subscription is extended from its current end; an expired or absent one starts from now.
        double curTime = Query.LocalTimeToServer(Query.GetTimeNow());
        if(Query.instance.CurrentUser.VIPsubscription > curTime)
        {
            Query.instance.CurrentUser.VIPsubscription += duration * 1000 * 60 * 60 * 24;
        }
        else
        {
            Query.instance.CurrentUser.VIPsubscription =  curTime + duration * 1000*60*60*24;
        }
    }

    private static void OnTankPurchased(HangarUnit tank)
    {
        // Creates the unit list if missing, appends the tank and assigns it to the slot at the
        // last index.
        Query.instance.Units = Query.instance.Units ?? new List<HangarUnit>();
        Query.instance.Units.Add(tank);
        Query.instance.ChangeSlot(Query.instance.Units.Count - 1, false, Query.instance.Units[Query.instance.Units.Count - 1]);
        iOSGCManager.BuyTank(tank.unit);
    }

    private static void OnCrewPurchased(UserCrew userCrew)
    {
        // Creates the crew list if missing before appending.
        Query.instance.userCrews = Query.instance.userCrews ?? new List<UserCrew>();
        Query.instance.userCrews.Add(userCrew);
        iOSGCManager.BuyNewCrew();
    }

    private static void OnItemPurchase(int id, int itemId, int amount)
    {
        ItemService.Instance.AddItem(Query.instance.CurrentUser.id, id, itemId, amount);
    }

    private static void BuyParts(UserAction ua)
    {
        PurchaseMenu.Show(false);
        instance.Close();
    }

    private static void BuyVip(UserAction ua)
    {
        VipPopup.Show();
        instance.Close();
    }

    private static void BuyBooks(UserAction ua)
    {
        MainScreen.instance.ShowCrewShop();
        instance.Close();
    }

    private static void BuyPowerUps(UserAction ua)
    {
        MainScreen.instance.ShowPowerUpShop();
        instance.Close();
    }

    public override void Close()
    {
        // Also removes the popup from PopupManager's list, so closing is complete whichever
        // handler triggers it.
        base.Close();
        PopupManager.RemovePopup(typeof(OfferManager));
    }

    public void OnLeftArrowClick()
    {
        grid.GetComponent<UICenterOnChildExt>().ScrollLeft();
    }

    public void OnRightArrowClick()
    {
        grid.GetComponent<UICenterOnChildExt>().ScrollRight();
    }

    public void OnChange(int i, int j)
    {
        // Ignores the indices and refreshes whichever card is now centered.
        grid.GetComponent<UICenterOnChildExt>().centeredObject.GetComponent<OfferBase>().Refresh();
    }
    public static void OnError(RequestResult result)
    {
        ActionScreen.Hide();
        // Hides any wait screen and shows the localized text for the result's error key.
        DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
    }

    private void OnDestroy()
    {
        centeredGrid.onIndexUpdate -= OnChange;
    }
    #endregion

    #region structs

    /// <summary>
    /// Per offer type: the art shown on the card, the renderer prefab loaded under it, and the
    /// handler run by the buy button. isLinkToShop is true for the types whose handler opens
    /// another shop or popup.
    /// </summary>
    public class OfferConfig
    {
        public string image;
        public string rendererPath;
        public Action<UserAction> buyCallback;
        public bool isLinkToShop;

        public OfferConfig(string image, bool isLinkToShop, string rendererPath, Action<UserAction> buyCallback)
        {
            this.image = image;
            this.isLinkToShop = isLinkToShop;
            this.rendererPath = rendererPath;
            this.buyCallback = buyCallback;
        }
    }
    #endregion

    /// <summary>
    /// Offer types missing here are never shown. Several pack types share ItemsPackRenderer and
    /// differ only in art and handler.
    /// </summary>
    private static Dictionary<OfferType, OfferConfig> configMap = new Dictionary<OfferType, OfferConfig>()
    {
        { OfferType.Crew, new OfferConfig("offer_art_02", false,"GUI/popups/purchase/offer renderers/ItemsPackRenderer", BuyForGold) },
        { OfferType.Tank, new OfferConfig("offer_art_04",false, "GUI/popups/purchase/offer renderers/EliteReinforcementRenderer", BuyForGold) },
        { OfferType.TankWithCrew, new OfferConfig("offer_art_04", false, "GUI/popups/purchase/offer renderers/EliteReinforcementPackRenderer", BuyTankWithCrew)},
        { OfferType.Gold, new OfferConfig("offer_art_03",true, "GUI/popups/purchase/offer renderers/GoldPackRenderer", BuyGold)},
        { OfferType.Parts, new OfferConfig("offer_art_03",true, "GUI/popups/purchase/offer renderers/PartsPackRenderer", BuyParts)},
        { OfferType.BeginnerPack, new OfferConfig("offer_art_01", false, "GUI/popups/purchase/offer renderers/ItemsPackRenderer", BuyOfferPack) },
        { OfferType.PowerUps, new OfferConfig("offer_art_03",true, "GUI/popups/purchase/offer renderers/PowerUpsPackRenderer", BuyPowerUps) },
         { OfferType.Books, new OfferConfig("offer_art_03",true, "GUI/popups/purchase/offer renderers/BooksPackRenderer", BuyBooks) },
        { OfferType.Items, new OfferConfig("offer_art_02",false, "GUI/popups/purchase/offer renderers/ItemsPackRenderer", BuyForGold)},
        { OfferType.TankWithParts, new OfferConfig("offer_art_04",false, "GUI/popups/purchase/offer renderers/EliteReinforcementWithDetailsRenderer", BuyForGold)},
        { OfferType.Vip, new OfferConfig("offer_art_04",true, "GUI/popups/purchase/offer renderers/VipPackRenderer", BuyVip)},
        { OfferType.VeteranPack, new OfferConfig("offer_art_01", false, "GUI/popups/purchase/offer renderers/ItemsPackRenderer", BuyOfferPack) },
        { OfferType.ElitePack, new OfferConfig("offer_art_01", false, "GUI/popups/purchase/offer renderers/ItemsPackRenderer", BuyOfferPack) }
    };

    /// <summary>
    /// Set by Show; the static buy handlers close the popup through it.
    /// </summary>
    private static OfferManager instance;
}
