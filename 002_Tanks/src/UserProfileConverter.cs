/*
 * Reads another player's public profile: id, name, level, clan and rank in it, rating, statistics,
 * best vehicles and VIP level. The keys are the field names.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserProfileConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserProfile);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new UserProfile();
        obj.id = SafeCastInt(values, "id", null);//id
        obj.name = SafeCastString(values, "name", null);//name
        obj.level = SafeCastInt(values, "level", null);//level
        obj.clan_position = SafeCastInt(values, "clan_position", null);//clan_position
        obj.rating = SafeCastInt(values, "rating", null);//rating
        var clan = SafeCastObject<Dictionary<string, Object>>(values, "clan", null);
        obj.clan = clan != null ? (Clan)new ClanConverter().ReadJson(typeof(Clan), clan) : null;//clan
        obj.stats = SafeCastIntArray(values, "stats");//stats
        obj.bestTanks = SafeCastIntArray(values, "bestTanks");//bestTanks
        obj.vip = SafeCastInt(values, "vip", 1);//vip
        return obj;
    }
}
