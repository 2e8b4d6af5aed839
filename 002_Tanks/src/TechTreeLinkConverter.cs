/*
 * Reads a tech tree link as two integers, the source under "s" and the destination under "d", into
 * a TechTreeLink.
 */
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
        var link = new TechTreeLink();
        link.source = SafeCastInt(values, "s", null);//source
        link.destination = SafeCastInt(values, "d", null);//destination
        return link;
    }

}
