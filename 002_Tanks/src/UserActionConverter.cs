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
        var obj = new UserAction();
        obj.id = Convert.ToInt32(values["i"]);//id
        obj.name = Convert.ToString(values["n"]);//name
        obj.startTime = Convert.ToDouble(values["st"]);//startTime
        obj.endTime = Convert.ToDouble(values["et"]);//endTime
        obj.discount = Convert.ToInt32(values["d"]);//discount
        obj.bonus = Convert.ToInt32(values["b"]);//bonus
        obj.priority = Convert.ToInt32(values["p"]);//priority
        obj.isPurchase = Convert.ToBoolean(values["ip"]);//isPurchase
        obj.counter = Convert.ToInt32(values["c"]);//counter
        obj.HQLevel = Convert.ToInt32(values["h"]);//hq
        obj.price = Convert.ToInt32(values["pr"]);//price
        obj.shopOfferType = (Actions.ShopOfferType) Convert.ToInt32(values["stp"]);//shopOfferType
        obj.offerType = (Actions.OfferType) Convert.ToInt32(values["oti"]);//offerType
        var jlItemTypeString = values["itp"].ToString();

        JSONObject theJson;
        
        theJson = new JSONObject(jlItemTypeString, false);
        obj.itemTypes = new List<ItemType>();
        if (theJson.type == JSONObject.Type.ARRAY)
        {
            foreach (var item in theJson.list)
                obj.itemTypes.Add((ItemType)Convert.ToInt32(item.n));
        }

        theJson = new JSONObject(values["ii"].ToString(), false);
        obj.itemIds = new List<int>();
        if (theJson.type == JSONObject.Type.ARRAY)
            foreach (var item in theJson.list)
                obj.itemIds.Add(Convert.ToInt32(item.n));

        theJson = new JSONObject(values["a"].ToString(), false);
        obj.amounts = new List<int>();
        if (theJson.type == JSONObject.Type.ARRAY)
            foreach (var item in theJson.list)
                obj.amounts.Add(Convert.ToInt32(item.n));
        
        
        return obj;
    }

}
