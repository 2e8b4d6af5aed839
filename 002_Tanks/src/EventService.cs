/*
 * The event map service. The user's events (Query.userMissionEvents) hold the state of every cell
 * (UserMissionEvent.map, indexed by cell) and the event bonuses owned; the map's layout and its
 * encounters are client settings (EventMapSettings, EncounterSettings), loaded from Resources
 * ("Events/EventMap" + the event's map index, "Events/Encounters") as JSON. Requests go to the server
 * and, on success, the local state follows: opening a cell costs event fuel (the map's fuelCost),
 * makes its closed neighbours available for opening and collects a bonus lying on it; a blocking
 * encounter blocks the cell until it is unblocked. Event bonuses bought for ads, and free event fuel
 * restores, are counted per day in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tanks;

public class EventService : AbstractService
{
    private const string EventMapSettingsPath = "Events/EventMap";
    private const string EncounterSettingsPath = "Events/Encounters";
    private const string AdsAttemptsPrefix = "EventBonusAds_";
    private const double DayMs = 24 * 60 * 60 * 1000.0;

    private static EventService instance;

    public static EventService Instance
    {
        get { return instance ?? (instance = new EventService()); }
    }

    protected EventService()
    {
    }

    // Cross and around neighbours of every cell; the event map screen fills it when it lays out the map.
    public EventMapTileData[] calculatedVisualMapData;

    private EventMapSettings eventMapSettings;
    private EncounterSettings encounterSettings;
    private readonly HashSet<int> allyPowerEvents = new HashSet<int>();

    public EventMapSettings EventMapSettings
    {
        get
        {
            if (eventMapSettings == null)
            {
                int mapIndex = Query.instance.eventSettings != null ? Query.instance.eventSettings.mapIndex : 0;
                eventMapSettings = LoadSettings<EventMapSettings>(EventMapSettingsPath + mapIndex);
            }
            return eventMapSettings;
        }
    }

    public EncounterSettings EncounterSettings
    {
        get
        {
            if (encounterSettings == null)
            {
                encounterSettings = LoadSettings<EncounterSettings>(EncounterSettingsPath);
            }
            return encounterSettings;
        }
    }

    private static T LoadSettings<T>(string path)
    {
        TextAsset asset = Resources.Load(path) as TextAsset;
        return asset != null ? JsonHelper.JsonTo<T>(asset.text) : default(T);
    }

    public Dictionary<int, UserMissionEvent> ListUserMissionEvents()
    {
        return Query.instance.userMissionEvents ?? new Dictionary<int, UserMissionEvent>();
    }

    public bool GetUserMissionEventById(int eventId, out UserMissionEvent result)
    {
        return ListUserMissionEvents().TryGetValue(eventId, out result);
    }

    /// <summary>
    /// The first event that has not ended, or null.
    /// </summary>
    public UserMissionEvent GetFirstAvailableEvent()
    {
        foreach (UserMissionEvent userEvent in ListUserMissionEvents().Values)
        {
            if (GetMsLeft(userEvent) > 0)
            {
                return userEvent;
            }
        }
        return null;
    }

    /// <summary>
    /// Milliseconds until the event resets (resetAfterDays after its start), at least 0.
    /// </summary>
    public int GetMsLeft(UserMissionEvent userEvent)
    {
        int days = Query.instance.eventSettings != null ? Query.instance.eventSettings.resetAfterDays : 0;
        double end = userEvent.startTime + days * DayMs;
        double left = end - Query.LocalTimeToServer(Query.GetTimeNow());
        return (int)Math.Max(0.0, Math.Min(left, int.MaxValue));
    }

    /// <summary>
    /// Called when the user's event started anew: the state kept for the former one is dropped.
    /// </summary>
    public void ResetEvent()
    {
        allyPowerEvents.Clear();
        eventMapSettings = null;
        encounterSettings = null;
    }

    public Cell.StateType GetCellState(int eventId, int cellIndex)
    {
        UserEventMapState state = GetMapState(eventId, cellIndex);
        return state != null ? (Cell.StateType)state.state : Cell.StateType.None;
    }

    public Cell.BonusType GetCellBonus(int eventId, int cellIndex)
    {
        UserEventMapState state = GetMapState(eventId, cellIndex);
        return state != null ? (Cell.BonusType)state.bonus : Cell.BonusType.None;
    }

    /// <summary>
    /// A cell not yet open that borders (across a side) an open cell can be reached and opened.
    /// </summary>
    public bool IsCellAvailableForOpenByCrossCells(int eventId, int cellIndex)
    {
        Cell.StateType state = GetCellState(eventId, cellIndex);
        if (state == Cell.StateType.Open || state == Cell.StateType.Blocked || state == Cell.StateType.None)
        {
            return false;
        }
        foreach (int index in CrossIndices(cellIndex))
        {
            if (GetCellState(eventId, index) == Cell.StateType.Open)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The reputation multiplier of the event tower at that level (Query.EventBuildingRepM); 1 when
    /// the table has no entry for it.
    /// </summary>
    public double GetReputationMultiplier(int level)
    {
        double[] multipliers = Query.instance.EventBuildingRepM;
        if (multipliers == null || level < 0 || level >= multipliers.Length)
        {
            return 1.0;
        }
        return multipliers[level];
    }

    /// <summary>
    /// The tier of the enemies on a cell: the user's tier moved by the cell's tier range, at least 1.
    /// </summary>
    public int CalculateDifficultyTier(int cellIndex, int userTier)
    {
        Cell cell;
        int range = EventMapSettings != null && EventMapSettings.GetCellSettings(cellIndex, out cell) ? cell.tierRange : 0;
        return Math.Max(1, userTier + range);
    }

    public bool HasAllyPower()
    {
        UserMissionEvent userEvent = GetFirstAvailableEvent();
        return userEvent != null && allyPowerEvents.Contains(userEvent.id);
    }

    /// <summary>
    /// Whether the squad's vehicle has no hit points left on the event map.
    /// </summary>
    public bool IsDead(UserMissionEvent userEvent, int unitId, int cellIndex)
    {
        UnitState state = FindUnitState(userEvent, unitId);
        return state != null && state.hp <= 0;
    }

    /// <summary>
    /// Gives the user's vehicle the hit points it has on the event map.
    /// </summary>
    public void SetUnitStateFromUserMissionEvent(UserMissionEvent userEvent, int cellIndex, int unitId)
    {
        UnitState state = FindUnitState(userEvent, unitId);
        HangarUnit unit = Query.instance.GetHangarUnitByID(unitId);
        if (state == null || unit == null)
        {
            return;
        }
        unit.HP = Mathf.Clamp(state.hp, 0, unit.GetBaseMaxHp()) - unit.GetBaseMaxHp();
    }

    public int GetBonusAdsAttempt(Cell.BonusType type)
    {
        // Free gold for ads is counted where AdManager.GetFreeGold counts it: 10^7 a watch in the user's EventFuelRestoreAttempt.
        if (type == Cell.BonusType.FreeGold)
            return Query.instance.CurrentUser.EventFuelRestoreAttempt / 10000000;
        return PlayerPrefs.GetInt(AdsAttemptsKey(type), 0);
    }

    /// <summary>
    /// Puts into scouted the cells around the action's cell whose type is one of those given.
    /// </summary>
    public void ProcessScoutBonus(Cell.BonusType type, EventParameters eventParameters, List<Cell.Type> types, HashSet<int> scouted)
    {
        if (EventMapSettings == null)
        {
            return;
        }
        foreach (int index in AroundIndices(eventParameters.cellIndex))
        {
            Cell cell;
            if (EventMapSettings.GetCellSettings(index, out cell) && types.Contains(cell.type))
            {
                scouted.Add(index);
            }
        }
    }

    public void OpenCell(int eventId, int cellIndex, Action<int> onOpenCell, Action onBlockCells, Action<List<int>> onUnblockCells, Action<bool> onCollectBonus,
        Action onComplete = null, Action<OpenCellRequestResult, Dictionary<Type, object>> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        NetworkHelper.SendReceiveData<OpenCellRequestResult>("OpenEventCell", CellParameters(eventId, cellIndex),
            delegate(OpenCellRequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData == null)
                {
                    return;
                }
                UserMissionEvent userEvent;
                if (!GetUserMissionEventById(eventId, out userEvent))
                {
                    return;
                }

                if (EventMapSettings != null)
                {
                    RadarService.Instance.SpendFuel(BuildingType.EventTower, EventMapSettings.fuelCost, serverTime);
                }

                var handlersResult = new Dictionary<Type, object>();
                OpenCellLocally(userEvent, cellIndex, onOpenCell, onBlockCells);
                CollectBonus(userEvent, cellIndex, onCollectBonus);

                if (receivedData.itemUseRequestResult != null && receivedData.itemUseRequestResult.data != null)
                {
                    foreach (KeyValuePair<int, string> item in receivedData.itemUseRequestResult.data)
                    {
                        ItemService.Instance.ProcessOnUseHandlers(Query.instance.CurrentUser, item.Key, receivedData.itemUseRequestResult.data, handlersResult);
                    }
                }
                ProcessAction(onGet, receivedData, handlersResult);
            }, onError, onFail);
    }

    public void UnblockAndOpenCell(int eventId, int cellIndex, Action<int> onOpenCell, Action onBlockCells, Action<List<int>> onUnblockCells,
        Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        NetworkHelper.SendReceiveData<RequestResult>("UnblockEventCell", CellParameters(eventId, cellIndex),
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                UserMissionEvent userEvent;
                if (receivedData == null || !GetUserMissionEventById(eventId, out userEvent))
                {
                    return;
                }
                UnblockCell(userEvent, cellIndex, onOpenCell, onUnblockCells);
                ProcessAction(onGet, receivedData);
            }, onError, onFail);
    }

    /// <summary>
    /// Uses one event bonus on a cell (or on the squad): scouting shows what lies around the cell,
    /// repair heals the squad, ally power strengthens the squad for the rest of the event, free gold
    /// opens the cell, and artillery weakens the enemies on it.
    /// </summary>
    public void UseBonus(int eventId, int cellIndex, Cell.BonusType type, Action<int> onOpenCell, Action onBlockCells, Action<List<int>> onUnblockCells,
        Action onComplete = null, Action<RequestResult, HashSet<int>> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("e", string.Empty + eventId);
        parameters.Add("c", string.Empty + cellIndex);
        parameters.Add("b", string.Empty + (int)type);

        NetworkHelper.SendReceiveData<RequestResult>("UseEventBonus", JsonHelper.ToJson(parameters),
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                UserMissionEvent userEvent;
                if (receivedData == null || !GetUserMissionEventById(eventId, out userEvent))
                {
                    return;
                }
                userEvent.AddBonus(type, -1);

                var processed = new HashSet<int>();
                var eventParameters = new EventParameters { cellIndex = cellIndex, userMissionEvent = userEvent, timeNow = serverTime };
                switch (type)
                {
                    case Cell.BonusType.ScoutingBonus:
                        ProcessScoutBonus(type, eventParameters, Enum.GetValues(typeof(Cell.Type)).Cast<Cell.Type>().Where(t => t != Cell.Type.None).ToList(), processed);
                        break;
                    case Cell.BonusType.ScoutingEnemy:
                        ProcessScoutBonus(type, eventParameters, new List<Cell.Type> { Cell.Type.Fight, Cell.Type.Encounter, Cell.Type.EncounterBlocking }, processed);
                        break;
                    case Cell.BonusType.AllyPower:
                        allyPowerEvents.Add(eventId);
                        break;
                    case Cell.BonusType.RepairAll:
                        HealSquad(userEvent);
                        break;
                    case Cell.BonusType.FreeGold:
                        OpenCellLocally(userEvent, cellIndex, onOpenCell, onBlockCells);
                        processed.Add(cellIndex);
                        break;
                    default:
                        processed.Add(cellIndex);
                        break;
                }
                ProcessAction(onGet, receivedData, processed);
            }, onError, onFail);
    }

    /// <summary>
    /// Buys one event bonus, for its gold price or for watching an ad (counted for the day).
    /// </summary>
    public void BuyBonus(int eventId, Cell.BonusType type, bool forGold, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("e", string.Empty + eventId);
        parameters.Add("b", string.Empty + (int)type);
        parameters.Add("g", forGold ? "1" : "0");

        NetworkHelper.SendReceiveData<RequestResult>("BuyEventBonus", JsonHelper.ToJson(parameters),
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                UserMissionEvent userEvent;
                if (receivedData == null || !GetUserMissionEventById(eventId, out userEvent))
                {
                    return;
                }
                if (forGold)
                {
                    Query.instance.CurrentUser.gold -= (float)Settings.Get<JSONObject>(Def.EventMapBonusPriceGold).n;
                    Query.instance.MoneyChanged();
                }
                else
                {
                    CountAdsAttempt(type);
                }
                userEvent.AddBonus(type, 1);
                ProcessAction(onGet, receivedData);
            }, onError, onFail);
    }

    /// <summary>
    /// Restores the event fuel: in full for gold or for a VIP restore, by half for an ad. Restores
    /// that are not paid in gold are counted for the day.
    /// </summary>
    public void BuyFuel(bool forGold, bool forAds, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("g", forGold ? "1" : "0");
        parameters.Add("a", forAds ? "1" : "0");

        NetworkHelper.SendReceiveData<RequestResult>("BuyEventFuel", JsonHelper.ToJson(parameters),
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData == null)
                {
                    return;
                }
                if (forGold)
                {
                    Query.instance.CurrentUser.gold -= (float)Settings.Get<JSONObject>(Def.EventFuelPrice).n;
                }
                else
                {
                    CountAdsAttempt(Cell.BonusType.None);
                }
                UserBuilding tower = Query.instance.userBuildings.Find(b => b.type == BuildingType.EventTower);
                if (tower != null)
                {
                    tower.SetFuel(Convert.ToDouble(serverTime), forAds ? 0.5f : 1f);
                }
                Query.instance.MoneyChanged();
                ProcessAction(onGet, receivedData);
            }, onError, onFail);
    }

    /// <summary>
    /// Brings a destroyed vehicle back into the event squad with full hit points, for one restore bonus.
    /// </summary>
    public void ResurrectEventTank(int eventId, HangarUnit tank, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("e", string.Empty + eventId);
        parameters.Add("id", string.Empty + tank.id);

        NetworkHelper.SendReceiveData<RequestResult>("ResurrectEventTank", JsonHelper.ToJson(parameters),
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                UserMissionEvent userEvent;
                if (receivedData == null || !GetUserMissionEventById(eventId, out userEvent))
                {
                    return;
                }
                userEvent.AddBonus(Cell.BonusType.Restore, -1);
                UnitState state = FindUnitState(userEvent, tank.id);
                if (state != null)
                {
                    state.hp = tank.GetBaseMaxHp();
                }
                ProcessAction(onGet, receivedData);
            }, onError, onFail);
    }

    /// <summary>
    /// Claims the event reward of that index (Query.eventSettings.rewards) and grants its bonuses.
    /// </summary>
    public void ClaimEventReward(int index, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("i", string.Empty + index);

        NetworkHelper.SendReceiveData<RequestResult>("ClaimEventReward", JsonHelper.ToJson(parameters),
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData == null)
                {
                    return;
                }
                User user = Query.instance.CurrentUser;
                user.eventRewards.Add(index);
                foreach (Bonus bonus in Query.instance.eventSettings.rewards[index].rewards)
                {
                    user.AddNowBonus(bonus);
                }
                Query.instance.MoneyChanged();
                ProcessAction(onGet, receivedData);
            }, onError, onFail);
    }

    /// <summary>
    /// Starts the event over: the claimed rewards and the reputation gathered are reset.
    /// </summary>
    public void ResetEventRewards(Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        NetworkHelper.SendReceiveData<RequestResult>("ResetEventRewards", JsonHelper.EmptyParameters,
            delegate(RequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData == null)
                {
                    return;
                }
                User user = Query.instance.CurrentUser;
                user.eventRewards.Clear();
                user.eventReputation = 0;
                ResetEvent();
                ProcessAction(onGet, receivedData);
            }, onError, onFail);
    }

    /// <summary>
    /// Takes an action of an encounter: its handlers run in order on the server's reply (each reading
    /// its entry, keyed by its position) and report into one result dictionary. When every handler
    /// may be taken on a blocked cell, the encounter's cell opens.
    /// </summary>
    public void EncounterAction(EventParameters eventParameters, int encounterId, int actionIndex, EncounterAction action,
        Action onComplete = null, Action<EncounterActionRequestResult, Dictionary<Type, object>> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("e", string.Empty + eventParameters.userMissionEvent.id);
        parameters.Add("c", string.Empty + eventParameters.cellIndex);
        parameters.Add("n", string.Empty + encounterId);
        parameters.Add("a", string.Empty + actionIndex);

        NetworkHelper.SendReceiveData<EncounterActionRequestResult>("EventEncounterAction", JsonHelper.ToJson(parameters),
            delegate(EncounterActionRequestResult receivedData, string serverTime)
            {
                ProcessAction(onComplete);
                if (receivedData == null)
                {
                    return;
                }
                eventParameters.timeNow = serverTime;
                var handlersResult = new Dictionary<Type, object>();
                List<IEncounterHandler> handlers = action.ListActionHandlers();
                bool unblockable = true;
                for (int i = 0; i < handlers.Count; i++)
                {
                    handlers[i].SetId(i);
                    handlers[i].Do(Query.instance.CurrentUser, eventParameters, receivedData.data, handlersResult);
                    unblockable &= handlers[i].IsUnblockable();
                }
                if (unblockable)
                {
                    UnblockCell(eventParameters.userMissionEvent, eventParameters.cellIndex, eventParameters.onOpenCell, eventParameters.onUnblockCells);
                }
                Query.instance.MoneyChanged();
                ProcessAction(onGet, receivedData, handlersResult);
            }, onError, onFail);
    }

    private static string CellParameters(int eventId, int cellIndex)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("e", string.Empty + eventId);
        parameters.Add("c", string.Empty + cellIndex);
        return JsonHelper.ToJson(parameters);
    }

    private static string AdsAttemptsKey(Cell.BonusType type)
    {
        return AdsAttemptsPrefix + type + "_" + DateTime.Now.ToString("yyyyMMdd");
    }

    private static void CountAdsAttempt(Cell.BonusType type)
    {
        PlayerPrefs.SetInt(AdsAttemptsKey(type), PlayerPrefs.GetInt(AdsAttemptsKey(type), 0) + 1);
    }

    private UserEventMapState GetMapState(int eventId, int cellIndex)
    {
        UserMissionEvent userEvent;
        if (!GetUserMissionEventById(eventId, out userEvent) || userEvent.map == null || cellIndex < 0 || cellIndex >= userEvent.map.Length)
        {
            return null;
        }
        return userEvent.map[cellIndex];
    }

    private static UnitState FindUnitState(UserMissionEvent userEvent, int unitId)
    {
        if (userEvent == null || userEvent.squadData == null)
        {
            return null;
        }
        return userEvent.squadData.Find(unit => unit.unitId == unitId);
    }

    private static void HealSquad(UserMissionEvent userEvent)
    {
        if (userEvent.squadData == null)
        {
            return;
        }
        foreach (UnitState unit in userEvent.squadData)
        {
            if (unit.isBot || unit.hp <= 0)
            {
                continue;
            }
            unit.hp = EvolveService.Instance.GetCurrentConfig(unit.defaultUnitId).maxHP;
        }
    }

    /// <summary>
    /// Opens the cell (or blocks it, for a blocking encounter), makes its closed neighbours
    /// available and remembers it as the squad's cell.
    /// </summary>
    private void OpenCellLocally(UserMissionEvent userEvent, int cellIndex, Action<int> onOpenCell, Action onBlockCells)
    {
        if (userEvent.map == null || cellIndex < 0 || cellIndex >= userEvent.map.Length)
        {
            return;
        }
        Cell cell;
        bool blocking = EventMapSettings != null && EventMapSettings.GetCellSettings(cellIndex, out cell) && cell.type == Cell.Type.EncounterBlocking;
        userEvent.map[cellIndex].state = (int)(blocking ? Cell.StateType.Blocked : Cell.StateType.Open);
        userEvent.lastCellIndex = cellIndex;
        if (blocking)
        {
            if (onBlockCells != null)
            {
                onBlockCells();
            }
            return;
        }
        OpenNeighbours(userEvent, cellIndex);
        if (onOpenCell != null)
        {
            onOpenCell(cellIndex);
        }
    }

    private void UnblockCell(UserMissionEvent userEvent, int cellIndex, Action<int> onOpenCell, Action<List<int>> onUnblockCells)
    {
        if (userEvent.map == null || cellIndex < 0 || cellIndex >= userEvent.map.Length)
        {
            return;
        }
        bool wasBlocked = userEvent.map[cellIndex].state == (int)Cell.StateType.Blocked;
        userEvent.map[cellIndex].state = (int)Cell.StateType.Open;
        OpenNeighbours(userEvent, cellIndex);
        if (wasBlocked && onUnblockCells != null)
        {
            onUnblockCells(new List<int> { cellIndex });
        }
        if (onOpenCell != null)
        {
            onOpenCell(cellIndex);
        }
    }

    private void CollectBonus(UserMissionEvent userEvent, int cellIndex, Action<bool> onCollectBonus)
    {
        UserEventMapState state = userEvent.map[cellIndex];
        bool collected = state.bonus > 0;
        if (collected)
        {
            userEvent.AddBonus((Cell.BonusType)state.bonus, 1);
            state.bonus = 0;
        }
        if (onCollectBonus != null)
        {
            onCollectBonus(collected);
        }
    }

    private void OpenNeighbours(UserMissionEvent userEvent, int cellIndex)
    {
        foreach (int index in CrossIndices(cellIndex))
        {
            if (index >= 0 && index < userEvent.map.Length && userEvent.map[index].state == (int)Cell.StateType.Closed)
            {
                userEvent.map[index].state = (int)Cell.StateType.AvailableForOpen;
            }
        }
    }

    private IEnumerable<int> CrossIndices(int cellIndex)
    {
        if (calculatedVisualMapData != null && cellIndex >= 0 && cellIndex < calculatedVisualMapData.Length && calculatedVisualMapData[cellIndex] != null)
        {
            return calculatedVisualMapData[cellIndex].crossIndices;
        }
        return Neighbours(cellIndex, false);
    }

    private IEnumerable<int> AroundIndices(int cellIndex)
    {
        if (calculatedVisualMapData != null && cellIndex >= 0 && cellIndex < calculatedVisualMapData.Length && calculatedVisualMapData[cellIndex] != null)
        {
            return calculatedVisualMapData[cellIndex].aroundIndices;
        }
        return Neighbours(cellIndex, true);
    }

    /// <summary>
    /// The cells next to a cell in the map's row-major grid: across its sides, and with diagonal the
    /// corners as well.
    /// </summary>
    private List<int> Neighbours(int cellIndex, bool diagonal)
    {
        var result = new List<int>();
        if (EventMapSettings == null || EventMapSettings.cellsPerX <= 0)
        {
            return result;
        }
        int perX = EventMapSettings.cellsPerX;
        int perY = EventMapSettings.cellsPerY;
        int x = cellIndex % perX;
        int y = cellIndex / perX;
        for (int dy = -1; dy <= 1; dy++)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                if ((dx == 0 && dy == 0) || (!diagonal && dx != 0 && dy != 0))
                {
                    continue;
                }
                int nx = x + dx;
                int ny = y + dy;
                if (nx >= 0 && nx < perX && ny >= 0 && ny < perY)
                {
                    result.Add(ny * perX + nx);
                }
            }
        }
        return result;
    }
}
