/*
 * Reads a user with the short keys the server uses for it, as Query.ConvertUser reads them from the
 * login data. Lists that the server sends as comma-separated text (bu, tor, evr) are read either
 * way, and so is the todo state (tos), a JSON object in text.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(User);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        int[] todoReward = SafeCastIntArray(values, "tor");
        int[] eventReward = SafeCastIntArray(values, "evr");
        return new User(
            SafeCastInt(values, "i", null),//id
            SafeCastString(values, "n", null),//name
            SafeCastString(values, "s", null),//socid
            SafeCastInt(values, "r", null),//rating
            SafeCastInt(values, "l", null),//level
            (float)SafeCastDouble(values, "g", null),//gold
            (float)SafeCastDouble(values, "m", null),//money
            SafeCastString(values, "lc", null),//locale
            SafeCastInt(values, "r1", null),//experience
            SafeCastInt(values, "r2", null),//victories
            SafeCastInt(values, "r3", null),//defeats
            SafeCastInt(values, "sl", null),//slots
            SafeCastInt(values, "r4", null),//draws
            SafeCastString(values, "v", null),//FB
            SafeCastString(values, "w", null),//TW
            SafeCastInt(values, "b", null),//flags
            SafeCastInt(values, "ps", null),//powerSlots
            SafeCastInt(values, "pp", null),//ProductionPoints
            SafeCastInt(values, "tr", null),//Tier
            SafeCastInt(values, "clan_id", null),//clan_id
            SafeCastInt(values, "clan_position", null),//clan_position
            SafeCastInt(values, "z1", null),//zones1
            SafeCastInt(values, "z2", null),//hiredTanks
            SafeCastInt(values, "sa", null),//scanAttempt
            SafeCastDouble(values, "rs", null),//scanTime
            SafeCastInt(values, "sy", null),//synPVP
            new List<int>(SafeCastIntArray(values, "bu") ?? new int[0]),//battleSquad
            SafeCastInt(values, "bs", null),//battlesScan
            SafeCastDouble(values, "bls", null),//battlesLastScan
            SafeCastInt(values, "bc", null),//battlesCount
            SafeCastDouble(values, "bt", null),//battleTime
            SafeCastDouble(values, "blt", null),//battlesLastTime
            SafeCastDouble(values, "bdrt", null),//battleDailyRewardTime
            SafeCastDouble(values, "bbrw", null),//battleBestReward
            SafeCastString(values, "ts", string.Empty),//tutorialState
            ReadTodoState(values),//todoState
            todoReward,//todoReward
            SafeCastDouble(values, "gt", null),//gameTime
            SafeCastDouble(values, "bet", null),//banEndTime
            new List<int>(SafeCastIntArray(values, "skills") ?? new int[0]),//clanSkillData
            SafeCastDouble(values, "drt", null),//dailyRewardTime
            SafeCastInt(values, "dri", null),//dailyRewardIndex
            SafeCastInt(values, "er", null),//eventReputation
            SafeCastDouble(values, "vg", null),//VIPgold
            SafeCastDouble(values, "vs", null),//VIPsubscription
            SafeCastInt(values, "ea", null),//EventFuelRestoreAttempt
            SafeCastInt(values, "ma", null),//marketBuyAttempts
            eventReward);//eventReward
    }

    private Dictionary<int, int> ReadTodoState(Dictionary<string, Object> values)
    {
        Object value;
        if (!TryGetValue(values, "tos", out value))
        {
            return null;
        }
        if (value is string)
        {
            return JsonHelper.JsonTo<Dictionary<int, int>>((string)value);
        }
        var state = new Dictionary<int, int>();
        foreach (var pair in (Dictionary<string, Object>)value)
        {
            state.Add(Convert.ToInt32(pair.Key), Convert.ToInt32(pair.Value));
        }
        return state;
    }
}
