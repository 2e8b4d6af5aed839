using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class TournamentParticipantConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(TournamentParticipant);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        return CreateObject(values);
    }


    #region Protected methods

    protected TournamentParticipant CreateObject(Dictionary<String, Object> values)
    {
        var obj = new TournamentParticipant();

        obj.id = SafeCastInt(values, "id", null);
        obj.name = SafeCastString(values, "name", null);
        obj.level = SafeCastInt(values, "level", null);
        obj.position = SafeCastInt(values, "position", null);
        obj.power = SafeCastInt(values, "power", null);

        obj.squad = new List<HangarUnit>();
        Object _squad = null;

        if (values.TryGetValue("squad", out _squad))
        {
            foreach (var unit in ((Object[])_squad))
                obj.squad.Add(Query.instance.UnitConvert((UserUnit)new UserUnitConverter().ReadJson(typeof(UserUnit), (Dictionary<string, object>)unit)));
        }

        return obj;
    }

    #endregion

}
