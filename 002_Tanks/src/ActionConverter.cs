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
        var offer = new Actions();
        offer.id = SafeCastInt(values, "i", null);//id
        offer.uniqueId = SafeCastInt(values, "ui", null);//uniqueId
        offer.name = SafeCastString(values, "n", null);//name
        offer.discount = SafeCastInt(values, "d", null);//discount
        offer.bonus = SafeCastInt(values, "b", null);//bonus
        offer.priority = SafeCastInt(values, "p", null);//priority
        offer.item = SafeCastInt(values, "it", null);//item
        offer.isPurchase = SafeCastBool(values, "ip", null);//isPurchase
        offer.price = SafeCastInt(values, "pr", null);//price
        offer.counter = SafeCastInt(values, "c", null);//counter
        offer.startTrigger = SafeCastDouble(values, "st", null);//startTrigger
        offer.endTrigger = SafeCastDouble(values, "et", null);//endTrigger
        offer.duration = SafeCastDouble(values, "du", null);//duration
        offer.HQLevel = SafeCastInt(values, "h", null);//hq
        offer.levelTrigger = SafeCastInt(values, "lt", null);//levelTrigger
        offer.shopOfferType = (Actions.ShopOfferType)SafeCastInt(values, "stp", null);//shopOfferType
        offer.offerType = (Actions.OfferType)SafeCastInt(values, "oti", null);//offerType

        offer.itemTypes = new List<ItemType>();
        foreach (int itemType in SafeCastIntArray(values, "itp") ?? new int[0])
            offer.itemTypes.Add((ItemType)itemType);
        offer.itemIds = new List<int>(SafeCastIntArray(values, "ii") ?? new int[0]);//itemIds
        offer.amounts = new List<int>(SafeCastIntArray(values, "a") ?? new int[0]);//amounts
        return offer;
    }
}
