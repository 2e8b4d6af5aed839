/*
 * Tracks one placed building's upgrades and timed production, using server timestamps in
 * milliseconds. Three Building references form a window of previous, current and next level. While
 * time, the construction end, lies in the future, the getters shift that window back one step and
 * GetLevel reports one lower. Produced units are the whole production periods elapsed since
 * collectTime, so resources are granted or removed by moving collectTime backward or forward.
 * Methods that change levels, times or fuel call Changed, which raises onChange;
 * CollectableResourses clamps collectTime without it.
 */
using System;

namespace Tanks
{
    public class UserBuilding
    {
        private static readonly int REFRESH_INTERVAL = 60 * 3;

        public int id;
        public int zone;
        public BuildingType type;
        /// <summary>
        /// Server timestamp in ms at which construction ends; IsUnderConstruction compares it with
        /// now.
        /// </summary>
        public double time;
        public event System.Action onChange;
        private int level;
        private Building oldbuilding;
        private Building building;
        private Building buildingNextLevel;
        public bool removable;
        /// <summary>
        /// Server timestamp in ms from which production is counted; moving it earlier grants units
        /// and moving it later removes them.
        /// </summary>
        public double collectTime;
        public bool reset;
        public bool accelerated;
        /// <summary>
        /// accPrice caches the acceleration price and deltaTime holds the server time of its last
        /// recompute; OnUpgradeBuilding resets both to zero.
        /// </summary>
        private double accPrice;
        private double deltaTime;

        public UserBuilding(int id, int zone, int type, int level, double time, bool removable, double collectTime)
        {
            this.id = id;
            this.zone = zone;
            this.type = (BuildingType)type;
            this.level = level;
            this.time = time;
            this.removable = removable;
            this.collectTime = collectTime;
        }

        // получает старое здание
        public Building GetOldBuilding()
        {
            // During construction the previous level has already moved into the current slot, so
            // there is no older building and null is returned.
            if (IsUnderConstruction())
            {
                return null;
            }
            return this.oldbuilding;
        }

        // получает здание текущего уровня
        public Building GetBuilding()
        {
            // During construction, building holds the level being built, so the level still
            // working is oldbuilding.
            if (IsUnderConstruction())
            {
                return this.oldbuilding;
            }
            return this.building;
        }

        // получает здание следующего уровня
        public Building GetBuildingNextLevel()
        {
            if (IsUnderConstruction())
            {
                return this.building;
            }

            return this.buildingNextLevel;
        }

        // когда игрок начинает прокачку
        public void OnUpgradeBuilding( Building b)
        {
            // Shifts the window up one level, with b becoming the new next. Zeroing the price
            // cache makes GetAccelerationPrice recompute for the new build.
            this.oldbuilding = this.building;
            this.building = this.buildingNextLevel;
            this.buildingNextLevel = b;
            this.accPrice = 0;
            this.deltaTime = 0;
            this.Changed();
        }

        /// <summary>
        /// Reverse of OnUpgradeBuilding, with b becoming the new old level; the price cache is left
        /// as it is.
        /// </summary>
        public void OnDegradeBuilding(Building b)
        {
            this.buildingNextLevel = this.building;
            this.building = this.oldbuilding;
            this.oldbuilding = b;
            this.Changed();
        }
        
        /// <summary>
        /// building must be set, since its bLevel is read directly.
        /// </summary>
        public void SetLevel()
        {
            this.level = building.bLevel;
            this.Changed();
        }

        /// <summary>
        /// level is copied from building, which during construction is the level being built. For
        /// example, a stored 4 during an upgrade reports 3.
        /// </summary>
        public int GetLevel()
        {
            if (IsUnderConstruction())
            {
                return this.level - 1;
            }

            return this.level;
        }

        /// <summary>
        /// Slot [0] holds the units produced and slot [1] how many of them fit under the player's
        /// caps. A serverTimeStamp of 0 means now in server time. For Factory and Market,
        /// collectTime is first pulled forward so at most storageSize periods count: storageSize 10
        /// at 60 s per unit keeps it within 600000 ms of now. Types not listed return zeros.
        /// </summary>
        public int[] CollectableResourses(double serverTimeStamp = 0)
        {
            double serverTime = (serverTimeStamp != 0) ? serverTimeStamp : Query.LocalTimeToServer(Query.GetTimeNow());
            int[] res = new int[2];
            
            switch (type)
            {
                case BuildingType.Factory:
                    this.collectTime = Math.Max(serverTime - GetBuilding().storageSize*GetBuilding().productionInSeconds*1000, this.collectTime);
                    res[0] = ResoursesCount();

                    // Takes only what fits below the details cap, never below zero. Example: 8
                    // produced, a cap of 100 and 95 held gives 5.
                    res[1] = Math.Min(res[0], Math.Max(0, Query.instance.LimitDetails - Query.instance.CurrentUser.GetDetails()));
                    break;
                case BuildingType.Market:
                    this.collectTime = Math.Max(serverTime - GetBuilding().storageSize * GetBuilding().productionInSeconds * 1000, this.collectTime);
                    res[0] = ResoursesCount();
                    
                    res[1] = Math.Min(res[0], Math.Max(0, Query.instance.LimitMoney - Query.instance.CurrentUser.GetMoney()));
                    break;
                case BuildingType.HeadQuarters:
                    int hqFuel = ResoursesCount();
                    res[1] = Math.Min(hqFuel, Query.instance.GetLimitFuel());
                    res[0] = res[1];

                    
                    break;
                case BuildingType.EventTower:
                    int eventFuel = ResoursesCount();
                    res[1] = Math.Min(eventFuel, Query.instance.LimitEventFuel);
                    res[0] = res[1];
                    break;
            }

            return res;
        }

