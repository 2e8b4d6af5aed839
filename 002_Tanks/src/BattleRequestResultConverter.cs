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
        var result = new BattleRequestResult();
        result.newLogs = SafeCastInt(values, "newLogs", null);//newLogs
        result.sector = SafeCastInt(values, "sector", null);//sector
        result.squad = SafeCastIntArray(values, "squad") ?? new int[0];//squad
        result.bestLvlReward = SafeCastDouble(values, "bestLvlReward", null);//bestLvlReward
        result.rating = SafeCastInt(values, "rating", null);//rating
        result.attackBonusExpirationTime = SafeCastDouble(values, "attackBonusExpirationTime", null);//attackBonusExpirationTime
        result.defenseBonusExpirationTime = SafeCastDouble(values, "defenseBonusExpirationTime", null);//defenseBonusExpirationTime
        return result;
    }
}
