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
        var obj = new Clan();
        obj.id = SafeCastInt(values, "id", null);//id( int )
        obj.name = SafeCastString(values, "name", null);//name( string )
        obj.flag = SafeCastString(values, "flag", null);//flag( string )
        obj.logo = SafeCastString(values, "logo", null);//logo( string )
        obj.experience = SafeCastDouble(values, "treasury", null);//experience( double )
        obj.tax = SafeCastDouble(values, "tax", null);//tax( double )
        obj.places = SafeCastInt(values, "places", null);//places( int )
        obj.join_price = SafeCastInt(values, "join_price", null);//join_price( int )
        obj.leaderName = SafeCastString(values, "leaderName", null);//leaderName( string )
        obj.power = SafeCastInt(values, "power", null);//power( int )
        obj.players = SafeCastInt(values, "players", null);//players( int )
        obj.place = SafeCastInt(values, "place", null);//place( int )
        obj.statement = SafeCastString(values, "statement", null);//statement( string )
        obj.level = SafeCastInt(values, "level", null);//level( int )
        return obj;
    }

}