        /// <summary>
        /// Moves collectTime forward by collected periods, after an optional clamp that leaves at
        /// most max periods pending; a negative collected moves it back and grants units. The step
        /// is skipped only when all three hold: the VIP value at index 7 is above 700, the building
        /// is HQ, and collected is positive. Example: 60 s per unit with collected 2 adds 120000
        /// ms.
        /// </summary>
        public void SetTime(int collected, double timeNow, int max, bool limit = true)
        {
            if (building == null)
                return;

            if(limit)
                this.collectTime = Math.Max(timeNow - max * GetBuilding().productionInSeconds * 1000, this.collectTime);

            double elapsedResourseTime = 1000 * GetBuilding().productionInSeconds * collected;

            if (Query.instance.CurrentUser.GetVIPData()[7] <= 700
                || GetBuilding().type != BuildingType.HeadQuarters
                || collected <= 0)
            {
                this.collectTime += elapsedResourseTime;
            }

            this.Changed();
        }

        private void SetTime(double timeToSet, double serverTime)
        {
            this.collectTime = serverTime - timeToSet;
            this.Changed();
        }

        // нужно для отображения таймера до получения новой бочки при VIP 7
        public int SecondsLeftToNextFuelBarrel()
        {
            // Only HQ and EventTower count down. Below the GetLimitFuel limit, the result is the
            // seconds left in the current period: 60 s per barrel and 150000 ms elapsed gives 2
            // barrels and 30 s into the third, so 30. At the limit, with no building or with a
            // zero rate, it returns 0.
            switch (type)
            {
                case BuildingType.HeadQuarters:
                case BuildingType.EventTower:
                    double timeNow = Query.GetTimeNow();
                    double timePassed = timeNow - Query.ServerTimeToLocal(this.collectTime);
                   
                    Building currBuilding = !IsUnderConstruction() ? building : oldbuilding;
                    
                    if (currBuilding != null)
                    {
                        if (currBuilding.productionInSeconds == 0)
                            return 0;
                        
                        int bidonsAvaliable = (int)Math.Floor(timePassed / (1000 * currBuilding.productionInSeconds));
                        if (bidonsAvaliable < Query.instance.GetLimitFuel())
                        {
                            return Math.Max(0, (int)currBuilding.productionInSeconds - (int)Math.Floor((timePassed - (bidonsAvaliable * currBuilding.productionInSeconds * 1000)) / 1000));
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// For HQ only, adds up to the FuelPerLvl setting without passing the limit by giving
        /// SetTime a negative count. Example: limit 10, 7 held and a setting of 5 give -3; with 2
        /// held they give -5. A full tank returns early.
        /// </summary>
        public void SetFuelForLvl(double serverTime)
        {
            if (type != BuildingType.HeadQuarters)
                return;

            int fuelPerLvl = (int)Settings.Get<JSONObject>(Def.FuelPerLvl).n;
            int limit = Query.instance.GetLimitFuel();
            int currValue = CollectableResourses()[0];

            if (currValue == limit)
                return;

            // если не хватает, компенсируем недостачу
            fuelPerLvl = ((limit - currValue) < fuelPerLvl) ? -(limit - currValue) : -fuelPerLvl;

            SetTime(fuelPerLvl, serverTime, limit, true);
        }

        /// <summary>
        /// Places collectTime percent of a full tank before serverTime. Example: limit 10 at 60 s
        /// per unit with percent 1 gives 600000 ms, a full tank.
        /// </summary>
        public void SetFuel(double serverTime, float percent = 1.0f)
        {
            switch (type)
            {
                case BuildingType.HeadQuarters:
                    double hqFuelTime = Query.instance.GetLimitFuel() * GetBuilding().productionInSeconds * percent * 1000;
                    SetTime(hqFuelTime, serverTime);
                    Changed();
                    break;
                case BuildingType.EventTower:
                    double eventFuelTime = Query.instance.LimitEventFuel * GetBuilding().productionInSeconds * percent * 1000;
                    SetTime(eventFuelTime, serverTime);
                    Changed();
                    break;
            }
        }

        /// <summary>
        /// Moves collectTime back by the rounded-up share of a full tank's time. The default 0.334
        /// with limit 10 at 60 s per unit is about 200400 ms, which yields 3 or 4 more whole units
        /// depending on the period already running.
        /// </summary>
        public void AddFuel(double serverTime, float percent = 0.334f)
        {
            switch (type)
            {
                case BuildingType.HeadQuarters:
                    double hqFuelTime = Math.Ceiling(Query.instance.GetLimitFuel() * GetBuilding().productionInSeconds * percent * 1000);
                    collectTime -= hqFuelTime;
                    Changed();
                    break;
                case BuildingType.EventTower:
                    double eventFuelTime = Math.Ceiling(Query.instance.LimitEventFuel * GetBuilding().productionInSeconds * percent * 1000);
                    collectTime -= eventFuelTime;
                    Changed();
                    break;
            }
        }

        /// <summary>
        /// Counts whole periods since collectTime and never goes negative. A nonzero
        /// serverTimeStamp is used as is; otherwise local now is compared with collectTime
        /// converted to local time. During construction the previous level's rate applies.
        /// </summary>
        public int ResoursesCount(double serverTimeStamp = 0)
        {
            double timeNow = (serverTimeStamp != 0) ? serverTimeStamp - this.collectTime: Query.GetTimeNow() - Query.ServerTimeToLocal(this.collectTime);

            Building currBuilding = !IsUnderConstruction() ? building : oldbuilding;
            if (currBuilding != null)
            {
                if (currBuilding.productionInSeconds == 0)
                    return 0;
                int bidonsAvaliable = (int) Math.Floor(timeNow/(1000*currBuilding.productionInSeconds));
                return Math.Max(bidonsAvaliable, 0);
            }
            return 0;
        }
        
        public bool IsUnderConstruction()
        {
            double timeToGo = Query.GetTimeNow() - Query.ServerTimeToLocal(this.time);
            if (timeToGo<0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Rounds up to whole seconds, so 1500 ms remaining gives 2.
        /// </summary>
        public double SecondsLeftToNextLevel()
        {
            double timeToGo = Query.GetTimeNow() - Query.ServerTimeToLocal(this.time);
            if (timeToGo < 0)
            {
                return Math.Ceiling(-timeToGo/1000);
            }
            else
                return 0;
        }

        public int GetProductionRatePerHour()
        {
            Building currBuilding = GetBuilding();
            if (currBuilding != null)
            {
                return currBuilding.GetProductionRatePerHour();
            }
            return 0;
        }
        
        /// <summary>
        /// Acts only during construction. With minutes, the end moves earlier by that many minutes
        /// but not before timeServer; without them the build ends at timeServer.
        /// </summary>
        public void UseAccelerationTicket(double timeServer, int minutes = 0)
        {
            if (!IsUnderConstruction())
                return;

            this.time = minutes != 0 ? Math.Max(this.time - minutes*60d*1000, timeServer) : timeServer;

            Changed();
        }

        /// <summary>
        /// Returns 0 once the end has passed. Otherwise it returns the next level's
        /// accelerationPrice scaled by the share of buildingTime (in minutes) still left, rounded
        /// up: price 100, a 60 min build and 15 min left gives 25. The value is recomputed when
        /// more than REFRESH_INTERVAL (180 s) has passed since deltaTime. After a reset deltaTime
        /// is 0, so the first call recomputes.
        /// </summary>
        public int GetAccelerationPrice(double serverTimeStamp = 0)
        {
            double serverTime = (serverTimeStamp != 0) ? serverTimeStamp : Query.LocalTimeToServer(Query.GetTimeNow());

            if (this.time <= serverTime)
            {
                return 0;
            }

            if(this.accPrice == 0)
                this.accPrice = (int)Math.Ceiling(GetBuildingNextLevel().accelerationPrice * (this.time - serverTime) / (GetBuildingNextLevel().buildingTime * 60000));

            if (serverTime - this.time >= 0)
            {
                return GetBuildingNextLevel().accelerationPrice;
            }
            else
            {
                //Было в бою - нельзя было получить информацию с сервера, поэтому нужно высчитать сколько осталось до конца
                if ((serverTime - this.deltaTime) / 1000 > REFRESH_INTERVAL)
                {
                    this.deltaTime = serverTime;
                    this.accPrice = (int)Math.Ceiling(GetBuildingNextLevel().accelerationPrice * (this.time - serverTime) / (GetBuildingNextLevel().buildingTime * 60000));
                }

                return (int)this.accPrice;
            }
        }

        public void Changed()
        {
            if (this.onChange != null)
            {
                this.onChange();
            }
        }
    }
}
