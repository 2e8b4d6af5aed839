/*
 * Defines the event map's settings and state types and the handlers that carry out encounter
 * actions. The map and encounter settings build their lookup dictionaries on the first query,
 * keyed by cell index or by encounter id. An EncounterAction creates its handlers by reflection
 * from configured type names and argument strings, then caches them, and each handler parses its
 * arguments once in its constructor. When run, a handler changes the user, the squad or the
 * mission event and records its outcome in a shared dictionary keyed by its own type, so each
 * handler type can add only one entry per dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tanks;

using Event = Tanks.Event;

public class UnitState
{
	public int cellIndex;

	public bool isBot;

	public int unitId;

	public int defaultUnitId;

	public int hp;
}
public class EncounterSettings
{
    public List<int> encounterMissions;

    public List<Encounter> encounters;

    private Dictionary<int, Encounter> encountersMap;

    /// <summary>
    /// The map is filled on the first call and kept, so encounters added to the list later are
    /// never found. A duplicate id makes Dictionary.Add throw during that first build.
    /// </summary>
    public bool GetEncounterSettings(int index, out Encounter result)
    {
        if (encountersMap == null)
        {
            encountersMap = new Dictionary<int, Encounter>();

            foreach (Encounter item in encounters)
            {
                encountersMap.Add(item.id, item);
            }
        }

        return encountersMap.TryGetValue(index, out result);
    }
}
public class EventSettings
{
	public List<EventReward> rewards = new List<EventReward>();

	public int[] resourceRewards;
    public int[] fightBonusReputation;


    public int resetAfterDays;

	public int mapIndex;
}
public class EventReward
{
	public int points;

	public List<Bonus> rewards;
}
public class EventMapSettings
{
	public int mapParts;

	public int mapPartsPerX;

	public int cellsPerX;

	public int cellsPerY;


    // стоимость проезда через пустую клетку
    public int fuelCost;

	public int dangerZoneY;

	public Vector3 startPosition;

	public List<Cell> cells;

	public Dictionary<int, Cell> cellsMap;

	/// <summary>
	/// The index is row-major: y * cellsPerX + x. With cellsPerX = 10, the cell at x = 3, y = 2
	/// gets key 23. The map is built once, so later edits to cells are not seen. Two cells with the
	/// same key make Add throw.
	/// </summary>
	public bool GetCellSettings(int index, out Cell result)
	{
		if (cellsMap == null)
		{
			cellsMap = new Dictionary<int, Cell>();
			foreach (Cell cell in cells)
			{
				cellsMap.Add(cell.y * cellsPerX + cell.x, cell);
			}
		}
		return cellsMap.TryGetValue(index, out result);
	}
}
public class Cell
{
	[Serializable]
	public enum Type
	{
		None,
		Fight,
		Target,
		Encounter,
		EncounterBlocking,
		Resources,
		Bonus
	}

	[Serializable]
	public enum StateType
	{
		None,
		Closed,
		AvailableForOpen,
		Open,
		Blocked // открыта, но недоступна для проезда
    }

    [Serializable]
    public enum BonusType
    {
        None,   // нет
        ScoutingBonus,  // разведка клеток
        ScoutingEnemy,  // разведка типа клеток - моба (Fight, Encounter, EncounterBlocking)
        AllyPower,      // +stats для отряда игрока
        Artillery,      // снижение stats мобов
        RepairAll,      // восстановления здоровья отряда игрока
        Restore,        // возвращения убитого юнита в отряд (кроме тех что выбрал пользователь)
        FreeGold,       // закрыть бесплатно закрытую клетку
        Gift            // дает бонусное здание или юнита
    }

    public int x;

	public int y;

	public Type type;

	public StateType state;

    public BonusType bonusType;

    public int tierRange;

	public bool isObjectVisible;

	public int encounterId;

	/// <summary>
	/// Maps the sign of tierRange to a difficulty: 0 gives Vet, a negative value gives Nui and a
	/// positive value gives Old.
	/// </summary>
	public Tanks.ServerDifficulty GetDifficulty()
	{
		if (tierRange == 0)
			return Tanks.ServerDifficulty.Vet;

		return tierRange < 0 ? Tanks.ServerDifficulty.Nui : Tanks.ServerDifficulty.Old;
	}
}
public class Encounter
{
	public int id;

	public string imageKey;

	public string objectiveKey;

	public List<EncounterAction> actions;
}
public class EncounterAction
{
	public class HandlerParameters
	{
		public string name;

		public string args;
	}

	public string actionKey;

	/// <summary>
	/// The id of the encounter that follows this action.
	/// </summary>
	public int nextEncounterId;

	public List<HandlerParameters> actionHandlers;

	private List<IEncounterHandler> actionHandlerCache;

	/// <summary>
	/// Each name must resolve through Type.GetType to a class with a public constructor that takes
	/// one string, which receives args. The instances are created once and reused on every later
	/// call, so any state a handler keeps lasts between uses.
	/// </summary>
	public List<IEncounterHandler> ListActionHandlers()
	{
		if (actionHandlerCache != null)
		{
			return actionHandlerCache;
		}
		actionHandlerCache = new List<IEncounterHandler>();
		foreach (HandlerParameters actionHandler in actionHandlers)
		{
			// If the name does not resolve, Type.GetType returns null and Activator.CreateInstance
			// throws.
			actionHandlerCache.Add((IEncounterHandler)Activator.CreateInstance(Type.GetType(actionHandler.name), new object[1]
			{
				actionHandler.args
			}));
		}
		return actionHandlerCache;
	}
}
public class UserEventMapState
{
	public int id;

	public int userId;

	public int eventId;

	public int state;

	public int bonus;

	public int index;
}
public class EventMapTileData
{
	public readonly List<int> crossIndices = new List<int>();

	public readonly List<int> aroundIndices = new List<int>();

	public int index;
}
public class OpenCellRequestResult
{
	public ItemUseRequestResult itemUseRequestResult;
}
public class EncounterActionRequestResult
{
	public Dictionary<int, string> data;
}
public class AddBonusEncounterHandler : AbstractEncounterHandler<DataHolder<Cell.BonusType, int>>
{
    public AddBonusEncounterHandler(string parametrs)
    {
        data = ParseParameters(parametrs);
    }


    /// <summary>
    /// The result entry is keyed by this handler's type, so running it twice into the same
    /// dictionary throws.
    /// </summary>
    public override void Do(Tanks.User user, EventParameters eventParameters, Dictionary<int, string> responseBuffer, Dictionary<System.Type, object> handlersResult)
	{
        eventParameters.userMissionEvent.AddBonus(data.Value1, data.Value2);
        handlersResult.Add(GetType(), data);
    }

    /// <summary>
    /// Expects "BonusType, amount", for example "ScoutingBonus, 2". Enum.Parse throws on an unknown
    /// name, and a missing second part throws an index error.
    /// </summary>
    private DataHolder<Cell.BonusType, int> ParseParameters(string parametrs)
    {
        string[] parts = parametrs.Split(new char[] { ',' });
        Cell.BonusType bonusType = (Cell.BonusType)Enum.Parse(typeof(Cell.BonusType), parts[0].Trim());

        int value = Int32.Parse(parts[1].Trim());

        return new DataHolder<Cell.BonusType, int>(bonusType, value);
    }
}

public class DamageRandomSquadEncounterHandler : AbstractEncounterHandler<int>
{
    public DamageRandomSquadEncounterHandler(string parametrs)
    {
        data = ParseParameters(parametrs);
    }


    /// <summary>
    /// Returns without adding a result entry when the squad is empty. Otherwise it adds the damaged
    /// unit, or null when every unit is a bot or already has no hp.
    /// </summary>
    public override void Do(Tanks.User user, EventParameters eventParameters, Dictionary<int, string> responseBuffer, Dictionary<System.Type, object> handlersResult)
    {
        if (eventParameters.userMissionEvent.squadData == null || eventParameters.userMissionEvent.squadData.Count <= 0)
        {
            return;
        }

        // чтобы сделать рандо, создаем список юнитов, перемешиваем
        // проходим по списку и первый неботский присоединяем к параметрам

        List<UnitState> units = new List<UnitState>(eventParameters.userMissionEvent.squadData);

        units.Shuffle(new System.Random());

        UnitState damagedUnit = null;

        foreach (UnitState unit in units)
        {
            if (unit.isBot || unit.hp <= 0)
            {
                continue;
            }

            // Removes data percent of the current hp, cut down to an int. With hp 250 and data 20
            // this gives 250 - 2.5 * 20 = 200. With hp 7 and data 50 it gives 3.5, which becomes
            // 3.
            unit.hp = (int) (unit.hp - (unit.hp/100.0f) * data);

            damagedUnit = unit;

            break;
        }

        handlersResult.Add(GetType(), damagedUnit);
    }

    private int ParseParameters(string parametrs)
    {
        return Int32.Parse(parametrs.Trim());
    }
}

public class HealRandomSquadEncounterHandler : AbstractEncounterHandler<object>
{
    public HealRandomSquadEncounterHandler(string parametrs)
    {
    }


    /// <summary>
    /// Uses the same selection as the damage handler but ignores its argument string. It sets one
    /// living, non-bot unit to the maxHP of its current config, and units at 0 hp are never picked.
    /// </summary>
    public override void Do(Tanks.User user, EventParameters eventParameters, Dictionary<int, string> responseBuffer, Dictionary<System.Type, object> handlersResult)
    {
        if (eventParameters.userMissionEvent.squadData == null || eventParameters.userMissionEvent.squadData.Count <= 0)
        {
            return;
        }

        // чтобы сделать рандо, создаем список юнитов, перемешиваем
        // проходим по списку и первый неботский присоединяем к параметрам

        List<UnitState> units = new List<UnitState>(eventParameters.userMissionEvent.squadData);

        units.Shuffle(new System.Random());

        UnitState damagedUnit = null;

        foreach (UnitState unit in units)
        {
            if (unit.isBot || unit.hp <= 0)
            {
                continue;
            }
            
            DefaultUnit config = EvolveService.Instance.GetCurrentConfig(unit.defaultUnitId);
            unit.hp = config.maxHP;

            damagedUnit = unit;

            break;
        }

        handlersResult.Add(GetType(), damagedUnit);
    }
}

/// <summary>
/// The arguments are six signed ints in a fixed order: fuel, reputation, gold, metal, item id and
/// item amount. A positive value grants, a negative value takes away, and zero skips. For example,
/// "-5, 10, 0, 0, 42, -1" spends 5 fuel, adds 10 reputation and uses one item 42.
/// </summary>
public class ResourcesEncounterHandler : AbstractEncounterHandler<List<int>>
{
    public ResourcesEncounterHandler(string parametrs)
    {
        data = ParseParameters(parametrs);
    }


    public override void Do(Tanks.User user, EventParameters eventParameters, Dictionary<int, string> responseBuffer, Dictionary<System.Type, object> handlersResult)
    {
        int res = data[0];

        if (res > 0)
        {
            Query.instance.userBuildings.Find(ub => ub.type == Tanks.BuildingType.EventTower).SetFuel(Convert.ToDouble(eventParameters.timeNow), 1);
        }
        else if (res < 0)
        {
            RadarService.Instance.SpendFuel(Tanks.BuildingType.EventTower, Math.Abs(res), eventParameters.timeNow);
        }
        
        res = data[1];
        if (res > 0)
        {
            user.eventReputation += res;
        }
        else if (res < 0)
        {
            // Reputation is clamped at zero, so spending 15 from 10 leaves 0.
            user.eventReputation = Math.Max(user.eventReputation - Math.Abs(res), 0);
        }

        res = data[2];
        if (res > 0)
        {
            user.AddMoney(res);
        }
        else if (res < 0)
        {
            user.SpendMoney(Math.Abs(res));
        }

        res = data[3];
        if (res > 0)
        {
            user.AddDetails(res);
        }
        else if (res < 0)
        {
            user.SpendDetails(Math.Abs(res));
        }

        int itemId = data[4];
        int itemAmount = data[5];
        if (itemAmount > 0)
        {
            // The second argument is an integer parsed from the text in responseBuffer. Trim and
            // Int32.Parse throw if that text is not a number.
            ItemService.Instance.AddItem(user.id, Int32.Parse(GeResponseData(responseBuffer).Trim()), itemId, itemAmount);
        }
        else if (itemAmount < 0)
        {
            ItemService.Instance.UseItemByItemId(user, itemId, Math.Abs(itemAmount));
        }
    }


    /// <summary>
    /// Checks only the negative amounts against the current balances, using the same slot order as
    /// Do. Grants never block the action.
    /// </summary>
    public override bool CanUse(Tanks.User user)
    {
        int res = data[0];
        if (res < 0 && Query.instance.GetFuel(Tanks.BuildingType.EventTower) < Math.Abs(res))
        {
            return false;
        }

        res = data[1];
        if (res < 0 && user.eventReputation < Math.Abs(res))
        {
            return false;
        }

        res = data[2];
        if (res < 0 && user.GetMoney() < Math.Abs(res))
        {
            return false;
        }

        res = data[3];
        if (res < 0 && user.GetDetails() < Math.Abs(res))
        {
            return false;
        }

        int itemId = data[4];
        int itemAmount = data[5];
        UserItem userItem = ItemService.Instance.GetUserItemByItemId(itemId);
        // The item check fails when the user does not own the item or has too few of it.
        if (itemAmount < 0 && (userItem == null || userItem.amount < Math.Abs(itemAmount)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Emits the raw signed amounts, one Bonus per slot. The item entry carries the amount in the
    /// third argument and the item id in the last.
    /// </summary>
    public override List<Bonus> GetRequirements()
    {
        List<Bonus> requirements = new List<Bonus>();

        requirements.Add(new Bonus(0, (int) Event.EventFuelResource, data[0], false, 0));
        requirements.Add(new Bonus(0, (int) Event.EventReputationResource, data[1], false, 0));
        requirements.Add(new Bonus(0, (int) Resource.Gold, data[2], false, 0));
        requirements.Add(new Bonus(0, (int) Resource.Metal, data[3], false, 0));
        requirements.Add(new Bonus(0, (int) Resource.ItemByItemID, data[5], false, data[4]));

        return requirements;
    }

    /// <summary>
    /// Parses every comma-separated part with Int32.Parse. Fewer than six values make Do, CanUse
    /// and GetRequirements throw an index error.
    /// </summary>
    private List<int> ParseParameters(string parametrs)
    {
        string[] parts = parametrs.Split(new char[] { ',' });

        List<int> result = new List<int>();

        foreach (string part in parts)
        {
            result.Add(Int32.Parse(part.Trim()));
        }

        return result;
    }
}

// реакция на бонус при разведке попутно с атакой на моба 
public class ScoutEnemyBonusEncounterHandler : AbstractEncounterHandler<object>
{
	public ScoutEnemyBonusEncounterHandler(string parametrs)
	{
	}

	public override void Do(Tanks.User user, EventParameters eventParameters, Dictionary<int, string> responseBuffer, Dictionary<System.Type, object> handlersResult)
	{
	    var scouted = new HashSet<int>();

		EventService.Instance.ProcessScoutBonus(
            Cell.BonusType.ScoutingEnemy, 
            eventParameters,
            new List<Cell.Type>() {
                Cell.Type.Fight,
                Cell.Type.Encounter,
                Cell.Type.EncounterBlocking
            },
            scouted
		);
		
        // Records the source cell, the bonus type and the set of cell indices that
        // ProcessScoutBonus put into scouted.
        handlersResult.Add(GetType(), new DataHolder<int, Cell.BonusType, HashSet<int>>(eventParameters.cellIndex, Cell.BonusType.ScoutingEnemy, scouted));
	}
}

public class StartBattleEncounterHandler : AbstractEncounterHandler<List<int>>
{
    public StartBattleEncounterHandler(string parametrs)
    {
        data = ParseParameters(parametrs);
    }


    /// <summary>
    /// Shuffles the cached mission id list in place and picks its first id, so the new order stays
    /// with this handler instance for later calls. The result entry is added at once, before the
    /// map has loaded. The mission itself starts only in the completion callback.
    /// </summary>
    public override void Do(Tanks.User user, EventParameters eventParameters, Dictionary<int, string> responseBuffer, Dictionary<System.Type, object> handlersResult)
    {
        data.Shuffle(new System.Random());
        
        NewMission mission = eventParameters.userMissionEvent.encounterMissions.Find(m => m.id == data[0]);

        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);

        DLCManager.instance.LoadForMap(mission.map, 
            ActionScreen.ShowDownload(), 
            () => {
                ActionScreen.Hide();
                // The difficulty tier comes from the cell index and the user's tier in the mission
                // event.
                MainScreen.instance.PlayEventMission(
                    eventParameters.userMissionEvent,
                    mission,
                    eventParameters.cellIndex,
                    EventService.Instance.CalculateDifficultyTier(eventParameters.cellIndex, eventParameters.userMissionEvent.userTier));
            })
        ;
        
        handlersResult.Add(GetType(), mission);
    }


    /// <summary>
    /// Returning false marks a battle action as not unblockable.
    /// </summary>
    public override bool IsUnblockable()
    {
        return false;
    }


    /// <summary>
    /// Expects one or more comma-separated mission ids that must match entries in the mission
    /// event's encounterMissions.
    /// </summary>
    private List<int> ParseParameters(string parametrs)
    {
        string[] parts = parametrs.Split(new char[] { ',' });

        var missionIds = new List<int>();

        foreach (string part in parts)
        {
            missionIds.Add(Int32.Parse(part.Trim()));
        }

        return missionIds;
    }
}
public class MissionEvent
{
	public int id;

	public int eventId;

	public int minPower;

	public int maxPower;

	public int startMoney;

	public double incMoney;

	public int startParts;

	public double incParts;

	public List<Bonus> rewards;

	public int tier;

	/// <summary>
	/// Returns the rewards whose lvl equals missionIndex, or an empty list when none match.
	/// </summary>
	public List<Bonus> ListRewardsByMissionIndex(int missionIndex)
	{
		return rewards.FindAll((Bonus bonus) => bonus.lvl == missionIndex);
	}
}
public class Evolve
{
	public int id;

	public int defaultUnitId;

	public List<Bonus> requirements;
}
