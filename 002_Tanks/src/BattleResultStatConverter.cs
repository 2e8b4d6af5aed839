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
        if (Object.Equals(type, typeof(BattleResultStat)))
        {
            var _obj = (BattleResultStat)value;
            var _map = new Dictionary<string, Object>();
            _map.Add("i", _obj.userId);
            _map.Add("n", _obj.name);
            _map.Add("l", _obj.lvl);
            _map.Add("cn", _obj.clanName);
            _map.Add("sp", _obj.squadPower);
            _map.Add("tp", (Int32)_obj.missionType);
            _map.Add("t", _obj.timestamp);
            _map.Add("cp", _obj._controlPointsCount);
            _map.Add("gs", _obj._gameStatus);
            _map.Add("sr", _obj._singleResultStr);
            _map.Add("us", _obj._units);

            var destructed = _obj._enemyDamageTaken.Select(destroyedUnit => new DestrUnit(destroyedUnit)).ToList();

            _map.Add("du", destructed);

            return _map;
        }
        else
        {
            throw new NotImplementedException("Not objects of type " + type);
        }
    }

    private BattleResultStat CreateObject(Dictionary<string, Object> values)
    {
        var obj = new BattleResultStat();
        obj.userId = SafeCastInt(values, "i", null);//userId
        obj.name = SafeCastString(values, "n", null);//name
        obj.lvl = SafeCastInt(values, "l", null);//lvl
        obj.clanName = SafeCastString(values, "cn", null);//clan_name
        obj.squadPower = SafeCastInt(values, "sp", null);//squadPower
        obj.missionType = (MissionType)SafeCastInt(values, "tp", null);//missionType
        obj.timestamp = SafeCastLong(values, "t", null) + (DateTime.Now - DateTime.UtcNow).TotalMilliseconds;//timestamp
        obj._controlPointsCount = SafeCastInt(values, "cp", null);//controlPointCount
        obj._gameStatus = SafeCastInt(values, "gs", null);//_gameStatus
        obj._singleResultStr = SafeCastString(values, "sr", null);//resultString 

        obj._units = new List<UnitBattleResult>();
        Object[] _list = SafeCastObject<Object[]>(values, "us", new Object[0]);//units
        foreach (var item in _list) obj._units.Add(CreateUBRObject((Dictionary<string, Object>)item));
        
        obj._enemyDamageTaken = new List<DestroyedUnit>();
        Object[] _list_ = SafeCastObject<Object[]>(values, "du", new Object[0]);//enemy_destructed
        foreach (var item in _list_) obj._enemyDamageTaken.Add(CreateDestroyedUnitObject((Dictionary<string, Object>)item));

        return obj;
    }

    #region Protected methods

    protected UnitBattleResult CreateUBRObject(Dictionary<string, Object> values)
    {
        var obj = new UnitBattleResult();

        obj.name = SafeCastString(values, "nm", null);
        obj.hangarId = SafeCastInt(values, "hi", null);
        obj.HP = SafeCastInt(values, "hp", null);
        obj.maxHP = SafeCastInt(values, "mh", null);
        obj.shell_num = SafeCastInt(values, "sn", null);
        obj.extra_shell_num = 0;
        obj.shell_num_onStart = SafeCastInt(values, "sns", null);
        obj.extra_shell_num_onStart = 0;
        obj.hitCount = SafeCastInt(values, "hc", null);
        obj.missCount = SafeCastInt(values, "mc", null);
        obj.destroyedUnits = SafeCastInt(values, "dun", null);
        obj.inflictedDamage = SafeCastInt(values, "id", null);
        obj.crewDamageType = SafeCastInt(values, "cdt", null);
        obj.exp = SafeCastInt(values, "exp", null);
        obj.rating = SafeCastInt(values, "r", null);
        obj.money = 0;
        obj.vehicleClass = SafeCastInt(values, "tt", null);
        obj.battleWounds = String.Empty;
        obj.defaultUnitID = SafeCastInt(values, "dui", null);
        obj.respawnCount = SafeCastInt(values, "rc", null);
        obj.exchangedResult = false; 
        obj.damagedTanksStr = SafeCastString(values, "dts", null);
        obj.power = SafeCastInt(values, "pw", null);

        return obj;
    }

    protected DestroyedUnit CreateDestroyedUnitObject(Dictionary<String, Object> values)
    {
        DefaultUnit du = Query.instance.GetDefaultUnit(SafeCastInt(values, "du", null));
        int destrCount = SafeCastInt(values, "cn", null);
        int damage = SafeCastInt(values, "dm", null);

        var obj = new DestroyedUnit(du, destrCount, damage);

        return obj;
    }


    #endregion
}
