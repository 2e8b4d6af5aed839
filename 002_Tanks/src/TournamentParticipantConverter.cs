/*
 * Builds a TournamentParticipant from its scalar fields and an optional "squad" array. Each squad
 * entry is converted first into a UserUnit and then into a HangarUnit through
 * Query.instance.UnitConvert.
 */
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
        var participant = new TournamentParticipant();

        participant.id = SafeCastInt(values, "id", null);
        participant.name = SafeCastString(values, "name", null);
        participant.level = SafeCastInt(values, "level", null);
        participant.position = SafeCastInt(values, "position", null);
        participant.power = SafeCastInt(values, "power", null);

        // The squad list is created before the lookup, so a participant without a "squad" key gets
        // an empty list rather than null.
        participant.squad = new List<HangarUnit>();
        Object _squad = null;

        if (values.TryGetValue("squad", out _squad))
        {
            foreach (var unit in ((Object[])_squad))
                participant.squad.Add(Query.instance.UnitConvert((UserUnit)new UserUnitConverter().ReadJson(typeof(UserUnit), (Dictionary<string, object>)unit)));
        }

        return participant;
    }

    #endregion

}
