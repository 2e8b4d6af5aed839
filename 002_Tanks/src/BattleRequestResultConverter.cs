/*
 * Reads the arena state reply: new log count, sector, squad, unclaimed best-level reward, rating and
 * the bonus expiry times. The keys are the field names.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class BattleRequestResultConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(BattleRequestResult);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new BattleRequestResult();
        obj.newLogs = SafeCastInt(values, "newLogs", null);//newLogs
        obj.sector = SafeCastInt(values, "sector", null);//sector
        obj.squad = SafeCastIntArray(values, "squad") ?? new int[0];//squad
        obj.bestLvlReward = SafeCastDouble(values, "bestLvlReward", null);//bestLvlReward
        obj.rating = SafeCastInt(values, "rating", null);//rating
        obj.attackBonusExpirationTime = SafeCastDouble(values, "attackBonusExpirationTime", null);//attackBonusExpirationTime
        obj.defenseBonusExpirationTime = SafeCastDouble(values, "defenseBonusExpirationTime", null);//defenseBonusExpirationTime
        return obj;
    }
}
