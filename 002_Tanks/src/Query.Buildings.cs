/*
 * Manages the player's base buildings on the client: it looks up building definitions and zones,
 * sums storage capacities into the Limit fields, and sends build, collect, accelerate and
 * queue-purchase requests to the server. Each successful server reply updates the local
 * UserBuilding objects from the server time string it returns. Build and both accelerate paths add
 * the building's finish time to LimitTriggers. CheckLimits later notices when those times have
 * passed and calls SetLimits, which recalculates every capacity and then calls SetCollectTime to
 * rebase production timers. The account-link methods use the same SendPost request pattern to link
 * an external id and then reload the start menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Query : MonoBehaviour
{
    /// <summary>
    /// Adds two numbers. The first is the storageSize of the level-1 HQCrews definition, counted
    /// only if a HeadQuarters building exists. The second is the OfficerSchool's storageSize. Both
    /// variables are assigned, not accumulated, so several schools still count once, using the last
    /// one's value.
    /// </summary>
    public int LimitCrew()
    {
        int hqLimit = 0;
        int schoolLimit = 0;
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.type == Tanks.BuildingType.OfficerSchool)
                {
                    Tanks.Building building = current.GetBuilding();
                    if (building != null)
                        schoolLimit = building.storageSize;
                }
                if (current.type == Tanks.BuildingType.HeadQuarters)
                {
                    Tanks.Building hqCrews = this.GetBuildingByLevel(1, Tanks.BuildingType.HQCrews);
                    if (hqCrews != null)
                        hqLimit = hqCrews.storageSize;
                }
            }
        }
        return hqLimit + schoolLimit;
    }

    /// <summary>
    /// LimitTriggers holds server-side finish times. Triggers still in the future are kept. Any
    /// trigger that has passed causes a single recalculation of limits, tier and queue, however
    /// many passed at once.
    /// </summary>
    private void CheckLimits()
    {
        if (!this.LimitTriggers.Any<double>())
            return;
        double timeNow = GetTimeNow();
        List<double> pending = new List<double>();
        bool setNew = false;
        using (List<double>.Enumerator enumerator = this.LimitTriggers.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                double current = enumerator.Current;
                // Triggers are stored in server time and converted before comparing them with the
                // local clock.
                if (ServerTimeToLocal(current) > timeNow)
                    pending.Add(current);
                else
                    setNew = true;
            }
        }
        if (setNew)
        {
            this.SetLimits(timeNow);
            this.TierChange();
            this.BuildingQueueChanged();
        }
        // The list is replaced with the still-future triggers, so each expired trigger fires only
        // once.
        this.LimitTriggers = pending;
    }

    /// <summary>
    /// A zone of 0 acts as a wildcard and returns every building. A null userBuildings list yields
    /// an empty list rather than null.
    /// </summary>
    public List<Tanks.UserBuilding> GetUserBuildingsByZone(int zone = 0)
    {
        List<Tanks.UserBuilding> userBuildingList = new List<Tanks.UserBuilding>();
        if (this.userBuildings != null)
        {
            using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Tanks.UserBuilding current = enumerator.Current;
                    if (current.zone == zone || zone == 0)
                        userBuildingList.Add(current);
                }
            }
        }
        return userBuildingList;
    }

    /// <summary>
    /// Returns the first zone entry whose zone number matches exactly, or null. Negative numbers
    /// are valid keys; UnlockZone and GetZoneConfig look up -zone as a companion entry.
    /// </summary>
    public Tanks.Zone GetZone(int zone)
    {
        using (List<Tanks.Zone>.Enumerator enumerator = this.zones.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.Zone current = enumerator.Current;
                if (current.zone == zone)
                    return current;
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search for the definition matching both level and type. Returns null when that level
    /// does not exist, for example one past the top level or level 0 for types without one.
    /// </summary>
    public Tanks.Building GetBuildingByLevel(int level, Tanks.BuildingType type)
    {
        foreach (Tanks.Building building in this.buildings)
        {
            if (building.bLevel == level && building.type == type)
                return building;
        }
        return null;
    }

    /// <summary>
    /// Does nothing if the user already has the zone open or if it has no config. Otherwise it
    /// marks the zone open and creates one UserBuilding per non-zero slot. Each slot takes the
    /// value at the same index from the +zone and -zone entries.
    /// </summary>
    private void UnlockZone(int zone, string timestamp, List<int> userBuildingIds)
    {
        double time = Convert.ToDouble(timestamp);
        if (this.CurrentUser.IsZoneOpened(zone))
            return;
        Tanks.Zone zoneTypes = this.GetZone(zone);
        Tanks.Zone zoneLevels = this.GetZone(-zone);
        if (zoneTypes == null)
            return;
        this.CurrentUser.OpenZone(zone);
        // Ids are taken from the front of the caller's list and removed as they are used, so the
        // caller's list shrinks. Zero slots consume no id. Once the list is empty, the remaining
        // slots are skipped.
        for (int index = 0; index < zoneTypes.buildingIds.Length; ++index)
        {
            if (zoneTypes.buildingIds[index] != 0 && userBuildingIds.Count > 0)
            {
                Tanks.UserBuilding userBuilding = new Tanks.UserBuilding(userBuildingIds[0], zone, zoneTypes.buildingIds[index], zoneLevels.buildingIds[index], time, false, time);
                this.SetUserBuilding(userBuilding);
                this.userBuildings.Add(userBuilding);
                userBuildingIds.RemoveAt(0);
            }
        }
        // New buildings can change storage capacity, so limits are recalculated with the unlock
        // time.
        this.SetLimits(time);
        this.BuildingQueueChanged();
    }

    /// <summary>
    /// Feeds three consecutive level definitions into the building in ascending order. A finished
    /// building at level 3 gets levels 2, 3 and 4; one under construction gets 3, 4 and 5. The
    /// window shifts up by one while building. Ground-type (None) entries are skipped entirely.
    /// </summary>
    private void SetUserBuilding(Tanks.UserBuilding uz)
    {
        if (uz.type == Tanks.BuildingType.None)
            return;
        if (!uz.IsUnderConstruction())
            uz.OnUpgradeBuilding(this.GetBuildingByLevel(uz.GetLevel() - 1, uz.type));
        uz.OnUpgradeBuilding(this.GetBuildingByLevel(uz.GetLevel(), uz.type));
        uz.OnUpgradeBuilding(this.GetBuildingByLevel(uz.GetLevel() + 1, uz.type));
        if (!uz.IsUnderConstruction())
            return;
        uz.OnUpgradeBuilding(this.GetBuildingByLevel(uz.GetLevel() + 2, uz.type));
    }

    /// <summary>
    /// Rebuilds every capacity from scratch, so it can be called repeatedly without double
    /// counting. The previous fuel limits are kept because SetCollectTime needs the capacity that
    /// applied before this change.
    /// </summary>
    private void SetLimits(double timeNow)
    {
        int oldLimitFuel = this.LimitFuel;
        int oldLimitEventFuel = this.LimitEventFuel;
        this.LimitMoney = this.LimitDetails = this.LimitHangar = this.LimitFuel = this.LimitEventFuel = 0;
        Tanks.UserBuilding headQuarters = null;
        // The last HeadQuarters in the list is the one whose level selects the HQ money and
        // details bonus definitions below.
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.type == Tanks.BuildingType.HeadQuarters)
                    headQuarters = current;
            }
        }
        // HQ money and details bonuses follow the HQ's current level, while the hangar bonus
        // always uses the level-1 definition.
        Tanks.Building hqMoney = this.GetBuildingByLevel(headQuarters.GetLevel(), Tanks.BuildingType.HQMoney);
        Tanks.Building hqDetails = this.GetBuildingByLevel(headQuarters.GetLevel(), Tanks.BuildingType.HQDetails);
        Tanks.Building hqHangar = this.GetBuildingByLevel(1, Tanks.BuildingType.HQHangar);
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.GetBuilding() != null)
                {
                    if (current.GetLevel() > 0 && current.type == Tanks.BuildingType.StorageMoney)
                        this.LimitMoney += current.GetBuilding().storageSize;
                    if (current.GetLevel() > 0 && current.type == Tanks.BuildingType.StorageDetails)
                        this.LimitDetails += current.GetBuilding().storageSize;
                    // HeadQuarters storage counts toward fuel along with fuel storage buildings.
                    // Level-0 buildings (for example ones still being placed) contribute nothing,
                    // except EventTower below, which counts at any level.
                    if (current.GetLevel() > 0 && (current.type == Tanks.BuildingType.HeadQuarters || current.type == Tanks.BuildingType.StorageFuel))
                        this.LimitFuel += current.GetBuilding().storageSize;
                    if (current.GetLevel() > 0 && current.type == Tanks.BuildingType.Hangar)
                        this.LimitHangar += current.GetBuilding().storageSize;
                    if (current.type == Tanks.BuildingType.EventTower)
                        this.LimitEventFuel += current.GetBuilding().storageSize;
                    // A built HeadQuarters also adds the fixed hangar bonus and the level-based
                    // money and details bonuses on top of its fuel storage.
                    if (current.GetLevel() > 0 && current.type == Tanks.BuildingType.HeadQuarters)
                    {
                        this.LimitHangar += hqHangar.storageSize;
                        this.LimitMoney += hqMoney.storageSize;
                        this.LimitDetails += hqDetails.storageSize;
                    }
                }
            }
        }
        // Slots never drop below the number of tanks already owned. With a hangar limit of 4 and 6
        // units, slots stays 6.
        this.CurrentUser.slots = Math.Max(this.LimitHangar, this.Units.Count<Tanks.HangarUnit>());
        this.Slots = null;
        this.MoneyChanged();
        this.SetCollectTime(timeNow, oldLimitFuel, oldLimitEventFuel);
    }

    /// <summary>
    /// For each building whose timed action has finished (reset set and time reached in server
    /// time), two things happen. It is recorded once in buildingConstructed unless it was
    /// accelerated. If it is a producing type, its collectTime is rebased so that already-produced
    /// units carry over to the new production rate.
    /// </summary>
    private void SetCollectTime(double timeNow, int oldLimitFuel, int oldLimitEventFuel)
    {
        bool changed = false;
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.reset && current.time <= LocalTimeToServer(timeNow) && (!this.buildingConstructed.Contains(current) && !current.accelerated))
                    this.buildingConstructed.Add(current);
                // Only runs while the finish time is at or after collectTime, so a production
                // start later than the finish is not rewritten.
                if (current.reset && current.time <= LocalTimeToServer(timeNow) && (current.type == Tanks.BuildingType.HeadQuarters || current.type == Tanks.BuildingType.Market || (current.type == Tanks.BuildingType.Factory || current.type == Tanks.BuildingType.EventTower)) && current.time >= current.collectTime)
                {
                    if (current.GetBuilding() != null && current.GetOldBuilding() != null)
                    {
                        // Skipping a zero rate avoids dividing by zero below. The continue also
                        // leaves reset set, so the building is checked again on the next call.
                        if (current.GetOldBuilding().productionInSeconds == 0.0)
                            continue;
                        // In zone 1 the backlog is capped at what the old storage could hold. With
                        // a storage of 100 and 2 seconds per unit, collectTime cannot lie more
                        // than 200000 ms before the finish time. HeadQuarters and EventTower use
                        // the previous fuel limits instead of their own storage.
                        if (current.zone == 1)
                        {
                            if (current.type != Tanks.BuildingType.HeadQuarters && current.type != Tanks.BuildingType.EventTower)
                                current.collectTime = Math.Max(current.collectTime, current.time - current.GetOldBuilding().storageSize * 1000 * current.GetOldBuilding().productionInSeconds);
                            else if (current.type == Tanks.BuildingType.HeadQuarters)
                                current.collectTime = Math.Max(current.collectTime, current.time - oldLimitFuel * 1000 * current.GetOldBuilding().productionInSeconds);
                            else
                                current.collectTime = Math.Max(current.collectTime, current.time - oldLimitEventFuel * 1000 * current.GetOldBuilding().productionInSeconds);
                        }
                        // Example: elapsed 7500 ms at an old rate of 2 s per unit gives 3 whole
                        // units and a 1500 ms remainder. At a new rate of 1 s, newElapsed = 3000 +
                        // 1500 = 4500, so collectTime = time - 4500 and the 3 units are kept.
                        double elapsed = current.time - current.collectTime;
                        int produced = (int) Math.Floor(elapsed / (1000.0 * current.GetOldBuilding().productionInSeconds));
                        double remainder = elapsed - (double) produced * 1000.0 * current.GetOldBuilding().productionInSeconds;
                        double newElapsed = (double) produced * 1000.0 * current.GetBuilding().productionInSeconds + remainder;
                        current.collectTime = current.time - newElapsed;
                    }
                    current.reset = false;
                    if (current.accelerated)
                        current.accelerated = false;
                    changed = true;
                }
            }
        }
        // MoneyChanged is raised only when at least one building was processed, which avoids
        // needless UI refreshes.
        if (!changed)
            return;
        this.MoneyChanged();
    }

    /// <summary>
    /// Same-type buildings are counted only for a new placement, since upgrading an existing
    /// building does not add to the count. BuildingsLimit is indexed by the type's integer value.
    /// Example: with a limit of 2 and two existing Markets, a new Market is refused. The HQ level
    /// requirement applies in both cases.
    /// </summary>
    public bool CanBuild(Tanks.Building build, bool newBuilding)
    {
        int hqLevel = 0;
        int sameType = 0;
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.type == build.type && newBuilding)
                    ++sameType;
                if (current.type == Tanks.BuildingType.HeadQuarters)
                    hqLevel = current.GetLevel();
            }
        }
        if (this.BuildingsLimit[(int) build.type] <= sameType)
            return false;
        return build.HQLevelReq <= hqLevel;
    }

    /// <summary>
    /// The ThirdBuildingQueue flag unlocks the full BuildingQueue count; without it the limit is
    /// one less.
    /// </summary>
    public int GetBuildingQueueLimit()
    {
        if (this.CurrentUser.HasFlag(Tanks.Flags.ThirdBuildingQueue))
            return this.BuildingQueue;
        return this.BuildingQueue - 1;
    }

    /// <summary>
    /// Choosing Ground as the target means removing a building, which costs BuildingRemovePrice
    /// gold. Any other target either upgrades the building or places a new building on a Ground
    /// plot. Local state changes only inside the success callback. Failures and rejected
    /// preconditions never call onResult with null.
    /// </summary>
    public void Build(Tanks.UserBuilding building, Tanks.BuildingType typeToBuild, Action<string> onResult = null, bool forGold = false)
    {
        // Wraps the optional callback so that every later path can call it without a null check.
        Action<string> callbackWrap = messageKey =>
        {
            if (onResult == null)
                return;
            onResult(messageKey);
        };
        if (typeToBuild == Tanks.BuildingType.None || building == null)
            return;
        if (typeToBuild == Tanks.BuildingType.Ground)
        {
            if (this.CurrentUser.gold < this.BuildingRemovePrice || !building.removable)
                return;
        }
        else
        {
            // The queue limit is skipped for buildings at level -1.
            if (this.GetConstructingUserBuildings().Count<Tanks.UserBuilding>() >= this.GetBuildingQueueLimit() && building.GetLevel() > -1)
                return;
            // An existing building is checked against its next level. A Ground plot is checked as
            // a new level-1 building, so the per-type count applies.
            if (building.type != Tanks.BuildingType.Ground)
            {
                if (!this.CanBuild(this.GetBuildingByLevel(building.GetLevel() + 1, typeToBuild), false))
                    return;
            }
            else if (!this.CanBuild(this.GetBuildingByLevel(1, typeToBuild), true))
                return;
        }
        // Request keys: t is the target type as an integer, n the user building id, and b whether
        // the money shortfall is paid in gold.
        this.SendPost("Build", JsonHelper.ToJson<Dictionary<string, string>>(new Dictionary<string, string>()
        {
            {
                "t",
                ((int) typeToBuild).ToString()
            },
            {
                "n",
                building.id.ToString()
            },
            {
                "b",
                forGold.ToString()
            }
        }), (j, s) =>
        {
            // The reply's o field uses single quotes, and its a field uses # for quotes. Both are
            // restored to double quotes before parsing, and the actions are wrapped under a ua key
            // for GetUA.
            JSONObject output = new JSONObject(j.GetField("o").str.Replace("'", "\""));
            this.userActions = this.GetUA(new JSONObject("{\"ua\":" + output.GetField("a").str.Replace("#", "\"") + "}"));
            // Removal reloads the Ground definitions for levels 0 to 2. The finish time is the
            // server time s plus the level-0 buildingTime converted from minutes to milliseconds.
            if (typeToBuild == Tanks.BuildingType.Ground)
            {
                building.OnUpgradeBuilding(this.GetBuildingByLevel(0, typeToBuild));
                building.OnUpgradeBuilding(this.GetBuildingByLevel(1, typeToBuild));
                building.OnUpgradeBuilding(this.GetBuildingByLevel(2, typeToBuild));
                building.SetLevel();
                this.CurrentUser.gold -= this.BuildingRemovePrice;
                Tanks.Building nextLevel = this.GetBuildingByLevel(0, typeToBuild);
                building.time = Convert.ToDouble(s);
                building.time += nextLevel == null ? 0.0 : nextLevel.buildingTime * 60.0 * 1000.0;
                if (building.type != Tanks.BuildingType.HeadQuarters)
                    building.collectTime = building.time;
            }
            else
            {
                Tanks.Building nextLevel;
                if (building.type != Tanks.BuildingType.Ground)
                {
                    // For an upgrade, the next level sets the duration and price, and the current
                    // level's storage and rate cap the production backlog. Only level +2 is fed in
                    // because SetUserBuilding has already loaded the levels below it.
                    nextLevel = this.GetBuildingByLevel(building.GetLevel() + 1, typeToBuild);
                    Tanks.Building currentLevel = this.GetBuildingByLevel(building.GetLevel(), building.type);
                    building.OnUpgradeBuilding(this.GetBuildingByLevel(building.GetLevel() + 2, typeToBuild));
                    building.SetLevel();
                    building.time = Convert.ToDouble(s);
                    building.time += nextLevel == null ? 0.0 : nextLevel.buildingTime * 60.0 * 1000.0;
                    if (building.type != Tanks.BuildingType.HeadQuarters)
                    {
                        if (building.zone == 1)
                            building.collectTime = Math.Max(building.collectTime, Convert.ToDouble(s) - currentLevel.storageSize * 1000 * currentLevel.productionInSeconds);
                    }
                    else
                        building.collectTime = Math.Max(building.collectTime, Convert.ToDouble(s) - this.GetLimitFuel() * 1000 * currentLevel.productionInSeconds);
                }
                else
                {
                    building.OnUpgradeBuilding(this.GetBuildingByLevel(0, typeToBuild));
                    building.OnUpgradeBuilding(this.GetBuildingByLevel(1, typeToBuild));
                    building.OnUpgradeBuilding(this.GetBuildingByLevel(2, typeToBuild));
                    building.SetLevel();
                    nextLevel = this.GetBuildingByLevel(1, typeToBuild);
                    building.time = Convert.ToDouble(s);
                    building.time += nextLevel == null ? 0.0 : nextLevel.buildingTime * 60.0 * 1000.0;
                    if (building.type != Tanks.BuildingType.HeadQuarters)
                        building.collectTime = building.time;
                }
                // The gold-per-money rate comes from the shop item named
                // BUILDING_FOR_GOLD_OFFER_NAME; the rate stays 0 if that item is absent.
                float goldPerMoney = 0.0f;
                for (int index = 0; index < Query.instance.ShopItems.Length; ++index)
                {
                    if (Query.instance.ShopItems[index].name == Query.BUILDING_FOR_GOLD_OFFER_NAME)
                    {
                        goldPerMoney = (float) Query.instance.ShopItems[index].price;
                        break;
                    }
                }
                // Example: price 1000, money 700 and a rate of 0.5 give (1000 - 700) * 0.5 = 150
                // gold. All 700 money is then spent. When the player can afford it or forGold is
                // false, the full price is spent instead.
                if (forGold && nextLevel.buildingPrice > this.CurrentUser.GetMoney())
                {
                    int amount = (int) ((nextLevel.buildingPrice - this.CurrentUser.GetMoney()) * goldPerMoney);
                    this.CurrentUser.gold -= amount;
                    AnaliticsManager.ResResourceInstantBuy(amount, Tanks.BonusType.Money, nextLevel.buildingPrice - this.CurrentUser.GetMoney());
                    this.CurrentUser.SpendMoney(this.CurrentUser.GetMoney());
                }
                else
                {
                    this.CurrentUser.SpendMoney(nextLevel == null ? 0 : nextLevel.buildingPrice);
                }
                if (nextLevel != null && nextLevel.bLevel > 1)
                    TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.UpgradeBuilding);
                AnaliticsManager.BuildBuilding(building.zone, (int) nextLevel.type, nextLevel.bLevel, nextLevel.buildingPrice);
            }
            // Setting reset marks the building for SetCollectTime. Adding the finish time to
            // LimitTriggers makes CheckLimits recalculate capacities once construction ends.
            building.type = typeToBuild;
            building.reset = true;
            building.accelerated = false;
            this.LimitTriggers.Add(building.time);
            this.MoneyChanged();
            this.BuildingQueueChanged();
            this.ActionsChanged();
            callbackWrap(null);
        }, callbackWrap);
    }

    /// <summary>
    /// Returns element 1 of the collectable array for the first building of the given type, or 0 if
    /// there is none. Later buildings of the same type are ignored.
    /// </summary>
    public int GetFuel(Tanks.BuildingType buildingType)
    {
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.type == buildingType)
                    return current.CollectableResourses(0.0)[1];
            }
        }
        return 0;
    }

    /// <summary>
    /// Unlike GetUserBuildingsByZone, zone 0 is not a wildcard here. Type None means any type.
    /// </summary>
    public List<Tanks.UserBuilding> GetZoneBuildings(int zone, Tanks.BuildingType type = Tanks.BuildingType.None)
    {
        List<Tanks.UserBuilding> userBuildingList = new List<Tanks.UserBuilding>();
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.zone == zone && (current.type == type || type == Tanks.BuildingType.None))
                    userBuildingList.Add(current);
            }
        }
        return userBuildingList;
    }

    /// <summary>
    /// Only a Market or Factory with a positive collectable amount sends a request. onStart runs
    /// before the request, and the amount is recalculated from the server time once the reply
    /// arrives.
    /// </summary>
    public void Collect(Tanks.UserBuilding bd, Action onStart = null, Action<string> onResult = null)
    {
        if (bd.type != Tanks.BuildingType.Factory && bd.type != Tanks.BuildingType.Market || bd.CollectableResourses(0.0)[1] <= 0)
            return;
        Action<string> callbackWrap = messageKey =>
        {
            if (onResult == null)
                return;
            onResult(messageKey);
        };
        if (onStart != null)
            onStart();
        this.SendPost("Collect", "{\"n\":" + bd.id + "}", (j, s) =>
        {
            double time = Convert.ToDouble(s);
            int[] collected = bd.CollectableResourses(time);
            switch (bd.type)
            {
                case Tanks.BuildingType.Market:
                    // The collected amount is credited, then SetTime rebases the building's timer
                    // using the matching storage limit.
                    CurrentUser.AddMoney(collected[1]);
                    bd.SetTime(collected[1], time, Query.instance.LimitMoney, true);
                    if (collected[1] >= 400)
                    {
                        TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.Collect400MoneyMarket);
                        break;
                    }
                    break;
                case Tanks.BuildingType.Factory:
                    CurrentUser.AddDetails(collected[1]);
                    bd.SetTime(collected[1], time, Query.instance.LimitDetails, true);
                    break;
            }
            AnaliticsManager.ResGatherResources(collected[1]);
            this.MoneyChanged();
            callbackWrap(null);
        }, callbackWrap);
    }

    /// <summary>
    /// The price is computed once before the request. The same value is sent as q and deducted on
    /// success, so the gold charged matches what the server was asked for.
    /// </summary>
    public void Accelerate(Tanks.UserBuilding building, Action<string> onResult = null)
    {
        Action<string> callbackWrap = messageKey =>
        {
            if (onResult == null)
                return;
            onResult(messageKey);
        };
        int price = building.GetAccelerationPrice(0.0);
        if (price > this.CurrentUser.gold)
            return;
        this.SendPost("Accelerate", "{\"n\":" + building.id + ", \"q\":" + price + "}", (j, s) =>
        {
            JSONObject output = new JSONObject(j.GetField("o").str.Replace("'", "\""));
            this.userActions = this.GetUA(new JSONObject("{\"ua\":" + output.GetField("a").str.Replace("#", "\"") + "}"));
            this.CurrentUser.gold -= price;
            AnaliticsManager.SpeedUpBuilding(building.zone, (int) building.GetBuilding().type, building.GetLevel(), price);
            double time = Convert.ToDouble(s);
            // The old finish time is swapped for the new one in LimitTriggers, so CheckLimits
            // fires at the accelerated time instead.
            this.LimitTriggers.Remove(building.time);
            building.time = time;
            building.accelerated = true;
            this.LimitTriggers.Add(time);
            this.MoneyChanged();
            this.TierChange();
            this.ActionsChanged();
            this.BuildingQueueChanged();
            callbackWrap(null);
        }, callbackWrap);
    }

    /// <summary>
    /// Sends the item id and building id. onComplete runs on every reply, even a null result,
    /// before any state changes. The item is consumed locally only after a successful result.
    /// </summary>
    public void AccelerateByItem(UserItem userItem, Tanks.UserBuilding building, int minutes, Action onComplete = null, Action<RequestResult> onAccelerate = null, Action<RequestResult> onError = null)
    {
        NetworkHelper.SendReceiveData<RequestResult>("AccelerateByItem", JsonHelper.ToJson<Dictionary<string, string>>(new Dictionary<string, string>()
        {
            {
                "id",
                userItem.id.ToString()
            },
            {
                "n",
                building.id.ToString()
            }
        }), (requestResult, str) =>
        {
            if (onComplete != null)
                onComplete();
            if (requestResult == null)
                return;
            JSONObject output = new JSONObject(requestResult.Data.Replace("'", "\""));
            this.userActions = this.GetUA(new JSONObject("{\"ua\":" + output.GetField("a").str.Replace("#", "\"") + "}"));
            double time = Convert.ToDouble(str);
            // The building's new finish time comes from UseAccelerationTicket, so the trigger is
            // re-added from building.time after the call.
            this.LimitTriggers.Remove(building.time);
            building.UseAccelerationTicket(time, minutes);
            building.accelerated = true;
            this.LimitTriggers.Add(building.time);
            this.BuildingQueueChanged();
            this.ActionsChanged();
            ItemService.Instance.ConsumeUserItemById(userItem.id, 1);
            // Analytics for item acceleration are sent only when minutes is below 100000.
            if (minutes < 100000)
                AnaliticsManager.SpeedUpBuildingForItem(building.zone, (int) building.GetBuilding().type, building.GetLevel(), minutes);
            this.TierChange();
            if (onAccelerate != null)
                onAccelerate(requestResult);
        }, onError, null);
    }

    /// <summary>
    /// Returns the hangar units whose zone matches. An unmatched zone gives an empty list.
    /// </summary>
    public List<Tanks.HangarUnit> GetTanksInZone(int zone)
    {
        List<Tanks.HangarUnit> tanksList = new List<Tanks.HangarUnit>();
        using (List<Tanks.HangarUnit>.Enumerator enumerator = this.Units.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.HangarUnit current = enumerator.Current;
                if (current.zone == zone)
                    tanksList.Add(current);
            }
        }
        return tanksList;
    }

    /// <summary>
    /// Fills a nine-slot summary. Slots 0/1 hold Market stock and storage, 2/3 Factory stock and
    /// storage, 6 the tank count, 7 BlockStation storage and 8 Hangar storage, all summed over the
    /// zone's buildings.
    /// </summary>
    public int[] ZoneData(int zone)
    {
        int[] numArray = new int[9];
        List<Tanks.UserBuilding> zoneBuildings = this.GetZoneBuildings(zone, Tanks.BuildingType.None);
        using (List<Tanks.UserBuilding>.Enumerator enumerator = zoneBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                switch (current.type)
                {
                    case Tanks.BuildingType.Factory:
                        numArray[2] += current.ResoursesCount(0.0);
                        numArray[3] += current.GetBuilding().storageSize;
                        break;
                    case Tanks.BuildingType.BlockStation:
                        numArray[7] += current.GetBuilding().storageSize;
                        break;
                    case Tanks.BuildingType.Market:
                        numArray[0] += current.ResoursesCount(0.0);
                        numArray[1] += current.GetBuilding().storageSize;
                        break;
                    case Tanks.BuildingType.Hangar:
                        numArray[8] += current.GetBuilding().storageSize;
                        break;
                }
            }
        }
        // Stock is clamped to capacity. With 120 units over a storage of 100, slot 0 reports 100.
        numArray[0] = Math.Min(numArray[0], numArray[1]);
        numArray[2] = Math.Min(numArray[2], numArray[3]);
        numArray[4] = Math.Min(numArray[4], numArray[5]);
        numArray[6] = this.GetTanksInZone(zone).Count<Tanks.HangarUnit>();
        return numArray;
    }

    /// <summary>
    /// Does nothing if the extra queue is already owned. When gold is short, a Yes/No dialog is
    /// shown; No reports the ERRINSUFFICIENTRESOURCES key. Otherwise a loading screen stays up
    /// until the request succeeds.
    /// </summary>
    public void BuyQueue(Action<string> onResult = null)
    {
        Action<string> callbackWrap = messageKey =>
        {
            if (onResult == null)
                return;
            onResult(messageKey);
        };
        Tanks.User currentUser = this.CurrentUser;
        if (currentUser.HasFlag(Tanks.Flags.ThirdBuildingQueue))
            return;
        int price = (int) Settings.Get<JSONObject>(Def.QueueGold).n;
        if (currentUser.gold < price)
        {
            string message = string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), this.PreparePriceDataStringParameters(price, 0));
            string actionText = Localization.Get("ACTION");
            // The Yes action is created once and stored in the static Query.bnf, so later calls
            // reuse the same delegate.
            if (Query.bnf == null)
                Query.bnf = () => MainScreen.instance.ShowGold();
            Action action = Query.bnf;
            Action dontActionCallback = () => callbackWrap("ERRINSUFFICIENTRESOURCES");
            DialogScreen.Show(message, actionText, action, dontActionCallback, Localization.Get("YES"), Localization.Get("NO"), null, null);
        }
        else
        {
            ActionScreen.Show(Localization.Get("LOAD"), string.Empty, string.Empty);
            this.SendPost("BuyQueue", JsonHelper.EmptyParameters, (j, s) =>
            {
                this.CurrentUser.gold -= price;
                this.CurrentUser.AddFlag(Tanks.Flags.ThirdBuildingQueue);
                this.MoneyChanged();
                this.BuildingQueueChanged();
                ActionScreen.Hide();
                callbackWrap(null);
            }, callbackWrap);
        }
    }

    /// <summary>
    /// Returns the zone and its -id companion in that order, or null if the zone does not exist.
    /// The second element can be null.
    /// </summary>
    public List<Tanks.Zone> GetZoneConfig(int id)
    {
        Tanks.Zone zone = this.GetZone(id);
        if (zone == null)
            return null;
        return new List<Tanks.Zone>()
        {
            zone,
            this.GetZone(-id)
        };
    }

    /// <summary>
    /// Among ProductionPoints shop items, the one with the lowest percentage wins, and the first
    /// wins on ties. Example: 3 points at price 1.5 gives ceil(4.5) = 5. Returns 0 when no such
    /// item exists.
    /// </summary>
    public int ProductionPrice(int points)
    {
        Tanks.Shop shop = null;
        foreach (Tanks.Shop shopItem in this.ShopItems)
        {
            if (shopItem.type == Tanks.ShopType.ProductionPoints)
            {
                if (shop == null)
                    shop = shopItem;
                else if (shop.percentage > (double) shopItem.percentage)
                    shop = shopItem;
            }
        }
        if (shop == null)
            return 0;
        return Convert.ToInt32(Math.Ceiling((double) points * shop.price));
    }

    /// <summary>
    /// Builds the JSON by hand. v is the id for type 1 and otherwise the stored PlayerFBID value; w
    /// is the id for type 2 and otherwise the stored PlayerTWID value. nm is the escaped name.
    /// </summary>
    public void LinkAccount(int type, string id, string name)
    {
        if (id == null || id == string.Empty)
            return;
        string withType = "{\"t\":" + type.ToString() + ",\"v\":\"";
        string facebookId = type == 1 ? id : PlayerPrefs.GetString("PlayerFBID", string.Empty);
        string withFacebookId = withType + facebookId + "\",\"w\":\"";
        string twitterId = type == 2 ? id : PlayerPrefs.GetString("PlayerTWID", string.Empty);
        string postData = withFacebookId + twitterId + "\",\"nm\":\"" + EscapeJsonText(name) + "\"}";
        this.SendPost("LinkAccount", postData, (j, s) =>
        {
            ActionScreen.Hide();
            Tanks.Heap.selectedUnits = null;
            Tanks.Heap.selectedPowerUps.Clear();
            Tanks.Heap.ClearSavedTankData();
            Tanks.Heap.ClearSavedPowerUpData();
            this.ConvertionsOnDataLoaded();
            SocialManager.Instance.Disappear();
            ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
            Tanks.Heap.LoadStartMenu(null);
        }, this.ShowError);
    }

    /// <summary>
    /// Asks the server whether the id is already in use. For type 1 the request is
    /// {"t":1,"v":"id","w":""} and for type 2 it is {"t":2,"v":"","w":"id"}. When login is false, a
    /// positive outcome proceeds to LinkAccount; otherwise it calls onComplete.
    /// </summary>
    public void AccountLinked(int type, string id, string name, bool login = false, bool autolink = false, Action onComplete = null)
    {
        Debug.Log("Account linked = " + id + "#" + type);
        if (string.IsNullOrEmpty(id))
            return;
        string postData = "{\"t\":" + type.ToString() + ",\"v\":\"";
        if (type == 1)
            postData = postData + id + "\",\"w\":\"";
        if (type == 2)
            postData = postData + "\",\"w\":\"" + id;
        string request = postData + "\"}";
        Debug.Log(request);
        this.SendPost("AccountLinked", request, (j, s) =>
        {
            JSONObject response = new JSONObject(j.ToString());
            JSONObject output = new JSONObject(response.GetField("o").str.Replace("'", "\""));
            Debug.Log(response.ToString());
            // An r of 0 means the id is free to link. Any other r except 1 is ignored.
            if (output.GetField("r").n == 0.0)
            {
                if (PlayerPrefs.HasKey("FBName2") && this.CurrentUser.name != "Guest")
                    PlayerPrefs.DeleteKey("FBName2");
                if (!login)
                {
                    this.LinkAccount(type, id, name);
                    return;
                }
                if (onComplete == null)
                    return;
                onComplete();
            }
            else
            {
                // An r of 1 means a conflict, handled only when autolink is false. Field d holds
                // two counts that choose which message fragments appear. A count of 0 drops its
                // fragment, and the joining fragment appears only when both counts are positive.
                if (output.GetField("r").n != 1.0 || autolink)
                    return;
                if (PlayerPrefs.HasKey("FBName2"))
                    PlayerPrefs.DeleteKey("FBName2");
                int[] numArray = JsonHelper.JsonTo<int[]>(output.GetField("d").ToString());
                string firstPart = numArray[0] <= 0 ? string.Empty : string.Format(Localization.Get("profileMenu.labelInfoTryToLinkAccount3"), numArray[0]) + " ";
                string joinPart = numArray[0] <= 0 || numArray[1] <= 0 ? string.Empty : Localization.Get("profileMenu.labelInfoTryToLinkAccount5") + " ";
                string secondPart = numArray[1] <= 0 ? string.Empty : string.Format(Localization.Get("profileMenu.labelInfoTryToLinkAccount4"), numArray[1]) + " ";
                string lastPart = numArray[0] + numArray[1] <= 0 ? string.Empty : Localization.Get("profileMenu.labelInfoTryToLinkAccount2") + " ";
                string details = firstPart + joinPart + secondPart + lastPart;
                string player = PlayerPrefs.GetString("PlayerName", "Guest") + " " + PlayerPrefs.GetString("PlayerLevel", "1") + " " + Localization.Get("remoteUserProfileMenu.labelClanLevel") + ". ";
                // A player whose stored level is not 1 must confirm through a popup. A level-1
                // player proceeds without it.
                if (PlayerPrefs.GetString("PlayerLevel", "1") != "1")
                {
                    ProfileLinkPopup.Show(() =>
                    {
                        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
                        if (!login)
                        {
                            this.LinkAccount(type, id, name);
                        }
                        else
                        {
                            if (onComplete == null)
                                return;
                            onComplete();
                        }
                    }, () =>
                    {
                        if (onComplete == null)
                            return;
                        onComplete();
                    }, string.Format(Localization.Get("profileMenu.labelInfoTryToLinkAccount1"), player, details), false);
                }
                else if (!login)
                {
                    this.LinkAccount(type, id, name);
                }
                else
                {
                    if (onComplete == null)
                        return;
                    onComplete();
                }
            }
        }, s =>
        {
            // Errors are not shown during login, so a failed check there does not interrupt the
            // flow.
            if (login)
                return;
            this.ShowError(s);
        });
    }

    /// <summary>
    /// Recalculates IsAvailable for every campaign from its campaign, episode and difficulty.
    /// </summary>
    private void SetEpisodeAvailable()
    {
        foreach (Tanks.Campaign campaign in this.Campaigns)
            campaign.IsAvailable = this.IsCampaignEpisodeAvailable(campaign.campaign, campaign.episode, campaign.difficulty);
    }
}
