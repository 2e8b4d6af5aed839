/*
 * Maps a crew dictionary onto a Crew, reading its identity, side, currencies and skill ids through
 * the base SafeCast helpers with a null default.
 */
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
        var crew = new Crew();
        crew.id = SafeCastInt(values, "i", null);//id
        crew.name = SafeCastString(values, "n", null);//name
        // The side integer is cast to UnitSide unchanged; a C# enum cast accepts any integer, so a
        // value with no named UnitSide member passes through without error.
        crew.side = (UnitSide) SafeCastInt(values, "s", null);//side
        crew.money = SafeCastInt(values, "m", null);//money
        crew.gold = SafeCastInt(values, "g", null);//gold
        
        // The three elite skill ids come from "is", "is2" and "is3"; the third is stored in
        // eliteSkillid3, with a lowercase i, which is the name of the Crew field.
        crew.eliteSkillId = SafeCastInt(values, "is", null);//eliteSkillId
        crew.eliteSkillId2 = SafeCastInt(values, "is2", null);//eliteSkillId2
        crew.eliteSkillid3 = SafeCastInt(values, "is3", null);//eliteSkillId3
        crew.skillId1 = SafeCastInt(values, "s1", null);//skillId1
        crew.skillId2 = SafeCastInt(values, "s2", null);//skillId2
        crew.skillId3 = SafeCastInt(values, "s3", null);//skillId3
        crew.skillId4 = SafeCastInt(values, "s4", null);//skillId4
        crew.skillId5 = SafeCastInt(values, "s5", null);//skillId5
        // The b and c variants are read only for skill slots 1, 2, 4 and 5; no s3b or s3c key is
        // read.
        crew.skillId1b = SafeCastInt(values, "s1b", null);//skillId1b
        crew.skillId1c = SafeCastInt(values, "s1c", null);//skillId1c
        crew.skillId2b = SafeCastInt(values, "s2b", null);//skillId2b
        crew.skillId2c = SafeCastInt(values, "s2c", null);//skillId2c
        crew.skillId4b = SafeCastInt(values, "s4b", null);//skillId4b
        crew.skillId4c = SafeCastInt(values, "s4c", null);//skillId4c
        crew.skillId5b = SafeCastInt(values, "s5b", null);//skillId5b
        crew.skillId5c = SafeCastInt(values, "s5c", null);//skillId5c
        return crew;
    }

}
