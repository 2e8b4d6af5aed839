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
        var obj = new UserBattle();
        obj.id = Convert.ToInt32(values["i"]);//id
        obj.userId = Convert.ToInt32(values["ui"]);//userId
        obj.place = Convert.ToInt32(values["p"]);//place
        obj.userProfile = (UserProfile)new UserProfileConverter().ReadJson(null, (Dictionary<string, object> )values["up"]);
        obj.squadPower = Convert.ToInt32(values["sp"]);//squadPower
        obj.rating = Convert.ToInt32(values["r"]);// rating
        obj.attackBonus = Convert.ToDouble(values["ab"]);//attackBonus
        obj.defenseBonus = Convert.ToDouble(values["db"]);//defenseBonus
        
        var su = (Object[])values["su"];

        obj.squadUnits = new List<UserUnit>();
        if (su != null)
            foreach (var utem in su)
                obj.squadUnits.Add((UserUnit)new UserUnitConverter().ReadJson(null, (Dictionary<string, object>)utem));

        var sc = (Object[])values["sc"];

        obj.squadCrews = new List<UserCrew>();
        if( sc != null )
        foreach (var utem in sc)
            obj.squadCrews.Add((UserCrew)new UserCrewConverter().ReadJson(null, (Dictionary<string, object>)utem));

        return obj;
    }

}
