/*
 * Reads one NewMission directly, reusing the mission mapping inherited from
 * GlobalMapStateConverter without the data-and-status wrapper.
 */
using System;
using System.Collections.Generic;

[System.SerializableAttribute()]
public class SimpleRadarConverter : GlobalMapStateConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(NewMission);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        return CreateObject(values);
    }

}
