/*
 * The research tree: vehicles are researched along the tech tree links (Query.TechTreeLinks) and
 * then bought; each vehicle's upgrades (numbered from 1, as in its UpgradeConfig) are researched
 * and then set on a vehicle in the hangar. A research of the user (Query.userResearches) holds the
 * server time at which it ends; a research the user has not started is created on demand and kept
 * apart until the server starts it. Requests go to the server; on success the local state follows the change.
 */
using System;
using System.Collections.Generic;
using Tanks;

public class ResearchService : AbstractService
{
    public class BuyTankRequestResult
    {
        public UserUnit unit;
    }

    public class ResearchRequestResult
    {
        public UserResearch research;
    }

    private static ResearchService instance;

    public static ResearchService Instance
    {
        get { return instance ?? (instance = new ResearchService()); }
    }

    protected ResearchService()
    {
    }

    public UserResearch GetOrCreateResearch(int unitId, int upgradeId = 0)
    {
        UserResearch research = Query.instance.userResearches.Find(r => r.unitId == unitId && r.upgradeId == upgradeId);
        if (research != null)
        {
            return research;
        }
        // The same not started research for the same ids: the menus keep the one they show and read its state
        // again once the server has started it (StoreResearch).
        research = notStarted.Find(r => r.unitId == unitId && r.upgradeId == upgradeId);
        if (research != null)
        {
            return research;
        }
        research = new UserResearch
        {
            userId = Query.instance.CurrentUser != null ? Query.instance.CurrentUser.id : 0,
            unitId = unitId,
            upgradeId = upgradeId
        };
        notStarted.Add(research);
        return research;
    }

    private readonly List<UserResearch> notStarted = new List<UserResearch>();

    /// <summary>
    /// Researched once its end time has passed, Researching before that. One not started is
    /// Available when what it follows is researched: for a vehicle, a vehicle linked to it in the
    /// tech tree (or none links to it); for an upgrade, its vehicle and the upgrade before it.
    /// </summary>
    public ResearchState GetState(UserResearch research)
    {
        if (IsStarted(research))
        {
            return GetResearchTimeLeft(research) > 0 ? ResearchState.Researching : ResearchState.Researched;
        }

        if (research.upgradeId > 0)
        {
            bool unitResearched = GetState(GetOrCreateResearch(research.unitId)) == ResearchState.Researched;
            bool previousResearched = research.upgradeId == 1
                || GetState(GetOrCreateResearch(research.unitId, research.upgradeId - 1)) == ResearchState.Researched;
            return unitResearched && previousResearched ? ResearchState.Available : ResearchState.None;
        }

        bool hasSource = false;
        if (Query.instance.TechTreeLinks != null)
        {
            foreach (TechTreeLink link in Query.instance.TechTreeLinks)
            {
                if (link.destination != research.unitId)
                {
                    continue;
                }
                hasSource = true;
                if (GetState(GetOrCreateResearch(link.source)) == ResearchState.Researched)
                {
                    return ResearchState.Available;
                }
            }
        }
        return hasSource ? ResearchState.None : ResearchState.Available;
    }

    /// <summary>
    /// Milliseconds until the research ends, 0 when it has ended or was not started.
    /// </summary>
    public double GetResearchTimeLeft(UserResearch research)
    {
        if (!IsStarted(research))
        {
            return 0;
        }
        return Math.Max(0.0, research.time - Query.LocalTimeToServer(Query.GetTimeNow()));
    }

    /// <summary>
    /// Gold that ends the research at once: the minutes left, rounded up, at the config's gold per
    /// minute.
    /// </summary>
    public int GetAccelerationPrice(UpgradeConfig config, UserResearch research)
    {
        if (config == null)
        {
            return 0;
        }
        double minutes = Math.Ceiling(GetResearchTimeLeft(research) / 60000.0);
        return (int)Math.Ceiling(minutes * config.goldPerMinute);
    }

    public UpgradeConfig GetUpgradeConfig(TankType type, int tier)
    {
        return Query.instance.NewUpgrades.Find(config => config.type == type && config.tier == tier);
    }

