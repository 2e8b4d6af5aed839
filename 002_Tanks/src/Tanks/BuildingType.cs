/*
 * Kinds of base buildings. UserBuilding and the zone settings hold them as server numbers.
 */
namespace Tanks
{
    public enum BuildingType
    {
        None = 0,
        HeadQuarters = 1,
        Hangar = 2,
        Factory = 3,
        Market = 4,
        StorageMoney = 5,
        StorageDetails = 6,
        StorageFuel = 7,
        OfficerSchool = 8,
        Radar = 9,
        Airfield = 10,
        BattleArena = 11,
        BlockStation = 12,
        HQMoney = 13,
        HQDetails = 14,
        HQHangar = 15,
        HQCrews = 16,
        DeprecatedHQResearch = 17,
        EventTower = 18,
        Ground = 19,
        Name = 20
    }
}
