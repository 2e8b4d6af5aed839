/*
 * Reads a user's crew: its default crew, level and experience, tier, name, nation, the skill in
 * each slot with its level and the elite skill. The keys are the field names.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UserCrewConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UserCrew);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new UserCrew();
        obj.id = SafeCastInt(values, "id", null);//id
        obj.user = SafeCastInt(values, "user", null);//user
        obj.crewId = SafeCastInt(values, "crewId", null);//crewId
        obj.name = SafeCastString(values, "name", null);//name
        obj.side = (UnitSide)SafeCastInt(values, "side", null);//side
        obj.tier = SafeCastInt(values, "tier", null);//tier
        obj.level = SafeCastInt(values, "level", null);//level
        obj.experience = SafeCastInt(values, "experience", null);//experience
        obj.battleLevelUps = SafeCastInt(values, "battleLevelUps", null);//battleLevelUps
        obj.battleLevelProgress = SafeCastInt(values, "battleLevelProgress", null);//battleLevelProgress
        obj.eliteSkillId = SafeCastInt(values, "eliteSkillId", null);//eliteSkillId
        obj.skillId1 = SafeCastInt(values, "skillId1", null);//skillId1
        obj.skillId2 = SafeCastInt(values, "skillId2", null);//skillId2
        obj.skillId3 = SafeCastInt(values, "skillId3", null);//skillId3
        obj.skillId4 = SafeCastInt(values, "skillId4", null);//skillId4
        obj.skillId5 = SafeCastInt(values, "skillId5", null);//skillId5
        obj.skilllvl1 = SafeCastInt(values, "skilllvl1", null);//skilllvl1
        obj.skilllvl2 = SafeCastInt(values, "skilllvl2", null);//skilllvl2
        obj.skilllvl3 = SafeCastInt(values, "skilllvl3", null);//skilllvl3
        obj.skilllvl4 = SafeCastInt(values, "skilllvl4", null);//skilllvl4
        obj.skilllvl5 = SafeCastInt(values, "skilllvl5", null);//skilllvl5
        obj.eliteSkilllvl = SafeCastInt(values, "eliteSkilllvl", null);//eliteSkilllvl
        return obj;
    }
}