    /// <summary>
    /// The component an upgrade asks for: the evolve part whose parameter is the upgrade's class
    /// (attack, defence, electroparts, movement); 0 when the settings hold none.
    /// </summary>
    public int GetReqComponentId(UpgradeType type)
    {
        int upgradeClass = (int)HangarUnit.GetUpgradeClassByType(type);
        if (Query.instance.itemSettings != null)
        {
            foreach (ItemParameters item in Query.instance.itemSettings.Values)
            {
                if (item.type == UserItem.Type.EvolvePart && item.itemConfig.param == upgradeClass)
                {
                    return item.itemConfig.id;
                }
            }
        }
        return 0;
    }

    public List<TechTreeLink> GetLinks(UnitSide side)
    {
        var links = new List<TechTreeLink>();
        if (Query.instance.TechTreeLinks == null)
        {
            return links;
        }
        foreach (TechTreeLink link in Query.instance.TechTreeLinks)
        {
            if (Query.instance.GetDefaultUnit(link.source).unit_side == side)
            {
                links.Add(link);
            }
        }
        return links;
    }

    public List<int> GetLinkDestinationsFromSource(int unitId)
    {
        var destinations = new List<int>();
        if (Query.instance.TechTreeLinks == null)
        {
            return destinations;
        }
        foreach (TechTreeLink link in Query.instance.TechTreeLinks)
        {
            if (link.source == unitId)
            {
                destinations.Add(link.destination);
            }
        }
        return destinations;
    }

