/*
 * Builds a UserAction from a dictionary. Its scalar fields are read by direct indexing. Its three
 * list fields, item types, item ids and amounts, are filled by reparsing the text of "itp", "ii"
 * and "a" with JSONObject. Each list starts empty and is filled only when the parsed text is a
 * JSON array.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserActionConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserAction);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var action = new UserAction();
        action.id = Convert.ToInt32(values["i"]);//id
        action.name = Convert.ToString(values["n"]);//name
        action.startTime = Convert.ToDouble(values["st"]);//startTime
        action.endTime = Convert.ToDouble(values["et"]);//endTime
        action.discount = Convert.ToInt32(values["d"]);//discount
        action.bonus = Convert.ToInt32(values["b"]);//bonus
        action.priority = Convert.ToInt32(values["p"]);//priority
        action.isPurchase = Convert.ToBoolean(values["ip"]);//isPurchase
        action.counter = Convert.ToInt32(values["c"]);//counter
        action.HQLevel = Convert.ToInt32(values["h"]);//hq
        action.price = Convert.ToInt32(values["pr"]);//price
        action.shopOfferType = (Actions.ShopOfferType) Convert.ToInt32(values["stp"]);//shopOfferType
        action.offerType = (Actions.OfferType) Convert.ToInt32(values["oti"]);//offerType
        // The raw value is turned back into text with ToString before parsing, so the key must
        // exist and its value must not be null.
        var jlItemTypeString = values["itp"].ToString();

        JSONObject theJson;
        
        theJson = new JSONObject(jlItemTypeString, false);
        action.itemTypes = new List<ItemType>();
        if (theJson.type == JSONObject.Type.ARRAY)
        {
            // Convert.ToInt32 rounds a fractional n to the nearest integer, with ties going to the
            // even number, instead of truncating; 2.5 becomes 2 and 3.5 becomes 4.
            foreach (var item in theJson.list)
                action.itemTypes.Add((ItemType)Convert.ToInt32(item.n));
        }

        theJson = new JSONObject(values["ii"].ToString(), false);
        action.itemIds = new List<int>();
        if (theJson.type == JSONObject.Type.ARRAY)
            foreach (var item in theJson.list)
                action.itemIds.Add(Convert.ToInt32(item.n));

        theJson = new JSONObject(values["a"].ToString(), false);
        action.amounts = new List<int>();
        if (theJson.type == JSONObject.Type.ARRAY)
            foreach (var item in theJson.list)
                action.amounts.Add(Convert.ToInt32(item.n));
        
        
        return action;
    }

}
