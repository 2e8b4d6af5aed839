using System;
using System.Collections.Generic;

[System.SerializableAttribute()]
public class ClanMemberConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(ClanMember);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new ClanMember();
        obj.id = SafeCastInt(values, "i", null);//id( int )
        obj.name = SafeCastString(values, "n", null);//name( string )
        obj.level = SafeCastInt(values, "l", null);//level( int )
        obj.position = SafeCastInt(values, "p", null);//position( int )
        obj.power = SafeCastInt(values, "pr", null);//power( int)
        obj.isOnline = SafeCastBool(values, "o", null);//isOnline( bool )
        obj.lastLogin = SafeCastDouble(values, "lg", null);//lastLogin( double )
        obj.victories = SafeCastInt(values, "v", null);//victories( int )
        return obj;
    }

}
