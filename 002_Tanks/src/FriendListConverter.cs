/*
 * Turns one friend entry into a Friend: ReadJson passes the dictionary straight to the protected
 * CreateObject, which copies eleven fields through the base SafeCast helpers.
 */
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
        var friend = new Friend();
        // The user id is under the full key "id" while the other fields use one- or two-letter
        // keys; "s" is the social id as a string, and the clan fields use "ci", "cn" and "cl".
        friend.userId = SafeCastInt(values, "id", null);//userId
        friend.name = SafeCastString(values, "n", null);//name
        friend.level = SafeCastInt(values, "l", null);//level
        friend.socialId = SafeCastString(values, "s", null);//socialId
        friend.rating = SafeCastInt(values, "r", null);//rating
        friend.tier = SafeCastInt(values, "t", null);//tier
        friend.clan_id = SafeCastInt(values, "ci", null);//clan_id
        friend.clan_name = SafeCastString(values, "cn", null);//clan_name
        friend.days = SafeCastInt(values, "d", null);//days
        friend.activity = SafeCastInt(values, "a", null);//activity
        friend.clan_logo = SafeCastString(values, "cl", null);//clan_logo
        return friend;
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        return CreateObject(values);
    }

}
