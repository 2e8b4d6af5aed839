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
        var battleLog = new UserBattleLog();
        battleLog.id = SafeCastInt(values, "id", null);//id
        battleLog.userId = SafeCastInt(values, "userId", null);//userId
        battleLog.enemyId = SafeCastInt(values, "enemyId", null);//enemyId
        battleLog.enemyName = SafeCastString(values, "enemyName", null);//enemyName
        battleLog.enemyLvl = SafeCastInt(values, "enemyLvl", null);//enemyLvl
        battleLog.enemyClan = SafeCastString(values, "enemyClan", null);//enemyClan
        battleLog.enemyClanIcon = SafeCastString(values, "enemyClanIcon", null);//enemyClanIcon
        battleLog.enemySquadPower = SafeCastInt(values, "enemySquadPower", null);//enemySquadPower
        battleLog.logType = (UserBattleLog.Type)SafeCastInt(values, "logType", null);//logType
        battleLog.win = SafeCastBool(values, "win", null);//win
        battleLog.ratingDelta = SafeCastInt(values, "ratingDelta", null);//ratingDelta
        battleLog.timestamp = DateTimeOffset.FromUnixTimeMilliseconds(SafeCastLong(values, "timestamp", null)).LocalDateTime;//timestamp

        battleLog.enemySquad = new List<DataHolder<int, DefaultUnit>>();
        Object[] squad = SafeCastObject<Object[]>(values, "enemySquad", new Object[0]);//enemySquad
        foreach (var item in squad)
        {
            var unit = (Dictionary<string, Object>)item;
            battleLog.enemySquad.Add(new DataHolder<int, DefaultUnit>(SafeCastInt(unit, "power", null),
                Query.instance.GetDefaultUnit(SafeCastInt(unit, "unitId", null))));
        }
        return battleLog;
    }
}
