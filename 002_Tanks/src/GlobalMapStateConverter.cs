/*
 * Reads a response that holds a "data" array of missions and an "sc" status code into one
 * GlobalMapStateRequestResult. ReadJson walks the array and passes each element to the protected
 * CreateObject, which maps a single mission. SimpleRadarConverter reuses that same method for
 * standalone missions.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// This converter is a "wrapper" of the server-returned global map state and
/// server's status response as well.
/// </summary>
[System.SerializableAttribute()]
public class GlobalMapStateConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(GlobalMapStateRequestResult);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        List<NewMission> missions = new List<NewMission>();
        int status = 0;

        // Missions are added in array order, so the resulting list keeps the server's ordering;
        // each element must be a Dictionary<string, Object> for the cast to succeed.
        Object[] rawMissions = SafeCastObject<Object[]>(values, "data", new Object[0]);
        foreach (var item in rawMissions)
            missions.Add(CreateObject((Dictionary<string, Object>)item));

        status = SafeCastInt(values, "sc", null);

        return new GlobalMapStateRequestResult(missions, status);
    }

    /// <summary>
    /// Maps one mission's short keys onto NewMission. The type is cast from "tp" without a range
    /// check, money is read as a double while the counts are ints, and "ci" fills itemId.
    /// </summary>
    protected NewMission CreateObject(Dictionary<string, Object> values)
    {
        var mission = new NewMission();
        
        mission.id = SafeCastInt(values, "id", null);//id
        mission.missionId = SafeCastInt(values, "mid", null);//missionId
        mission.name = SafeCastString(values, "nm", null);//name
        mission.cost = SafeCastInt(values, "c", null);//cost
        mission.map = SafeCastString(values, "map", null);//map
        mission.type = (MissionType) SafeCastInt(values, "tp", null);//type
        mission.money = SafeCastDouble(values, "m", null);//money
        mission.difficulty = SafeCastInt(values, "d", null);//difficulty
        mission.power1 = SafeCastInt(values, "p1", null);//power1
        mission.power1num = SafeCastInt(values, "p1n", null);//power1num
        mission.pPoints = SafeCastInt(values, "pp", null);//pPoints
        mission.resPoints = SafeCastInt(values, "rp", null);//resPoints
        mission.exp = SafeCastInt(values, "exp", null);//exp
        mission.mult = SafeCastInt(values, "mul", null);//mult
        mission.unitPower = SafeCastInt(values, "up", null);//unitPower
        mission.viewed = SafeCastBool(values, "vw", null);//viewed
        mission.itemId = SafeCastInt(values, "ci", null);//comboId
        mission.itemCnt = SafeCastInt(values, "cc", null);//itemCnt
        mission.userZone = SafeCastInt(values, "uz", null);//userZone
        return mission;
    }

}
