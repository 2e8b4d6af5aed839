/*
 * Reads a shop offer of the static settings with the short keys of the offers (as
 * UserActionConverter reads a user's offer): contents as parallel lists of item types, item ids and
 * amounts, price and discount, and when the offer is triggered.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class ActionConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(Actions);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new Actions();
        obj.id = SafeCastInt(values, "i", null);//id
        obj.uniqueId = SafeCastInt(values, "ui", null);//uniqueId
        obj.name = SafeCastString(values, "n", null);//name
        obj.discount = SafeCastInt(values, "d", null);//discount
        obj.bonus = SafeCastInt(values, "b", null);//bonus
        obj.priority = SafeCastInt(values, "p", null);//priority
        obj.item = SafeCastInt(values, "it", null);//item
        obj.isPurchase = SafeCastBool(values, "ip", null);//isPurchase
        obj.price = SafeCastInt(values, "pr", null);//price
        obj.counter = SafeCastInt(values, "c", null);//counter
        obj.startTrigger = SafeCastDouble(values, "st", null);//startTrigger
        obj.endTrigger = SafeCastDouble(values, "et", null);//endTrigger
        obj.duration = SafeCastDouble(values, "du", null);//duration
        obj.HQLevel = SafeCastInt(values, "h", null);//hq
        obj.levelTrigger = SafeCastInt(values, "lt", null);//levelTrigger
        obj.shopOfferType = (Actions.ShopOfferType)SafeCastInt(values, "stp", null);//shopOfferType
        obj.offerType = (Actions.OfferType)SafeCastInt(values, "oti", null);//offerType

        obj.itemTypes = new List<ItemType>();
        foreach (int itemType in SafeCastIntArray(values, "itp") ?? new int[0])
            obj.itemTypes.Add((ItemType)itemType);
        obj.itemIds = new List<int>(SafeCastIntArray(values, "ii") ?? new int[0]);//itemIds
        obj.amounts = new List<int>(SafeCastIntArray(values, "a") ?? new int[0]);//amounts
        return obj;
    }
}
