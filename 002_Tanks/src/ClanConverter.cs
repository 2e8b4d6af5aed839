using System;
using System.Collections.Generic;

[System.SerializableAttribute()]
public class ClanConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(Clan);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var clan = new Clan();
        clan.id = SafeCastInt(values, "id", null);//id( int )
        clan.name = SafeCastString(values, "name", null);//name( string )
        clan.flag = SafeCastString(values, "flag", null);//flag( string )
        clan.logo = SafeCastString(values, "logo", null);//logo( string )
        clan.experience = SafeCastDouble(values, "treasury", null);//experience( double )
        clan.tax = SafeCastDouble(values, "tax", null);//tax( double )
        clan.places = SafeCastInt(values, "places", null);//places( int )
        clan.join_price = SafeCastInt(values, "join_price", null);//join_price( int )
        clan.leaderName = SafeCastString(values, "leaderName", null);//leaderName( string )
        clan.power = SafeCastInt(values, "power", null);//power( int )
        clan.players = SafeCastInt(values, "players", null);//players( int )
        clan.place = SafeCastInt(values, "place", null);//place( int )
        clan.statement = SafeCastString(values, "statement", null);//statement( string )
        clan.level = SafeCastInt(values, "level", null);//level( int )
        return clan;
    }

}
