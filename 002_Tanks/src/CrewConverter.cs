using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class CrewConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(Crew);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new Crew();
        obj.id = SafeCastInt(values, "i", null);//id
        obj.name = SafeCastString(values, "n", null);//name
        obj.side = (UnitSide) SafeCastInt(values, "i", null);//side
        obj.money = SafeCastInt(values, "m", null);//money
        obj.gold = SafeCastInt(values, "g", null);//gold
        
        obj.eliteSkillId = SafeCastInt(values, "is", null);//eliteSkillId
        obj.eliteSkillId2 = SafeCastInt(values, "is2", null);//eliteSkillId2
        obj.eliteSkillid3 = SafeCastInt(values, "is3", null);//eliteSkillId3
        obj.skillId1 = SafeCastInt(values, "s1", null);//skillId1
        obj.skillId2 = SafeCastInt(values, "s2", null);//skillId2
        obj.skillId3 = SafeCastInt(values, "s3", null);//skillId3
        obj.skillId4 = SafeCastInt(values, "s4", null);//skillId4
        obj.skillId5 = SafeCastInt(values, "s5", null);//skillId5
        obj.skillId1b = SafeCastInt(values, "s1b", null);//skillId1b
        obj.skillId1c = SafeCastInt(values, "s1c", null);//skillId1c
        obj.skillId2b = SafeCastInt(values, "s2b", null);//skillId2b
        obj.skillId2c = SafeCastInt(values, "s2c", null);//skillId2c
        obj.skillId4b = SafeCastInt(values, "s4b", null);//skillId4b
        obj.skillId4c = SafeCastInt(values, "s4c", null);//skillId4c
        obj.skillId5b = SafeCastInt(values, "s5b", null);//skillId5b
        obj.skillId5c = SafeCastInt(values, "s5c", null);//skillId5c
        return obj;
    }

}
