using System;
using System.Collections.Generic;

[System.SerializableAttribute()]
public class TechTreeLinkConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(TechTreeLink);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new TechTreeLink();
        obj.source = SafeCastInt(values, "s", null);//source
        obj.destination = SafeCastInt(values, "d", null);//destination
        return obj;
    }

}
