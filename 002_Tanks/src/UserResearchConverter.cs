/*
 * Reads a research record: which unit (and which of its upgrades) the user researches and when it
 * ends. The keys are the field names.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserResearchConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserResearch);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var research = new UserResearch();
        research.id = SafeCastInt(values, "id", null);//id
        research.userId = SafeCastInt(values, "userId", null);//userId
        research.unitId = SafeCastInt(values, "unitId", null);//unitId
        research.upgradeId = SafeCastInt(values, "upgradeId", null);//upgradeId
        research.time = SafeCastDouble(values, "time", null);//time
        return research;
    }
}
