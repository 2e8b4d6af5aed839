/*
 * Reads the reward of a battle: resources, experience, the item won, repair and clan tax, the VIP
 * extras, the rating change and the list of bonuses. The keys are the field names; each bonus is
 * read with the keys the server uses for bonuses (i, t, n, s, o, as in the login data).
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserBattleRewardConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserBattleReward);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new UserBattleReward();
        obj.money = SafeCastInt(values, "money", null);//money
        obj.parts = SafeCastInt(values, "parts", null);//parts
        obj.exp = SafeCastInt(values, "exp", null);//exp
        obj.itemConfigId = SafeCastInt(values, "itemConfigId", null);//itemConfigId
        obj.count = SafeCastInt(values, "count", null);//count
        obj.itemId = SafeCastInt(values, "itemId", null);//itemId
        obj.repair = SafeCastInt(values, "repair", null);//repair
        obj.clanTax = SafeCastInt(values, "clanTax", null);//clanTax
        obj.vipMoney = SafeCastInt(values, "vipMoney", null);//vipMoney
        obj.vipParts = SafeCastInt(values, "vipParts", null);//vipParts
        obj.vipExp = SafeCastInt(values, "vipExp", null);//vipExp
        obj.vipItem = SafeCastInt(values, "vipItem", null);//vipItem
        obj.rating = SafeCastInt(values, "rating", null);//rating
        Object[] rewards = SafeCastObject<Object[]>(values, "rewards", new Object[0]);//rewards
        foreach (var item in rewards)
        {
            var bonus = (Dictionary<string, Object>)item;
            obj.rewards.Add(new Bonus(SafeCastInt(bonus, "i", null), SafeCastInt(bonus, "t", null), SafeCastInt(bonus, "n", null),
                SafeCastBool(bonus, "s", null), SafeCastInt(bonus, "o", null)));
        }
        return obj;
    }
}