    /// <summary>
    /// Starts researching a vehicle or an upgrade and pays its requirements. The server answers with
    /// the research and its end time.
    /// </summary>
    public void ResearchUnit(User user, UserResearch research, List<Bonus> requirements, Action onComplete = null, Action onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("u", string.Empty + research.unitId);
        parameters.Add("up", string.Empty + research.upgradeId);

        NetworkHelper.SendReceiveData<ResearchRequestResult>("ResearchUnit", JsonHelper.ToJson(parameters),
            delegate(ResearchRequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData != null && receivedData.research != null)
                {
                    StoreResearch(receivedData.research);
                    EvolveService.Instance.ConsumeRequirements(user, requirements);
                    ProcessAction(onGet);
                }
            }, onError, onFail);
    }

    /// <summary>
    /// Ends a running research at once for its acceleration price in gold.
    /// </summary>
    public void AccelerateResearch(UserResearch research, Action onComplete = null, Action onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("u", string.Empty + research.unitId);
        parameters.Add("up", string.Empty + research.upgradeId);

        DefaultUnit unit = Query.instance.GetDefaultUnit(research.unitId);
        int price = GetAccelerationPrice(GetUpgradeConfig(unit.type, unit.tier), research);

        NetworkHelper.SendReceiveData<ResearchRequestResult>("AccelerateResearch", JsonHelper.ToJson(parameters),
            delegate(ResearchRequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData != null && receivedData.research != null)
                {
                    StoreResearch(receivedData.research);
                    Query.instance.CurrentUser.gold -= price;
                    Query.instance.MoneyChanged();
                    ProcessAction(onGet);
                }
            }, onError, onFail);
    }

    /// <summary>
    /// Buys a researched vehicle at its price (gold, or money and parts) and puts it in the hangar.
    /// </summary>
    public void BuyTank(UserResearch research, Action onComplete = null, Action<HangarUnit> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("u", string.Empty + research.unitId);

        NetworkHelper.SendReceiveData<BuyTankRequestResult>("BuyTank", JsonHelper.ToJson(parameters),
            delegate(BuyTankRequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData != null && receivedData.unit != null)
                {
                    User user = Query.instance.CurrentUser;
                    DefaultUnit unit = Query.instance.GetDefaultUnit(research.unitId);
                    if (unit.gold > 0f)
                    {
                        user.gold -= unit.gold;
                    }
                    else
                    {
                        user.SpendMoney((int)unit.money);
                        user.SpendDetails(unit.parts);
                    }

                    HangarUnit hangarUnit = Query.instance.UnitConvert(receivedData.unit);
                    Query.instance.Units = Query.instance.Units ?? new List<HangarUnit>();
                    Query.instance.Units.Add(hangarUnit);
                    Query.instance.ChangeSlot(Query.instance.Units.Count - 1, false, hangarUnit);
                    Query.instance.HangarChanged();
                    Query.instance.MoneyChanged();
                    ProcessAction(onGet, hangarUnit);
                }
            }, onError, onFail);
    }

    /// <summary>
    /// Sells a vehicle for its price share (Def.SellTankPrice of its money, parts and gold, rounded up)
    /// and takes it out of the hangar.
    /// </summary>
    public void SellTank(HangarUnit tank, Action onComplete = null, Action onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("id", string.Empty + tank.id);

        NetworkHelper.SendReceiveData<RequestResult>("SellTank", JsonHelper.ToJson(parameters),
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData != null)
                {
                    double share = Settings.Get<JSONObject>(Def.SellTankPrice).n;
                    User user = Query.instance.CurrentUser;
                    user.AddMoneyWithoutLimits((int)Math.Ceiling(tank.unit.money * share));
                    user.AddDetailsWithoutLimits((int)Math.Ceiling(tank.unit.parts * share));
                    user.AddGoldWithoutLimits((int)Math.Ceiling(tank.unit.gold * share));

                    if (Query.instance.Units != null)
                    {
                        Query.instance.Units.Remove(tank);
                    }
                    Query.instance.Slots = null;
                    Query.instance.HangarChanged();
                    Query.instance.MoneyChanged();
                    ProcessAction(onGet);
                }
            }, onError, onFail);
    }

    /// <summary>
    /// Sets a researched upgrade on a vehicle: one upgrade point goes into its type, and the
    /// upgrade's parts price is paid.
    /// </summary>
    public void SetUpgrade(HangarUnit tank, UpgradeType type, int upgradeId, bool free, Action onComplete = null, Action onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("id", string.Empty + tank.id);
        parameters.Add("up", string.Empty + upgradeId);

        NetworkHelper.SendReceiveData<RequestResult>("SetUpgrade", JsonHelper.ToJson(parameters),
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData != null)
                {
                    if (!free)
                    {
                        UpgradeConfig config = GetUpgradeConfig(tank.unit.type, tank.unit.tier);
                        if (config != null)
                        {
                            Query.instance.CurrentUser.SpendDetails(config.parts);
                        }
                    }
                    tank.upgradesSet[(int)type]++;
                    tank.SetUpgradeFlag(upgradeId);
                    tank.Changed();
                    Query.instance.MoneyChanged();
                    ProcessAction(onGet);
                }
            }, onError, onFail);
    }

    /// <summary>
    /// Takes a set upgrade off a vehicle for the drop price in gold (Query.UpgradeDropPrice).
    /// </summary>
    public void DropUpgrade(HangarUnit tank, UpgradeType type, int upgradeId, Action onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("id", string.Empty + tank.id);
        parameters.Add("up", string.Empty + upgradeId);

        NetworkHelper.SendReceiveData<RequestResult>("DropUpgrade", JsonHelper.ToJson(parameters),
            delegate(RequestResult receivedData, string serverTime)
            {
                if (receivedData != null)
                {
                    Query.instance.CurrentUser.gold -= Query.instance.UpgradeDropPrice;
                    tank.upgradesSet[(int)type] = Math.Max(0, tank.upgradesSet[(int)type] - 1);
                    tank.RemoveUpgradeFlag(upgradeId);
                    tank.Changed();
                    Query.instance.MoneyChanged();
                    ProcessAction(onGet);
                }
            }, onError, onFail);
    }

    private static bool IsStarted(UserResearch research)
    {
        return Query.instance.userResearches.Contains(research);
    }

    // The server's research goes into the one the menus hold for its ids.
    private void StoreResearch(UserResearch research)
    {
        UserResearch known = GetOrCreateResearch(research.unitId, research.upgradeId);
        known.id = research.id;
        known.userId = research.userId;
        known.time = research.time;
        notStarted.Remove(known);
        if (!Query.instance.userResearches.Contains(known))
        {
            Query.instance.userResearches.Add(known);
        }
    }
}
