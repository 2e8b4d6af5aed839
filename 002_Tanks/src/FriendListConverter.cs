using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class FriendListConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(Friend);
    }

    protected Friend CreateObject(Dictionary<string, Object> values)
    {
        var obj = new Friend();
        obj.userId = SafeCastInt(values, "id", null);//userId
        obj.name = SafeCastString(values, "n", null);//name
        obj.level = SafeCastInt(values, "l", null);//level
        obj.socialId = SafeCastString(values, "s", null);//socialId
        obj.rating = SafeCastInt(values, "r", null);//rating
        obj.tier = SafeCastInt(values, "t", null);//tier
        obj.clan_id = SafeCastInt(values, "ci", null);//clan_id
        obj.clan_name = SafeCastString(values, "cn", null);//clan_name
        obj.days = SafeCastInt(values, "d", null);//days
        obj.activity = SafeCastInt(values, "a", null);//activity
        obj.clan_logo = SafeCastString(values, "cl", null);//clan_logo
        return obj;
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        return CreateObject(values);
    }

}
