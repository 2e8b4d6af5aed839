/*
 * One level of a building type as the server's static settings describe it: what the level costs
 * and needs, how long it takes to build (and the gold that finishes it at once), how much it stores
 * and how fast it produces.
 * productionInSeconds is the time one unit of the building's resource takes, so a full storage
 * takes storageSize * productionInSeconds seconds (UserBuilding counts collected units that way).
 */
using System;

namespace Tanks
{
    public class Building
    {
        public int id;
        public BuildingType type;
        public int bLevel;
        public int HQLevelReq;
        public int buildingPrice;
        // Minutes.
        public double buildingTime;
        // Gold that finishes building this level at once; spread over the building time.
        public int accelerationPrice;
        public int storageSize;
        public double productionInSeconds;

        public Building()
        {
        }

        public Building(int id, int type, int bLevel, int HQLevelReq, int buildingPrice, double buildingTime, int accelerationPrice, int storageSize, double productionInSeconds)
        {
            this.id = id;
            this.type = (BuildingType)type;
            this.bLevel = bLevel;
            this.HQLevelReq = HQLevelReq;
            this.buildingPrice = buildingPrice;
            this.buildingTime = buildingTime;
            this.accelerationPrice = accelerationPrice;
            this.storageSize = storageSize;
            this.productionInSeconds = productionInSeconds;
        }

        /// <summary>
        /// Whole units produced in an hour; 0 for a building that produces nothing.
        /// </summary>
        public int GetProductionRatePerHour()
        {
            if (productionInSeconds <= 0)
            {
                return 0;
            }
            return (int)Math.Floor(3600.0 / productionInSeconds);
        }
    }
}
