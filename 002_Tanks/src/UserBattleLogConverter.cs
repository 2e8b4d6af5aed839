/*
 * Reads an arena battle log entry. The enemy squad comes as a list of (power, default unit id)
 * pairs and is read into the default units the game knows; the time comes in Unix milliseconds and
 * is read as local time. The keys are the field names.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserBattleLogConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserBattleLog);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new UserBattleLog();
        obj.id = SafeCastInt(values, "id", null);//id
        obj.userId = SafeCastInt(values, "userId", null);//userId
        obj.enemyId = SafeCastInt(values, "enemyId", null);//enemyId
        obj.enemyName = SafeCastString(values, "enemyName", null);//enemyName
        obj.enemyLvl = SafeCastInt(values, "enemyLvl", null);//enemyLvl
        obj.enemyClan = SafeCastString(values, "enemyClan", null);//enemyClan
        obj.enemyClanIcon = SafeCastString(values, "enemyClanIcon", null);//enemyClanIcon
        obj.enemySquadPower = SafeCastInt(values, "enemySquadPower", null);//enemySquadPower
        obj.logType = (UserBattleLog.Type)SafeCastInt(values, "logType", null);//logType
        obj.win = SafeCastBool(values, "win", null);//win
        obj.ratingDelta = SafeCastInt(values, "ratingDelta", null);//ratingDelta
        obj.timestamp = DateTimeOffset.FromUnixTimeMilliseconds(SafeCastLong(values, "timestamp", null)).LocalDateTime;//timestamp

        obj.enemySquad = new List<DataHolder<int, DefaultUnit>>();
        Object[] squad = SafeCastObject<Object[]>(values, "enemySquad", new Object[0]);//enemySquad
        foreach (var item in squad)
        {
            var unit = (Dictionary<string, Object>)item;
            obj.enemySquad.Add(new DataHolder<int, DefaultUnit>(SafeCastInt(unit, "power", null),
                Query.instance.GetDefaultUnit(SafeCastInt(unit, "unitId", null))));
        }
        return obj;
    }
}
