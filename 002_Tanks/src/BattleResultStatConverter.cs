/*
 * Converts a battle result in both directions between a dictionary with abbreviated keys and a
 * BattleResultStat. ReadJson passes the dictionary to CreateObject. CreateObject fills the scalar
 * fields, then builds the unit list through CreateUBRObject and the destroyed-enemy list through
 * CreateDestroyedUnitObject, one call per array element. WriteJson writes the same short keys for
 * the scalar fields and the unit list, and wraps each destroyed unit in a DestrUnit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;

[System.SerializableAttribute()]
public class BattleResultStatConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(BattleResultStat);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        return CreateObject(values);
    }

    public override Dictionary<string, Object> WriteJson(Type type, Object value)
    {
        // Only the exact BattleResultStat type is handled here; any other type, a subclass
        // included, reaches the throw below.
        if (Object.Equals(type, typeof(BattleResultStat)))
        {
            var stat = (BattleResultStat)value;
            var map = new Dictionary<string, Object>();
            map.Add("i", stat.userId);
            map.Add("n", stat.name);
            map.Add("l", stat.lvl);
            map.Add("cn", stat.clanName);
            map.Add("sp", stat.squadPower);
            // The mission type enum is written as its Int32 value, which CreateObject casts back
            // to MissionType on read.
            map.Add("tp", (Int32)stat.missionType);
            map.Add("t", stat.timestamp);
            map.Add("cp", stat._controlPointsCount);
            map.Add("gs", stat._gameStatus);
            map.Add("sr", stat._singleResultStr);
            map.Add("us", stat._units);

            // Each DestroyedUnit in _enemyDamageTaken becomes one DestrUnit, in the same order, so
            // an empty list produces an empty list under "du".
            var destructed = stat._enemyDamageTaken.Select(destroyedUnit => new DestrUnit(destroyedUnit)).ToList();

            map.Add("du", destructed);

            return map;
        }
        else
        {
            throw new NotImplementedException("Not objects of type " + type);
        }
    }

    private BattleResultStat CreateObject(Dictionary<string, Object> values)
    {
        var stat = new BattleResultStat();
        stat.userId = SafeCastInt(values, "i", null);//userId
        stat.name = SafeCastString(values, "n", null);//name
        stat.lvl = SafeCastInt(values, "l", null);//lvl
        stat.clanName = SafeCastString(values, "cn", null);//clan_name
        stat.squadPower = SafeCastInt(values, "sp", null);//squadPower
        stat.missionType = (MissionType)SafeCastInt(values, "tp", null);//missionType
        // Adds the local clock's offset from UTC, in milliseconds, to the received value; on a
        // machine at UTC+3 that is about 3 × 3,600,000 = 10,800,000 ms. The two clock reads are
        // taken one after the other, so the offset can miss a whole hour by a tiny fraction.
        stat.timestamp = SafeCastLong(values, "t", null) + (DateTime.Now - DateTime.UtcNow).TotalMilliseconds;//timestamp
        stat._controlPointsCount = SafeCastInt(values, "cp", null);//controlPointCount
        stat._gameStatus = SafeCastInt(values, "gs", null);//_gameStatus
        stat._singleResultStr = SafeCastString(values, "sr", null);//resultString 

        // Both lists are created before their arrays are read, so neither is null even when the
        // array has no elements; every element must be a Dictionary<string, Object>, or the cast
        // throws InvalidCastException.
        stat._units = new List<UnitBattleResult>();
        Object[] units = SafeCastObject<Object[]>(values, "us", new Object[0]);//units
        foreach (var item in units) stat._units.Add(CreateUBRObject((Dictionary<string, Object>)item));
        
        stat._enemyDamageTaken = new List<DestroyedUnit>();
        Object[] destroyedUnits = SafeCastObject<Object[]>(values, "du", new Object[0]);//enemy_destructed
        foreach (var item in destroyedUnits) stat._enemyDamageTaken.Add(CreateDestroyedUnitObject((Dictionary<string, Object>)item));

        return stat;
    }

    #region Protected methods

    /// <summary>
    /// Builds one unit's result from its nested dictionary. The extra shell counts, money,
    /// battleWounds and exchangedResult are not read from the payload; they are set here to zero,
    /// empty or false.
    /// </summary>
    protected UnitBattleResult CreateUBRObject(Dictionary<string, Object> values)
    {
        var unitResult = new UnitBattleResult();

        unitResult.name = SafeCastString(values, "nm", null);
        unitResult.hangarId = SafeCastInt(values, "hi", null);
        unitResult.HP = SafeCastInt(values, "hp", null);
        unitResult.maxHP = SafeCastInt(values, "mh", null);
        unitResult.shell_num = SafeCastInt(values, "sn", null);
        unitResult.extra_shell_num = 0;
        unitResult.shell_num_onStart = SafeCastInt(values, "sns", null);
        unitResult.extra_shell_num_onStart = 0;
        unitResult.hitCount = SafeCastInt(values, "hc", null);
        unitResult.missCount = SafeCastInt(values, "mc", null);
        unitResult.destroyedUnits = SafeCastInt(values, "dun", null);
        unitResult.inflictedDamage = SafeCastInt(values, "id", null);
        unitResult.crewDamageType = SafeCastInt(values, "cdt", null);
        unitResult.exp = SafeCastInt(values, "exp", null);
        unitResult.rating = SafeCastInt(values, "r", null);
        unitResult.money = 0;
        unitResult.vehicleClass = SafeCastInt(values, "tt", null);
        unitResult.battleWounds = String.Empty;
        unitResult.defaultUnitID = SafeCastInt(values, "dui", null);
        unitResult.respawnCount = SafeCastInt(values, "rc", null);
        unitResult.exchangedResult = false; 
        unitResult.damagedTanksStr = SafeCastString(values, "dts", null);
        unitResult.power = SafeCastInt(values, "pw", null);

        return unitResult;
    }

    /// <summary>
    /// Resolves the unit template through Query.instance.GetDefaultUnit. Inside this nested
    /// dictionary, "du" is the unit id and "cn" is the destroyed count; in the outer result the
    /// same keys hold the destroyed-unit array and the clan name.
    /// </summary>
    protected DestroyedUnit CreateDestroyedUnitObject(Dictionary<String, Object> values)
    {
        DefaultUnit du = Query.instance.GetDefaultUnit(SafeCastInt(values, "du", null));
        int destrCount = SafeCastInt(values, "cn", null);
        int damage = SafeCastInt(values, "dm", null);

        var destroyedUnit = new DestroyedUnit(du, destrCount, damage);

        return destroyedUnit;
    }


    #endregion
}
