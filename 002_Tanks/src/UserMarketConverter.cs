/*
 * Reads a market slot: prices, the item and its count, the goods type and whether it is sold. The
 * keys are the field names.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserMarketConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserMarket);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new UserMarket();
        obj.slot = SafeCastInt(values, "slot", null);//slot
        obj.money = SafeCastInt(values, "money", null);//money
        obj.gold = SafeCastInt(values, "gold", null);//gold
        obj.itemId = SafeCastInt(values, "itemId", null);//itemId
        obj.count = SafeCastInt(values, "count", null);//count
        obj.type = (MarketType)SafeCastInt(values, "type", null);//type
        obj.sold = SafeCastBool(values, "sold", null);//sold
        return obj;
    }
}
