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
        var obj = new Skills();
        obj.id = Convert.ToInt32(values["i"]);//id
        obj.name = Convert.ToString(values["n"]);//name
        obj.lvl = Convert.ToInt32(values["l"]);//level
        obj.skillId = Convert.ToInt32(values["si"]);//skid
        obj.type = (Skills.SkillType) Convert.ToInt32(values["t"]);//type
        obj.param1 = (Skills.ParamType) Convert.ToInt32(values["p1"]);//param1
        obj.param2 = (Skills.ParamType) Convert.ToInt32(values["p2"]);//param2
        obj.param3 = (Skills.ParamType) Convert.ToInt32(values["p3"]);//param3
        obj.param4 = (Skills.ParamType) Convert.ToInt32(values["p4"]);//param4
        obj.param5 = (Skills.ParamType) Convert.ToInt32(values["p5"]);//param5
        obj.param6 = (Skills.ParamType) Convert.ToInt32(values["p6"]);//param6
        obj.value1 = Convert.ToDouble(values["v1"]);//value1
        obj.value2 = Convert.ToDouble(values["v2"]);//value2
        obj.value3 = Convert.ToDouble(values["v3"]);//value3
        obj.value4 = Convert.ToDouble(values["v4"]);//value4
        obj.value5 = Convert.ToDouble(values["v5"]);//value5
        obj.value6 = Convert.ToDouble(values["v6"]);//value6
        return obj;
    }

}
