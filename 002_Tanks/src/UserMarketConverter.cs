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
        var slot = new UserMarket();
        slot.slot = SafeCastInt(values, "slot", null);//slot
        slot.money = SafeCastInt(values, "money", null);//money
        slot.gold = SafeCastInt(values, "gold", null);//gold
        slot.itemId = SafeCastInt(values, "itemId", null);//itemId
        slot.count = SafeCastInt(values, "count", null);//count
        slot.type = (MarketType)SafeCastInt(values, "type", null);//type
        slot.sold = SafeCastBool(values, "sold", null);//sold
        return slot;
    }
}
