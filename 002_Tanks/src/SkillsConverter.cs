/*
 * Builds a Skills record by indexing the dictionary directly, so every key from "i" to "v6" must
 * exist or KeyNotFoundException is thrown; no SafeCast fallback is used.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class SkillsConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(Skills);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var skills = new Skills();
        skills.id = Convert.ToInt32(values["i"]);//id
        skills.name = Convert.ToString(values["n"]);//name
        skills.lvl = Convert.ToInt32(values["l"]);//level
        skills.skillId = Convert.ToInt32(values["si"]);//skid
        // The type and the six param codes are cast from integers without range checks, and a null
        // value becomes 0 through Convert.ToInt32.
        skills.type = (Skills.SkillType) Convert.ToInt32(values["t"]);//type
        skills.param1 = (Skills.ParamType) Convert.ToInt32(values["p1"]);//param1
        skills.param2 = (Skills.ParamType) Convert.ToInt32(values["p2"]);//param2
        skills.param3 = (Skills.ParamType) Convert.ToInt32(values["p3"]);//param3
        skills.param4 = (Skills.ParamType) Convert.ToInt32(values["p4"]);//param4
        skills.param5 = (Skills.ParamType) Convert.ToInt32(values["p5"]);//param5
        skills.param6 = (Skills.ParamType) Convert.ToInt32(values["p6"]);//param6
        // Values v1 to v6 are read as doubles in the same index order as p1 to p6.
        skills.value1 = Convert.ToDouble(values["v1"]);//value1
        skills.value2 = Convert.ToDouble(values["v2"]);//value2
        skills.value3 = Convert.ToDouble(values["v3"]);//value3
        skills.value4 = Convert.ToDouble(values["v4"]);//value4
        skills.value5 = Convert.ToDouble(values["v5"]);//value5
        skills.value6 = Convert.ToDouble(values["v6"]);//value6
        return skills;
    }

}
