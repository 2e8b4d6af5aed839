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
        var profile = new UserProfile();
        profile.id = SafeCastInt(values, "id", null);//id
        profile.name = SafeCastString(values, "name", null);//name
        profile.level = SafeCastInt(values, "level", null);//level
        profile.clan_position = SafeCastInt(values, "clan_position", null);//clan_position
        profile.rating = SafeCastInt(values, "rating", null);//rating
        var clan = SafeCastObject<Dictionary<string, Object>>(values, "clan", null);
        profile.clan = clan != null ? (Clan)new ClanConverter().ReadJson(typeof(Clan), clan) : null;//clan
        profile.stats = SafeCastIntArray(values, "stats");//stats
        profile.bestTanks = SafeCastIntArray(values, "bestTanks");//bestTanks
        profile.vip = SafeCastInt(values, "vip", 1);//vip
        return profile;
    }
}
