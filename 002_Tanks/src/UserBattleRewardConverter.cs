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
        var battleReward = new UserBattleReward();
        battleReward.money = SafeCastInt(values, "money", null);//money
        battleReward.parts = SafeCastInt(values, "parts", null);//parts
        battleReward.exp = SafeCastInt(values, "exp", null);//exp
        battleReward.itemConfigId = SafeCastInt(values, "itemConfigId", null);//itemConfigId
        battleReward.count = SafeCastInt(values, "count", null);//count
        battleReward.itemId = SafeCastInt(values, "itemId", null);//itemId
        battleReward.repair = SafeCastInt(values, "repair", null);//repair
        battleReward.clanTax = SafeCastInt(values, "clanTax", null);//clanTax
        battleReward.vipMoney = SafeCastInt(values, "vipMoney", null);//vipMoney
        battleReward.vipParts = SafeCastInt(values, "vipParts", null);//vipParts
        battleReward.vipExp = SafeCastInt(values, "vipExp", null);//vipExp
        battleReward.vipItem = SafeCastInt(values, "vipItem", null);//vipItem
        battleReward.rating = SafeCastInt(values, "rating", null);//rating
        Object[] rewards = SafeCastObject<Object[]>(values, "rewards", new Object[0]);//rewards
        foreach (var item in rewards)
        {
            var bonus = (Dictionary<string, Object>)item;
            battleReward.rewards.Add(new Bonus(SafeCastInt(bonus, "i", null), SafeCastInt(bonus, "t", null), SafeCastInt(bonus, "n", null),
                SafeCastBool(bonus, "s", null), SafeCastInt(bonus, "o", null)));
        }
        return battleReward;
    }
}
