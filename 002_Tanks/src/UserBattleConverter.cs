/*
 * Builds a UserBattle from its scalar fields, a nested profile parsed by UserProfileConverter, and
 * squad unit and crew arrays parsed element by element through UserUnitConverter and
 * UserCrewConverter.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserBattleConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserBattle);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var battle = new UserBattle();
        battle.id = Convert.ToInt32(values["i"]);//id
        battle.userId = Convert.ToInt32(values["ui"]);//userId
        battle.place = Convert.ToInt32(values["p"]);//place
        // The "up" value must be a Dictionary<string, object>; it is passed to a new
        // UserProfileConverter.
        battle.userProfile = (UserProfile)new UserProfileConverter().ReadJson(null, (Dictionary<string, object> )values["up"]);
        battle.squadPower = Convert.ToInt32(values["sp"]);//squadPower
        battle.rating = Convert.ToInt32(values["r"]);// rating
        battle.attackBonus = Convert.ToDouble(values["ab"]);//attackBonus
        battle.defenseBonus = Convert.ToDouble(values["db"]);//defenseBonus
        
        // The "su" and "sc" keys must exist, but a null value is allowed and leaves the matching
        // list empty; a value that is not an array fails the Object[] cast.
        var su = (Object[])values["su"];

        battle.squadUnits = new List<UserUnit>();
        if (su != null)
            foreach (var unit in su)
                battle.squadUnits.Add((UserUnit)new UserUnitConverter().ReadJson(null, (Dictionary<string, object>)unit));

        var sc = (Object[])values["sc"];

        battle.squadCrews = new List<UserCrew>();
        if( sc != null )
        foreach (var crew in sc)
            battle.squadCrews.Add((UserCrew)new UserCrewConverter().ReadJson(null, (Dictionary<string, object>)crew));

        return battle;
    }

}
