/*
 * Reads a user's vehicle with the short keys the server uses for it (as Query.GetUU reads them).
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserUnitConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserUnit);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        return new UserUnit(
            SafeCastInt(values, "i", null),//id
            SafeCastInt(values, "t", null),//default unit id
            SafeCastInt(values, "h", null),//HP
            SafeCastInt(values, "td", null),//crew
            SafeCastInt(values, "sn", null),//shell_num
            SafeCastInt(values, "st", null),//shell_type
            SafeCastInt(values, "en", null),//extra_shell_num
            SafeCastInt(values, "et", null),//extra_shell_type
            SafeCastBool(values, "rd", null),//autoReload
            SafeCastBool(values, "rr", null),//autoRepair
            SafeCastInt(values, "up", null),//upgradesAll
            SafeCastInt(values, "fa", null),//frontArmor
            SafeCastInt(values, "ba", null),//backArmor
            SafeCastInt(values, "ra", null),//sideArmor
            SafeCastInt(values, "hx", null),//maxHP
            SafeCastInt(values, "s", null),//speed
            SafeCastInt(values, "ts", null),//turnSpeed
            SafeCastInt(values, "am", null),//minAccuracy
            SafeCastInt(values, "ax", null),//maxAccuracy
            SafeCastInt(values, "v", null),//visibilityRadius
            SafeCastInt(values, "g", null),//range
            SafeCastInt(values, "a", null),//aimingTime
            SafeCastInt(values, "rn", null),//reloadDuration
            SafeCastInt(values, "pc", null),//piercing
            SafeCastInt(values, "d", null),//damage
            SafeCastInt(values, "mask", null),//mask
            SafeCastString(values, "name", string.Empty),//name
            SafeCastInt(values, "z", null),//zone
            SafeCastInt(values, "p", null),//power
            SafeCastInt(values, "xc", null),//sharingClanUnit
            SafeCastDouble(values, "xt", null),//sharingTime
            SafeCastInt(values, "xu", null),//sharingUser
            SafeCastInt(values, "xd", null),//sharingData
            SafeCastInt(values, "u", null),//user
            SafeCastInt(values, "su", null));//setUpgrades
    }
}
