/*
 * Builds a ClanMember from a dictionary with one- or two-letter keys, reading each field through
 * the base class's SafeCast helpers with a null default.
 */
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
        var member = new ClanMember();
        member.id = SafeCastInt(values, "i", null);//id( int )
        member.name = SafeCastString(values, "n", null);//name( string )
        member.level = SafeCastInt(values, "l", null);//level( int )
        member.position = SafeCastInt(values, "p", null);//position( int )
        // Power is read from "pr" and position from the single "p" key, so these two keys must not
        // be swapped.
        member.power = SafeCastInt(values, "pr", null);//power( int)
        member.isOnline = SafeCastBool(values, "o", null);//isOnline( bool )
        member.lastLogin = SafeCastDouble(values, "lg", null);//lastLogin( double )
        member.victories = SafeCastInt(values, "v", null);//victories( int )
        return member;
    }

}
