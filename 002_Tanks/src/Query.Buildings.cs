using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Query : MonoBehaviour
{
    public int LimitCrew()
    {
        int num1 = 0;
        int num2 = 0;
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.type == Tanks.BuildingType.OfficerSchool)
                {
                    Tanks.Building building = current.GetBuilding();
                    if (building != null)
                        num2 = building.storageSize;
                }
                if (current.type == Tanks.BuildingType.HeadQuarters)
                {
                    Tanks.Building byLevel = this.GetBuildingByLevel(1, Tanks.BuildingType.HQCrews);
                    if (byLevel != null)
                        num1 = byLevel.storageSize;
                }
            }
        }
        return num1 + num2;
    }

    private void CheckLimits()
    {
        if (!this.LimitTriggers.Any<double>())
            return;
        double timeNow = GetTimeNow();
        List<double> doubleList = new List<double>();
        bool setNew = false;
        using (List<double>.Enumerator enumerator = this.LimitTriggers.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                double current = enumerator.Current;
                if (ServerTimeToLocal(current) > timeNow)
                    doubleList.Add(current);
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
        this.LimitTriggers = doubleList;
    }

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
        return (Tanks.Zone) null;
    }

    public Tanks.Building GetBuildingByLevel(int level, Tanks.BuildingType type)
    {
        foreach (Tanks.Building building in this.buildings)
        {
            if (building.bLevel == level && building.type == type)
                return building;
        }
        return (Tanks.Building) null;
    }

    private void UnlockZone(int zone, string timestamp, List<int> bb)
    {
        double num = Convert.ToDouble(timestamp);
        if (this.CurrentUser.IsZoneOpened(zone))
            return;
        Tanks.Zone zone1 = this.GetZone(zone);
        Tanks.Zone zone2 = this.GetZone(-zone);
        if (zone1 == null)
            return;
        this.CurrentUser.OpenZone(zone);
        for (int index = 0; index < zone1.buildingIds.Length; ++index)
        {
            if (zone1.buildingIds[index] != 0 && bb.Count > 0)
            {
                Tanks.UserBuilding userBuilding = new Tanks.UserBuilding(bb[0], zone, zone1.buildingIds[index], zone2.buildingIds[index], num, false, num);
                this.SetUserBuilding(userBuilding);
                this.userBuildings.Add(userBuilding);
                bb.RemoveAt(0);
            }
        }
        this.SetLimits(num);
        this.BuildingQueueChanged();
    }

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

    private void SetLimits(double timeNow)
    {
        int limitFuel = this.LimitFuel;
        int limitEventFuel = this.LimitEventFuel;
        this.LimitMoney = this.LimitDetails = this.LimitHangar = this.LimitFuel = this.LimitEventFuel = 0;
        Tanks.UserBuilding userBuilding1 = (Tanks.UserBuilding) null;
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.type == Tanks.BuildingType.HeadQuarters)
                    userBuilding1 = current;
            }
        }
        Tanks.Building byLevel1 = this.GetBuildingByLevel(userBuilding1.GetLevel(), Tanks.BuildingType.HQMoney);
        Tanks.Building byLevel2 = this.GetBuildingByLevel(userBuilding1.GetLevel(), Tanks.BuildingType.HQDetails);
        Tanks.Building byLevel3 = this.GetBuildingByLevel(1, Tanks.BuildingType.HQHangar);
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
                    if (current.GetLevel() > 0 && (current.type == Tanks.BuildingType.HeadQuarters || current.type == Tanks.BuildingType.StorageFuel))
                        this.LimitFuel += current.GetBuilding().storageSize;
                    if (current.GetLevel() > 0 && current.type == Tanks.BuildingType.Hangar)
                        this.LimitHangar += current.GetBuilding().storageSize;
                    if (current.type == Tanks.BuildingType.EventTower)
                        this.LimitEventFuel += current.GetBuilding().storageSize;
                    if (current.GetLevel() > 0 && current.type == Tanks.BuildingType.HeadQuarters)
                    {
                        this.LimitHangar += byLevel3.storageSize;
                        this.LimitMoney += byLevel1.storageSize;
                        this.LimitDetails += byLevel2.storageSize;
                    }
                }
            }
        }
        this.CurrentUser.slots = Math.Max(this.LimitHangar, this.Units.Count<Tanks.HangarUnit>());
        this.Slots = (List<Tanks.HangarSlot>) null;
        this.MoneyChanged();
        this.SetCollectTime(timeNow, limitFuel, limitEventFuel);
    }

    private void SetCollectTime(double timeNow, int oldLimitFuel, int oldLimitEventFuel)
    {
        bool flag = false;
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.reset && current.time <= LocalTimeToServer(timeNow) && (!this.buildingConstructed.Contains(current) && !current.accelerated))
                    this.buildingConstructed.Add(current);
                if (current.reset && current.time <= LocalTimeToServer(timeNow) && (current.type == Tanks.BuildingType.HeadQuarters || current.type == Tanks.BuildingType.Market || (current.type == Tanks.BuildingType.Factory || current.type == Tanks.BuildingType.EventTower)) && current.time >= current.collectTime)
                {
                    if (current.GetBuilding() != null && current.GetOldBuilding() != null)
                    {
                        if (current.GetOldBuilding().productionInSeconds == 0.0)
                            continue;
                        if (current.zone == 1)
                        {
                            if (current.type != Tanks.BuildingType.HeadQuarters && current.type != Tanks.BuildingType.EventTower)
                                current.collectTime = Math.Max(current.collectTime, current.time - current.GetOldBuilding().storageSize * 1000 * current.GetOldBuilding().productionInSeconds);
                            else if (current.type == Tanks.BuildingType.HeadQuarters)
                                current.collectTime = Math.Max(current.collectTime, current.time - oldLimitFuel * 1000 * current.GetOldBuilding().productionInSeconds);
                            else
                                current.collectTime = Math.Max(current.collectTime, current.time - oldLimitEventFuel * 1000 * current.GetOldBuilding().productionInSeconds);
                        }
                        double num1 = current.time - current.collectTime;
                        int num2 = (int) Math.Floor(num1 / (1000.0 * (double) current.GetOldBuilding().productionInSeconds));
                        double num3 = num1 - (double) num2 * 1000.0 * (double) current.GetOldBuilding().productionInSeconds;
                        double num4 = (double) num2 * 1000.0 * (double) current.GetBuilding().productionInSeconds + num3;
                        current.collectTime = (double) current.time - num4;
                    }
                    current.reset = false;
                    if (current.accelerated)
                        current.accelerated = false;
                    flag = true;
                }
            }
        }
        if (!flag)
            return;
        this.MoneyChanged();
    }

    public bool CanBuild(Tanks.Building build, bool newBuilding)
    {
        int num1 = 0;
        int num2 = 0;
        using (List<Tanks.UserBuilding>.Enumerator enumerator = this.userBuildings.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Tanks.UserBuilding current = enumerator.Current;
                if (current.type == build.type && newBuilding)
                    ++num2;
                if (current.type == Tanks.BuildingType.HeadQuarters)
                    num1 = current.GetLevel();
            }
        }
        if (this.BuildingsLimit[(int) build.type] <= num2)
            return false;
        return build.HQLevelReq <= num1;
    }

    public int GetBuildingQueueLimit()
    {
        if (this.CurrentUser.HasFlag(Tanks.Flags.ThirdBuildingQueue))
            return this.BuildingQueue;
        return this.BuildingQueue - 1;
    }

    public void Build(Tanks.UserBuilding building, Tanks.BuildingType typeToBuild, Action<string> onResult = null, bool forGold = false)
    {
        Action<string> callbackWrap = (Action<string>) (messageKey =>
        {
            if (onResult == null)
                return;
            onResult(messageKey);
        });
        if (typeToBuild == Tanks.BuildingType.None || building == null)
            return;
        if (typeToBuild == Tanks.BuildingType.Ground)
        {
            if (this.CurrentUser.gold < this.BuildingRemovePrice || !building.removable)
                return;
        }
        else
        {
            if (this.GetConstructingUserBuildings().Count<Tanks.UserBuilding>() >= this.GetBuildingQueueLimit() && building.GetLevel() > -1)
                return;
            if (building.type != Tanks.BuildingType.Ground)
            {
                if (!this.CanBuild(this.GetBuildingByLevel(building.GetLevel() + 1, typeToBuild), false))
                    return;
            }
            else if (!this.CanBuild(this.GetBuildingByLevel(1, typeToBuild), true))
                return;
        }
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
        }), (Action<JSONObject, string>) ((j, s) =>
        {
            JSONObject j1 = new JSONObject(j.GetField("o").str.Replace("'", "\""));
            this.userActions = this.GetUA(new JSONObject("{\"ua\":" + j1.GetField("a").str.Replace("#", "\"") + "}"));
            if (typeToBuild == Tanks.BuildingType.Ground)
            {
                building.OnUpgradeBuilding(this.GetBuildingByLevel(0, typeToBuild));
                building.OnUpgradeBuilding(this.GetBuildingByLevel(1, typeToBuild));
                building.OnUpgradeBuilding(this.GetBuildingByLevel(2, typeToBuild));
                building.SetLevel();
                this.CurrentUser.gold -= this.BuildingRemovePrice;
                Tanks.Building byLevel = this.GetBuildingByLevel(0, typeToBuild);
                building.time = Convert.ToDouble(s);
                building.time += byLevel == null ? 0.0 : (double) byLevel.buildingTime * 60.0 * 1000.0;
                if (building.type != Tanks.BuildingType.HeadQuarters)
                    building.collectTime = building.time;
            }
            else
            {
                Tanks.Building byLevel;
                if (building.type != Tanks.BuildingType.Ground)
                {
                    byLevel = this.GetBuildingByLevel(building.GetLevel() + 1, typeToBuild);
                    Tanks.Building buildingByLevel = this.GetBuildingByLevel(building.GetLevel(), building.type);
                    building.OnUpgradeBuilding(this.GetBuildingByLevel(building.GetLevel() + 2, typeToBuild));
                    building.SetLevel();
                    building.time = Convert.ToDouble(s);
                    building.time += byLevel == null ? 0.0 : (double) byLevel.buildingTime * 60.0 * 1000.0;
                    if (building.type != Tanks.BuildingType.HeadQuarters)
                    {
                        if (building.zone == 1)
                            building.collectTime = Math.Max(building.collectTime, Convert.ToDouble(s) - buildingByLevel.storageSize * 1000 * buildingByLevel.productionInSeconds);
                    }
                    else
                        building.collectTime = Math.Max(building.collectTime, Convert.ToDouble(s) - this.GetLimitFuel() * 1000 * buildingByLevel.productionInSeconds);
                }
                else
                {
                    building.OnUpgradeBuilding(this.GetBuildingByLevel(0, typeToBuild));
                    building.OnUpgradeBuilding(this.GetBuildingByLevel(1, typeToBuild));
                    building.OnUpgradeBuilding(this.GetBuildingByLevel(2, typeToBuild));
                    building.SetLevel();
                    byLevel = this.GetBuildingByLevel(1, typeToBuild);
                    building.time = Convert.ToDouble(s);
                    building.time += byLevel == null ? 0.0 : (double) byLevel.buildingTime * 60.0 * 1000.0;
                    if (building.type != Tanks.BuildingType.HeadQuarters)
                        building.collectTime = building.time;
                }
                float num = 0.0f;
                for (int index = 0; index < Query.instance.ShopItems.Length; ++index)
                {
                    if (Query.instance.ShopItems[index].name == Query.BUILDING_FOR_GOLD_OFFER_NAME)
                    {
                        num = (float) Query.instance.ShopItems[index].price;
                        break;
                    }
                }
                if (forGold && byLevel.buildingPrice > this.CurrentUser.GetMoney())
                {
                    int amount = (int) ((byLevel.buildingPrice - this.CurrentUser.GetMoney()) * num);
                    this.CurrentUser.gold -= amount;
                    AnaliticsManager.ResResourceInstantBuy(amount, Tanks.BonusType.Money, byLevel.buildingPrice - this.CurrentUser.GetMoney());
                    this.CurrentUser.SpendMoney(this.CurrentUser.GetMoney());
                }
                else
                {
                    this.CurrentUser.SpendMoney(byLevel == null ? 0 : byLevel.buildingPrice);
                }
                if (byLevel != null && byLevel.bLevel > 1)
                    TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.UpgradeBuilding);
                AnaliticsManager.BuildBuilding(building.zone, (int) byLevel.type, byLevel.bLevel, byLevel.buildingPrice);
            }
            building.type = typeToBuild;
            building.reset = true;
            building.accelerated = false;
            this.LimitTriggers.Add(building.time);
            this.MoneyChanged();
            this.BuildingQueueChanged();
            this.ActionsChanged();
            callbackWrap((string) null);
        }), callbackWrap);
    }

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

    public void Collect(Tanks.UserBuilding bd, Action onStart = null, Action<string> onResult = null)
    {
        if (bd.type != Tanks.BuildingType.Factory && bd.type != Tanks.BuildingType.Market || bd.CollectableResourses(0.0)[1] <= 0)
            return;
        Action<string> callbackWrap = (Action<string>) (messageKey =>
        {
            if (onResult == null)
                return;
            onResult(messageKey);
        });
        if (onStart != null)
            onStart();
        this.SendPost("Collect", "{\"n\":" + (object) bd.id + "}", (Action<JSONObject, string>) ((j, s) =>
        {
            double num = Convert.ToDouble(s);
            int[] numArray = bd.CollectableResourses(num);
            switch (bd.type)
            {
                case Tanks.BuildingType.Market:
                    CurrentUser.AddMoney(numArray[1]);
                    bd.SetTime(numArray[1], num, Query.instance.LimitMoney, true);
                    if (numArray[1] >= 400)
                    {
                        TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.Collect400MoneyMarket);
                        break;
                    }
                    break;
                case Tanks.BuildingType.Factory:
                    CurrentUser.AddDetails(numArray[1]);
                    bd.SetTime(numArray[1], num, Query.instance.LimitDetails, true);
                    break;
            }
            AnaliticsManager.ResGatherResources(numArray[1]);
            this.MoneyChanged();
            callbackWrap((string) null);
        }), callbackWrap);
    }

    public void Accelerate(Tanks.UserBuilding building, Action<string> onResult = null)
    {
        Action<string> callbackWrap = (Action<string>) (messageKey =>
        {
            if (onResult == null)
                return;
            onResult(messageKey);
        });
        int num = building.GetAccelerationPrice(0.0);
        if (num > this.CurrentUser.gold)
            return;
        this.SendPost("Accelerate", "{\"n\":" + (object) building.id + ", \"q\":" + (object) num + "}", (Action<JSONObject, string>) ((j, s) =>
        {
            JSONObject j1 = new JSONObject(j.GetField("o").str.Replace("'", "\""));
            this.userActions = this.GetUA(new JSONObject("{\"ua\":" + j1.GetField("a").str.Replace("#", "\"") + "}"));
            this.CurrentUser.gold -= num;
            AnaliticsManager.SpeedUpBuilding(building.zone, (int) building.GetBuilding().type, building.GetLevel(), num);
            double num1 = Convert.ToDouble(s);
            this.LimitTriggers.Remove(building.time);
            building.time = num1;
            building.accelerated = true;
            this.LimitTriggers.Add(num1);
            this.MoneyChanged();
            this.TierChange();
            this.ActionsChanged();
            this.BuildingQueueChanged();
            callbackWrap((string) null);
        }), callbackWrap);
    }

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
        }), (Action<RequestResult, string>) ((requestResult, str) =>
        {
            if (onComplete != null)
                onComplete();
            if (requestResult == null)
                return;
            JSONObject j1 = new JSONObject(requestResult.Data.Replace("'", "\""));
            this.userActions = this.GetUA(new JSONObject("{\"ua\":" + j1.GetField("a").str.Replace("#", "\"") + "}"));
            double num = Convert.ToDouble(str);
            this.LimitTriggers.Remove(building.time);
            building.UseAccelerationTicket(num, minutes);
            building.accelerated = true;
            this.LimitTriggers.Add(building.time);
            this.BuildingQueueChanged();
            this.ActionsChanged();
            ItemService.Instance.ConsumeUserItemById(userItem.id, 1);
            if (minutes < 100000)
                AnaliticsManager.SpeedUpBuildingForItem(building.zone, (int) building.GetBuilding().type, building.GetLevel(), minutes);
            this.TierChange();
            if (onAccelerate != null)
                onAccelerate(requestResult);
        }), onError, (Action<string>) null);
    }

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
        numArray[0] = Math.Min(numArray[0], numArray[1]);
        numArray[2] = Math.Min(numArray[2], numArray[3]);
        numArray[4] = Math.Min(numArray[4], numArray[5]);
        numArray[6] = this.GetTanksInZone(zone).Count<Tanks.HangarUnit>();
        return numArray;
    }

    public void BuyQueue(Action<string> onResult = null)
    {
        Action<string> callbackWrap = (Action<string>) (messageKey =>
        {
            if (onResult == null)
                return;
            onResult(messageKey);
        });
        Tanks.User currentUser = this.CurrentUser;
        if (currentUser.HasFlag(Tanks.Flags.ThirdBuildingQueue))
            return;
        int num = (int) Settings.Get<JSONObject>(Def.QueueGold).n;
        if (currentUser.gold < num)
        {
            string message = string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), (object) this.PreparePriceDataStringParameters(num, 0));
            string actionText = Localization.Get("ACTION");
            if (Query.bnf == null)
                Query.bnf = (Action) (() => MainScreen.instance.ShowGold());
            Action action = Query.bnf;
            Action dontActionCallback = (Action) (() => callbackWrap("ERRINSUFFICIENTRESOURCES"));
            DialogScreen.Show(message, actionText, action, dontActionCallback, Localization.Get("YES"), Localization.Get("NO"), new int?(), (string) null);
        }
        else
        {
            ActionScreen.Show(Localization.Get("LOAD"), string.Empty, string.Empty);
            this.SendPost("BuyQueue", JsonHelper.EmptyParameters, (Action<JSONObject, string>) ((j, s) =>
            {
                this.CurrentUser.gold -= num;
                this.CurrentUser.AddFlag(Tanks.Flags.ThirdBuildingQueue);
                this.MoneyChanged();
                this.BuildingQueueChanged();
                ActionScreen.Hide();
                callbackWrap((string) null);
            }), callbackWrap);
        }
    }

    public List<Tanks.Zone> GetZoneConfig(int id)
    {
        Tanks.Zone zone1 = this.GetZone(id);
        if (zone1 == null)
            return (List<Tanks.Zone>) null;
        return new List<Tanks.Zone>()
        {
            zone1,
            this.GetZone(-id)
        };
    }

    public int ProductionPrice(int points)
    {
        Tanks.Shop shop = (Tanks.Shop) null;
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

    public void LinkAccount(int type, string id, string name)
    {
        if (id == null || !(id != string.Empty))
            return;
        string str1 = "{\"t\":" + type.ToString() + ",\"v\":\"";
        string str2 = type == 1 ? id : PlayerPrefs.GetString("PlayerFBID", string.Empty);
        string str3 = str1 + str2 + "\",\"w\":\"";
        string str4 = type == 2 ? id : PlayerPrefs.GetString("PlayerTWID", string.Empty);
        string postData = str3 + str4 + "\",\"nm\":\"" + EscapeJsonText(name) + "\"}";
        this.SendPost("LinkAccount", postData, (Action<JSONObject, string>) ((j, s) =>
        {
            ActionScreen.Hide();
            Tanks.Heap.selectedUnits = null;
            Tanks.Heap.selectedPowerUps.Clear();
            Tanks.Heap.ClearSavedTankData();
            Tanks.Heap.ClearSavedPowerUpData();
            this.ConvertionsOnDataLoaded();
            SocialManager.Instance.Disappear();
            ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
            Tanks.Heap.LoadStartMenu((Action) null);
        }), new Action<string>(this.ShowError));
    }

    public void AccountLinked(int type, string id, string name, bool login = false, bool autolink = false, Action onComplete = null)
    {
        Debug.Log((object) ("Account linked = " + id + "#" + (object) type));
        if (string.IsNullOrEmpty(id))
            return;
        string postData = "{\"t\":" + type.ToString() + ",\"v\":\"";
        if (type == 1)
            postData = postData + id + "\",\"w\":\"";
        if (type == 2)
            postData = postData + "\",\"w\":\"" + id;
        string str = postData + "\"}";
        Debug.Log((object) str);
        this.SendPost("AccountLinked", str, (Action<JSONObject, string>) ((j, s) =>
        {
            JSONObject jsonObject1 = new JSONObject(j.ToString());
            JSONObject jsonObject2 = new JSONObject(jsonObject1.GetField("o").str.Replace("'", "\""));
            Debug.Log((object) jsonObject1.ToString());
            if (jsonObject2.GetField("r").n == 0.0)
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
                if (jsonObject2.GetField("r").n != 1.0 || autolink)
                    return;
                if (PlayerPrefs.HasKey("FBName2"))
                    PlayerPrefs.DeleteKey("FBName2");
                int[] numArray = JsonHelper.JsonTo<int[]>(jsonObject2.GetField("d").ToString());
                string firstPart = numArray[0] <= 0 ? string.Empty : string.Format(Localization.Get("profileMenu.labelInfoTryToLinkAccount3"), (object) numArray[0]) + " ";
                string empty1 = string.Empty;
                string str1 = numArray[0] <= 0 || numArray[1] <= 0 ? empty1 : Localization.Get("profileMenu.labelInfoTryToLinkAccount5") + " ";
                string str2 = numArray[1] <= 0 ? string.Empty : string.Format(Localization.Get("profileMenu.labelInfoTryToLinkAccount4"), (object) numArray[1]) + " ";
                string empty2 = string.Empty;
                string str3 = numArray[0] + numArray[1] <= 0 ? empty2 : Localization.Get("profileMenu.labelInfoTryToLinkAccount2") + " ";
                string str4 = firstPart + str1 + str2 + str3;
                string str5 = PlayerPrefs.GetString("PlayerName", "Guest") + " " + PlayerPrefs.GetString("PlayerLevel", "1") + " " + Localization.Get("remoteUserProfileMenu.labelClanLevel") + ". ";
                if (PlayerPrefs.GetString("PlayerLevel", "1") != "1")
                {
                    ProfileLinkPopup.Show((Action) (() =>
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
                    }), (Action) (() =>
                    {
                        if (onComplete == null)
                            return;
                        onComplete();
                    }), string.Format(Localization.Get("profileMenu.labelInfoTryToLinkAccount1"), (object) str5, (object) str4), false);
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
        }), (Action<string>) (s =>
        {
            if (login)
                return;
            this.ShowError(s);
        }));
    }

    private void SetEpisodeAvailable()
    {
        foreach (Tanks.Campaign campaign in this.Campaigns)
            campaign.IsAvailable = this.IsCampaignEpisodeAvailable(campaign.campaign, campaign.episode, campaign.difficulty);
    }
}
