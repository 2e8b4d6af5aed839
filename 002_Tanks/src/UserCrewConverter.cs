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
        var crew = new UserCrew();
        crew.id = SafeCastInt(values, "id", null);//id
        crew.user = SafeCastInt(values, "user", null);//user
        crew.crewId = SafeCastInt(values, "crewId", null);//crewId
        crew.name = SafeCastString(values, "name", null);//name
        crew.side = (UnitSide)SafeCastInt(values, "side", null);//side
        crew.tier = SafeCastInt(values, "tier", null);//tier
        crew.level = SafeCastInt(values, "level", null);//level
        crew.experience = SafeCastInt(values, "experience", null);//experience
        crew.battleLevelUps = SafeCastInt(values, "battleLevelUps", null);//battleLevelUps
        crew.battleLevelProgress = SafeCastInt(values, "battleLevelProgress", null);//battleLevelProgress
        crew.eliteSkillId = SafeCastInt(values, "eliteSkillId", null);//eliteSkillId
        crew.skillId1 = SafeCastInt(values, "skillId1", null);//skillId1
        crew.skillId2 = SafeCastInt(values, "skillId2", null);//skillId2
        crew.skillId3 = SafeCastInt(values, "skillId3", null);//skillId3
        crew.skillId4 = SafeCastInt(values, "skillId4", null);//skillId4
        crew.skillId5 = SafeCastInt(values, "skillId5", null);//skillId5
        crew.skilllvl1 = SafeCastInt(values, "skilllvl1", null);//skilllvl1
        crew.skilllvl2 = SafeCastInt(values, "skilllvl2", null);//skilllvl2
        crew.skilllvl3 = SafeCastInt(values, "skilllvl3", null);//skilllvl3
        crew.skilllvl4 = SafeCastInt(values, "skilllvl4", null);//skilllvl4
        crew.skilllvl5 = SafeCastInt(values, "skilllvl5", null);//skilllvl5
        crew.eliteSkilllvl = SafeCastInt(values, "eliteSkilllvl", null);//eliteSkilllvl
        return crew;
    }
}
