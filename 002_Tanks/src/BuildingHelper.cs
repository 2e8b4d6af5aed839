/*
 * Static lookups and queries shared by the building renderers. It maps building types to bonuses
 * and sprite names, formats construction and speed-up times, and checks the user's buildings in a
 * zone. It also keeps a static list of building ids known to be built, which BaseBuildingRenderer
 * updates on each UpdateData. Zone parameters default to -1 and are shifted up by one before
 * querying, so by default zone 0 is queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using Tanks;
using UnityEngine;

public class BuildingHelper {
	public enum BuildingBonus {
		None,
		Money,
		Details,
		Fuel,
		HangarSlots,
		CrewSlots,
		Missions,
		Daily
	}

    public const int HQ_ZONE_ID = 1;
	public const int MAX_QUEUE_LENGTH = 3;

    /// <summary>
    /// Types not listed fall back to None, with a log line.
    /// </summary>
    private static Dictionary<BuildingType, BuildingBonus> bonuses = new Dictionary<BuildingType, BuildingBonus> {
		{BuildingType.None, BuildingBonus.None},
		{BuildingType.HeadQuarters, BuildingBonus.Fuel},
		{BuildingType.Radar, BuildingBonus.Missions},
		{BuildingType.Hangar, BuildingBonus.HangarSlots},
		{BuildingType.Factory, BuildingBonus.Details},
		{BuildingType.Market, BuildingBonus.Money},
		{BuildingType.StorageMoney, BuildingBonus.Money},
		{BuildingType.StorageDetails, BuildingBonus.Details},
		{BuildingType.StorageFuel, BuildingBonus.Fuel},
		{BuildingType.OfficerSchool, BuildingBonus.CrewSlots},
	    {BuildingType.Airfield, BuildingBonus.Daily},
		{BuildingType.Ground, BuildingBonus.None},
		{BuildingType.BlockStation, BuildingBonus.None},
	    {BuildingType.BattleArena, BuildingBonus.None}
	};

    /// <summary>
    /// Bonuses not listed, such as HangarSlots or CrewSlots, make GetResourceImageByBonusType log
    /// and return null.
    /// </summary>
    private static Dictionary<BuildingBonus, string> sprites = new Dictionary<BuildingBonus, string>() {
		{BuildingBonus.None, "none"},
		{BuildingBonus.Fuel, "fuel"},
		{BuildingBonus.Money, "reward_money_01"},
		{BuildingBonus.Details, "production_01"},
		{BuildingBonus.Missions, string.Empty},
	    {BuildingBonus.Daily, "reward_box_01"}
	};

	/// <summary>
	/// Used for the badge icon in BaseBuildingRenderer. Types not listed give null, with a log
	/// line.
	/// </summary>
	private static Dictionary<BuildingType, string> sprites2 = new Dictionary<BuildingType, string>() {
		{BuildingType.None, string.Empty},
		{BuildingType.HeadQuarters, "temp1"},
		{BuildingType.Radar, "temp2"},
		{BuildingType.Hangar, "temp3"},
		{BuildingType.Factory, "production_01"},
		{BuildingType.Market, "reward_money_01"},
		{BuildingType.StorageMoney, "money"},
		{BuildingType.StorageDetails, "production_01"},
		{BuildingType.StorageFuel, "temp4"},
		{BuildingType.OfficerSchool, "temp5"},
	    {BuildingType.Airfield, "reward_box_01"},
		{BuildingType.Ground, string.Empty},
		{BuildingType.BlockStation, string.Empty}
	};

	/// <summary>
	/// AddKnownBuilding keeps the ids unique.
	/// </summary>
	public  static List<int> knownBuiltBuildings = new List<int>();

	public static string GetResourceImageByBonusType(BuildingBonus type) {
		if (sprites.ContainsKey(type)) {
			return sprites[type];
		}

		Debug.Log("<color=magenta>Error: Resource sprite mapping not found!</color>");
		return null;
	}

	public static BuildingBonus GetBuildingBonusByBuildingType(BuildingType type) {
		if (bonuses.ContainsKey(type)) {
			return bonuses[type];
		}

		Debug.Log("<color=magenta>Error: Building resource mapping not found!</color>");
		return BuildingBonus.None;
	}

	public static string GetResourceImageForBuildingRendererByBuildingType(BuildingType type) {
		if (sprites2.ContainsKey(type)) {
			return sprites2[type];
		}

		Debug.Log("<color=magenta>Error: Resource2 sprite mapping not found!</color>");
		return null;
	}

	/// <summary>
	/// The largest nonzero unit picks the format. 93,784,000 ms is 1d 2h 3m 4s, so the days format
	/// gets 1 and 2.
	/// </summary>
	public static string FormatTime(double milliseconds) {
		var time = TimeSpan.FromMilliseconds(milliseconds);

		return time.Days > 0 ? string.Format(Localization.Get("buildingTimeDays"), time.Days, time.Hours) :
			time.Hours > 0 ? string.Format(Localization.Get("buildingTimeHours"), time.Hours, time.Minutes) :
			string.Format(Localization.Get("buildingTimeMinutes"), time.Minutes, time.Seconds);
	}

	/// <summary>
	/// Input is in minutes. 90 gives the hours format with 1 and 30. The minutes format gets whole
	/// minutes only.
	/// </summary>
	public static string FormatTimeSpeedUp(double minutes) {
		var time = TimeSpan.FromMinutes(minutes);

		return time.Days > 0 ? string.Format(Localization.Get("speedUpTimeDays"), time.Days, time.Hours) :
			time.Hours > 0 ? string.Format(Localization.Get("speedUpTimeHours"), time.Hours, time.Minutes) :
			string.Format(Localization.Get("speedUpTimeMinutes"), time.Minutes);
	}

    /// <summary>
    /// Walks down from the given level until a config exists. Level 5 with no config but one at 4
    /// returns level 4's config. Starting at 0, or finding nothing, returns null.
    /// </summary>
    public static Building GetTrueConfig(int level, BuildingType type) {
        Building upLevel = null;
        while (upLevel == null && level != 0) {
            upLevel = Query.instance.GetBuildingByLevel(level, type);
            --level;
        }

        return upLevel;
    }

	public static void AddKnownBuilding(int id) {
		if (!knownBuiltBuildings.Contains(id)) {
			knownBuiltBuildings.Add(id); }
		}

	public static void RemoveKnownBuilding(int id) {
		knownBuiltBuildings.Remove(id); }

	public static void ResetKnownBuildings() {
		// Replaces the list instead of clearing it.
		knownBuiltBuildings = new List<int>(); }

    /// <summary>
    /// The default minLevel of 1 counts only built buildings.
    /// </summary>
    public static bool HasBuildingByType(BuildingType type, int zone = -1, int minLevel = 1) {
        var buildings = Query.instance.GetUserBuildingsByZone(zone + 1);
        return buildings.Any(building => building.type == type && building.GetLevel() >= minLevel);
    }

	public static UserBuilding GetUserBuildingByType(BuildingType type, int zone = -1) {
		var buildings = Query.instance.GetUserBuildingsByZone(zone + 1);

		return buildings.Find(building => building.type == type);
	}

    /// <summary>
    /// level is the target level, so a building one level below it must be under construction.
    /// Level 3 matches a level 2 building being upgraded. -1 matches any level.
    /// </summary>
    public static bool isConstructingBuilding(BuildingType buildingType = BuildingType.Market, int zone = -1, int level = 1) {
        var buildings = Query.instance.GetUserBuildingsByZone(zone + 1);
        return buildings.Any(building => (building.GetLevel() == level - 1 || level == -1) && building.type == buildingType && building.IsUnderConstruction());
    }

	public static bool hasEnoughMoneyToBuild(BuildingType buildingType, int level = 1) {
		var building = Query.instance.GetBuildingByLevel(level, buildingType);

		// Compares the user's money with the price of the config at that level.
		return Query.instance.CurrentUser.GetMoney() >= building.buildingPrice;
	}

	public static bool HasAnyManuallyBuiltBuilding() {
		var excludedBuildingTypes = new List<BuildingType>() {
		    BuildingType.None,
            BuildingType.HeadQuarters,
            BuildingType.HQMoney,
            BuildingType.HQDetails,
            BuildingType.DeprecatedHQResearch,
            BuildingType.HQCrews,
            BuildingType.HQHangar
		};

        // Queries zone 0 directly, leaving out None and the HQ family of types.
        var buildings = Query.instance.GetUserBuildingsByZone(0);
        return buildings.Any(
            building => building.GetLevel() > 0 && !excludedBuildingTypes.Contains(building.type));
	}

	public static bool HasRadar() {
		var buildings = Query.instance.GetUserBuildingsByZone(0);

		foreach (var building in buildings) {
    		if (building.type == BuildingType.Radar && building.GetLevel() > 0) {
				return true;
			}
		}

		return false;
	}

	public static int GetRadarMissionsCount() {
		var buildings = Query.instance.GetUserBuildingsByZone(0);

		foreach (var building in buildings) {
			if (building.type == BuildingType.Radar && building.GetLevel() > 0) {
			    // Missions are the radar level plus one, so level 2 gives 3. Without a built radar
			    // the count is 0.
			    return building.GetLevel() + 1;
			}
		}

		return 0;
	}

	public static bool HasOfficerSchool() {
		var buildings = Query.instance.GetUserBuildingsByZone(0);

		foreach (var building in buildings) {
			if (building.type == BuildingType.OfficerSchool && building.GetLevel() > 0) {
				return true;
			}
		}

		return false;
	}
}
